/*
 * Each test starts a fresh Run, reaches the lobby, opens a shop page by URL and drives it with
 * typed commands, then checks the printed UI tree and the server's JSON through Holds. Tests that
 * change server state before ToLobby change what the game loads. Tests that change it after the
 * page is open change only what the server answers on the next call. Lobby, Open and Label are
 * shared helpers: Lobby gives a run already at the home page, Open adds the page's tutorial, and
 * Label builds the text a shown UILabel prints.
 */
using System;
using Xunit;

/// <summary>The shops, the gem shop's purchases, the gacha and the gift inbox; the price, cap and time-window rules.</summary>
public class ShopTests
{
    /// <summary>
    /// The caller owns the returned run and must dispose it, as every test does with using; tests
    /// that edit server state before the lobby loads call new Run and ToLobby themselves instead.
    /// </summary>
    static Run Lobby()
    {
        Run run = new Run();
        run.ToLobby();
        return run;
    }

    /// <summary>Opens the page of that URL, clicks through its tutorial, then runs the commands.</summary>
    static string Open(Run run, string url, params string[] then)
    {
        // The one-second run lets the page and any tutorial appear before ClickThrough looks for
        // the event player; only the output of the commands in then is returned.
        run.Do("call UIFrameManager.GoURL " + url, "run 1");
        run.ClickThrough();
        return run.Do(then);
    }

    /// <summary>
    /// For example Label("NameLabel", "Mithril") gives NameLabel [UILabel "Mithril"], which
    /// Assert.Contains finds as a substring of a shown tree.
    /// </summary>
    static string Label(string name, string text) { return name + " [UILabel \"" + text + "\"]"; }

    [Fact]
    public void ShopSellsForGoldAndGemsAndBuysNothingWithTooLittle()
    {
        using (Run run = Lobby())
        {
            string shop = Open(run, "/purchaseitempage/", "show");
            Assert.Contains(Label("NameLabel", "AP Potion"), shop);
            Assert.Contains(Label("NameLabel", "Mithril"), shop);
            Assert.Contains(Label("TotalPriceLabel", "300"), shop);
            Assert.Contains(Label("CurrencyLabel", "Gold"), shop);
            // The amount starts at 1, so up, up, down leaves 2, and 2 × 300 gold gives the total
            // of 600.
            string content = run.Do("call ShopContent.AmountUp", "call ShopContent.AmountUp", "call ShopContent.AmountDown", "show shopContent");
            Assert.Contains(Label("PurchaseLabel", "2"), content);
            Assert.Contains(Label("TotalPriceLabel", "600"), content);
            Assert.Contains(Label("messageLabel", "Buy for 600 Gold?"), run.Do("call ShopContent.CommitPurchse", "show MessageBox"));
            Assert.Contains(Label("messageLabel", "You bought AP Potion."), run.Do("click okButton", "run 3", "show MessageBox"));
            // The starting 5000 gold, less the 600 just spent.
            Assert.Equal("4400", run.Holds("users.0.gold"));
            Assert.Equal("5", run.Holds("users.0.items.0.num"));

            // Mithril for 20 gems: 50 gems pay for two at most; then one is too many.
            run.Do("click okButton", "call UIFrameManager.GoURL /purchaseitempage/item#3", "run 1");
            Assert.Contains(Label("PurchaseLabel", "2"), run.Do("call ShopContent.AmountUp", "call ShopContent.AmountUp", "show shopContent"));
            run.Do("call ShopContent.CommitPurchse", "click okButton", "run 3", "click okButton");
            Assert.Equal("10", run.Holds("users.0.gem"));
            // With 10 gems left, the commit of one more is refused; the gems and the two Mithril
            // bought (item id 3) stay as they were.
            Assert.Contains(Label("PurchaseLabel", "1"), run.Do("call ShopContent.AmountUp", "show shopContent"));
            Assert.Contains(Label("messageLabel", "Not enough gems."), run.Do("call ShopContent.CommitPurchse", "click okButton", "run 3", "show MessageBox"));
            Assert.Equal("10", run.Holds("users.0.gem"));
            Assert.Contains("{\"id\":3,\"num\":2}", run.Holds("users.0.items"));
        }
    }

    [Fact]
    public void SkillShopListsTheSkillsOfTheElementTabClicked()
    {
        using (Run run = Lobby())
        {
            // Slash has no element (the first tab), Heal is of light.
            string skills = run.Do("call UIFrameManager.GoURL /purchaseskillpage/", "run 1", "show PurchaseSkillPage/ActivityContent/TheGrid");
            // The first tab's grid holds skill_icon_0 but not skill_icon_2; clicking Elem_1 swaps
            // them.
            Assert.Contains("skill_icon_0", skills);
            Assert.DoesNotContain("skill_icon_2", skills);
            skills = run.Do("click Elem_1", "run 1", "show PurchaseSkillPage/ActivityContent/TheGrid");
            Assert.Contains("skill_icon_2", skills);
            Assert.DoesNotContain("skill_icon_0", skills);
        }
    }

