/*
 * Describes an unfinished quest and picks its button: with no action only OK shows; a level-scene
 * action shows a disabled Go Now when the package or rotate mode is locked, otherwise Go Now. Go
 * Now closes with true, while close and escape close with false.
 */
using UnityEngine;

public class QuestNonCompletePopupHandler : MonoBehaviour, IPopupWnd {
	[SerializeField]
	tk2dCamera cam;
	[SerializeField]
	GameObject curtain;
	
	public GameObject btnDisableGoNow;
	public GameObject btnGoNow;
	public GameObject btnOk;
	public tk2dTextMesh title;
	public tk2dTextMesh description;

	Data.Quest quest;
	
	public void DoDataExchange() {
		
	}
	
	#region IPopupWnd implementation
	
	public void OnEnterPopup (object param)
	{
		quest = param as Data.Quest;
		
		title.text = quest.title;
		title.Commit();
		
		btnGoNow.SetActive(false);
		btnOk.SetActive(false);
		btnDisableGoNow.SetActive(false);

		if(quest.action != null) {
			// action is read as comma fields, such as "Scene,LevelScene,name", where the third
			// field names a package that must exist in packages.
			string[] splitAction = quest.action.Split(',');
			if(splitAction[0].Equals("Scene") && splitAction[1].Equals("LevelScene")) {
				int p = System.Array.FindIndex(DataContainer<Data.Root>.Data.packages, (package)=>package.name.Equals(splitAction[2]));
				// Rotate-mode packages use the user's rotate lock; others use their own lock.
				if(DataContainer<Data.Root>.Data.packages[p].isRotateMode) {
					if(DataContainer<Data.Root>.Data.userdata.record.isRotateLocked) {
						btnDisableGoNow.SetActive(true);
					}
				}else {
					if(DataContainer<Data.Root>.Data.packages[p].record.isLocked) {
						btnDisableGoNow.SetActive(true);
					}
				}
			}

			if(!btnDisableGoNow.activeSelf) {
				btnGoNow.SetActive(true);
			}
		}else {
			btnOk.SetActive(true);
		}
		
		SetDescription(quest);
	}
	void SetDescription(Data.Quest quest) {
		
		// A reward of 3 gives "... and get 3 coins!", while 1 gives "1 coin!".
		string coinStr = quest.rewardCount <= 1 ? quest.rewardCount + " coin!" : quest.rewardCount + " coins!" ;
		description.text = string.Format("{0} and get {1}", quest.desc, coinStr);
		description.Commit();
	}
	
	public void OnLeavePopup ()
	{
		
	}
	#endregion
	
	void OnClickClose() {
		BMSoundHelper.Play("se_btnclick");
		Scene.ClosePopup("QuestNonCompletePopup", false);
	}
	
	void OnClickGoNow() {
		BMSoundHelper.Play("se_btnclick");
		Scene.ClosePopup("QuestNonCompletePopup", true);
	}
	
	void OnEscape() {
		Scene.ClosePopup("QuestNonCompletePopup", false);
	}
}
