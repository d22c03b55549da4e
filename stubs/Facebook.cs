// Stand-in for the Facebook SDK sign-in (Facebook.Unity): a sign-in service that is not rebuilt.
// Signing in signs in the one local user of this machine, while the network is reachable, and
// the graph answers "me" with that user's id.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result);

    public interface ILoginResult
    {
    }

    public interface IGraphResult
    {
        string RawResult { get; }
        string Error { get; }
    }

    public enum HttpMethod
    {
        GET
    }

    public class AccessToken
    {
        public AccessToken(string userId)
        {
            UserId = userId;
        }

        public string UserId { get; private set; }

        // No token while signed out.
        public static AccessToken CurrentAccessToken { get; internal set; }
    }

    public static class FB
    {
        class Result : ILoginResult, IGraphResult
        {
            public string RawResult { get; set; }
            public string Error { get; set; }
        }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                AccessToken.CurrentAccessToken = new AccessToken("local-" + Environment.UserName);
            }
            callback(new Result { RawResult = string.Empty });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            Dictionary<string, string> answer = new Dictionary<string, string>();
            if (query.StartsWith("me") && IsLoggedIn)
            {
                answer["id"] = AccessToken.CurrentAccessToken.UserId;
            }
            else
            {
                answer["error"] = "not signed in";
            }
            string error;
            answer.TryGetValue("error", out error);
            callback(new Result { RawResult = JsonFx.Json.JsonWriter.Serialize(answer), Error = error });
        }
    }
}