    [Fact]
    public void GemPurchaseIsCheckedThenRefusedAsUnpaidAndTheGemsStay()
    {
        using (Run run = Lobby())
        {
            string page = Open(run, "/purchasegempage/", "show PurchaseGemPage");
            Assert.Contains(Label("TitleLabel", "60 gems"), page);
            // The leading space is part of the label's text as the page prints it.
            Assert.Contains(Label("FirstGemBonusLabel", " +60"), page);
            Assert.Contains(Label("PriceLabel", "JPY 120"), page);
            Assert.Contains(Label("TitleLabel", "Starter box"), page);
            // Typed at the start, billing's lever is out of reach.
            Assert.Contains("error: MemberAccessException: Biller.Paid is the stand-in's own", run.Do("set Biller.Paid True"));
            // Biller.Paid is left false here, so the pre-check reaches the server once, billing
            // logs UNPAID, the player sees the failure and the 50 gems are untouched.
            string shown = run.Do("call PurchaseGemCard.PurchaseGem", "run 2", "show MessageBox");
            // Calls counts the server log entries equal to the name, so this proves the pre-check
            // ran exactly once.
            Assert.Equal(1, run.Calls("PrePurchaseCheck"));
            Assert.Contains("[Billing] purchase gem_60: state UNPAID", run.Log);
            Assert.Contains(Label("titleLabel", "Purchase failed"), shown);
            Assert.Contains(Label("messageLabel", "The payment was not made."), shown);
            Assert.Equal("50", run.Holds("users.0.gem"));
        }
    }

    [Fact]
    public void GachaShowsOffersWithTheirSaleAndADrawPaysAndListsWhatItGave()
    {
        using (Run run = Lobby())
        {
            // This opens the page with GoURL directly instead of Open, so no tutorial is clicked
            // through.
            string page = run.Do("call UIFrameManager.GoURL /gachapage", "run 1", "show GachaContentPage");
            Assert.Contains(Label("PriceLabel", "500"), page);
            // The struck price 30 and the sale price 24 are separated by a literal backslash and
            // n, because "\\n" in a C# string is those two characters.
            Assert.Contains(Label("PriceLabel", "[i][s]30[/s][/i]\\n24"), page);
            Assert.Contains("SaleSprite [UISprite]", page);
            // The #2 suffix picks the second object of that name, here the gem-priced gacha card.
            string ask = run.Do("call GachaCard#2.BuyLottery", "show GachaMsg");
            Assert.Contains(Label("messageLabel", "Pay with Gems?\\n1 draw: [i][s]30[/s][/i]24\\n10 draws: [i][s]300[/s][/i]240\\n10 draws at once."), ask);
            string result = run.Do("click GachaMsg/oneButton", "run 3", "show GachaResultPage");
            // 50 gems less the sale price 24 leave 26.
            Assert.Equal("26", run.Holds("users.0.gem"));
            // One draw gives exactly one result card.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(result, "GachaResultCard\\(Clone\\)"));
            Assert.Contains(Label("NameLabel", "Archer"), result);
            Assert.Contains(Label("limitLabel", "+1"), result);
            // The drawn Archer (unit 2002) is recorded with limit 1.
            Assert.Contains("\"id\":2002,\"exp\":100,\"limit\":1", run.Holds("users.0.units"));

            // Ten draws for 5000 gold: ten cards, the gold spent.
            result = run.Do("call GachaResultPage.ClosePage", "call GachaCard.BuyLottery", "click GachaMsg/tenButton", "run 3", "show GachaResultPage");
            // The first card's price is 500 gold a draw, so ten draws take all 5000 gold.
            Assert.Equal("0", run.Holds("users.0.gold"));
            // The ten cards mix kinds, so the weapon, skill and item card types are each checked.
            Assert.Equal(10, System.Text.RegularExpressions.Regex.Matches(result, "GachaResultCard\\(Clone\\)").Count);
            Assert.Contains("weaponObj [WeaponsCard]", result);
            Assert.Contains("skillObj [StuffsCard]", result);
            Assert.Contains("itemObj [ItemCard]", result);
        }
    }

