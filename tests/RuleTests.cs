/*
 * Runs QuestReporter's quest rules, OverlayQue's notice queue, ServerPrice and a few tk2d helpers
 * against a game prepared by Game.Start. Every test that touches DataContainer calls Game.Start
 * first, so it gets fresh data and screens. Quest reports are checked three ways: through the
 * isClear flags, through the QuestNoticeOverlay notices shown frame by frame, and through saved
 * progress. Saved progress is checked after DataContainer<Data.Root>.Data is set to null so the
 * data load again. Quest numbers are positions in the shipped quest list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class RuleTests
{
    static int[] Cleared()
    {
        // Returns the positions of cleared quests in ascending order.
        return Enumerable.Range(0, DataContainer.Data.quests.Length).Where(index => DataContainer.Data.quests[index].record.isClear).ToArray();
    }

    /// <summary>
    /// Runs frames and expects exactly one QuestNoticeOverlay each frame, with param { "Quest",
    /// quest position }. Each notice is closed before the next frame. The cap of 20 ends the loop
    /// if notices keep coming.
    /// </summary>
    static int[] Notices()
    {
        List<int> shown = new List<int>();
        for (EngineLoop.RunFrame(); Scene.Overlays.Count > 0 && shown.Count < 20; EngineLoop.RunFrame())
        {
            Scene.Screen overlay = Assert.Single(Scene.Overlays);
            Assert.Equal("QuestNoticeOverlay", overlay.name);
            object[] param = (object[])overlay.param;
            Assert.Equal("Quest", param[0]);
            shown.Add((int)param[1]);
            OverlayQue.CloseOverlay(overlay.name);
        }
        return shown.ToArray();
    }

    static void Report(string report)
    {
        // Calls a public static, parameterless QuestReporter method by name.
        typeof(QuestReporter).GetMethod(report).Invoke(null, null);
    }

    [Theory]
    [InlineData("Tutorial", 0)]
    [InlineData("TouchQuest", 1)]
    [InlineData("PurchaseCoin", 2)]
    [InlineData("PurchaseaAdfree", 3)]
    [InlineData("Clear", 4)]
    [InlineData("PackageClear", 5)]
    [InlineData("Move", 6)]
    [InlineData("Crown", 8)]
    public void ReportClearsSavesAndNoticesItsQuest(string report, int index)
    {
        Game.Start();
        // The current level is index 2 of the first package. The Clear test maps this to quest 4.
        DataContainer.Data.currentPackage = DataContainer.Data.packages[0];
        DataContainer.Data.currentLevel = DataContainer.Data.packages[0].levels[2];
        DataContainer.Data.userdata.record.allMoveCount = 50;
        DataContainer.Data.packages[0].record.isClear = true;
        // Quests 10 and 11 are cleared in memory only. The reload below shows they were never
        // saved.
        DataContainer.Data.quests[10].record.isClear = true;
        DataContainer.Data.quests[11].record.isClear = true;
        int raised = 0;
        QuestReporter.onChangeQuest = () => raised++;
        Report(report);
        QuestReporter.onChangeQuest = null;
        // The callback fires twice, once for the reported quest and once for quest 9. Quest 9's
        // target of 3 is shown in the success-rate test.
        Assert.Equal(2, raised);
        Assert.Equal(new[] { index, 9 }, Notices());
        DataContainer<Data.Root>.Data = null;
        // After the reload only the two reported quests remain, proving those two were saved.
        Assert.Equal(new[] { index, 9 }, Cleared());
    }

    [Fact]
    public void TutorialClearsOnlyTheFirstTutorialQuest()
    {
        Game.Start();
        // Quest 1 is given the same method, yet it stays uncleared. Repeating the report adds
        // nothing.
        DataContainer.Data.quests[1].successmethod = "tutorial";
        QuestReporter.Tutorial();
        QuestReporter.Tutorial();
        Assert.Equal(new[] { 0 }, Cleared());
        Assert.Equal(new[] { 0 }, Notices());
    }

    [Theory]
    [InlineData("Move", 6, 7)]
    [InlineData("Crown", 8, 11)]
    public void OneReportClearsEveryReachedTarget(string report, int first, int second)
    {
        Game.Start();
        DataContainer.Data.userdata.record.allMoveCount = 120;
        DataContainer.Data.packages[0].record.isClear = true;
        DataContainer.Data.packages[1].record.isClear = true;
        DataContainer.Data.quests[10].successmethod = "crown";
        DataContainer.Data.quests[10].cleartarget = "3";
        DataContainer.Data.quests[11].successmethod = "crown";
        // The two cleared packages meet quest 11's target of 2 but not quest 10's target of 3.
        DataContainer.Data.quests[11].cleartarget = "2";
        Report(report);
        Assert.Equal(new[] { first, second }, Cleared());
        Assert.Equal(new[] { first, second }, Notices());
    }

    [Theory]
    [InlineData(0, 2, 4)]
    [InlineData(0, 3, 10)]
    [InlineData(1, 0, 11)]
    [InlineData(0, 4, -1)]
    public void ClearMatchesThePackageAndTheOneBasedLevel(int package, int level, int index)
    {
        Game.Start();
        DataContainer.Data.quests[10].successmethod = "clear";
        // The target names a package and a one-based level. Level index 3 of "basic1" is level 4,
        // so it clears quest 10, while index 4 clears nothing.
        DataContainer.Data.quests[10].cleartarget = "basic1,4";
        DataContainer.Data.quests[11].successmethod = "clear";
        DataContainer.Data.quests[11].cleartarget = "basic2,1";
        DataContainer.Data.currentPackage = DataContainer.Data.packages[package];
        DataContainer.Data.currentLevel = DataContainer.Data.packages[package].levels[level];
        QuestReporter.Clear();
        Assert.Equal(index < 0 ? new int[0] : new[] { index }, Cleared());
    }

    [Fact]
    public void QuestsAboveTheBuildsUpdateNumberAreNeverReported()
    {
        Game.Start();
        DataContainer.Data.userdata.record.allMoveCount = 500;
        // With updateNumber 0, quests 9 and 12 are held back even at 500 moves.
        QuestReporter.Move();
        Assert.Equal(new[] { 6, 7 }, Cleared());
        PlannerBuild.Instance.updateNumber = 1;
        QuestReporter.Move();
        // Raising updateNumber to 1 lets the next report clear them too.
        Assert.Equal(new[] { 6, 7, 9, 12 }, Cleared());
    }

    [Theory]
    [InlineData(0, "0/1")]
    [InlineData(5, "1/5")]
    [InlineData(6, "20/50")]
    [InlineData(8, "0/1")]
    [InlineData(9, "1/3")]
    public void SuccessRateShowsProgressThenTheTargetOnceCleared(int index, string progress)
    {
        Game.Start();
        DataContainer.Data.userdata.record.allMoveCount = 20;
        DataContainer.Data.packages[0].levels[0].record.isClear = true;
        DataContainer.Data.quests[1].record.isClear = true;
        Data.Quest quest = DataContainer.Data.quests[index];
        // Before clearing, the text is progress/target. Examples: 20 of 50 moves shows "20/50",
        // and one cleared level shows "1/5".
        Assert.Equal(progress, QuestReporter.QuestSuccessRate(quest));
        quest.record.isClear = true;
        string target = progress.Split('/')[1];
        // Once cleared, the numerator shows the target: "1/5" becomes "5/5".
        Assert.Equal(target + "/" + target, QuestReporter.QuestSuccessRate(quest));
    }

    [Fact]
    public void MigrationClearsReachedQuestsWithoutANotice()
    {
        Game.Start();
        DataContainer.Data.userdata.record.allMoveCount = 120;
        DataContainer.Data.packages[1].record.isClear = true;
        foreach (Data.Level level in DataContainer.Data.packages[0].levels)
        {
            level.record.isClear = true;
        }
        int raised = 0;
        QuestReporter.onChangeQuest = () => raised++;
        foreach (Data.Quest quest in DataContainer.Data.quests)
        {
            QuestReporter.QuestMigration(quest);
        }
        QuestReporter.onChangeQuest = null;
        // Migration clears quests 5–9 silently, without onChangeQuest and without a notice, yet it
        // saves them.
        Assert.Equal(0, raised);
        Assert.Empty(Notices());
        DataContainer<Data.Root>.Data = null;
        Assert.Equal(new[] { 5, 6, 7, 8, 9 }, Cleared());
    }

    [Fact]
    public void NoticesShowOneAtATimeUntilClosed()
    {
        Game.Start();
        List<string> actions = new List<string>();
        Action<bool, string> listener = (open, name) => actions.Add(open + " " + name);
        OverlayQue.onOverlayAction += listener;
        QuestReporter.Tutorial();
        QuestReporter.TouchQuest();
        EngineLoop.RunFrame();
        // After both reports and two frames, only the first notice is on screen.
        EngineLoop.RunFrame();
        Assert.Equal(new object[] { "Quest", 0 }, (object[])Assert.Single(Scene.Overlays).param);
        OverlayQue.CloseOverlay("QuestNoticeOverlay");
        Assert.Empty(Scene.Overlays);
        // The second notice appears only after the first is closed and another frame runs.
        EngineLoop.RunFrame();
        Assert.Equal(new object[] { "Quest", 1 }, (object[])Assert.Single(Scene.Overlays).param);
        OverlayQue.onOverlayAction -= listener;
        Assert.Equal(new[] { "True QuestNoticeOverlay", "False QuestNoticeOverlay", "True QuestNoticeOverlay" }, actions);
    }

    [Theory]
    [InlineData(false, 1)]
    [InlineData(true, 0)]
    public void UnavailableHoldsTheQueueUntilAvailableOrReset(bool reset, int shown)
    {
        Game.Start();
        QuestReporter.Tutorial();
        OverlayQue.available = false;
        EngineLoop.RunFrame();
        Assert.Empty(Scene.Overlays);
        if (reset)
        {
            // ResetOverlays drops the held notice, so nothing shows once the queue is available
            // again.
            OverlayQue.ResetOverlays();
        }
        OverlayQue.available = true;
        EngineLoop.RunFrame();
        Assert.Equal(shown, Scene.Overlays.Count);
    }

    [Fact]
    public void PriceIsTheCatalogsUntilTheStoreGivesOne()
    {
        Game.Start();
        PriveLio.Context.ShopItem item = PriveLio.Context.UncleBill.GetShopItemByID("adfree");
        Assert.Equal("$2.99", ServerPrice.GetItemPrice("adfree"));
        // The store's price replaces the catalog's "$2.99". The item is shared, so finally clears
        // it again.
        item.serverPrice = "2,99 €";
        try
        {
            Assert.Equal("2,99 €", ServerPrice.GetItemPrice("adfree"));
        }
        finally
        {
            item.serverPrice = string.Empty;
        }
    }

    [Theory]
    [InlineData(20, 0.5f)]
    [InlineData(4, 1f)]
    public void TextLongerThanTheCountShrinks(int length, float scale)
    {
        tk2dTextMesh text = new GameObject("text").AddComponent<tk2dTextMesh>();
        text.transform.localScale = Vector3.one * 0.3f;
        text.text = new string('a', length);
        // With a limit of 10, a 20-letter text gets scale 10 / 20 = 0.5. A 4-letter text gets 1.
        // The starting scale of 0.3 is replaced, not multiplied.
        text.SetTextScale(10);
        Assert.Equal(Vector3.one * scale, text.transform.localScale);
        UnityEngine.Object.Destroy(text.gameObject);
    }

    static T Child<T>(GameObject parent) where T : Component
    {
        GameObject child = new GameObject(typeof(T).Name);
        child.transform.parent = parent.transform;
        return child.AddComponent<T>();
    }

    [Fact]
    public void PressTintsEveryChildAndReleaseRestoresEach()
    {
        Game.Start();
        Color down = new Color(0.5f, 0.5f, 0.5f);
        GameObject button = new GameObject("button");
        button.AddComponent<tk2dUIChildColorUpDown>().downColor = down;
        tk2dSprite sprite = Child<tk2dSprite>(button);
        tk2dSprite hidden = Child<tk2dSprite>(button);
        tk2dTextMesh text = Child<tk2dTextMesh>(button);
        TextMesh mesh = Child<TextMesh>(button);
        Material material = mesh.GetComponent<Renderer>().material;
        // The inactive child still has to be tinted and restored.
        hidden.gameObject.SetActive(false);
        Color[] own = { new Color(1f, 0f, 0f), new Color(0f, 0f, 1f), new Color(0f, 1f, 0f), new Color(1f, 1f, 0f) };
        sprite.color = own[0];
        hidden.color = own[1];
        text.color = own[2];
        mesh.color = own[0];
        // For TextMesh, the material's color is the one tinted and restored, not mesh.color.
        material.color = own[3];
        EngineLoop.RunFrame();
        // The test never adds a tk2dUIItem itself. After the frame, the button is expected to have
        // one.
        button.GetComponent<tk2dUIItem>().Press();
        Assert.Equal(Enumerable.Repeat(down, 4), new[] { sprite.color, hidden.color, text.color, material.color });
        button.GetComponent<tk2dUIItem>().Release();
        Assert.Equal(own, new[] { sprite.color, hidden.color, text.color, material.color });
        UnityEngine.Object.Destroy(button);
    }

    [Fact]
    public void HintBoxesPulseWithTime()
    {
        Game.Start();
        BoxRootWidgetHandler root = Widget.Create<BoxRootWidgetHandler>();
        root.boxWidgets.Add(Widget.Create<BoxWidgetHandler>());
        root.boxWidgets.Add(Widget.Create<BoxWidgetHandler>());
        root.boxWidgets[0].GetComponent<tk2dSprite>().color = new Color(1f, 0f, 0f);
        root.gameObject.AddComponent<HintAnimation>();
        for (int frame = 0; frame < 30; frame++)
        {
            // The expected alpha comes from Time.time read just before the frame. It repeats every
            // second and stays between 0 and 0.5.
            float alpha = Mathf.Abs(Mathf.Sin(Time.time * Mathf.PI)) / 2;
            EngineLoop.RunFrame();
            Assert.All(root.boxWidgets, box => Assert.Equal(alpha, box.GetComponent<tk2dSprite>().color.a, 5));
        }
        // Only alpha changes; the red of the first box is kept.
        Assert.Equal(new Color(1f, 0f, 0f, root.boxWidgets[0].GetComponent<tk2dSprite>().color.a), root.boxWidgets[0].GetComponent<tk2dSprite>().color);
        UnityEngine.Object.Destroy(root.gameObject);
    }
}
