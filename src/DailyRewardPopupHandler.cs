/*
 * Runs a pick-one-of-three-boxes daily coin reward and its claim. OnEnterPopup shrinks every panel
 * to zero, restores the boxes and item positions, starts the intro pop-up animation and decides
 * whether the doubled-reward video button is shown. A box click starts coSelectAnimation, which
 * rolls the reward through GetReward, stores the per-box amounts and the chosen index, plays the
 * reveal and finally shows the buttons and sets isGet. OnClickOK, or a successful video callback,
 * then adds the coins, marks this game type as received in dailypuzzledata, saves both stores and
 * closes the popup once the coin animation finishes.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using PriveLio;
using PriveLio.Diagnostics;
using BMCommon;
using System.Collections.Generic;

public class DailyRewardPopupHandler : MonoBehaviour, IPopupWnd
{
    [SerializeField]
    tk2dCamera		    cam;
    [SerializeField]
    GameObject          curtain;

    public GameObject   itemRoot;
    public GameObject   ribbon;
    public GameObject   btnRoot;
    public tk2dTextMesh title;

    public GameObject   messageRoot;
    public tk2dSprite   clearstarbg;
    public tk2dSprite   clearstarbg2;
    public GameObject   shine;
    public tk2dTextMesh message1;
    public tk2dTextMesh message2;

    public GameObject[] items;
    public tk2dSprite[] boxs;
    public GameObject[] hints;
    public tk2dTextMesh[] hintcounts;
    public ParticleSystem[] particleSystems;

    public GameObject   block;
    public GameObject   btnGet;
    public GameObject   btnVideoAds;

    public TopOverlayHandler coinInfo;
    public static string closeMessage;

    /// <summary>
    /// Game type passed in on entry; it forms the ad placement key and, cast to int, indexes
    /// dailyRecived.
    /// </summary>
    GameType            gameType;
    /// <summary>
    /// Coin amount for each box, with index matching boxs. It stays empty until GetReward fills it,
    /// so the claim handlers must only run after a box has been chosen.
    /// </summary>
    List<int>           rewardCount = new List<int>();
    /// <summary>
    /// Index of the box the player opened; the claim handlers read both the amount and the coin
    /// animation's start point from it.
    /// </summary>
    int                 getCoinIndex;
    /// <summary>
    /// Becomes true only when the reveal has finished and the buttons are growing in; OnEscape uses
    /// it to tell closing apart from claiming.
    /// </summary>
    bool                isGet;

    public void DoDataExchange()
    {
    }

    public void OnEnterPopup(object param)
    {
        // param must be a boxed GameType, or the unboxing cast throws.
        gameType    = (GameType)param;
        block.SetActive(false);
        isGet       = false;
        messageRoot.gameObject.transform.localScale = Vector3.one;
        // Panels start at zero scale so the Popup calls in coClearPopupAnimation and the tweens in
        // coSelectAnimation can grow them in from nothing.
        title.gameObject.transform.localScale = Vector3.zero;
        itemRoot.gameObject.transform.localScale = Vector3.zero;
        messageRoot.gameObject.transform.localScale = Vector3.zero;
        shine.transform.localScale = Vector3.zero;
        btnRoot.gameObject.SetActive(true);
        btnRoot.gameObject.transform.localScale = Vector3.zero;
        // The ribbon starts with zero width and half height, and coSelectAnimation opens it to
        // full size after the reveal.
        ribbon.gameObject.transform.localScale = new Vector3(0f, 0.5f, 1f);
        message1.gameObject.transform.localScale = Vector3.one;
        message2.gameObject.transform.localScale = Vector3.zero;
        // This undoes an earlier reveal. hints and items are indexed with the same i, so neither
        // array may be shorter than boxs.
        for (int i = 0; i < boxs.Length; ++i)
        {
            boxs[i].gameObject.SetActive(true);
            hints[i].gameObject.SetActive(false);
            items[i].gameObject.transform.localScale = Vector3.one;
        }
        // coSelectAnimation moves the items to the centre or drops them, so the three slots are
        // put back at x -3.7, 0 and 3.7 on every entry.
        items[0].transform.localPosition = new Vector3(-3.7f, 0f, 0f);
        items[1].transform.localPosition = new Vector3(0f, 0f, 0f);
        items[2].transform.localPosition = new Vector3(3.7f, 0f, 0f);
        
        StartCoroutine(coClearPopupAnimation());
        CommonAnimation.StartFadeInOutAnimation(clearstarbg, 1f);
        CommonAnimation.StartFadeInOutAnimation(clearstarbg2, 1.2f);

        SetVideoAds();
    }

    public void OnLeavePopup()
    {
        CommonAnimation.StopFadeInOutAnimation(clearstarbg);
        CommonAnimation.StopFadeInOutAnimation(clearstarbg2);
    }
    
    private void SetVideoAds()
    {
        // The placement key is "DailyRewardPopup_" plus the enum name, the same key
        // OnClickVideoAds uses. When the ad is offered, the Get button drops from y -0.14 to -2.14
        // to make room for the video button.
        if (RewardAd.IsAdInterstitialReward(string.Format("DailyRewardPopup_{0}", gameType.ToString())))
        {
            btnVideoAds.SetActive(true);
            btnGet.transform.localPosition = new Vector3(0f, -2.14f, -2f);
            return;
        }
        else
        {
            btnVideoAds.SetActive(false);
            btnGet.transform.localPosition = new Vector3(0f, -0.14f, -2f);
            return;
        }
    }

    void OnClickVideoAds()
    {
        BMSoundHelper.Play("se_btnclick", false, 1.0f);
        // If the ad does not succeed, nothing changes and both buttons stay available. On success
        // the picked amount is doubled, so a 7-coin box pays 14.
        RewardAd.ShowVideoAds(string.Format("DailyRewardPopup_{0}", gameType.ToString()), (isSuccess) =>
        {
            if (isSuccess == true)
            {
                btnRoot.gameObject.SetActive(false);
                Wallet.Gain("blockcoin", rewardCount[getCoinIndex] * 2);
                Wallet.Save();
                Data.DailyPuzzleData.Record record = DataContainer<Data.Root>.Data.dailypuzzledata.record;
                record.dailyRecived[(int)gameType] = true;
                DataContainer<Data.Root>.Data.dailypuzzledata.SaveContext();

                // The coin animation starts at the chosen hint's world position converted into the
                // camera's local space, and the popup closes only when it completes.
                coinInfo.CoinAnimation(cam.transform.InverseTransformPoint(hints[getCoinIndex].transform.position), rewardCount[getCoinIndex] * 2, () =>
                {
                    Scene.ClosePopup("DailyRewardPopup");
                });
            }
        });
    }

    void OnClickOK()
    {
        BMSoundHelper.Play("se_btnclick", false, 1.0f);
        // Hiding the buttons first stops a second claim, because OnEscape only claims while
        // btnRoot is active.
        btnRoot.gameObject.SetActive(false);
        Wallet.Gain("blockcoin", rewardCount[getCoinIndex]);
        Wallet.Save();
        Data.DailyPuzzleData.Record record = DataContainer<Data.Root>.Data.dailypuzzledata.record;
        record.dailyRecived[(int)gameType] = true;
        DataContainer<Data.Root>.Data.dailypuzzledata.SaveContext();

        coinInfo.CoinAnimation(cam.transform.InverseTransformPoint(hints[getCoinIndex].transform.position), rewardCount[getCoinIndex], () =>
        {
            Scene.ClosePopup("DailyRewardPopup");
        });
    }

    void OnClickBox1()
    {
        BMSoundHelper.Play("se_btnclick", false, 1.0f);
        StartCoroutine(coSelectAnimation(0));
    }

    void OnClickBox2()
    {
        BMSoundHelper.Play("se_btnclick", false, 1.0f);
        StartCoroutine(coSelectAnimation(1));
    }

    void OnClickBox3()
    {
        BMSoundHelper.Play("se_btnclick", false, 1.0f);
        StartCoroutine(coSelectAnimation(2));
    }

    /// <summary>
    /// This empties the caller's list: each pass removes one uniformly chosen remaining element and
    /// appends it, so the result is a random permutation. Random.Range with int bounds excludes the
    /// upper bound.
    /// </summary>
    List<T> ShuffleList<T>(List<T> shuffleTarget)
    {
        List<T> shuffled = new List<T>();
        while (shuffleTarget.Count > 0)
        {
            int index = UnityEngine.Random.Range(0, shuffleTarget.Count);
            shuffled.Add(shuffleTarget[index]);
            shuffleTarget.RemoveAt(index);
        }
        return shuffled;
    }

    List<int> GetReward(int index)
    {
        Debugger.Assert(index >= 0, "DailyClearPopupHandler index >= 0");

        // The int overload gives 1 to 100. Rolls 1–40 give 5 coins (40%), 41–75 give 7 (35%) and
        // 76–100 give 10 (25%).
        int rand = UnityEngine.Random.Range(1, 100 + 1);

        int reward = 5;
        if (rand <= 40)
            reward = 5;
        else if (rand <= 75)
            reward = 7;
        else 
            reward = 10;

        // The values 5, 7 and 10 are shuffled across the three boxes. The rolled value is then
        // swapped into the picked slot, so the other boxes show the remaining two values in random
        // order.
        List<int> rewardCountSet = new List<int>()
        {
            5,
            7,
            10
        };
        rewardCountSet = ShuffleList(rewardCountSet);

        if (rewardCountSet[index] != reward)
        {
            // Example: shuffled [10,5,7] with index 0 and a rolled 7. The 7 is found at 2, and the
            // swap gives [7,5,10]. Because the roll is always one of the three values, the search
            // cannot fail.
            int findEqrewardIndex = rewardCountSet.FindIndex(item => item == reward);
            Debugger.Assert(findEqrewardIndex >= 0, "Daily reward findIndex < 0");

            rewardCountSet[findEqrewardIndex] = rewardCountSet[index];
            rewardCountSet[index] = reward;
        }

        // Every box's label is written now, so the unpicked amounts are already set before their
        // boxes open. hintcounts must not be longer than the three-entry list.
        for (int i = 0; i < hintcounts.Length; ++i)
        {
            hintcounts[i].text = "x" + rewardCountSet[i];
            hintcounts[i].Commit();
        }

        return rewardCountSet;
    }

    IEnumerator coSelectAnimation(int index)
    {
        Debugger.Assert(index >= 0, "DailyClearPopupHandler index >= 0");

        // The index and amounts are stored before any waiting, so they are ready when the buttons
        // appear at the end.
        this.getCoinIndex = index;
        block.SetActive(true);
        rewardCount         = GetReward(index);
        // With 7 coins, for example, this reads "7 NEW COINS!".
        message2.text       = string.Format("{0} NEW COIN{1}!", rewardCount[index], rewardCount[index] <= 1 ? string.Empty : "S");
        message2.Commit();

        Sequence seq        = new Sequence();
        seq.Insert(0.0f, boxs[index].gameObject.Bounce(0.2f, 2, 0.2f));
        seq.Insert(0.0f, boxs[index].gameObject.ShakeRot(1.0f, 7.0f));
        // Any rotation left from earlier is cleared before the shake sequence plays.
        boxs[index].transform.localRotation = Quaternion.identity;
        seq.Play();
        // The chosen box is opened first: it shakes for 0.4s, scales up, bursts particles and is
        // replaced by its hint. The other boxes then repeat the same steps together.
        yield return new WaitForSeconds(0.4f);
        
        HOTween.To(boxs[index].transform, 0.2f, new TweenParms().Prop("localScale", new Vector3(1.2f, 1.2f, 1.2f)).Ease(EaseType.EaseInBack));
        yield return new WaitForSeconds(0.1f);
        particleSystems[index].Play();
        BMSoundHelper.Play("se_gethint");
        yield return new WaitForSeconds(0.1f);
        boxs[index].gameObject.SetActive(false);
        hints[index].gameObject.SetActive(true);
        yield return new WaitForSeconds(0.5f);

        for (int i = 0; i < boxs.Length; ++i)
        {
            if (i == index)
                continue;

            Sequence seqTemp = new Sequence();
            seqTemp.Insert(0.0f, boxs[i].gameObject.Bounce(0.2f, 2, 0.2f));
            seqTemp.Insert(0.0f, boxs[i].gameObject.ShakeRot(1.0f, 7.0f));
            boxs[i].transform.localRotation = Quaternion.identity;
            seqTemp.Play();
        }
        yield return new WaitForSeconds(0.4f);

        for (int i = 0; i < boxs.Length; ++i)
        {
            if (i == index)
                continue;

            HOTween.To(boxs[i].transform, 0.2f, new TweenParms().Prop("localScale", new Vector3(1.2f, 1.2f, 1.2f)).Ease(EaseType.EaseInBack));
        }
        yield return new WaitForSeconds(0.1f);

        for (int i = 0; i < boxs.Length; ++i)
        {
            if (i == index)
                continue;

            particleSystems[i].Play();
        }
        BMSoundHelper.Play("se_gethint");
        yield return new WaitForSeconds(0.1f);

        for (int i = 0; i < boxs.Length; ++i)
        {
            if (i == index)
                continue;

            boxs[i].gameObject.SetActive(false);
            hints[i].gameObject.SetActive(true);
        }
        yield return new WaitForSeconds(0.5f);

        BMSoundHelper.Play("se_questreward");
        // The winning item slides to the centre and grows to 1.5x, while the others keep their x
        // and drop to y -20 over 0.8s.
        HOTween.To(items[index].transform, 0.3f,new TweenParms().Prop("localPosition", Vector3.zero));
        HOTween.To(items[index].gameObject.transform, 0.3f, new TweenParms().Prop("localScale", Vector3.one * 1.5f));
        for (int i = 0; i < items.Length; ++i)
        {
            if (i == index)
                continue;

            HOTween.To(items[i].transform, 0.8f, new TweenParms().Prop("localPosition", new Vector3(items[i].transform.localPosition.x, -20f, 0f)));
        }
        yield return new WaitForSeconds(0.3f);

        HOTween.To(ribbon.transform, 0.3f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).Ease(EaseType.EaseOutBack));
        HOTween.To(shine.transform, 0.3f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).Ease(EaseType.EaseOutBack));
        yield return new WaitForSeconds(0.3f);

        // message1 shrinks before message2 grows, so the two messages never overlap.
        HOTween.To(message1.transform, 0.3f, new TweenParms().Prop("localScale", Vector3.zero));
        yield return new WaitForSeconds(0.3f);

        HOTween.To(message2.transform, 0.3f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBack));
        yield return new WaitForSeconds(0.3f);

        HOTween.To(btnRoot.gameObject.transform, 0.5f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).Ease(EaseType.EaseOutBack));

        // isGet is set while the buttons are still tweening in, so Escape from this point claims
        // the plain amount.
        this.isGet = true;
        block.SetActive(false);
    }

    IEnumerator coClearPopupAnimation()
    {
        // The item row, the title and the message each pop in 0.1s apart.
        BMSoundHelper.Play("se_clearpopup");
        itemRoot.gameObject.Popup(0.5f);

        yield return new WaitForSeconds(0.1f);
        title.gameObject.Popup(0.5f);

        yield return new WaitForSeconds(0.1f);
        messageRoot.gameObject.Popup(0.5f);
    }

    /// <summary>
    /// Before the reveal, Escape closes with no reward and nothing recorded. After it, Escape
    /// claims the plain amount, unless a claim has already hidden the buttons.
    /// </summary>
    void OnEscape()
    {
        if (isGet == false)
            Scene.ClosePopup("DailyRewardPopup");
        else if (btnRoot.gameObject.activeSelf)
            OnClickOK();
    }

}
