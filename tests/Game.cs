using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// A fresh game for each test: no saved progress, no coins, the shipped data loaded again, the
/// screens built by the host and the basic package list entered. Logged lines are kept.
/// </summary>
public static class Game
{
    public static readonly List<string> Logs = new List<string>();

    static Game()
    {
        Application.logMessageReceived += (message, stackTrace, type) => Logs.Add(type + ": " + message);
    }

    public static void Start()
    {
        Environment.CurrentDirectory = AppContext.BaseDirectory;
        PlayerPrefs.DeleteAll();
        PriveLio.Wallet.inventory.Clear();
        DataContainer<Data.Root>.Data = null;
        UnityEngine.Object.Destroy(Scene.Instance.gameObject);
        OverlayQue.ResetOverlays();
        OverlayQue.isOpenedOverlay = false;
        OverlayQue.available = true;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        FB.LogOut();
        Director.isShowReviewPopup = false;
        GameMode.gameMode = GameType.TRIANGLE;
        PlannerBuild.Instance.updateNumber = 0;
        Logs.Clear();
        Host.BuildScreens();
        Scene.ChangeTo("PackageScene", false);
        EngineLoop.RunFrame();
    }

    public static T Open<T>() where T : Component
    {
        return Scene.Popups[0].gameObject.GetComponent<T>();
    }
}
