/*
 * Drives the knights guild pages as a player through a Run. Most tests first edit the run's server
 * state in place: Seat sets the player's job, Requests adds extra applicants, and direct writes in
 * mid-test stand in for other players. Tests then walk from the title into a guild tab with Tab
 * and send click, set, call, run and show commands. Assertions read three things back: the widget
 * tree that show prints, the server's stored JSON through Holds, and how many times a server call
 * was made through Calls. Each state edit comes before the step whose request should see it.
 */
using System;
using System.IO;
using Xunit;

/// <summary>The knights guilds as a member: members, requests to join, chat board, buildings, dungeon.</summary>
public class GuildMemberTests
{
    /// <summary>Seats the player in Round Table with that job (the leader: in Lancelot's place, who becomes a member).</summary>
    static void Seat(Run run, string job)
    {
        // Index 0 of users is the player (U0001, shown as Arthur) and index 0 of guilds is Round
        // Table (G0001). The edits land before Tab reaches the lobby, so the guild data fetched
        // there already places the player.
        run.Server.State["users"][0]["guildID"] = "G0001";
        run.Server.State["users"][0]["guildJob"] = job;
        // Four counts the player with the three members the tests list beside the player
        // (Lancelot, Bedivere, Kay), so a kick is checked as 3 and an accepted request as 5.
        run.Server.State["guilds"][0]["memberAmount"] = 4;
        if (job == "president")
        {
            // Lancelot (users index 1, U0002) is made a member before the player takes leaderID,
            // so the guild keeps a single leader.
            run.Server.State["users"][1]["guildJob"] = "member";
            run.Server.State["guilds"][0]["leaderID"] = "U0001";
        }
    }

    /// <summary>From the title into the guild frame (its data fetched 30 s after the start), then that tab.</summary>
    static string Tab(Run run, string tab)
    {
        run.ToLobby();
        run.Do("run 30", "click knightsGuildButton", "run 1");
        run.ClickThrough();
        // Only the tab's click and its 2 s are returned, taken before the second ClickThrough; a
        // caller that needs the page afterwards shows it again, as the vice-leader check does.
        string shown = run.Do("click " + tab, "run 2");
        run.ClickThrough();
        return shown;
    }

    /// <summary>Requests to join Round Table from ten more players made like Galahad, after the seed's from Gareth and Galahad.</summary>
    static void Requests(Run run)
    {
        // Ten applicants on top of the seed's two (Gareth U0008, Galahad U0009) make twelve
        // requests, more than the request list's first page of ten.
        string[] uids = { "U0010", "U0011", "U0012", "U0013", "U0014", "U0015", "U0016", "U0017", "U0018", "U0019" };
        foreach (string uid in uids)
        {
            // Galahad's stored user (users index 8) is copied with every U0009 in its JSON text
            // replaced, which gives a distinct user. Json turns the text into the server's own
            // JSON type so it can be added to the array.
            run.Server.State["users"].Add(Json(run, run.Holds("users.8").Replace("U0009", uid)));
            run.Server.State["guildRequests"].Add(Json(run, "{\"UID\":\"" + uid + "\",\"guildID\":\"G0001\",\"msg\":\"Let me in.\"}"));
        }
    }

    /// <summary>How many zone cards the dungeon page shows.</summary>
    static int Zones(string shown)
    {
        // Split yields one more piece than there are matches: two zone cards give three pieces, so
        // 2.
        return shown.Split("dungeonObj(Clone)").Length - 1;
    }

    /// <summary>JSON as the run's server holds it (its own LitJson).</summary>
    static dynamic Json(Run run, string json)
    {
        // JsonMapper is looked up in the assembly of the server state's own type, so the parsed
        // value has the same JSON type the state holds.
        System.Type mapper = ((object)run.Server.State).GetType().Assembly.GetType("LitJson.JsonMapper");
        // A generic-parameter count of 0 selects the non-generic ToObject(string) rather than
        // ToObject<T>; the null target fits a static method.
        return mapper.GetMethod("ToObject", 0, new[] { typeof(string) }).Invoke(null, new object[] { json });
    }

