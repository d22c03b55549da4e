/*
 * Sync tests cover sign-in and cloud save and load through FacebookSync, the data-sync popups and
 * PlaytomicLeaderboard. xUnit builds a new instance for each test, so the constructor and Dispose
 * wrap every test: the constructor starts the game and appends a new GUID to the appID, and
 * Dispose restores the appID and network reachability. Progress is compared as compact strings:
 * Quest and Package turn record flags into '1'/'0' digits, and each package also gets one letter
 * per level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using PriveLio;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class SyncTests : IDisposable
{
    /// <summary>
    /// The appID as it was before this test, read when the instance is created and restored in
    /// Dispose.
    /// </summary>
    readonly string appID = PriveLio.Context.BMPlatform.appID;

    public SyncTests()
    {
        Game.Start();
        // The "N" format gives 32 hex digits with no hyphens, so each test gets its own appID.
        PriveLio.Context.BMPlatform.appID = appID + "_" + Guid.NewGuid().ToString("N");
    }

    public void Dispose()
    {
        PriveLio.Context.BMPlatform.appID = appID;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    static Data.Root Root
    {
        get { return DataContainer<Data.Root>.Data; }
    }

    static bool? LogIn()
    {
        bool? answer = null;
        FacebookSync.LogIn(result => answer = result);
        // The result is read as soon as LogIn returns, so null means the callback had not run yet.
        return answer;
    }

    static string Flags(params bool[] values)
    {
        return string.Concat(values.Select(value => value ? "1" : "0"));
    }

    static string Quest(Data.Quest quest)
    {
        // The digit order is clear, received, clear animation, new. For example, a clear quest
        // whose animation has played gives "1010".
        return Flags(quest.record.isClear, quest.record.isRecive, quest.record.isClearAnimation, quest.record.isNew);
    }

    static string Package(Data.Package package)
    {
        Data.Package.Record record = package.record;
        return Flags(record.isClear, record.isLocked, record.isAchieveRegist, record.isNewUnlock, record.isClearAnimation, record.isUnlockAnimation, record.isNew)
            + " " + string.Concat(package.levels.Select(level => level.record.locked ? "L" : level.record.isClear ? "C" : "O"));
    }

    [Fact]
    public void SignInKeepsTheUserUntilSignOut()
    {
        Assert.True(LogIn());
        Assert.True(FacebookSync.IsLogin());
        Assert.NotEmpty(AccessToken.CurrentAccessToken.UserId);
        Assert.Equal(AccessToken.CurrentAccessToken.UserId, PlayerPrefs.GetString("DATASYNC_FB_USERID"));

        Application.internetReachability = NetworkReachability.NotReachable;
        // Without a network, a new login fails and IsLogin reports false, but the stored user
        // comes back once the network returns.
        Assert.False(LogIn());
        Assert.False(FacebookSync.IsLogin());
        Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        Assert.True(FacebookSync.IsLogin());

        Scene.QueuePopup("DataSyncSaveLoadPopup");
        Scene.Send("OnClickFacebookLogOut");
        Assert.False(FacebookSync.IsLogin());
        Assert.False(FB.IsLoggedIn);
        Assert.False(PlayerPrefs.HasKey("DATASYNC_FB_USERID"));
        // Logging out also clears the stored user id and goes back to the settings popup.
        Assert.Equal("SettingPopup", Scene.Popups[0].name);
    }

    [Fact]
    public void SaveThenLoadThroughThePopupsBringsProgressBack()
    {
        LogIn();
        Root.quests[0].record.isClear = true;
        Root.quests[0].record.isClearAnimation = true;
        Root.quests[2].record.isNew = true;
        Wallet.Gain("adfree", 1);
        Wallet.Gain("blockcoin", 5);
        Root.packages[0].record.isClear = true;
        Root.packages[0].record.isClearAnimation = true;
        Root.packages[0].record.isNew = true;
        foreach (Data.Level level in Root.packages[0].levels)
        {
            level.record.locked = false;
            level.record.isClear = true;
        }
        Root.packages[1].levels[0].record.isClear = true;
        Root.packages[1].levels[1].record.isClear = true;
        string saved = Package(Root.packages[0]);

        Scene.QueuePopup("DataSyncSaveLoadPopup");
        Scene.Send("OnClickSave");
        Assert.Equal(SyncType.SAVE, ((object[])Scene.Popups[0].param)[0]);
        DataSyncSaveLoad2PopupHandler save = Game.Open<DataSyncSaveLoad2PopupHandler>();
        // The dashes show that this fresh appID has no cloud copy yet.
        Assert.Equal("- - - - - -", save.cloudTime.text);
        Assert.EndsWith("\nStar 007", save.deviceTime.text);
        Scene.Send("OnClickSave");
        Assert.Equal("DataSyncResultPopup", Scene.Popups[0].name);
        Assert.Equal(SYNC_MESSAGE.SAVESUCCESS, Scene.Popups[0].param);
        Scene.ClosePopup("DataSyncResultPopup");

        string user = PlayerPrefs.GetString("DATASYNC_FB_USERID");
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetString("DATASYNC_FB_USERID", user);
        // Local progress is wiped, except for the user id needed to reach the same cloud save.
        Wallet.inventory.Clear();
        DataContainer<Data.Root>.Data = null;
        Root.quests[3].record.isClear = true;
        // Quest 3 is cleared only on the device after the save, to show what loading does to local
        // progress.
        Root.quests[3].SaveContext();

        Scene.QueuePopup("DataSyncSaveLoadPopup");
        Scene.Send("OnClickLoad");
        Assert.Equal(SyncType.LOAD, ((object[])Scene.Popups[0].param)[0]);
        DataSyncSaveLoad2PopupHandler load = Game.Open<DataSyncSaveLoad2PopupHandler>();
        Assert.Matches(@"^\d{4}\.\d\d\.\d\d\n\d\d:\d\d\nStar 007$", load.cloudTime.text);
        Assert.EndsWith("\nStar 000", load.deviceTime.text);
        Scene.Send("OnClickSave");
        // In load mode the confirm button first asks for permission, and the permission popup then
        // performs the load.
        Assert.Equal("DataSyncPermissionPopup", Scene.Popups[0].name);
        Scene.Send("OnClickLoad");
        Assert.Equal("DataSyncResultPopup", Scene.Popups[0].name);
        Assert.Equal(SYNC_MESSAGE.LOADSUCCESS, Scene.Popups[0].param);

        DataContainer<Data.Root>.Data = null;
        // Saved quest flags come back, and quest 3's local clear is still set after the load.
        Assert.Equal(new[] { "1010", "0000", "0001", "1000" }, Root.quests.Take(4).Select(Quest));
        Assert.Equal(1, Wallet.GetItemCount("adfree"));
        // The ad-free item is restored but coins are not.
        Assert.Equal(0, Wallet.GetItemCount("blockcoin"));
        Assert.Equal(saved, Package(Root.packages[0]));
        Assert.EndsWith(" CCOL", Package(Root.packages[1]));
        Assert.Equal(7, Root.StarCount());
    }

    [Fact]
    public void LoadWithoutScoresListsThemFromTheServer()
    {
        LogIn();
        Root.quests[1].record.isClear = true;
        FacebookSync.Save();
        Root.quests[1].record.isClear = false;
        SYNC_MESSAGE? result = null;
        FacebookSync.Load(message => result = message);
        Assert.Equal(SYNC_MESSAGE.LOADSUCCESS, result);
        Assert.True(Root.quests[1].record.isClear);
    }

    [Fact]
    public void LoadDecodesTheBitStrings()
    {
        Root.quests[4].record.isClear = true;
        // Quests 4 and 5 are stored locally before decoding, so the expected strings show how
        // loaded values combine with existing ones.
        Root.quests[4].SaveContext();
        Root.quests[5].record.isClear = true;
        Root.quests[5].record.isRecive = true;
        Root.quests[5].SaveContext();
        Wallet.Gain("adfree", 1);
        PlayerScore score = new PlayerScore();
        score.fields.Add("questData", "8,14,1,2,2,8,9");
        score.fields.Add("purchaseItem", "adfree,package_iap1,");
        score.fields.Add("packageData", "basic2_96_2,gone_1_0,iap1_1_0,basic1_127_6");
        List<PlayerScore> scores = new List<PlayerScore> { score };

        PlaytomicLeaderboard leaderboard = SingletonMonoBehaviour<PlaytomicLeaderboard>.Instance;
        leaderboard.LoadQuestData(scores);
        leaderboard.LoadPurchasedInfo(scores);
        leaderboard.LoadPackageData(scores);
        // The three decoders run first, and the root is then obtained again before checking the
        // quest, wallet and package results.
        DataContainer<Data.Root>.Data = null;

        Assert.Equal(new[] { "1000", "1110", "0001", "0010", "1000", "1100", "1001", "0000" }, Root.quests.Take(8).Select(Quest));
        Assert.Equal(1, Wallet.GetItemCount("adfree"));
        Assert.Equal(1, Wallet.GetItemCount("package_iap1"));
        // Exactly two items remain, so the trailing comma adds no item, and the ad-free item
        // already owned stays at a count of 1.
        Assert.Equal(2, Wallet.inventory.Count);
        Assert.Equal("1111111 CCCCC", Package(Root.packages[0]));
        Assert.Equal("1100000 CCOL", Package(Root.packages[1]));
        Assert.Equal("0000001 OLLL", Package(Root.packages[3]));
    }

    [Theory]
    [InlineData("OnClickSave", false)]
    [InlineData("OnClickLoad", false)]
    [InlineData("OnClickSave", true)]
    [InlineData("OnClickLoad", true)]
    public void NotSignedInGivesConnectFail(string button, bool offline)
    {
        if (offline)
        {
            // The offline case logs in first, so the failure comes from the missing network, not
            // from a missing login.
            LogIn();
            Application.internetReachability = NetworkReachability.NotReachable;
        }
        Scene.QueuePopup("DataSyncSaveLoadPopup");
        Scene.Send(button);
        Assert.Equal("DataSyncResultPopup", Scene.Popups[0].name);
        Assert.Equal(SYNC_MESSAGE.CONNECTFAIL, Scene.Popups[0].param);
    }

    [Fact]
    public void WithoutAFacebookTokenSaveAndLoadFail()
    {
        LogIn();
        FB.LogOut();
        Scene.QueuePopup("DataSyncSaveLoadPopup");
        Scene.Send("OnClickSave");
        // The first click opens the second save popup and the second click saves. Without a token
        // the save fails.
        Scene.Send("OnClickSave");
        Assert.Equal(SYNC_MESSAGE.SAVEFAIL, Scene.Popups[0].param);
        Scene.ClosePopup("DataSyncResultPopup");
        // An empty score list lets the permission popup load directly, so the failure comes from
        // the missing token.
        Scene.QueuePopup("DataSyncPermissionPopup", new List<PlayerScore>());
        Scene.Send("OnClickLoad");
        Assert.Equal(SYNC_MESSAGE.LOADFAIL, Scene.Popups[0].param);
        SYNC_MESSAGE? result = null;
        FacebookSync.Load(message => result = message);
        Assert.Equal(SYNC_MESSAGE.LOADFAIL, result);
    }

    [Fact]
    public void LoadWithNoCloudCopyStaysOpen()
    {
        LogIn();
        Scene.QueuePopup("DataSyncSaveLoadPopup");
        Scene.Send("OnClickLoad");
        Assert.Equal("- - - - - -", Game.Open<DataSyncSaveLoad2PopupHandler>().cloudTime.text);
        Scene.Send("OnClickSave");
        // With no cloud copy, confirming a load leaves the popup open and opens nothing else.
        Assert.True(Scene.IsPopupOpen("DataSyncSaveLoad2Popup"));
        Assert.Single(Scene.Popups);
    }

    [Theory]
    [InlineData("DataSyncSaveLoadPopup", "OnClickClose", true, false)]
    [InlineData("DataSyncSaveLoadPopup", "OnEscape", false, null)]
    [InlineData("DataSyncSaveLoad2Popup", "OnClickClose", true, null)]
    [InlineData("DataSyncSaveLoad2Popup", "OnEscape", false, null)]
    [InlineData("DataSyncPermissionPopup", "OnClickClose", true, null)]
    [InlineData("DataSyncPermissionPopup", "OnEscape", true, null)]
    public void CloseAndBack(string popup, string button, bool toSettings, object settingsParam)
    {
        // The second popup expects a parameter array with the sync type first.
        object param = popup == "DataSyncSaveLoad2Popup" ? new object[] { SyncType.LOAD, null } : null;
        Scene.QueuePopup(popup, param);
        Scene.Send(button);
        if (toSettings)
        {
            Assert.Equal("SettingPopup", Scene.Popups[0].name);
            // Only the first popup's close button passes false to settings. The other rows that
            // return to settings pass null.
            Assert.Equal(settingsParam, Scene.Popups[0].param);
        }
        else
        {
            // Back on the first two popups closes everything, while on the permission popup it
            // also returns to settings.
            Assert.Empty(Scene.Popups);
        }
    }
}
