/*
 * Quest reward popup: entry reads one quest or a list, fills the texts, stores the reward and
 * plays a timed reveal. OK grants and saves the coins, marks each quest received, and closes after
 * the coin animation. Close and escape grant nothing.
 */
using UnityEngine;
using System;
using System.Collections;
using PriveLio;
using Holoville.HOTween;
using BMCommon;

public class QuestCompletePopupHandler : MonoBehaviour, IPopupWnd {
	[SerializeField]
	tk2dCamera cam;
	[SerializeField]
	GameObject curtain;

	public GameObject title;
	public GameObject desc;
	public GameObject hint;
	public GameObject gift;
	public GameObject ribbon;
	public GameObject btnRoot;
	public tk2dSprite clearstarbg;
	public tk2dSprite clearstarbg2;
	public GameObject coloredPaper;
	public tk2dTextMesh message1;
	public tk2dTextMesh message3;
	public GameObject ribbonRoot;
	public GameObject messageRoot;
	public GameObject particle;
	public GameObject particleRoot;
	public tk2dTextMesh hintAnimationText;
	public GameObject hintAnimationPosition;
	public TopOverlayHandler coinInfo;
	

	/// <summary>
	/// Reward state filled in by OnEnterPopup and read by OnClickOk; isAll picks whether quest or
	/// quests holds the data to mark.
	/// </summary>
	private string rewardName = string.Empty;
	private int rewardCount;
	private bool isAll;
	private Data.Quest quest;
	private QuestCompleteWidgetHandler[] quests;

	[HideInInspector]
	public int animationCount;

	public void DoDataExchange() {
		
	}
	
	#region IPopupWnd implementation
	
	public void OnEnterPopup (object param)
	{
		btnRoot.gameObject.SetActive(true);
		// param must be an object array starting with "self" and a Data.Quest, or "all" and a
		// widget array; any other tag keeps the last opening's fields and still runs the
		// animation.
		object[] args = param as object[];
		if(((string)args[0]).Equals("self")) {
			isAll = false;
			quest = (Data.Quest)args[1];
			message1.text = string.Format("Completed the \"{0}\" Quest", quest.title);
			message1.Commit();

			// Singular only for one or fewer: 1 gives "1 Coin", 0 gives "0 Coin", 5 gives "5
			// Coins".
			string coinStr = quest.rewardCount <= 1 ? quest.rewardCount + " Coin" : quest.rewardCount + " Coins" ;
			message3.text = coinStr;
			message3.Commit();

			animationCount = Wallet.GetItemCount("blockcoin");
			hintAnimationText.text = "x" + quest.rewardCount;
			hintAnimationText.Commit();

			rewardName = quest.reward;
			rewardCount = quest.rewardCount;
		}else if(((string)args[0]).Equals("all")) {
			isAll = true;
			quests = (QuestCompleteWidgetHandler[])args[1];
			message1.text = string.Format("Completed the {0} Quests", quests.Length);
			message1.Commit();

			int totalCoin = 0;
			// Sums every listed reward: three quests worth 10, 5 and 5 show "Completed the 3
			// Quests" and "20 Coins".
			for(int i = 0;i < quests.Length;i++) {
				totalCoin+=quests[i].data.rewardCount;
			}
			string coinStr = totalCoin <= 1 ? totalCoin + " Coin" : totalCoin + " Coins" ;
			message3.text = coinStr;
			message3.Commit();

			animationCount = Wallet.GetItemCount("blockcoin");
			hintAnimationText.text = "x" + totalCoin;
			hintAnimationText.Commit();

			// The whole total is granted under the first quest's reward name, so the array must
			// hold at least one quest.
			rewardName = quests[0].data.reward;
			rewardCount = totalCoin;
		}

		StartCoroutine(coClearPopupAnimation());

		// 별 배경 애니메이션 시작
		CommonAnimation.StartFadeInOutAnimation(clearstarbg, 1f);
		CommonAnimation.StartFadeInOutAnimation(clearstarbg2, 1.2f);
	}
	
	public void OnLeavePopup ()
	{
		// Stops only the star fades; the reveal coroutine is not stopped here.
		CommonAnimation.StopFadeInOutAnimation(clearstarbg);
		CommonAnimation.StopFadeInOutAnimation(clearstarbg2);
	}
	#endregion
	