    [Fact]
    public void GiftInboxListsGiftsByTypeAndReceivingOneGivesIt()
    {
        using (Run run = Lobby())
        {
            string inbox = run.Do("call UIFrameManager.GoURL /giftpanel", "run 1", "show GiftPanel");
            Assert.Contains("G001 [GiftsCard", inbox);
            Assert.Contains("ItemPrefab [ItemCard]", inbox);
            Assert.Contains("UnitPrefab [UnitsCard]", inbox);
            Assert.Contains("WeaponPrefab [WeaponsCard]", inbox);
            Assert.Contains(Label("NameLabel", "Gems"), inbox);
            Assert.Contains(Label("CountLabel", "x20"), inbox);
            Assert.Contains(Label("SenderLabel", "Lancelot"), inbox);
            // Clicking G002 selects the gift, and ReceiveGift then claims that one.
            string after = run.Do("click G002", "call GiftPanel.ReceiveGift", "run 2", "show");
            Assert.Contains(Label("messageLabel", "Gems x20"), after);
            Assert.DoesNotContain("G002 [GiftsCard", after);
            // 50 gems plus the gift's 20.
            Assert.Equal("70", run.Holds("users.0.gem"));
            Assert.DoesNotContain("G002", run.Holds("users.0.gifts"));
        }
    }

    [Fact]
    public void ShopSaleLowersThePriceTheConfirmationAndTheCharge()
    {
        using (Run run = new Run())
        {
            // With value 900 the sale price is 300 × 900 / 1000 = 270; the value is read as
            // thousandths of the price.
            run.Server.State["news"]["activityData"][0]["type"] = "shopMul";
            run.Server.State["news"]["activityData"][0]["value"] = 900;
            run.ToLobby();
            string content = Open(run, "/purchaseitempage/", "call ShopContent.AmountUp", "show shopContent");
            Assert.Contains(Label("TotalPriceLabel", "[s]300[/s]\\n270"), content);
            Assert.Contains("SaleSprite [UISprite]", content);
            // Two at the sale price: 2 × 270 = 540.
            Assert.Contains(Label("messageLabel", "Buy for 540 Gold?"), run.Do("call ShopContent.CommitPurchse", "show MessageBox"));
            run.Do("click okButton", "run 3");
            // 5000 − 540 = 4460: the server charges the sale price too.
            Assert.Equal("4460", run.Holds("users.0.gold"));
        }
    }

    [Fact]
    public void GoodsPricedInItemsAskForTheirTotalAndChargeTheItem()
    {
        using (Run run = new Run())
        {
            // The AP Potion for 2 Iron Ore instead of 300 gold.
            run.Server.State["shop"][0]["priceType"] = 0;
            // Together with priceType 0 above, the AP Potion now costs 2 of item 2, Iron Ore,
            // instead of gold.
            run.Server.State["shop"][0]["priceID"] = 2;
            run.Server.State["shop"][0]["price"] = 2;
            run.ToLobby();
            Open(run, "/purchaseitempage/", "call ShopContent.AmountUp");
            // One AmountUp from 1 gives 2 potions, and 2 × 2 ore = 4.
            Assert.Contains(Label("messageLabel", "Buy for 4 Iron Ore?"), run.Do("call ShopContent.CommitPurchse", "show MessageBox"));
            run.Do("click okButton", "run 3");
            // Iron Ore sits at items index 1; its 10 less the 4 charged leave 6.
            Assert.Equal("6", run.Holds("users.0.items.1.num"));
        }
    }

    [Fact]
    public void GachaSaleNeverBringsTheCostBelowOne()
    {
        using (Run run = new Run())
        {
            // Value 10 makes 30 × 10 / 1000 = 0.3, which the price shows as 1, the floor the test
            // name gives.
            run.Server.State["news"]["activityData"][0]["value"] = 10;
            run.ToLobby();
            Assert.Contains(Label("PriceLabel", "[i][s]30[/s][/i]\\n1"), run.Do("call UIFrameManager.GoURL /gachapage", "run 1", "show GachaContentPage"));
            run.Do("call GachaCard#2.BuyLottery", "click GachaMsg/oneButton", "run 3");
            // The draw is charged that one gem: 50 − 1 = 49.
            Assert.Equal("49", run.Holds("users.0.gem"));
        }
    }