    [Fact]
    public void TheGuildPageShowsMembersAndChatAndTheRequestsByJob()
    {
        using (Run run = new Run())
        {
            // Round Table takes all: the player joins from the list and is a member.
            run.ToLobby();
            // Card 1 of the recommended list is applied to and confirmed with YesButton, with no
            // reply from any leader in between.
            run.Do("run 30", "click knightsGuildButton", "run 1", "click listViewButton", "run 1", "click recommendButton", "run 1",
                "click knightInfoPrefab(Clone)1/applyButton", "click YesButton", "run 2");
            run.ClickThrough();
            run.Do("click okButton", "click groupTab", "run 2");
            run.ClickThrough();
            string shown = run.Do("show KnightsGroupPage");
            Assert.Contains("nameLabel [UILabel \"Lancelot(Leader)\"]", shown);
            // The player's login is the player's last visit.
            Assert.Contains("lastLoginLabel [UILabel \"Last seen：now\"]", shown);
            // A member gets only the member-list and chat tabs, with the member list toggled on.
            Assert.Contains("memberListTab [UIButton, UIToggle on]\n  chatRoomTab [UIButton]\n", shown);
            Assert.DoesNotContain("applyListTab", shown);
            // The guild info page the player joined from is no longer in the shown scene.
            Assert.DoesNotContain("KnightsInfoPage [KnightsInfoPage]", run.Do("show"));
        }
        using (Run run = new Run())
        {
            Seat(run, "vice-president");
            // Tab's text holds only the tab click, so the group page is shown again and both texts
            // are searched for the requests tab a vice-leader gets.
            Assert.Contains("applyListTab [UIButton]", Tab(run, "groupTab") + run.Do("show KnightsGroupPage"));
        }
    }

    [Fact]
    public void TheLeaderKicksAMemberSetsJobsAndHandsTheGuildOver()
    {
        using (Run run = new Run())
        {
            Seat(run, "president");
            Tab(run, "groupTab");
            // By job, then by UID: the player, Bedivere, Lancelot, Kay.
            string shown = run.Do("click memberCardPrefab(Clone)004", "show manageMsg");
            // Kay is a member, so the dialog's YesButton offers promotion; NoButton in the same
            // dialog kicks.
            Assert.Contains("YesButton [UIEventListener, Collider, UIButton]\n    Label [UILabel \"Make vice-leader\"]", shown);
            shown = run.Do("click manageMsg/NoButton", "run 1", "show itemGrid");
            Assert.DoesNotContain("Kay", shown);
            // Kay is users index 6: the kick empties his guildID and drops the count from 4 to 3.
            Assert.Equal("\"\"", run.Holds("users.6.guildID"));
            Assert.Equal("3", run.Holds("guilds.0.memberAmount"));
            // Card 002 is Bedivere, who is listed above Lancelot by job. His YesButton reads Make
            // member, and clicking it demotes him.
            shown = run.Do("click memberCardPrefab(Clone)002", "show manageMsg/YesButton", "click manageMsg/YesButton", "run 2", "show itemGrid");
            Assert.Contains("Label [UILabel \"Make member\"]", shown);
            Assert.Contains("nameLabel [UILabel \"Bedivere(Member)\"]", shown);
            Assert.Equal("\"member\"", run.Holds("users.5.guildJob"));
            // The list is read again (Lancelot second now). Handing the guild to Lancelot: the player is a member
            // now, and the requests tab goes.
            Assert.Contains("applyListTab", run.Do("show KnightsGroupPage"));
            // OKButton in card 002's dialog, which is Lancelot's card after the list is read
            // again, hands the guild to him.
            shown = run.Do("click memberCardPrefab(Clone)002", "click manageMsg/OKButton", "run 2", "show KnightsGroupPage");
            Assert.Contains("nameLabel [UILabel \"Lancelot(Leader)\"]", shown);
            Assert.Contains("nameLabel [UILabel \"Arthur(Member)\"]", shown);
            Assert.DoesNotContain("applyListTab", shown);
            Assert.Equal("\"U0002\"", run.Holds("guilds.0.leaderID"));
        }
    }

