/*
 * Confirms a cloud load. It keeps the score list it was opened with, and on confirm it passes that
 * list to FacebookSync.Load, locking the scene until the callback, which queues the result popup.
 * Close and Escape both go back to the settings popup.
 */
using UnityEngine;
using PriveLio;

public class DataSyncPermissionPopupHandler : MonoBehaviour, IPopupWnd
{
    [SerializeField]
    tk2dCamera		    cam;
    [SerializeField]
    GameObject          curtain;

    System.Collections.Generic.List<PlayerScore> scores;

    public void DoDataExchange()
    {
    }

    public void OnEnterPopup(object param)
    {
        curtain.SetActive(true);

        // param must be a List<PlayerScore>, or null; any other type makes the cast throw.
        this.scores = (System.Collections.Generic.List<PlayerScore>)param;
    }

    public void OnLeavePopup()
    {
    }

    void OnClickLoad()
    {
        BMSoundHelper.Play("se_btnclick", false, 1.0f);

        // The scene stays locked until Load's callback runs, and the callback unlocks it before
        // queuing the result.
        Scene.Lock(true, string.Empty);
        FacebookSync.Load(this.scores, result =>
        {
            Scene.Unlock();
            Scene.QueuePopup("DataSyncResultPopup", result);
            Scene.ClosePopup("DataSyncPermissionPopup");
        });
    }

    void OnClickClose()
    {
        BMSoundHelper.Play("se_btnclick", false, 1.0f);
        Scene.QueuePopup("SettingPopup");
        Scene.ClosePopup("DataSyncPermissionPopup");
    }

    void OnEscape()
    {
        Scene.QueuePopup("SettingPopup");
        Scene.ClosePopup("DataSyncPermissionPopup");
    }

}
