/*
 * Confirmation popup that closes with a bool result: OK sends true, while the close button and
 * escape both send false, and escape skips the click sound.
 */
using UnityEngine;

public class PlayExitPopupHandler : MonoBehaviour, IPopupWnd {

	[SerializeField]
	tk2dCamera cam;
	[SerializeField]
	GameObject curtain;

	public void DoDataExchange() {
		
	}
	
	#region IPopupWnd implementation
	
	public void OnEnterPopup (object param)
	{
		
	}
	
	public void OnLeavePopup ()
	{
		
	}
	
	void OnClickClose() {
		BMSoundHelper.Play("se_btnclick");
		Scene.ClosePopup("PlayExitPopup", false);
	}

	void OnClickOk() {
		BMSoundHelper.Play("se_btnclick");
		Scene.ClosePopup("PlayExitPopup", true);
	}

	void OnEscape() {
		Scene.ClosePopup("PlayExitPopup", false);
	}

	#endregion
}
