/*
 * Gates cloud save, load and score queries on a Facebook login. Each public wrapper forwards to
 * the PlaytomicLeaderboard component only when IsLogin reports a reachable network and a stored
 * user id; otherwise it returns without invoking its callback. LogIn runs the Facebook login, then
 * a Graph API request for the user's profile, and stores the returned id under DATASYNC_FB_USERID.
 * LogOut ends the Facebook session and deletes that key. The stored id later identifies the
 * player's entry in the leaderboard table.
 */
using UnityEngine;
using Facebook.Unity;
using System.Collections.Generic;

public static class FacebookSync
{
    public static void GetScores(System.Action<List<PlayerScore>> callback)
    {
        if ( IsLogin() )
        {
            SingletonMonoBehaviour<PlaytomicLeaderboard>.Instance.GetScores (callback);
        }
    }

    public static void Save(System.Action<SYNC_MESSAGE> callback = null)
    {
        if( IsLogin() )
        {
            SingletonMonoBehaviour<PlaytomicLeaderboard>.Instance.SaveInfo( callback );
        }
    }

    public static void Load(System.Action<SYNC_MESSAGE> callback = null)
    {
        if( IsLogin() )
        {
            SingletonMonoBehaviour<PlaytomicLeaderboard>.Instance.SyncInfo( callback );
        }
    }

    public static void Load(List<PlayerScore> scores, System.Action<SYNC_MESSAGE> callback = null)
    {
        if( IsLogin() )
        {
            SingletonMonoBehaviour<PlaytomicLeaderboard>.Instance.SyncInfo( scores, callback );
        }
    }

    /// <summary>
    /// Checks only connectivity and the locally stored id, not the live Facebook session; the
    /// leaderboard methods separately require a current access token.
    /// </summary>
    public static bool IsLogin()
    {
        if( Application.internetReachability == NetworkReachability.NotReachable)
        {
            return false;
        }

        return PlayerPrefs.HasKey("DATASYNC_FB_USERID");
    }
        
    public static void LogOut()
    {
        FB.LogOut();
        // Removing the key makes IsLogin return false from now on, so every sync wrapper becomes a
        // no-op.
        PlayerPrefs.DeleteKey("DATASYNC_FB_USERID");
        PlayerPrefs.Save();
    }

    public static void LogIn(System.Action<bool> _callback = null)
    {
        List<string> permissions = new List<string>();
        permissions.Add("user_friends");

        // Each failure path (offline, not logged in, Graph error) reports false; true is reported
        // only after the id has been written and saved.
        FB.LogInWithReadPermissions(permissions, delegate (ILoginResult result)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                if (_callback != null)
                {
                    _callback(false);
                }
                return;
            }
            if (FB.IsLoggedIn)
            {
                DWATTHelper.logEvent("FB.Login", AccessToken.CurrentAccessToken.UserId, string.Empty);

                FB.API("me?fields=id,first_name,last_name,picture", HttpMethod.GET, delegate(IGraphResult meResponse)
                {
                    if (!string.IsNullOrEmpty(meResponse.Error))
                    {
                        if (_callback != null)
                        {
                            _callback(false);
                        }
                        return;
                    }
                    MyInfo myInfo = JsonFx.Json.JsonReader.Deserialize<MyInfo>(meResponse.RawResult);

                    // 회원가입
                    PlayerPrefs.SetString("DATASYNC_FB_USERID", myInfo.id);
                    PlayerPrefs.Save();

                    if (_callback != null)
                    {
                        _callback(true);
                    }
                });
            }
            else
            {
                if (_callback != null)
                {
                    _callback(false);
                }
            }
        });
    }
}
