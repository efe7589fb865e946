// Stand-in for the Facebook SDK (Facebook.Unity): sign-in as the user named by FB_USER_ID and
// FB_FIRST_NAME (none set: the login comes back cancelled), and a Canvas.Pay that never pays.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        bool Cancelled { get; }
    }

    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    sealed class Result : IGraphResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
        public bool Cancelled { get; set; }
        public Texture2D Texture { get; set; }

        public override string ToString()
        {
            return Error != null ? "Error: " + Error : Cancelled ? "Cancelled" : "Success: " + string.Join(", ", ResultDictionary);
        }
    }

    public static class FB
    {
        static string userId;

        public static bool IsLoggedIn { get { return userId != null; } }

        /// <summary>
        /// onHideUnity is never called here, unlike in the SDK.
        /// </summary>
        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            userId = null;
            onInitComplete?.Invoke();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<IResult> callback)
        {
            userId = Environment.GetEnvironmentVariable("FB_USER_ID");
            callback(new Result { Cancelled = userId == null });
        }

        /// <summary>
        /// The query and method are not read: once signed in, every call answers with the same id
        /// and first_name, and Texture stays null, whereas the Graph API answers the query that was
        /// asked and gives a texture for picture queries.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            var result = new Result();
            if (userId == null) result.Error = "not logged in";
            else
            {
                result.ResultDictionary["id"] = userId;
                result.ResultDictionary["first_name"] = Environment.GetEnvironmentVariable("FB_FIRST_NAME") ?? userId;
            }
            callback(result);
        }

        public static class Canvas
        {
            // The billing stand-in: every purchase comes back unpaid.
            public static void Pay(string product, string action = "purchaseitem", int quantity = 1, FacebookDelegate<IResult> callback = null)
            {
                callback?.Invoke(new Result { Error = "payment not completed: " + product + " x" + quantity + " (" + action + ")" });
            }
        }
    }
}

namespace Facebook.Unity.Example
{
    // Stand-in for the SDK example menu base: draws the menu of GetGui and the last result.
    public abstract class MenuBase : MonoBehaviour
    {
        string lastResponse = "";

        protected abstract void GetGui();

        void OnGUI()
        {
            GetGui();
            GUILayout.Label("Result: " + lastResponse);
        }

        protected bool Button(string label)
        {
            return GUILayout.Button(label);
        }

        protected void LabelAndTextField(string label, ref string text)
        {
            GUILayout.Label(label);
            text = GUILayout.TextField(text);
        }

        protected void HandleResult(IResult result)
        {
            lastResponse = result == null ? "Null Response" : result.ToString();
        }
    }
}
