/*
 * Opens a URL through Unity after trimming surrounding whitespace, and ignores null or empty
 * input.
 */
using System;
using UnityEngine;

namespace Utils
{
    public static class SystemUtils
    {
        public static void openURL(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            
            Application.OpenURL(url.Trim());
            
        }
    }
}
