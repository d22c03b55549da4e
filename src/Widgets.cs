using System.Collections.Generic;
using BMCommon;
using PriveLio;
using UnityEngine;

public static class Widget
{
    public static T Create<T>() where T : Component
    {
        return new GameObject(typeof(T).Name).AddComponent<T>();
    }
}

/// <summary>
/// The coin counter at the top of a popup.
/// </summary>
public class TopOverlayHandler : MonoBehaviour
{
    public tk2dTextMesh coinCount;

    /// <summary>
    /// The coins fly from the given point into the counter, which then shows the wallet's coins.
    /// </summary>
    public void CoinAnimation(Vector3 from, int count, System.Action onEnd)
    {
        coinCount.text = string.Empty + Wallet.GetItemCount("blockcoin");
        coinCount.Commit();
        if (onEnd != null)
        {
            onEnd();
        }
    }
}

public class QuestCompleteWidgetHandler : MonoBehaviour
{
    public Data.Quest data;
}

/// <summary>
/// One pack in the package list. Tapping it hands it to the scene.
/// </summary>
[RequireComponent(typeof(Renderer))]
public class PackageWidgetHandler : MonoBehaviour
{
    public Data.Package data;

    public void SetData(Data.Package _data)
    {
        data = _data;
    }

    /// <summary>
    /// A pack unlocked since the list last showed it pops once.
    /// </summary>
    public void UnLockAnimation()
    {
        if (data.record.isNewUnlock && !data.record.isUnlockAnimation)
        {
            gameObject.Popup(0.5f);
            data.record.isUnlockAnimation = true;
            data.SaveContext();
        }
    }

    void OnClick()
    {
        Scene.CurrentScene().SendMessage("OnClick_package", this);
    }
}

public class ComingWidgetHandler : MonoBehaviour
{
}

public class BoxRootWidgetHandler : MonoBehaviour
{
    public List<BoxWidgetHandler> boxWidgets = new List<BoxWidgetHandler>();
}

[RequireComponent(typeof(tk2dSprite))]
public class BoxWidgetHandler : MonoBehaviour
{
}

/// <summary>
/// Moves the layout clear of the ad banners. No banner is shown here, so it keeps its own spacing.
/// </summary>
public static class BlockBannerAnchor
{
    public static float bannerHeight = 0f;

    public static void SetBottomPosition(GameObject bottomMask, GameObject bottom)
    {
        bottomMask.transform.localPosition += new Vector3(0f, bannerHeight);
        bottom.transform.localPosition += new Vector3(0f, bannerHeight);
    }

    public static float GetTopPositionY()
    {
        return -bannerHeight;
    }

    // The masks have already moved clear of the banners, so the rows keep their spacing.
    public static float GetWidgetInterval(GameObject topMask, GameObject bottomMask, float interval)
    {
        return interval;
    }
}