    [Fact]
    public void EventShopCapsTheAmountAtWhatIsLeftToBuyAndDarkensWhatIsSoldOut()
    {
        using (Run run = Lobby())
        {
            // The first zone card opens that zone's goods.
            Open(run, "/purchasetradeitempage/", "click ZoneCard(Clone)", "run 1");
            string content = run.Do("show shopContent");
            Assert.Contains(Label("CurrencyLabel", "Iron Ore"), content);
            Assert.Contains(Label("NumPossessedLabel", "x10"), content);
            // Ten ore pay for five at 2 each; three are left to buy.
            content = run.Do("call ShopContent.AmountUp", "call ShopContent.AmountUp", "call ShopContent.AmountUp", "call ShopContent.AmountUp", "show shopContent");
            Assert.Contains(Label("PurchaseLabel", "3"), content);
            // 3 × 2 ore = 6.
            Assert.Contains(Label("messageLabel", "Buy for 6 Iron Ore?"), run.Do("call ShopContent.CommitPurchse", "show MessageBox"));
            string goods = run.Do("click okButton", "run 3", "click okButton", "show PurchaseTradeItemPage/ActivityContent");
            // 10 − 6 = 4 Iron Ore left, and the 3 Mithril (item id 3) added.
            Assert.Equal("4", run.Holds("users.0.items.1.num"));
            Assert.Contains("{\"id\":3,\"num\":3}", run.Holds("users.0.items"));
            // Sold out: listed last, its count 0, darkened.
            int katana = goods.IndexOf(Label("NameLabel", "Katana")), mithril = goods.LastIndexOf(Label("NameLabel", "Mithril"));
            Assert.True(katana > 0 && mithril > katana);
            // Searching only from Mithril's label on keeps the count and darkening checks on its
            // own card.
            Assert.Contains(Label("NumLabel", "0"), goods.Substring(mithril));
            Assert.Contains("blackPic", goods.Substring(mithril));
        }
    }

    [Fact]
    public void UnitsAreSoldUpToTheirLastLimitBreak()
    {
        using (Run run = new Run())
        {
            // Unit index 2 (the Archer, 2002) starts at limit 4 with 1000 karma to spend.
            run.Server.State["users"][0]["karma"] = 1000;
            run.Server.State["users"][0]["units"][2]["limit"] = 4;
            run.ToLobby();
            // Three ups would ask for 4, but only two limit breaks remain from 4 to 6, so the
            // amount stops at 2.
            string content = Open(run, "/karmapurchasepage/", "call ShopContent.AmountUp", "call ShopContent.AmountUp", "call ShopContent.AmountUp", "show shopContent");
            Assert.Contains(Label("PurchaseLabel", "2"), content);
            run.Do("call ShopContent.CommitPurchse", "click okButton", "run 3", "click okButton");
            // 1000 − 800 = 200 karma for two, 100 each.
            Assert.Equal("800", run.Holds("users.0.karma"));
            Assert.Contains("\"id\":2002,\"exp\":100,\"limit\":6", run.Holds("users.0.units"));
            Assert.Contains(Label("PurchaseLabel", "1"), run.Do("call ShopContent.AmountUp", "show shopContent"));
            // At limit 6 another purchase of the unit is refused, and the karma stays 800.
            string refused = run.Do("call ShopContent.CommitPurchse", "click okButton", "run 3", "show MessageBox");
            Assert.Contains(Label("messageLabel", "This unit can break its limit no further."), refused);
            Assert.Equal("800", run.Holds("users.0.karma"));
        }
    }

    [Fact]
    public void EventShopZonesShowTheirTimeLeftAClosedOneStaysShutAndTheServerRefusesAfterTheEnd()
    {
        using (Run run = new Run())
        {
            // The end time is set so the first zone shows "2 days" left; the second zone's own end
            // time makes it show Closed.
            string end = DateTime.UtcNow.AddHours(9).AddDays(2).AddHours(1).ToString("yyyy-MM-dd HH:mm:ss");
            run.Server.State["activityShop"][0]["endTime"] = end;
            run.ToLobby();
            string zones = Open(run, "/purchasetradeitempage/", "show PurchaseTradeItemPage");
            Assert.Contains(Label("TimeLabel", "2 days"), zones);
            Assert.Contains(Label("TimeLabel", "Closed"), zones);
            // The closed zone (the second card) ignores the click.
            Assert.Contains("ActivityZone", run.Do("call PurchaseZoneCard#2.Click", "run 1", "show PurchaseTradeItemPage"));
            string goods = run.Do("click ZoneCard(Clone)", "run 1", "show PurchaseTradeItemPage/ActivityContent");
            Assert.Contains(Label("TimeLabel", "2 days"), goods);
            // The end time is moved into the past only after the goods are shown, so the page
            // still offers the purchase and only the server's check refuses it.
            run.Server.State["activityShop"][0]["endTime"] = "2020-02-01 00:00:00";
            string refused = run.Do("call ShopContent.CommitPurchse", "click okButton", "run 3", "show MessageBox");
            Assert.Contains(Label("messageLabel", "This sale is over."), refused);
            // The refused purchase leaves the 10 Iron Ore untouched.
            Assert.Equal("10", run.Holds("users.0.items.1.num"));
        }
    }

