/*
 * Walks the game's start through a Run: text commands advance the clock, click, call methods and
 * dump the shown objects, and the tests then read its log, call counts and server state. Tests
 * that need files on disk give the Run a fresh temporary directory and delete it in a finally
 * block, even when an assertion fails. ToTouch is the shared step that brings a test to the touch
 * prompt.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The title screen, the downloads, the loading screen and the static data.</summary>
public class StartupTests
{
    /// <summary>From the start to "touch": the title's own waits take about seven seconds.</summary>
    const string ToTouch = "run 8";

    [Fact]
    public void TitleRetriesEveryFifteenSecondsUntilTheServerAnswersThenShowsTouch()
    {
        using (Run run = new Run())
        {
            // With the server down, 3 s covers the first try at 2 s, so the title already shows
            // the version and the error.
            string shown = run.Do("server down", "run 3", "show InitMode");
            Assert.Contains("version [UILabel \"ver. 1.2.0\"]", shown);
            Assert.Contains("messageLabel [UILabel \"\\n接続エラー\"]", shown);
            // Refused as by a dead server: the call's connection failure.
            Assert.Contains("RESTCall GetClientInfo failed: ", run.Log);
            run.Do("server up");
            // The next try is 15 s after the first one (at 2 s); until then the error stays.
            Assert.Contains("接続エラー", run.Do("run 13", "show InitMode"));
            // Zero although a request was tried at 2 s, so the refused try isn't counted; the
            // clock is at 3 + 13 = 16 s, before the retry at 17 s.
            Assert.Equal(0, run.Calls("GetClientInfo"));
            // 1.5 s takes the clock to 17.5 s, past the retry; the next 8 s let the title's own
            // waits reach the touch prompt.
            shown = run.Do("run 1.5", "run 8", "show InitMode");
            Assert.Equal(1, run.Calls("GetClientInfo"));
            Assert.Contains("  TouchObject", shown);
        }
    }

    [Fact]
    public void DownloadsKeepTheListEncryptedAndASecondStartFetchesNothingNew()
    {
        // A unique directory per test, so separate runs don't share stored files.
        string dir = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
        try
        {
            using (Run run = new Run(dir))
            {
                run.Do(ToTouch);
                Assert.Contains("download bundle : Language.sheenaAssetBundle", run.Log);
                // Captions come from the downloaded bundle.
                Assert.Equal("cht\n", run.Do("call Caption.Get LanguageVersion"));
            }
            // Read only after the first Run is disposed; the list on disk must not name the bundle
            // in plain text, yet the bundle file is kept.
            string list = File.ReadAllText(Path.Combine(dir, "Bundle", "BundleList.json"));
            Assert.DoesNotContain("Language", list);
            Assert.True(File.Exists(Path.Combine(dir, "Bundle", "Language.sheenaAssetBundle")));
            // A second Run on the same directory starts from the kept list and bundle, so nothing
            // is downloaded.
            using (Run again = new Run(dir))
            {
                again.Do(ToTouch);
                Assert.DoesNotContain("download bundle", again.Log);
                Assert.Equal("cht\n", again.Do("call Caption.Get LanguageVersion"));
            }
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public void TouchWithoutACacheOffersTheTutorialAndNoGoesToTheLoadingScreen()
    {
        using (Run run = new Run())
        {
            string shown = run.Do(ToTouch, "call InitMode.Go", "show msgBox");
            Assert.Contains("titleLabel [UILabel \"序章\"]", shown);
            // cancelButton answers the tutorial question with no; 2.5 s later the title mode is
            // gone and the loading screen has replaced it.
            shown = run.Do("click cancelButton", "run 2.5", "show");
            Assert.DoesNotContain("InitMode", shown);
            Assert.Contains("InitPrefab [InitPrefab]", shown);
        }
    }

    [Fact]
    public void ACachedLoginShowsThePublicIdOnTheTitle()
    {
        string dir = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // Written before the Run exists, so the title can read the cached login when it starts.
        File.WriteAllText(Path.Combine(dir, "userDataCache"), "{\"seqID\":\"U0001\",\"publicID\":\"123456789\"}");
        try
        {
            // 2 s is short of ToTouch: the ID is on the title before the touch prompt.
            using (Run run = new Run(dir))
                Assert.Contains("playerIDLabel [UILabel \"ID:123456789\"]", run.Do("run 2", "show InitMode"));
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public void LoadingScreenCountsUpLoadsTheLobbyWaitsForTheClickAndKeepsTheLobbyRoot()
    {
        using (Run run = new Run())
        {
            run.Do(ToTouch, "call InitMode.Go", "click cancelButton", "run 2.1");
            // The count runs to 15% before the lobby scene loads, then to 100%.
            Match counting = Regex.Match(run.Do("run 0.3", "show InitPrefab"), "debugLabel \\[UILabel \"(\\d+)%\"\\]");
            // 0.3 s into the loading screen, the percentage must lie between 1 and 15.
            Assert.InRange(int.Parse(counting.Groups[1].Value), 1, 15);
            // Two more seconds finish the count, load the lobby mode and show the comic prompt.
            string shown = run.Do("run 2", "show");
            Assert.Contains("debugLabel [UILabel \"100%\"]", shown);
            Assert.Contains("____GameObject [BaseLobbyMode", shown);
            Assert.Contains("  comicClickMsg", shown);
            Assert.Contains("  GO", shown);
            // After the comic click the loading screen is removed; loading the Title scene then
            // checks that the lobby root outlives a scene load.
            shown = run.Do("call InitPrefab.ComicClicked", "run 0.5", "load Title", "show");
            Assert.Contains("____GameObject [BaseLobbyMode", shown);
            Assert.DoesNotContain("InitPrefab", shown);
        }
    }

    [Fact]
    public void StaticDataLookUpItemsZoneBuffsAndIconsById()
    {
        using (Run run = new Run())
        {
            run.Do(ToTouch);
            Assert.Contains("\"name\":\"AP Potion\"", run.Do("call Item.getItemById 1"));
            Assert.Equal("null\n", run.Do("call Item.getItemById 99"));
            // Row 1 of the file sits at index 2; index 0 is the empty entry; past the end is null.
            Assert.Contains("\"name\":\"Poison Mist\"", run.Do("call ZoneBuff.GetPlaceZoneBuff 2"));
            Assert.Contains("\"id\":-1", run.Do("call ZoneBuff.GetPlaceZoneBuff 0"));
            Assert.Equal("null\n", run.Do("call ZoneBuff.GetPlaceZoneBuff 9"));
            // GetPathAndName returns whether the id has an icon and fills the path and sprite; for
            // an id with none, both stay null.
            Assert.Equal("True\npath = extAtlas/Item\nsprite = ap_potion\n", run.Do("call ClientData.extIconsMap.GetPathAndName Item 1"));
            Assert.Equal("False\npath = null\nsprite = null\n", run.Do("call ClientData.extIconsMap.GetPathAndName Item 9"));
        }
    }
}
