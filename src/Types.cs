using UnityEngine;

public enum RateType
{
    NOTREALLY,
    LOVE,
    CLOSE
}

public enum SyncType
{
    SAVE,
    LOAD
}

public enum SYNC_MESSAGE
{
    CONNECTFAIL,
    SAVESUCCESS,
    SAVEFAIL,
    LOADSUCCESS,
    LOADFAIL
}

/// <summary>
/// The signed-in user as the graph's "me" answers it.
/// </summary>
public class MyInfo
{
    public string id;
}

public static class Director
{
    public static bool isShowReviewPopup = false;
}

/// <summary>
/// The one live T, created on its own GameObject on first use.
/// </summary>
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject(typeof(T).Name).AddComponent<T>();
            }
            return instance;
        }
    }
}
