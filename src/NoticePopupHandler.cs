/*
 * Shows a notice and closes by name with no result value; Close plays the click sound first, while
 * escape closes without it.
 */
using UnityEngine;

public class NoticePopupHandler : MonoBehaviour, IPopupWnd {
	[SerializeField]
	tk2dCamera cam;
	[SerializeField]
	GameObject curtain;

	public tk2dTextMesh message;

	public void DoDataExchange() {
		
	}
	
	#region IPopupWnd implementation
	
	public void OnEnterPopup (object param)
	{

	}
	
	public void OnLeavePopup ()
	{
		
	}
	
	void Close() {
		BMSoundHelper.Play("se_btnclick");
		Scene.ClosePopup("NoticePopup");
	}

	void OnEscape() {
		Scene.ClosePopup("NoticePopup");
	}

	#endregion
}