    [Fact]
    public void ADeviceLoggedInAsLancelotLeadsRoundTableAcceptsARequestAndKicksAMember()
    {
        // A fresh folder per run, named with a GUID, holds a userDataCache whose seqID is U0002,
        // Lancelot's. The run is given this folder, and finally deletes it even when an assertion
        // fails.
        string dir = Path.Combine(Path.GetTempPath(), "lancelot-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "userDataCache"), "{\"seqID\":\"U0002\",\"publicID\":\"100000002\"}");
        try
        {
            using (Run run = new Run(dir))
            {
                Tab(run, "groupTab");
                // The seed's requests: Gareth's first.
                string shown = run.Do("click applyListTab", "run 1", "click applyCardPrefab(Clone)001/checkBox", "click agreeButton", "run 1", "show");
                Assert.Contains("messageLabel [UILabel \"The player joined the guild.\"]", shown);
                // Gareth is users index 7; accepting his request sets his guildID to G0001.
                Assert.Equal("\"G0001\"", run.Holds("users.7.guildID"));
                // Lancelot, Bedivere, Kay, Gareth: Kay goes.
                shown = run.Do("click okButton", "click memberListTab", "run 1", "click memberCardPrefab(Clone)003", "click manageMsg/NoButton", "run 1", "show itemGrid");
                Assert.Contains("nameLabel [UILabel \"Gareth(Member)\"]", shown);
                Assert.DoesNotContain("Kay", shown);
                Assert.Equal("\"\"", run.Holds("users.6.guildID"));
                // His treasury gives its gift once, as a member's does.
                run.Do("click buildTab", "run 2");
                run.ClickThrough();
                // The gift comes as two panels, clicked through 0.1 s apart, with 3 s to close.
                // The item recorded on Lancelot (users index 1) is one AP Potion, id 1.
                run.Do("click 00000501/donateButton", "run 1", "click getItemPanel", "run 0.1", "click getItemPanel", "run 3");
                Assert.Equal("[{\"id\":1,\"num\":1}]", run.Holds("users.1.items"));
                // Using the treasury again at once is refused.
                Assert.Contains("The gift is not ready yet.", run.Do("click 00000501/donateButton", "run 1", "show MessageBox"));
            }
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public void AMemberEditsTheSelfIntroductionAndAsksAMemberToBeAFriend()
    {
        using (Run run = new Run())
        {
            Seat(run, "member");
            Tab(run, "groupTab");
            // The player's card (third) has the edit button; the others the friend button.
            string shown = run.Do("call KnightsMemberListPage.EditMsgLabel memberCardPrefab(Clone)003/msgLabelInput", "run 0.1",
                "set KnightsMemberCard#3.msgLabelInput \"Round and round.\"", "call KnightsMemberCard#3.isSubmitMsg",
                "call KnightsMemberListPage.SubmitMsgLabel memberCardPrefab(Clone)003", "run 1", "show memberCardPrefab(Clone)003");
            // The submitted text reaches the card at once and also the player's stored selfIntro
            // (users index 0).
            Assert.Contains("msgLabel [UILabel \"Round and round.\"]", shown);
            Assert.Equal("\"Round and round.\"", run.Holds("users.0.selfIntro"));
            // Shown again within the frame's 30 s, the list's fetch brings it to the own card.
            Assert.Contains("msgLabel [UILabel \"Round and round.\"]", run.Do("click chatRoomTab", "run 1", "click memberListTab", "run 2", "show memberCardPrefab(Clone)003"));
            // Card 004 is Kay (U0007); his job and level appear in the request dialog's title.
            shown = run.Do("click memberCardPrefab(Clone)004/addFriendButton", "show InputMsg");
            Assert.Contains("titleLabel [UILabel \"Befriend Kay(Member) (Lv.10)?\"]", shown);
            shown = run.Do("set MessagePage.InputBox \"Cook for me?\"", "click YesButton", "run 1", "show MessageBox");
            Assert.Contains("messageLabel [UILabel \"Your friend request was sent.\"]", shown);
            // The stored friend requests hold two entries before this one, so it lands at index 2,
            // owned by the player U0001.
            Assert.Equal("{\"owner\":\"U0001\",\"target\":\"U0007\",\"message\":\"Cook for me?\"}", run.Holds("friendRequests.2"));
            // Asking the same member again, this time without typing a message, is answered as
            // waiting.
            shown = run.Do("click okButton", "click memberCardPrefab(Clone)004/addFriendButton", "click YesButton", "run 1", "show MessageBox");
            Assert.Contains("messageLabel [UILabel \"Your request is waiting for a reply.\"]", shown);
        }
    }

    [Fact]
    public void RequestsPageAtTheScrollsEndAcceptingJoinsAndRefusingDrops()
    {
        using (Run run = new Run())
        {
            Seat(run, "president");
            Requests(run);
            Tab(run, "groupTab");
            // Ten a page; the scroll bar at its end loads the rest.
            string shown = run.Do("click applyListTab", "run 1", "show itemGrid");
            // Cards 001 to 010 are the first page of the twelve requests; 011 is absent until the
            // scroll.
            Assert.Contains("applyCardPrefab(Clone)010", shown);
            Assert.DoesNotContain("applyCardPrefab(Clone)011", shown);
            Assert.Contains("nameLabel [UILabel \"Gareth\"]", shown);
            Assert.Contains("msgLabel [UILabel \"Let me in.\"]", shown);
            // Setting the scrollbar to 1, its end, makes a second ListGuildRequests call, which
            // adds cards 011 and 012.
            Assert.Contains("applyCardPrefab(Clone)012", run.Do("set KnightsApplyListPage.scrollbar 1", "run 1", "show itemGrid"));
            Assert.Equal(2, run.Calls("ListGuildRequests"));
            // Card 001 is Gareth (users index 7). Accepting him sets his guildID, raises the count
            // from 4 to 5, and removes his card.
            shown = run.Do("click applyCardPrefab(Clone)001/checkBox", "click agreeButton", "run 1", "show");
            Assert.Contains("messageLabel [UILabel \"The player joined the guild.\"]", shown);
            Assert.DoesNotContain("applyCardPrefab(Clone)001", shown);
            Assert.Equal("\"G0001\"", run.Holds("users.7.guildID"));
            Assert.Equal("5", run.Holds("guilds.0.memberAmount"));
            // Card 002 is Galahad (users index 8, U0009). Refusing him keeps his guildID empty and
            // removes only his request; U0010, added by Requests, stays.
            shown = run.Do("click okButton", "click applyCardPrefab(Clone)002/checkBox", "click declineButton", "run 1", "show");
            Assert.Contains("messageLabel [UILabel \"The request was refused.\"]", shown);
            Assert.DoesNotContain("applyCardPrefab(Clone)002", shown);
            Assert.Equal("\"\"", run.Holds("users.8.guildID"));
            Assert.DoesNotContain("U0009", run.Holds("guildRequests"));
            Assert.Contains("U0010", run.Holds("guildRequests"));
        }
    }

    [Fact]
    public void TheChatBoardShowsTheLatestPostsAndAPostComesInTheNextLoad()
    {
        using (Run run = new Run())
        {
            Seat(run, "member");
            Tab(run, "groupTab");
            string shown = run.Do("click chatRoomTab", "run 1", "show TheGrid");
            // The seed's board holds two posts, cards 0 and 1; card 0 is Lancelot's, printed with
            // its stored date.
            Assert.Contains("0 [FriendCard, UIButton]\n    FriendNameLabel [UILabel \"Lancelot\"]", shown);
            Assert.Contains("MsgLabel [UILabel \"I will bring potions.\"]\n    TimeLabel [UILabel \"May 1, 2024. 21:05\"]", shown);
            // After a post the board is fetched again, so ListGuildBoard counts 2. The player's
            // post (Arthur, lv 14) becomes card 2, stored with the guild id and an empty type.
            shown = run.Do("set KnightsChatRoomPage.InputBox \"Hello all.\"", "click sendButton", "run 1", "show MessageBox", "show TheGrid");
            Assert.Contains("messageLabel [UILabel \"Your post is on the board.\"]", shown);
            Assert.Contains("2 [FriendCard, UIButton]\n    FriendNameLabel [UILabel \"Arthur\"]", shown);
            Assert.Equal(2, run.Calls("ListGuildBoard"));
            Assert.Contains("\"UID\":\"U0001\",\"msg\":\"Hello all.\",\"guildID\":\"G0001\",\"type\":\"\",\"name\":\"Arthur\",\"lv\":14", run.Holds("guildBoard.2"));
            // A friend request from Lancelot's post.
            shown = run.Do("click okButton", "click 0", "set MessagePage.InputBox \"Well met.\"", "click YesButton", "run 1", "show MessageBox");
            Assert.Contains("messageLabel [UILabel \"Your friend request was sent.\"]", shown);
            // Clicking card 0 opens a friend request to that post's author, U0002.
            Assert.Equal("{\"owner\":\"U0001\",\"target\":\"U0002\",\"message\":\"Well met.\"}", run.Holds("friendRequests.2"));
        }
    }

    [Fact]
    public void APostNeedsTextAndWaitsThirtySecondsAfterTheLast()
    {
        using (Run run = new Run())
        {
            Seat(run, "member");
            Tab(run, "groupTab");
            // Pressing sendButton with nothing typed is answered by the page itself.
            string shown = run.Do("click chatRoomTab", "run 1", "click sendButton", "show MessageBox");
            Assert.Contains("messageLabel [UILabel \"Please write something.\"]", shown);
            shown = run.Do("click okButton", "set KnightsChatRoomPage.InputBox One.", "click sendButton", "run 1", "click okButton",
                "set KnightsChatRoomPage.InputBox Two.", "click sendButton", "show MessageBox");
            // The wait text begins with an escaped newline, as the label holds it.
            Assert.Contains("messageLabel [UILabel \"\\nPlease wait a little before posting again.\"]", shown);
            // Only One was sent. The empty post and Two, which came less than 30 s after One,
            // never reach the server.
            Assert.Equal(1, run.Calls("PostGuildBoard"));
        }
    }

    [Fact]
    public void ARefusedPostAndAFailedLoadOfTheBoardCloseTheConnectingPage()
    {
        using (Run run = new Run())
        {
            Seat(run, "member");
            Tab(run, "groupTab");
            // Spaces pass the page's check; the server refuses the post as empty.
            string shown = run.Do("click chatRoomTab", "run 1", "set KnightsChatRoomPage.InputBox \"   \"", "click sendButton", "run 1", "show MessageBox", "show ConnectingPage");
            // The server's refusal shows the same text as the page's own check, and the connecting
            // page opened for the request is closed again.
            Assert.Contains("messageLabel [UILabel \"Please write something.\"]", shown);
            Assert.Contains("no active object ConnectingPage", shown);
            // With the server down, the board fetch fails after the tab switch. It is given 3 s,
            // and the connecting page must still end up closed.
            shown = run.Do("click okButton", "click memberListTab", "run 1", "server down", "click chatRoomTab", "run 3", "show ConnectingPage");
            Assert.Contains("no active object ConnectingPage", shown);
        }
    }

    [Fact]
    public void BuildingsByCategoryTakeDonationsTowardTheNextLevelAndTheTreasuryGives()
    {
        using (Run run = new Run())
        {
            Seat(run, "member");
            // The warehouse is not built (level 0): no card.
            string shown = Tab(run, "buildTab") + run.Do("show KnightsBuildPage");
            // Card names are eight digits: 00000101 is the hall's level-1 entry, which becomes
            // 00000102 once the hall rises.
            Assert.Contains("00000101 [KnightsBuildingCard]\n      buildingIcon [UISprite \"building_hall\"]\n      buildingNameLabel [UILabel \"Training Hall\"]", shown);
            Assert.Contains("effectLabel [UILabel \"Sword skills' power +1.0%\"]", shown);
            Assert.DoesNotContain("00000300", shown);
            // Category button 003 is Elements; clicking it lists only the shrine (00000201), and
            // clicking 000 brings the hall back.
            Assert.Contains("003 [UIButton]\n      Label [UILabel \"Elements\"]", shown);
            // Every 3 s the cards turn to their next label: the next level's effect, then what it still needs.
            Assert.Contains("nextEffectLabel [UILabel \"Sword skills' power +2.0%\"]", run.Do("run 3", "show 00000101"));
            // Six seconds in, the second turn shows what level 2 still needs: 1000 gold and 5 AP
            // Potions.
            Assert.Contains("materialLabel [UILabel \"Gold 1000\\nAP Potion 5\"]", run.Do("run 3", "show 00000101"));
            shown = run.Do("click 003", "show itemGrid");
            Assert.Contains("00000201", shown);
            Assert.DoesNotContain("00000101", shown);

            // maxButton sets the gold to 1000, the lower of the 5000 held and the 1000 the hall
            // needs; two upButton clicks set 2 potions.
            shown = run.Do("click 000", "click 00000101/donateButton", "click 0/maxButton", "click 1/upButton", "click 1/upButton", "show helpGuildBuildPage");
            Assert.Contains("0\n    nameLabel [UILabel \"Gold\"]\n    useLabel [UILabel \"1000\"]", shown);
            Assert.Contains("1\n    nameLabel [UILabel \"AP Potion\"]\n    useLabel [UILabel \"2\"]", shown);
            // The info button turns the labels by hand (and ends their turning): to what the hall still needs.
            shown = run.Do("click commitButton", "run 2", "show MessageBox", "call KnightsBuildPage.ChangeBuildingInfo", "call KnightsBuildPage.ChangeBuildingInfo", "show 00000101");
            Assert.Contains("messageLabel [UILabel \"Thank you for your donation!\"]", shown);
            // After the donation the hall needs 1000 − 1000 = 0 gold and 5 − 2 = 3 potions. The
            // building's resource list records both gifts in order, and the player's gold falls
            // from 5000 to 4000.
            Assert.Contains("materialLabel [UILabel \"Gold 0\\nAP Potion 3\"]", shown);
            Assert.Equal("[{\"type\":\"gold\",\"id\":0,\"num\":1000},{\"type\":\"item\",\"id\":1,\"num\":2}]", run.Holds("guildBuildings.0.resource"));
            Assert.Equal("4000", run.Holds("users.0.gold"));

            // The treasury: its gifts one after another, then not again before a day has passed.
            shown = run.Do("click okButton", "click 00000501/donateButton", "run 1", "show getItemPanel");
            // The treasury (00000501) gives through its donate button: 500 gold first, then one AP
            // Potion after a click on the panel. Gold goes from 4000 to 4500.
            Assert.Contains("nameLabel [UILabel \"Gold\"]\n  numLabel [UILabel \"x500\"]", shown);
            Assert.Contains("nameLabel [UILabel \"AP Potion\"]\n  numLabel [UILabel \"x1\"]", run.Do("click getItemPanel", "run 0.1", "show getItemPanel"));
            Assert.Equal("4500", run.Holds("users.0.gold"));
            shown = run.Do("click getItemPanel", "run 3", "click 00000501/donateButton", "run 1", "show MessageBox", "call KnightsBuildPage.ChangeBuildingInfo", "show 00000501");
            Assert.Contains("messageLabel [UILabel \"The gift is not ready yet.\"]", shown);
            Assert.Contains("Next gift in\\n23 h", shown);
            // UseGuildBuild counts both tries, the gift and the refused second use; the turned
            // label shows the 23 h left.
            Assert.Equal(2, run.Calls("UseGuildBuild"));
        }
    }

    [Fact]
    public void DonationsAreCappedByHoldingAndNeedAndConditionsGateTheNextLevel()
    {
        using (Run run = new Run())
        {
            Seat(run, "member");
            Tab(run, "buildTab");
            // The shrine's next level wants the hall at level 2: its conditions show, not the donation page.
            string shown = run.Do("click 00000201/donateButton", "show MessageBox");
            // The message names the unmet condition, and the donation page never opens.
            Assert.Contains("titleLabel [UILabel \"Not yet\"]\n  messageLabel [UILabel \"Needs a higher Training Hall.\\n\"]", shown);
            Assert.DoesNotContain("helpGuildBuildPage", run.Do("click okButton", "show KnightsBuildPage"));
            // At most what the player holds (3 potions of the 5) and what the hall still needs (1000 gold).
            shown = run.Do("click 00000101/donateButton", "click 1/maxButton", "click 1/upButton", "click 0/maxButton", "show helpGuildBuildPage");
            Assert.Contains("useLabel [UILabel \"1000\"]", shown);
            // Potions max out at 3, what the player holds of the 5 needed, and upButton cannot
            // raise that; gold maxes at 1000, the hall's whole need.
            Assert.Contains("useLabel [UILabel \"3\"]", shown);
            // Meanwhile another member gives 600 gold: 1000 is more than the hall needs now, and nothing is given.
            run.Server.State["guildBuildings"][0]["resource"].Add(Json(run, "{\"type\":\"gold\",\"id\":0,\"num\":600}"));
            // The player's potions are set to 5 in the same step, so the next attempt can cover
            // the whole potion need.
            run.Server.State["users"][0]["items"][0]["num"] = 5;
            shown = run.Do("click commitButton", "run 2", "show MessageBox");
            Assert.Contains("messageLabel [UILabel \"That is more than the building needs.\"]", shown);
            // The 1000 gold is checked against the 400 now needed (1000 − 600) and refused whole,
            // so the player's gold stays 5000.
            Assert.Equal("5000", run.Holds("users.0.gold"));
            // With all that the next level lists, the hall rises; then the shrine's condition is met.
            shown = run.Do("click okButton", "click 00000101/donateButton", "click 0/maxButton", "click 1/maxButton", "show helpGuildBuildPage");
            // Reopened, maxButton reads the new need: 400 gold, and 5 potions now that 5 are held.
            Assert.Contains("useLabel [UILabel \"400\"]", shown);
            Assert.Contains("useLabel [UILabel \"5\"]", shown);
            Assert.Contains("messageLabel [UILabel \"Training Hall rose a level!\"]", run.Do("click commitButton", "run 2", "show MessageBox"));
            // The building's row turns into level 2's id 102, and its resource list is emptied.
            Assert.Equal("{\"guildID\":\"G0001\",\"building_id\":100,\"id\":102,\"lv\":2,\"resource\":[]}", run.Holds("guildBuildings.0"));
            Assert.Contains("00000102", run.Do("show itemGrid"));
            shown = run.Do("click okButton", "click 00000201/donateButton", "click 0/maxButton", "show helpGuildBuildPage");
            // The shrine's need of 2000 gold fits in the 4600 left (5000 − 400), so max gives
            // 2000.
            Assert.Contains("0\n    nameLabel [UILabel \"Gold\"]\n    useLabel [UILabel \"2000\"]", shown);
            // The gold is spent elsewhere before the donation arrives: the server refuses.
            run.Server.State["users"][0]["gold"] = 10;
            // The server checks the gold held when the request arrives, not the page's figure, so
            // the shrine's resource list (guildBuildings index 1) stays empty.
            Assert.Contains("messageLabel [UILabel \"You do not have that much.\"]", run.Do("click commitButton", "run 2", "show MessageBox"));
            Assert.Equal("[]", run.Holds("guildBuildings.1.resource"));
        }
    }

    [Fact]
    public void TheDungeonShowsZonesRankingAndBootyAndTheChosenTeamEntersTheStage()
    {
        using (Run run = new Run())
        {
            Seat(run, "member");
            string shown = Tab(run, "dungeonTab") + run.Do("show KnightDungeonPage");
            // Goblin Cave is a boss zone with 6000 HP left; Shaman's Den is an extra-battle zone
            // at 500 of 500.
            Assert.Contains("nameLabel [UILabel \"Goblin Cave\"]\n      ZoneTypeLabel [UILabel \"Boss HP\"]\n      progressNum [UILabel \"6000\"]\n      progressSlider [UISlider 0.6]", shown);
            Assert.Contains("nameLabel [UILabel \"Shaman's Den\"]\n      ZoneTypeLabel [UILabel \"Extra battle\"]\n      progressNum [UILabel \"500/500\"]", shown);
            // Tries are the user's DP: 3 today, and entering the stage spends one.
            Assert.Contains("DPLabel [UILabel \"Tries today: 3\"]", shown);
            shown = run.Do("click rankButton", "run 1", "show DamageGrid");
            Assert.Contains("playerNameLabel [UILabel \"Lancelot\"]\n    nameLabel [UILabel \"Goblin Cave\"]\n    damageNumLabel [UILabel \"2400\"]\n    damageBar [UISlider 1]", shown);
            Assert.Contains("rankNumLabel [UILabel \"3\"]", shown);
            // Damage bars are relative to the top damage: Lancelot's 2400 fills the bar at 1, and
            // Kay's 600 gives 600 / 2400 = 0.25.
            Assert.Contains("playerNameLabel [UILabel \"Kay\"]\n    nameLabel [UILabel \"Shaman's Den\"]\n    damageNumLabel [UILabel \"600\"]\n    damageBar [UISlider 0.25]", shown);
            // The booty of each zone with the guild's stock; a booty's queue; who got what.
            shown = run.Do("click DamageRankPage/closeButton", "click rewardButton", "run 1", "show RewardGrid");
            Assert.Contains("NameLabel [UILabel \"AP Potion\"]", shown);
            Assert.Contains("numLabel [UILabel \"Left: 3\"]", shown);
            Assert.Contains("NameLabel [UILabel \"Iron Sword\"]", shown);
            // reward0 opens the first booty's queue, ranked from 1.
            shown = run.Do("click reward0", "show RewardQueueGrid");
            Assert.Contains("rankNumLabel [UILabel \"1\"]", shown);
            Assert.Contains("playerNameLabel [UILabel \"Bedivere\"]", shown);
            Assert.Contains("playerNameLabel [UILabel \"Kay\"]", shown);
            shown = run.Do("click RewardQueuePage/closeButton", "click RewardPage/closeButton", "click recordButton", "run 1", "show RewardRecordGrid");
            // The record prints the stored time without padding the minutes, as 18:0.
            Assert.Contains("name [UILabel \"Kay\"]\n    item [UILabel \"Got Iron Sword  x1\"]\n    time [UILabel \"2024/5/2  18:0\"]", shown);

            // The zone is picked: its team list, the first knight team. Its third place takes the mage from the unit list.
            shown = run.Do("click RewardRecordPage/closeButton", "click dungeonObj(Clone)", "show KnightDungeonPage");
            Assert.Contains("rightZoneNameLabel [UILabel \"Goblin Cave\"]", shown);
            // The first knight team's second place holds unit 2001.
            Assert.Contains("teammate1 [UnitsCard, UIButton, ButtonController]\n      headSprite [UISprite \"2001\"]", shown);
            // teammate2, the third place, is filled from the unit list with unit003, shown as
            // 2003.
            shown = run.Do("click teammate2", "run 1", "click unit003", "run 2", "show teamListPage");
            Assert.Contains("teammate2 [UnitsCard, UIButton, ButtonController]\n    headSprite [UISprite \"2003\"]", shown);
            // The unit list opened over the page: the team list's back shows its zones, one is picked again.
            shown = run.Do("click teamBackButton", "run 1", "show KnightDungeonPage/InfoGrid");
            Assert.Equal(2, Zones(shown));
            run.Do("click dungeonObj(Clone)");
            // The stage's preview, with the team.
            shown = run.Do("click questInfoButton", "run 0.5", "show QuestKnightInfoPage");
            Assert.Contains("Turnlabel [UILabel \"8\"]", shown);
            Assert.Contains("charaSprite [UISprite \"enemy_4001\"]", shown);
            Assert.Contains("headSprite [UISprite \"2003\"]", shown);
            shown = run.Do("click questInfoButton", "click goButton", "run 3", "show");
            // The team saved on entering is kt0 [1000, 2001, 2003] with the other two teams empty,
            // and DP drops from 3 to 2.
            Assert.Equal("{\"kt0\":[1000,2001,2003],\"kt1\":[],\"kt2\":[]}", run.Holds("users.0.knightGVETeam"));
            Assert.Equal("2", run.Holds("users.0.DP"));
            Assert.Contains("StageMode [StageMode]", shown);
            Assert.Contains("Map [MapContainer]", shown);
        }
    }

    [Fact]
    public void TheDungeonTakesAnOpenZoneATeamWithUnitsAndATryLeft()
    {
        using (Run run = new Run())
        {
            Seat(run, "member");
            Tab(run, "dungeonTab");
            // The tab clicked again while shown lists its zones once.
            Assert.Equal(2, Zones(run.Do("click dungeonTab", "run 2", "click dungeonTab", "run 2", "show KnightDungeonPage/InfoGrid")));
            // The extra zone is closed: picking it does nothing.
            Assert.DoesNotContain("teamListPage", run.Do("call UIKnightDungeonZoneInfo#2.OnClick", "show KnightDungeonPage"));
            // The second knight team has no units.
            string shown = run.Do("click dungeonObj(Clone)", "click tabB", "show teamListPage");
            // An empty place shows the sprite -1, and goButton with such a team is refused on the
            // page.
            Assert.Contains("teammate0 [UnitsCard, UIButton, ButtonController]\n    headSprite [UISprite \"-1\"]", shown);
            Assert.Contains("messageLabel [UILabel \"A team needs at least one unit.\"]", run.Do("click goButton", "run 1", "show MessageBox"));
            // The first has, but no tries are left today: the server refuses.
            run.Server.State["users"][0]["DP"] = 0;
            shown = run.Do("click okButton", "click tabA", "click goButton", "run 2", "show");
            Assert.Contains("messageLabel [UILabel \"No tries left today.\"]", shown);
            Assert.DoesNotContain("StageMode", shown);
            // There is one EnterDungeon call: the empty team never reached the server, while the
            // try with DP at 0 did.
            Assert.Equal(1, run.Calls("EnterDungeon"));
        }
    }

    [Fact]
    public void TwoDungeonTriesInARowEachFightTheZonesStageAtNoAP()
    {
        using (Run run = new Run())
        {
            Seat(run, "member");
            Tab(run, "dungeonTab");
            // First try: enter, skip the comic, then leave through the menu and confirm.
            run.Do("click dungeonObj(Clone)", "click goButton", "run 5", "call StageMode.ComicClicked", "run 6",
                "call StageMode.OpenMenu", "call StageMode.Exit", "click okButton", "run 6");
            // The fight closed the guild frame and its tab: the zones are listed once again.
            string shown = run.Do("run 30", "click knightsGuildButton", "run 1", "click dungeonTab", "run 2", "show KnightDungeonPage");
            Assert.Equal(2, Zones(shown));
            shown = run.Do("click dungeonObj(Clone)", "click goButton", "run 5", "call StageMode.ComicClicked", "run 6", "show");
            Assert.Contains("TurnBanner [UILabel \"Player turn\"]", shown);
            // No MessageBox appears: the second entry is not refused because of the first,
            // abandoned try.
            Assert.DoesNotContain("MessageBox", shown);
            // The second try's stage cache costs 0, AP stays "30", and DP shows two tries spent: 3
            // − 2 = 1.
            Assert.Equal("{\"areaID\":3,\"stageID\":1,\"difficulty\":0,\"cost\":0,\"gold\":0,\"exp\":0,\"confirmed\":true,\"chest\":[]}", run.Holds("users.0.stageCache"));
            Assert.Equal("\"30\"", run.Holds("users.0.AP"));
            Assert.Equal("1", run.Holds("users.0.DP"));
        }
    }

    [Fact]
    public void ManagingAMemberFollowsTheGuildJobOnTheClientAndTheServer()
    {
        using (Run run = new Run())
        {
            Seat(run, "member");
            Tab(run, "groupTab");
            // A member's click on Kay's card opens no manage dialog.
            Assert.DoesNotContain("manageMsg", run.Do("click memberCardPrefab(Clone)004", "show KnightsGroupPage"));
        }
        using (Run run = new Run())
        {
            // A vice-leader may kick and demote, not promote nor hand the guild over; and only those of a lower job.
            Seat(run, "vice-president");
            Tab(run, "groupTab");
            string shown = run.Do("click memberCardPrefab(Clone)004", "show manageMsg");
            // On Kay, a member, promotion and handover are disabled while the kick is enabled.
            Assert.Contains("YesButton [UIEventListener, Collider, UIButton disabled]\n    Label [UILabel \"Make vice-leader\"]", shown);
            Assert.Contains("NoButton [UIEventListener, Collider, UIButton]", shown);
            Assert.Contains("OKButton [UIEventListener, Collider, UIButton disabled]", shown);
            // Card 001 is Lancelot, the leader, above the vice-leader. The kick is sent and
            // refused by the server, and his guildID (users index 1) is kept.
            shown = run.Do("click memberCardPrefab(Clone)001", "click manageMsg/NoButton", "run 1", "show MessageBox");
            Assert.Contains("messageLabel [UILabel \"Your guild job may not change that.\"]", shown);
            Assert.Equal("\"G0001\"", run.Holds("users.1.guildID"));
        }
    }

    [Fact]
    public void AcceptingNeedsRoomInTheGuildAndApplicantsWithoutOne()
    {
        using (Run run = new Run())
        {
            Seat(run, "president");
            Requests(run);
            run.Server.State["guilds"][0]["memberAmount"] = 19;
            Tab(run, "groupTab");
            // Two chosen for one free place.
            string shown = run.Do("click applyListTab", "run 1", "click applyCardPrefab(Clone)001/checkBox", "click applyCardPrefab(Clone)002/checkBox",
                "click agreeButton", "show MessageBox");
            Assert.Contains("messageLabel [UILabel \"The guild has no room for so many.\"]", shown);
            // Accepting two at once with one place free is stopped on the page, so
            // ReplyRequestJoinGuild is never called.
            Assert.Equal(0, run.Calls("ReplyRequestJoinGuild"));
            // Gareth has joined another guild meanwhile: his request goes.
            run.Server.State["users"][7]["guildID"] = "G0003";
            // Clicking card 002's box again unchecks it, leaving Gareth's card 001 as the only one
            // chosen. The server refuses him, drops his request (U0008), and the member count
            // stays 19.
            shown = run.Do("click okButton", "click applyCardPrefab(Clone)002/checkBox", "click agreeButton", "run 1", "show");
            Assert.Contains("messageLabel [UILabel \"That player has joined a guild already.\"]", shown);
            Assert.DoesNotContain("applyCardPrefab(Clone)001", shown);
            Assert.DoesNotContain("U0008", run.Holds("guildRequests"));
            Assert.Equal("19", run.Holds("guilds.0.memberAmount"));
        }
    }
}
