using UnityEngine;

/// <summary>
/// This class encapsulates all functions needed to copy text into clipboard. 
/// </summary>
public static class ClipboardHelper
{
    /// <summary>
    /// Android only. Calls a CopyToClipboard method that the current Unity activity must provide,
    /// and ignores its bool result. The using blocks release the Java references.
    /// </summary>
    public static void CopyToClipboard(string userVisibleLabel, string text)
    {
        using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                obj_Activity.Call<bool>("CopyToClipboard", userVisibleLabel, text);
            }
        }
    }
}
