/*
 * Second step of cloud save/load. It receives the direction and the fetched cloud scores, sets the
 * arrow and the button label, and shows the time and star count of the cloud copy beside the
 * device's. Save uploads through FacebookSync.Save and shows the result. Load passes the scores on
 * to the permission popup.
 */
using UnityEngine;
using PriveLio;
using System;
using System.Collections.Generic;

public class DataSyncSaveLoad2PopupHandler : MonoBehaviour, IPopupWnd
{
    [SerializeField]
    tk2dCamera		    cam;
    [SerializeField]
    GameObject          curtain;

    public GameObject   saveArrow;
    public GameObject   loadArrow;
    public tk2dTextMesh deviceTime;
    public tk2dTextMesh cloudTime;
    public tk2dTextMesh btnText;

    SyncType            saveType;
    List<PlayerScore>   scores;

    public void DoDataExchange()
    {
    }

    public void OnEnterPopup(object param)
    {
        curtain.SetActive(true);

        // Expected layout: p[0] is a SyncType and p[1] is a List<PlayerScore>, which may be null.
        object[] p      = (object[])param;
        saveType        = (SyncType)p[0];
        scores          = (List<PlayerScore>)p[1];

        if (saveType == SyncType.SAVE)
        {
            saveArrow.SetActive(true);
            loadArrow.SetActive(false);
            btnText.text = "Save";
        }
        else
        {
            saveArrow.SetActive(false);
            loadArrow.SetActive(true);
            btnText.text = "Load";
        }
        btnText.Commit();

        // Dashes are shown when there is no cloud entry.
        if ((scores == null || scores.Count <= 0))
        {
            cloudTime.text  = "- - - - - -";
        }
        else
        {
            // Only the first score is read. Its saveTime field must parse with DateTime.Parse, or
            // the call throws. The star count is padded to three digits, so 7 shows as "Star 007".
            DateTime tempTime   = DateTime.Parse(scores[0].fields["saveTime"].ToString());
            cloudTime.text      = string.Format("{0}{1}{2:000}", tempTime.ToString("yyyy.MM.dd\nHH:mm\n"), "Star ", Convert.ToInt32(scores[0].fields["starCount"]));
        }

        // The device side shows the current clock time, not a stored save time.
        deviceTime.text         = string.Format("{0}{1}{2:000}", DateTime.Now.ToString("yyyy.MM.dd\nHH:mm\n"), "Star ", DataContainer<Data.Root>.Data.StarCount());
    }

    public void OnLeavePopup()
    {
    }

    void OnClickSave()
    {
        BMSoundHelper.Play("se_btnclick", false, 1.0f);

        if (saveType == SyncType.SAVE)
        {
            Scene.Lock(true, string.Empty);
            FacebookSync.Save(result =>
            {
                Scene.Unlock();
                Scene.QueuePopup("DataSyncResultPopup", result);
                Scene.ClosePopup("DataSyncSaveLoad2Popup");
            });
        }
        else if (saveType == SyncType.LOAD)
        {
            // A load with no cloud data does nothing, and the popup stays open.
            if (scores == null || scores.Count <= 0)
                return;
            
            Scene.QueuePopup("DataSyncPermissionPopup", scores);
            Scene.ClosePopup("DataSyncSaveLoad2Popup");
        }
    }

    void OnClickClose()
    {
        BMSoundHelper.Play("se_btnclick", false, 1.0f);
        Scene.QueuePopup("SettingPopup");
        Scene.ClosePopup("DataSyncSaveLoad2Popup");
    }

    /// <summary>
    /// Unlike the close button, Escape does not queue the settings popup.
    /// </summary>
    void OnEscape()
    {
        BMSoundHelper.Play("se_btnclick", false, 1.0f);
        Scene.ClosePopup("DataSyncSaveLoad2Popup");
    }

}
