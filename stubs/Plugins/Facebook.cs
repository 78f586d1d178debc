// Stand-in for the Facebook Unity SDK (Facebook.Unity): sign-in stand-in that never logs in. Init works, a login
// answers as cancelled by the player (so the game falls back to a guest login), and Graph API, app request and
// share calls answer with an error.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST }

    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { }
    public interface IAppRequestResult : IResult { }
    public interface IShareResult : IResult { }

    internal class Result : ILoginResult, IGraphResult, IAppRequestResult, IShareResult
    {
        public string Error { get; set; }
        public string RawResult { get; set; }
        public bool Cancelled { get; set; }

        internal static Result Failed() => new Result { Error = "Not logged in", RawResult = "{\"error\":\"Not logged in\"}" };
    }

    /// <summary>Null while no one is logged in, which is always.</summary>
    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; private set; }
        public string UserId { get; private set; }
        public string TokenString { get; private set; }
    }

    public static class FB
    {
        public static bool IsLoggedIn => false;
        public static bool IsInitialized { get; private set; }
        public static string AppId => "0";

        public static void Init(Action onInitComplete)
        {
            IsInitialized = true;
            Debug.Log("FB.Init");
            if (onInitComplete != null) onInitComplete();
        }

        public static void LogOut()
        {
            Debug.Log("FB.LogOut");
        }

        /// <summary>Answers at once with a cancelled login: Cancelled is true, Error is null.</summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Debug.Log("FB.LogInWithReadPermissions: cancelled");
            if (callback != null) callback(new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" });
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            Debug.Log("FB.API " + method + " " + query + ": not logged in");
            if (callback != null) callback(Result.Failed());
        }

        public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds,
            int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
        {
            Debug.Log("FB.AppRequest " + title + ": not logged in");
            if (callback != null) callback(Result.Failed());
        }

        public static void FeedShare(string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri picture,
            string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            Debug.Log("FB.FeedShare " + linkName + ": not logged in");
            if (callback != null) callback(Result.Failed());
        }
    }
}
