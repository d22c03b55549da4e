/*
 * Screen tests drive the package list, daily reward, quest and dialog popups the way a player
 * would, then check what is shown and what was stored. Each test begins with Game.Start(), changes
 * data through DataContainer and PriveLio.Wallet, and fires UI handlers by name through Scene.Send
 * or SendMessage. The helpers read the live scene: Widgets collects every PackageWidgetHandler
 * under the current scene, Packs filters them by page, and Tap clicks one by pack name. Several
 * tests set the cached root to null before a final read, so their last checks are made after the
 * data is obtained again.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class ScreenTests
{
    static int Coins()
    {
        return PriveLio.Wallet.GetItemCount("blockcoin");
    }

    static PackageWidgetHandler[] Widgets()
    {
        return Scene.CurrentScene().transform.GetComponentsInChildren<PackageWidgetHandler>();
    }

    static string Packs(string page)
    {
        // Widgets are kept in child order and grouped by their parent object's name, so a page
        // with no packs joins to an empty string and can be compared with string.Empty.
        return string.Join(",", Widgets().Where(widget => widget.transform.parent.name == page).Select(widget => widget.data.name));
    }

    static void Tap(string pack)
    {
        // First throws if no widget carries that pack name. SendMessage calls OnClick on every
        // component of the widget's GameObject, just as a real tap would.
        Widgets().First(widget => widget.data.name == pack).gameObject.SendMessage("OnClick");
    }

    static void AssertPage(PackageSceneHandler scene, int page)
    {
        Assert.Equal(page, scene.pageX.PageIndex);
        // Only two pages exist, so the right arrow shows only on page 0 and the left arrow only on
        // page 1.
        Assert.Equal(page == 0, scene.arrowRight.activeSelf);
        Assert.Equal(page == 1, scene.arrowLeft.activeSelf);
        Assert.All(scene.pageIcon, icon => Assert.True(icon.gameObject.activeSelf));
        // Comparing against a two-element array also requires exactly two page icons. For page 1
        // the expected sprites are indicator_off, indicator_on.
        Assert.Equal(new[] { page == 0 ? "indicator_on" : "indicator_off", page == 1 ? "indicator_on" : "indicator_off" }, scene.pageIcon.Select(icon => icon.spriteName));
    }

    [Theory]
    [InlineData(0, "basic1,basic2")]
    [InlineData(1, "basic1,basic2,basic3")]
    public void PackageListShowsEachModesPacks(int updateNumber, string basic)
    {
        Game.Start();
        // updateNumber selects which basic packs are listed: the row with 0 expects two, and the
        // row with 1 expects three.
        PlannerBuild.Instance.updateNumber = updateNumber;
        DataContainer.Data.packages[0].levels[0].record.isClear = true;
        DataContainer.Data.packages[5].levels[1].record.isClear = true;
        Scene.ChangeTo("PackageScene", false);
        PackageSceneHandler scene = Scene.CurrentScene().GetComponent<PackageSceneHandler>();
        Assert.Equal(basic, Packs("pageContents0"));
        Assert.Equal("iap1,iap2", Packs("pageContents1"));
        // One level is cleared in each of two packages, and the header shows 2 stars.
        Assert.Equal("2", scene.starCount.text);

        Scene.ChangeTo("PackageScene", true);
        Assert.Equal("rotate1", Packs("pageContents0"));
        Assert.Equal(string.Empty, Packs("pageContents1"));
        Assert.Equal("Rotate", scene.title1.text);
        // With a single page of packs, both arrows and all page icons are hidden.
        Assert.False(scene.arrowLeft.activeSelf || scene.arrowRight.activeSelf || scene.pageIcon.Any(icon => icon.gameObject.activeSelf));
    }

    [Fact]
    public void PackageListTurnsPagesAndKeepsThePage()
    {
        Game.Start();
        PackageSceneHandler scene = Scene.CurrentScene().GetComponent<PackageSceneHandler>();
        // Going left on the first page stays on page 0, so the arrows are checked at the lower
        // edge.
        Scene.Send("OnClickLeft");
        AssertPage(scene, 0);
        Scene.Send("OnClickRight");
        AssertPage(scene, 1);
        // Opening page 1 sets the unlock animation flag of packages[4].
        Assert.True(DataContainer.Data.packages[4].record.isUnlockAnimation);

        Scene.Send("OnEscape");
        Assert.Equal("IntroScene", Scene.Current.name);
        Scene.ChangeTo("PackageScene", false);
        // After going to the intro and back, the scene reopens on page 1 instead of resetting to
        // page 0.
        AssertPage(scene, 1);
        Scene.Send("OnClickLeft");
        AssertPage(scene, 0);
        Scene.Send("OnClick_Form_back");
        Assert.Equal("IntroScene", Scene.Current.name);
    }

    [Fact]
    public void TappingAPackPlaysItOrOffersItsUnlock()
    {
        Game.Start();
        // A pack that is free and open leaves the package scene unchanged and opens no popup.
        Tap("basic2");
        Assert.Equal("PackageScene", Scene.Current.name);
        Assert.Empty(Scene.Popups);

        Tap("iap1");
        Assert.Equal("IapUnLockPackagePopup", Scene.Popups.Single().name);
        PackageWidgetHandler[] before = Widgets();
        DataContainer.Data.packages[3].record.isLocked = false;
        Scene.ClosePopup("IapUnLockPackagePopup", true);
        Assert.Equal(before.Select(widget => widget.data.name), Widgets().Select(widget => widget.data.name));
        // After the popup closes with true, the list holds the same pack names in the same order,
        // but none of the old widget objects remain, so the list was rebuilt.
        Assert.Empty(before.Intersect(Widgets()));

        Tap("iap1");
        Assert.Equal("LevelScene", Scene.Current.name);
        // Once packages[3] is unlocked, tapping iap1 makes packages[3] the current package.
        Assert.Same(DataContainer.Data.packages[3], DataContainer.Data.currentPackage);
    }

    [Theory]
    [InlineData("OnClickLove", "RatePopup")]
    [InlineData("OnClickNotReally", "FeedbackPopup")]
    [InlineData("OnClickClose", null)]
    public void ReviewPromptOpensOnceAndLeadsOn(string answer, string next)
    {
        Game.Start();
        Director.isShowReviewPopup = true;
        Scene.ChangeTo("PackageScene", false);
        Assert.Equal("HavingFunPopup", Scene.Popups.Single().name);
        Scene.Send(answer);
        // SingleOrDefault yields null when the answer opens nothing, for example OnClickClose.
        Assert.Equal(next, Scene.Popups.Select(popup => popup.name).SingleOrDefault());

        DataContainer<Data.Root>.Data = null;
        Director.isShowReviewPopup = true;
        Scene.ChangeTo("PackageScene", false);
        // On re-entry the prompt is not shown again: isReviewed stays set and the popup list is
        // the same as after the answer.
        Assert.True(DataContainer.Data.userdata.record.isReviewed);
        Assert.Equal(next, Scene.Popups.Select(popup => popup.name).SingleOrDefault());
    }

    [Theory]
    [InlineData("OnClickBox1", 0, "OnClickOK", 1, GameType.TRIANGLE)]
    [InlineData("OnClickBox2", 1, "OnClickVideoAds", 2, GameType.HEXA)]
    [InlineData("OnClickBox3", 2, "OnEscape", 1, GameType.SQUARE)]
    public void DailyRewardPaysThePickedBoxOnce(string box, int index, string claim, int times, GameType type)
    {
        Game.Start();
        Scene.QueuePopup("DailyRewardPopup", type);
        DailyRewardPopupHandler popup = Game.Open<DailyRewardPopupHandler>();
        int amount = 0;
        // Twenty rolls give shuffled boxes many chances to pay a different amount than the box
        // picked.
        for (int roll = 0; roll < 20; roll++)
        {
            Scene.Send(box);
            // Substring(1) drops the leading 'x', so "x7" becomes 7 and the message must read "7
            // NEW COINS!".
            amount = int.Parse(popup.hintcounts[index].text.Substring(1));
            Assert.Equal(amount + " NEW COINS!", popup.message2.text);
            // Ordinal order puts "x10" before "x5" because '1' sorts before '5'. Whatever the
            // shuffle, the three boxes always hold 10, 5 and 7.
            Assert.Equal(new[] { "x10", "x5", "x7" }, popup.hintcounts.Select(hint => hint.text).OrderBy(text => text, StringComparer.Ordinal));
            Assert.All(popup.hints, hint => Assert.True(hint.activeSelf));
        }

        Scene.Send(claim);
        Assert.Empty(Scene.Popups);
        // Only the last roll counts. The video-ads claim pays twice (times 2), while OK and back
        // pay once.
        Assert.Equal(amount * times, Coins());
        DataContainer<Data.Root>.Data = null;
        // Only the flag at the popup's game type is set. The picked box index plays no part in
        // which flag is set.
        Assert.Equal(Enumerable.Range(0, 3).Select(item => item == (int)type), DataContainer<Data.Root>.Data.dailypuzzledata.record.dailyRecived);
    }

    [Fact]
    public void DailyRewardBackBeforePickingPaysNothing()
    {
        Game.Start();
        Scene.QueuePopup("DailyRewardPopup", GameType.HEXA);
        Scene.Send("OnEscape");
        Assert.Empty(Scene.Popups);
        Assert.Equal(0, Coins());
        // Backing out before any pick sets no daily flag.
        Assert.DoesNotContain(true, DataContainer<Data.Root>.Data.dailypuzzledata.record.dailyRecived);
    }

    [Theory]
    [InlineData(false, new[] { 0 }, "Completed the \"First Steps\" Quest", "1 Coin")]
    [InlineData(false, new[] { 1 }, "Completed the \"Curious\" Quest", "3 Coins")]
    [InlineData(true, new[] { 4, 5 }, "Completed the 2 Quests", "25 Coins")]
    public void QuestRewardPaysOnceAndMarksTheQuests(bool all, int[] indices, string message1, string message3)
    {
        Game.Start();
        // The two starting coins show that the reward is added to the balance rather than
        // replacing it.
        PriveLio.Wallet.Gain("blockcoin", 2);
        Data.Quest[] quests = indices.Select(index => DataContainer.Data.quests[index]).ToArray();
        QuestCompleteWidgetHandler[] widgets = quests.Select(quest =>
        {
            QuestCompleteWidgetHandler widget = Widget.Create<QuestCompleteWidgetHandler>();
            widget.data = quest;
            return widget;
        }).ToArray();
        // One quest is passed as "self" with the quest itself. Several are passed as "all" with
        // their widgets, which gives the plural message.
        Scene.QueuePopup("QuestCompletePopup", all ? new object[] { "all", widgets } : new object[] { "self", quests[0] });
        QuestCompletePopupHandler popup = Game.Open<QuestCompletePopupHandler>();
        Assert.Equal(message1, popup.message1.text);
        Assert.Equal(message3, popup.message3.text);

        Scene.Send("OnClickOk");
        int total = 2 + quests.Sum(quest => quest.rewardCount);
        Assert.Empty(Scene.Popups);
        Assert.Equal(total, Coins());
        Assert.Equal(total.ToString(), popup.coinInfo.coinCount.text);
        DataContainer<Data.Root>.Data = null;
        // Every quest is scanned, so the test fails if any quest outside indices is marked as
        // received.
        Assert.Equal(indices, Enumerable.Range(0, DataContainer.Data.quests.Length).Where(index => DataContainer.Data.quests[index].record.isRecive));
    }

    [Theory]
    [InlineData(10, true, "btnDisableGoNow", "30 coins!", "OnClickClose", false)]
    [InlineData(4, true, "btnGoNow", "5 coins!", "OnClickGoNow", true)]
    [InlineData(11, true, "btnDisableGoNow", "15 coins!", "OnEscape", false)]
    [InlineData(11, false, "btnGoNow", "15 coins!", "OnClickGoNow", true)]
    [InlineData(2, true, "btnGoNow", "10 coins!", "OnClickGoNow", true)]
    [InlineData(0, true, "btnOk", "1 coin!", "OnClickClose", false)]
    public void QuestNotDoneOffersTheRightButton(int index, bool rotateLocked, string button, string coins, string answer, bool result)
    {
        Game.Start();
        Data.Quest quest = DataContainer.Data.quests[index];
        DataContainer.Data.userdata.record.isRotateLocked = rotateLocked;
        Scene.QueuePopup("QuestNonCompletePopup", DataContainer.Data.quests[0]);
        // A first popup is opened and dismissed before the one under test, so the second opening
        // must show its own quest, not the earlier one.
        Scene.Send("OnEscape");
        object received = null;
        Scene.QueuePopup("QuestNonCompletePopup", quest, value => received = value);
        QuestNonCompletePopupHandler popup = Game.Open<QuestNonCompletePopupHandler>();
        Assert.Equal(quest.title, popup.title.text);
        Assert.Equal(quest.desc + " and get " + coins, popup.description.text);
        // Exactly one of the three buttons is active. For example, quest 11 shows the disabled
        // button while rotation is locked and Go Now once it is unlocked.
        Assert.Equal(new[] { button }, new[] { popup.btnGoNow, popup.btnDisableGoNow, popup.btnOk }.Where(item => item.activeSelf).Select(item => item.name));

        Scene.Send(answer);
        Assert.Empty(Scene.Popups);
        // Only OnClickGoNow passes true to the callback. Closing or backing out passes false.
        Assert.Equal(result, received);
    }

    [Theory]
    [InlineData("ExitPopup", "OnClickClose", null)]
    [InlineData("PlayExitPopup", "OnClickOk", true)]
    [InlineData("PlayExitPopup", "OnClickClose", false)]
    [InlineData("PlayExitPopup", "OnEscape", false)]
    [InlineData("NoticePopup", "Close", null)]
    [InlineData("FeedbackPopup", "OnClickSend", null)]
    [InlineData("FeedbackPopup", "OnClickClose", null)]
    [InlineData("HavingFunPopup", "OnClickNotReally", RateType.NOTREALLY)]
    [InlineData("HavingFunPopup", "OnClickLove", RateType.LOVE)]
    [InlineData("HavingFunPopup", "OnClickClose", RateType.CLOSE)]
    [InlineData("HavingFunPopup", "OnEscape", RateType.CLOSE)]
    public void DialogClosesWithItsResult(string name, string answer, object result)
    {
        Game.Start();
        // The marker starts as "none", so a null result proves the callback ran with null rather
        // than never running.
        object received = "none";
        Scene.QueuePopup(name, null, value => received = value);
        Scene.Send(answer);
        Assert.Empty(Scene.Popups);
        Assert.Equal(result, received);
        // Only the send button of the feedback popup writes the mail log line.
        Assert.Equal(answer == "OnClickSend", Game.Logs.Contains("Log: Feedback mail opened"));
    }

    [Fact]
    public void ExitPopupOkQuits()
    {
        Game.Start();
        bool quit = false;
        Action onQuit = () => quit = true;
        Application.quitting += onQuit;
        Scene.QueuePopup("ExitPopup");
        Scene.Send("OnClickOk");
        // The handler is removed before asserting so that it does not stay on the static quitting
        // event if the assert fails.
        Application.quitting -= onQuit;
        Assert.True(quit);
    }
}
