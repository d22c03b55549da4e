/*
 * Closes itself with a RateType answer: each button plays the click sound first, while escape
 * closes silently with CLOSE, like the close button.
 */
using UnityEngine;

public class HavingFunPopupHandler : MonoBehaviour, IPopupWnd {
	[SerializeField]
	tk2dCamera cam;
	[SerializeField]
	GameObject curtain;

	public void DoDataExchange() {
		
	}
	
	#region IPopupWnd implementation
	
	public void OnEnterPopup (object param)
	{
		// The curtain is shown on entry and nothing in this class hides it again.
		curtain.SetActive(true);
	}
	
	public void OnLeavePopup ()
	{
		
	}
	
	void OnClickNotReally() {
		BMSoundHelper.Play("se_btnclick");
		Scene.ClosePopup("HavingFunPopup", RateType.NOTREALLY);
	}

	void OnClickLove() {
		BMSoundHelper.Play("se_btnclick");
		Scene.ClosePopup("HavingFunPopup", RateType.LOVE);
	}

	void OnClickClose() {
		BMSoundHelper.Play("se_btnclick");
		Scene.ClosePopup("HavingFunPopup", RateType.CLOSE);
	}

	void OnEscape() {
		Scene.ClosePopup("HavingFunPopup", RateType.CLOSE);
	}

	#endregion
}