    [Fact]
    public void GemPurchaseRefusedByThePreCheckNeverReachesBilling()
    {
        using (Run run = new Run())
        {
            // gemBuyCounts starts as an empty JSON object, so when the page loads no product has
            // been bought.
            run.Server.State["users"][0]["gemBuyCounts"] = LitJson.JsonMapper.ToObject("{}");
            run.ToLobby();
            Open(run, "/purchasegempage/");
            // The count is set only after the page is open, so the third card still offers the box
            // and only the server's pre-check refuses it.
            run.Server.State["users"][0]["gemBuyCounts"]["giftbox_1"] = 1;
            string shown = run.Do("call PurchaseGemCard#3.PurchaseGem", "run 2", "show MessageBox");
            Assert.Contains(Label("messageLabel", "This product can't be bought now."), shown);
            // No [Billing] line in the log shows that the refusal stops the purchase before
            // billing is asked.
            Assert.DoesNotContain("[Billing]", run.Log);
        }
    }

    [Fact]
    public void GemPurchasePaidTellsThePlayerAndReportsTheFirstPurchase()
    {
        using (Run run = Lobby())
        {
            ((object)run.Server).GetType().Assembly.GetType("Biller").GetField("Paid", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, true);
            string shown = Open(run, "/purchasegempage/", "call PurchaseGemCard.PurchaseGem", "run 2", "show MessageBox");
            Assert.Contains(Label("messageLabel", "The gems are yours."), shown);
            // The paid first purchase of gem_60 is reported as a first-purchase event with its 120
            // JPY price.
            Assert.Contains("[Adjust] event adjust_first_gem_60 revenue 120 JPY", run.Log);
        }
    }

    [Fact]
    public void DrawsAreRefusedWhenShortOfTheCostOrPastTheDailyLimit()
    {
        using (Run run = Lobby())
        {
            run.Do("call UIFrameManager.GoURL /gachapage", "run 1");
            // Ten draws at 240 gems against 50 held are refused, and the gems stay at 50.
            string refused = run.Do("call GachaCard#2.BuyLottery", "click GachaMsg/tenButton", "run 3", "show MessageBox");
            Assert.Contains(Label("messageLabel", "Not enough gems."), refused);
            Assert.Equal("50", run.Holds("users.0.gem"));
            // The third gacha's dialog shows one draw left today and 10 held of the item it costs.
            string ask = run.Do("click okButton", "call GachaCard#3.BuyLottery", "show GachaMsg");
            Assert.Contains("Daily limit. 1 left today.", ask);
            Assert.Contains("held: 10", ask);
            run.Do("click GachaMsg/oneButton", "run 3", "call GachaResultPage.ClosePage");
            // One draw takes 5 Iron Ore, leaving 5 of the 10.
            Assert.Equal("5", run.Holds("users.0.items.1.num"));
            // The daily draw is used up, so a second one is refused and the ore stays at 5.
            refused = run.Do("call GachaCard#3.BuyLottery", "click GachaMsg/oneButton", "run 3", "show MessageBox");
            Assert.Contains(Label("messageLabel", "No draws of this gacha left today."), refused);
            Assert.Equal("5", run.Holds("users.0.items.1.num"));
        }
    }

    [Fact]
    public void ADrawnUnitPastItsLastLimitBreakGoesToTheGiftBox()
    {
        using (Run run = new Run())
        {
            // Unit index 2, the Archer 2002, starts at limit 6, past which the karma test shows no
            // further break is allowed.
            run.Server.State["users"][0]["units"][2]["limit"] = 6;
            run.ToLobby();
            string result = run.Do("call UIFrameManager.GoURL /gachapage", "run 1", "call GachaCard#2.BuyLottery", "click GachaMsg/oneButton", "run 3", "show GachaResultPage");
            Assert.Contains(Label("msgLabel", "Sent to the gift box."), result);
            // The extra Archer is stored as a unit gift of amount 1 instead of raising the unit's
            // limit.
            Assert.Contains("\"gift\":{\"type\":\"unit\",\"value\":2002,\"amount\":1}", run.Holds("users.0.gifts"));
            string inbox = run.Do("call GachaResultPage.ClosePage", "call UIFrameManager.GoURL /giftpanel", "run 1", "show GiftPanel");
            Assert.Contains(Label("InfoLabel", "Past its last limit break, it came here."), inbox);
        }
    }
}