	void OnClickClose() {
		BMSoundHelper.Play("se_btnclick");
		Scene.ClosePopup("QuestCompletePopup");
	}

	void OnClickOk() {
		BMSoundHelper.Play("se_btnclick");
		// Hiding the buttons keeps OK from being pressed again while the coin animation runs.
		btnRoot.gameObject.SetActive(false);
		// Coins are added and saved before quests are flagged received.
		Wallet.Gain(rewardName, rewardCount);
		Wallet.Save();
		if(isAll) {
			for(int i = 0;i < quests.Length;i++) {
				quests[i].data.record.isRecive = true;
				quests[i].data.SaveContext();
			}
		}else {
			quest.record.isRecive = true;
			quest.SaveContext();
		}

		// The hint position is turned into camera-local space as the coin start point; the popup
		// closes only from the animation's finish callback.
		coinInfo.CoinAnimation(cam.transform.InverseTransformPoint(hintAnimationPosition.transform.position), rewardCount, ()=>{
			Scene.ClosePopup("QuestCompletePopup");
		});
	}

	/// <summary>
	/// Waits add up to 1.5 seconds (0.2+0.1+0.5+0.4+0.1+0.2) before the ribbon and message tweens
	/// start.
	/// </summary>
	IEnumerator coClearPopupAnimation() {
		BMSoundHelper.Play("se_questreward");
		// Puts every animated part back to its start pose so the reveal plays the same on each
		// opening.
		ribbonRoot.transform.localPosition = new Vector3(ribbonRoot.transform.localPosition.x, 0, ribbonRoot.transform.localPosition.z);
		messageRoot.transform.localScale = Vector3.zero;
		gift.gameObject.transform.localScale = Vector3.zero;
		clearstarbg.gameObject.transform.localScale = Vector3.zero;
		clearstarbg2.gameObject.transform.localScale = Vector3.zero;
		coloredPaper.SetActive(false);
		gift.gameObject.SetActive(true);
		hint.gameObject.SetActive(false);
		ribbon.gameObject.transform.localScale = new Vector3(0f,0.5f,1f);
		HOTween.To(ribbon.transform, 0.3f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).Ease(EaseType.EaseOutBack));
		yield return new WaitForSeconds(0.2f);
		gift.gameObject.Popup(0.5f);
		yield return new WaitForSeconds(0.1f);
		clearstarbg.gameObject.Popup(0.5f);
		clearstarbg2.gameObject.Popup(0.5f);
		yield return new WaitForSeconds(0.5f);
		Sequence seq = new Sequence();
		seq.Insert(0f, gift.gameObject.Bounce(0.2f, 2, 0.2f));
		seq.Insert(0f, gift.gameObject.ShakeRot(1.0f, 7f));
		gift.transform.localRotation = Quaternion.identity;
		seq.Play();
		yield return new WaitForSeconds(0.4f);
		HOTween.To(gift.transform, 0.2f, new TweenParms().Prop("localScale", new Vector3(1.2f, 1.2f, 1.2f)).Ease(EaseType.EaseInBack));
		GameObject p = Instantiate(particle);
		p.transform.parent = particleRoot.gameObject.transform;
		p.transform.localPosition = Vector3.zero;
		p.GetComponent<ParticleEmitter>().emit = true;
		BMSoundHelper.Play("se_gethint");
		coloredPaper.SetActive(true);
		yield return new WaitForSeconds(0.1f);
		gift.gameObject.SetActive(false);
		hint.gameObject.SetActive(true);
		yield return new WaitForSeconds(0.2f);
		// Ribbon rises from y 0 to 3.25 while the message grows from zero to full size.
		HOTween.To(ribbonRoot.transform, 0.3f, new TweenParms().Prop("localPosition", new Vector3(ribbonRoot.transform.localPosition.x, 3.25f, ribbonRoot.transform.localPosition.z)).Ease(EaseType.EaseOutBack));
		HOTween.To(messageRoot.transform, 0.3f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBack));
	}
	
	void OnEscape() {
		Scene.ClosePopup("QuestCompletePopup");
	}
}
