/*
 * Screens run their handlers through the interfaces below: opening looks the screen's GameObject
 * up by name, activates it, then calls DoDataExchange followed by OnEnterScene or OnEnterPopup;
 * leaving calls OnLeave and then deactivates it. All state lives on the singleton Instance: the
 * name-to-object table that Add fills, the current scene, the popup queue and the overlays. Add
 * must come before a screen is opened, because the lookup happens only when the screen opens. Send
 * routes input to the top screen unless Lock is on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An opened popup gets DoDataExchange, then OnEnterPopup with its param; OnLeavePopup runs before
/// it is deactivated.
/// </summary>
public interface IPopupWnd
{
    void DoDataExchange();
    void OnEnterPopup(object param);
    void OnLeavePopup();
}

/// <summary>
/// A scene gets DoDataExchange, then OnEnterScene; OnLeaveScene runs before it is deactivated, when
/// another scene replaces it.
/// </summary>
public interface IGameScene
{
    void DoDataExchange();
    void OnEnterScene(object param);
    void OnLeaveScene();
}

public interface IScrollLevel
{
    void OnChangedPage(tk2dUIScrollPage scrollPage, GameObject page, int pageIndex);
    void OnUpdatePage(tk2dUIScrollPage scrollPage, GameObject page, int pageIndex);
    void OnUpdateLevel(tk2dUIScrollPage scrollPage, GameObject level, int pageIndex, int levelIndex, out bool enable);
}

/// <summary>
/// Screen manager: one scene at a time, one popup open with the rest queued behind it, and
/// overlays. Screens are GameObjects named as the code names them, handed in by Add as loading
/// their scene would; a name with no screen is still opened and recorded with its param.
/// </summary>
public class Scene : SingletonMonoBehaviour<Scene>
{
    /// <summary>
    /// One opened or queued screen; gameObject stays null when no screen was added under its name,
    /// and isOpen stays false while a popup waits in the queue.
    /// </summary>
    public class Screen
    {
        public string name;
        public object param;
        public GameObject gameObject;
        public Action<object> callback;
        public bool isOpen;
    }

    /// <summary>
    /// Filled by Add; adding a second object with the same name replaces the first.
    /// </summary>
    private Dictionary<string, GameObject> screens = new Dictionary<string, GameObject>();
    private Screen scene;
    // The first popup is the open one; the others wait in order.
    private List<Screen> popups = new List<Screen>();
    private List<Screen> overlays = new List<Screen>();
    /// <summary>
    /// Only Send reads this flag; opening and closing screens work while it is set.
    /// </summary>
    private bool isLocked;

    public static Screen Current { get { return Instance.scene; } }
    public static List<Screen> Popups { get { return Instance.popups; } }
    public static List<Screen> Overlays { get { return Instance.overlays; } }

    public static void Add(GameObject screen)
    {
        // Deactivated at once, so only opened screens are active.
        screen.SetActive(false);
        Instance.screens[screen.name] = screen;
    }

    public static void ChangeTo(string name, object param = null)
    {
        if (Instance.scene != null)
        {
            IGameScene leaving = Handler<IGameScene>(Instance.scene);
            if (leaving != null)
            {
                leaving.OnLeaveScene();
            }
            Show(Instance.scene, false);
        }
        // A new record is made each time, so changing to the same name leaves that scene and
        // enters it again.
        Instance.scene = Open(new Screen { name = name, param = param });
        IGameScene handler = Handler<IGameScene>(Instance.scene);
        if (handler != null)
        {
            handler.DoDataExchange();
            handler.OnEnterScene(param);
        }
    }

    public static GameObject CurrentScene()
    {
        return Instance.scene == null ? null : Instance.scene.gameObject;
    }

    public static void QueuePopup(string name, object param = null, Action<object> callback = null)
    {
        // Opened at once only when no popup is ahead of it.
        Instance.popups.Add(new Screen { name = name, param = param, callback = callback });
        OpenNextPopup();
    }

    public static void ClosePopup(string name, object result = null)
    {
        // Only the open front popup closes, and only when the name matches; otherwise nothing
        // happens and its callback does not run.
        if (!IsPopupOpen(name))
        {
            return;
        }
        Screen popup = Instance.popups[0];
        Instance.popups.RemoveAt(0);
        IPopupWnd handler = Handler<IPopupWnd>(popup);
        if (handler != null)
        {
            handler.OnLeavePopup();
        }
        Show(popup, false);
        if (popup.callback != null)
        {
            // The callback runs after the popup has left and been hidden, but before the next
            // popup opens; a popup it queues goes behind those already waiting.
            popup.callback(result);
        }
        OpenNextPopup();
    }

    public static bool IsPopupOpen(string name)
    {
        return Instance.popups.Count > 0 && Instance.popups[0].isOpen && Instance.popups[0].name == name;
    }

    public static void ShowOverlay(string name, object param = null)
    {
        // Overlays get no handler calls; the same name can be shown twice, and CloseOverlay
        // removes the first match.
        Instance.overlays.Add(Open(new Screen { name = name, param = param }));
    }

    public static void CloseOverlay(string name)
    {
        Screen overlay = Instance.overlays.Find(item => item.name == name);
        if (overlay != null)
        {
            Instance.overlays.Remove(overlay);
            Show(overlay, false);
        }
    }

    /// <summary>
    /// The message is ignored.
    /// </summary>
    public static void Lock(bool isLock, string message)
    {
        Instance.isLocked = isLock;
    }

    public static void Unlock()
    {
        Instance.isLocked = false;
    }

    /// <summary>
    /// Input from the player: a button's message, or "OnEscape" for the back key, goes to the open
    /// popup, else to the scene. Nothing is sent while locked or to a screen that has no object.
    /// </summary>
    public static bool Send(string message, object arg = null)
    {
        // The front popup takes input ahead of the scene.
        Screen top = Instance.popups.Count > 0 ? Instance.popups[0] : Instance.scene;
        if (Instance.isLocked || top == null || top.gameObject == null)
        {
            return false;
        }
        // The message goes to the screen's root object.
        top.gameObject.SendMessage(message, arg);
        return true;
    }

    private void Update()
    {
        OverlayQue.Process();
    }

    private static void OpenNextPopup()
    {
        // Guards against opening the front popup twice.
        if (Instance.popups.Count == 0 || Instance.popups[0].isOpen)
        {
            return;
        }
        Screen popup = Open(Instance.popups[0]);
        IPopupWnd handler = Handler<IPopupWnd>(popup);
        if (handler != null)
        {
            handler.DoDataExchange();
            handler.OnEnterPopup(popup.param);
        }
    }

    private static Screen Open(Screen screen)
    {
        // An unknown name leaves gameObject null, yet the screen is still marked open and
        // recorded.
        Instance.screens.TryGetValue(screen.name, out screen.gameObject);
        screen.isOpen = true;
        Show(screen, true);
        return screen;
    }

    private static void Show(Screen screen, bool isShow)
    {
        if (screen.gameObject != null)
        {
            screen.gameObject.SetActive(isShow);
        }
    }

    private static T Handler<T>(Screen screen) where T : class
    {
        // GetComponent with an interface type returns a component implementing it, or null when
        // the screen has no object.
        return screen.gameObject == null ? null : screen.gameObject.GetComponent<T>();
    }
}
