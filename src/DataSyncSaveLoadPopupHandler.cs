/*
 * Sync menu with log-out, save and load. Save and load both need a login. They fetch the cloud
 * scores while the scene is locked, then open the second sync popup with the direction and those
 * scores. Without a login, a connect-failure result is shown instead.
 */
using UnityEngine;
using PriveLio;

public class DataSyncSaveLoadPopupHandler : MonoBehaviour, IPopupWnd
{
    [SerializeField]
    tk2dCamera		    cam;
    [SerializeField]
    GameObject          curtain;

    public void DoDataExchange()
    {
    }

    public void OnEnterPopup(object param)
    {
        curtain.SetActive(true);
    }

    public void OnLeavePopup()
    {
    }

    void OnClickFacebookLogOut()
    {
        BMSoundHelper.Play("se_btnclick", false, 1.0f);
        // Log-out is only called when logged in, but the settings popup returns either way.
        if (FacebookSync.IsLogin())
        {
            FacebookSync.LogOut();
        }

        Scene.QueuePopup("SettingPopup");
        Scene.ClosePopup("DataSyncSaveLoadPopup");
    }
    
    void OnClickSave()
    {
        BMSoundHelper.Play("se_btnclick", false, 1.0f);

        if (FacebookSync.IsLogin() == true)
        {
            Scene.Lock(true, string.Empty);
            // Scores are fetched for save too, so the next popup can show the cloud copy's time
            // and stars.
            FacebookSync.GetScores(scores =>
            {
                Scene.Unlock();
                Scene.QueuePopup("DataSyncSaveLoad2Popup", new object[] { SyncType.SAVE, scores });
                Scene.ClosePopup("DataSyncSaveLoadPopup");
            });
        }
        else
        {
            Scene.QueuePopup("DataSyncResultPopup", SYNC_MESSAGE.CONNECTFAIL);
            Scene.ClosePopup("DataSyncSaveLoadPopup");
        }
    }
    
    void OnClickLoad()
    {
        BMSoundHelper.Play("se_btnclick", false, 1.0f);

        if (FacebookSync.IsLogin() == true)
        {
            Scene.Lock(true, string.Empty);
            FacebookSync.GetScores(scores =>
            {
                Scene.Unlock();
                Scene.QueuePopup("DataSyncSaveLoad2Popup", new object[] { SyncType.LOAD, scores });
                Scene.ClosePopup("DataSyncSaveLoadPopup");
            });
        }
        else
        {
            Scene.QueuePopup("DataSyncResultPopup", SYNC_MESSAGE.CONNECTFAIL);
            Scene.ClosePopup("DataSyncSaveLoadPopup");
        }
    }

    void OnClickClose()
    {
        BMSoundHelper.Play("se_btnclick", false, 1.0f);
        // Only this path passes false to the settings popup; the other handlers queue it with no
        // argument.
        Scene.QueuePopup("SettingPopup", false);
        Scene.ClosePopup("DataSyncSaveLoadPopup");
    }

    /// <summary>
    /// Escape closes without queuing the settings popup.
    /// </summary>
    void OnEscape()
    {
        BMSoundHelper.Play("se_btnclick", false, 1.0f);
        Scene.ClosePopup("DataSyncSaveLoadPopup");
    }
}
