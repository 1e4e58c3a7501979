/*
 * Lets Android Java plugin code call back into C#. Each class implements the Java interface named
 * in its base constructor, and its callback forwards to the NimbleManager singleton. The web
 * view's result is parsed as JSON for OriginAuthCallback, while game request data and error go
 * through unparsed.
 */
using UnityEngine;
using cyteria.bellevo.framework;
using SimpleJSON;

namespace cyteria.bellevo.framework
{
    #region Callback Class for Plug in and the Native code
    
    internal class AndroidPluginCallback : AndroidJavaProxy, ILoggable
    {
        public AndroidPluginCallback() : base("com.ea.scrabble.WebView.WebViewCallback") { }

        /// <summary>
        /// AndroidJavaProxy dispatches by method name, so this must match the Java interface's
        /// method.
        /// </summary>
        public void callback(string retValue)
        {
            Singleton<NimbleManager>.Instance.OriginAuthCallback(JSONNode.Parse(retValue));
        }
    }
    
    internal class GameRequestPluginCallback : AndroidJavaProxy, ILoggable
    {
        public GameRequestPluginCallback() : base("com.ea.scrabble.facebook.ScrabbleFacebookCallback") { }
         
        public void callback (string data, string error)
        {
            Singleton<NimbleManager>.Instance.GameRequestCallback(data, error);
        }
    }
    #endregion
}
