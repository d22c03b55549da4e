// Stand-in for 2D Toolkit (tk2d) and its UI: sprites, text meshes, a pressable item and the
// scrolling page list, with the members the game's scripts call. Nothing is drawn.
using System;
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
}

public class tk2dBaseSprite : MonoBehaviour
{
    public Color color { get; set; } = Color.white;
}

public class tk2dSprite : tk2dBaseSprite
{
    public string spriteName;
}

public class tk2dTextMesh : MonoBehaviour
{
    public string text { get; set; } = string.Empty;
    public Color color { get; set; } = Color.white;

    // The text shows as it is set; there is no mesh to rebuild here.
    public void Commit()
    {
    }
}

public class tk2dUIItem : MonoBehaviour
{
    public event Action<tk2dUIItem> OnDownUIItem;
    public event Action<tk2dUIItem> OnUpUIItem;

    // The host presses and releases the item where a finger would.
    public void Press()
    {
        if (OnDownUIItem != null)
        {
            OnDownUIItem(this);
        }
    }

    public void Release()
    {
        if (OnUpUIItem != null)
        {
            OnUpUIItem(this);
        }
    }
}

public class tk2dUIScrollableArea : MonoBehaviour
{
    public float Value;
    public float ContentLength;
    public float VisibleAreaLength;
}

/// <summary>
/// Pages scrolled sideways. A page change is reported to the IScrollLevel that owns the list,
/// found on this object or a parent.
/// </summary>
public class tk2dUIScrollPage : MonoBehaviour
{
    public GameObject[] pages = new GameObject[0];

    public int PageIndex { get; private set; }

    public void ChangePage(int pageIndex, bool animate, float time)
    {
        PageIndex = Math.Max(0, Math.Min(pageIndex, pages.Length - 1));
        for (Transform node = transform; node != null; node = node.parent)
        {
            IScrollLevel owner = node.GetComponent<IScrollLevel>();
            if (owner != null)
            {
                owner.OnChangedPage(this, pages[PageIndex], PageIndex);
                return;
            }
        }
    }

    public void GoToNextPage()
    {
        ChangePage(PageIndex + 1, true, 0.5f);
    }

    public void GoToPrevPage()
    {
        ChangePage(PageIndex - 1, true, 0.5f);
    }
}
