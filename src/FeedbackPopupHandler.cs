/*
 * Feedback prompt: Send calls Share.SendFeedback and closes the popup, while close and Escape only
 * close it.
 */
using UnityEngine;
using BMCommon;

public class FeedbackPopupHandler : MonoBehaviour, IPopupWnd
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

    void OnClickSend()
    {
        BMSoundHelper.Play("se_btnclick", false, 1.0f);
        // The popup closes as soon as SendFeedback returns; no result from it is checked.
        Share.SendFeedback();
        Scene.ClosePopup("FeedbackPopup");
    }

    void OnClickClose()
    {
        BMSoundHelper.Play("se_btnclick", false, 1.0f);
        Scene.ClosePopup("FeedbackPopup");
    }

    void OnEscape()
    {
        Scene.ClosePopup("FeedbackPopup");
    }
}
