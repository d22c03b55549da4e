/*
 * Quit confirmation: OK ends the application through the native interface, while close and Escape
 * just dismiss the popup.
 */
using UnityEngine;

public class ExitPopupHandler : MonoBehaviour, IPopupWnd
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
    }

    public void OnLeavePopup()
    {
    }

    void OnClickClose()
    {
        BMSoundHelper.Play("se_btnclick", false, 1.0f);
        Scene.ClosePopup("ExitPopup");
    }

    void OnClickOk()
    {
        // No click sound plays on this path.
        PriveLio.NativeInterface.ApplicationQuit();
    }

    void OnEscape()
    {
        Scene.ClosePopup("ExitPopup");
    }
}
