using Game;
using UnityEngine;
using UnityEngine.UI;
using cyteria.bellevo.framework;
using strange.extensions.signal.impl;

public class SafeAreaInsets
{
    public SafeAreaInsets(int top=0, int bottom=0, int left=0, int right=0)
    {
        SetInsets(top, bottom, left, right);
    }
    public int TopInset { get; set; }
    public int BottomInset { get; set; }
    public int LeftInset { get; set; }
    public int RightInset { get; set; }
    public bool HasInsets { get { return (TopInset != 0 || BottomInset != 0 || LeftInset != 0 || RightInset != 0); } }
    public void SetInsets(int top, int bottom, int left, int right)
    {
        TopInset = top;
        BottomInset = bottom;
        LeftInset = left;
        RightInset = right;
    }
    public bool UpdateSafeArea(int top=0, int bottom=0, int left=0, int right=0)
    {
        bool updated = (top == TopInset && bottom == BottomInset && left == LeftInset && right == RightInset);
        if(!updated)
        {
            SetInsets(top, bottom, left, right);
        }
        return !updated;
    }

    public void SetMultiplier(float multiplier)
    {
        TopInset = Mathf.CeilToInt(TopInset * multiplier);
        BottomInset = Mathf.CeilToInt(BottomInset * multiplier);
        LeftInset = Mathf.CeilToInt(LeftInset * multiplier);
        RightInset = Mathf.CeilToInt(RightInset * multiplier);
    }

    public override bool Equals(object obj)
    {
        bool isEqual = false;
        SafeAreaInsets otherObj = obj as SafeAreaInsets;
        if(otherObj != null)
        {
            isEqual = (otherObj.TopInset == TopInset && otherObj.BottomInset == BottomInset && otherObj.RightInset == RightInset && otherObj.LeftInset == LeftInset);
        }
        return isEqual;
    }

    public override int GetHashCode()
    {
        return TopInset ^ BottomInset ^ LeftInset ^ RightInset;
    }
}

public class SafeArea : Singleton<SafeArea>
{
    public Signal SafeAreaUpdated = new Signal();

    public SafeArea()
    {
        SafeAreaInsets = new SafeAreaInsets();
    }

    public SafeAreaInsets SafeAreaInsets { get; private set; }

    public float Multiplier { get; set; }

    public void Init()
    {
        CalculateSafeArea(SafeAreaInsets);
        Singleton<Game.UISignals>.Instance.SafeAreaChanged.AddListener(OnOrientationChanged);
    }

    void OnOrientationChanged()
    {
        CalculateSafeArea(SafeAreaInsets);
    }

    protected void CalculateSafeArea(SafeAreaInsets safeAreaInsets)
    {
#if (UNITY_ANDROID)
        if (GetSDKInt() >= 28)
        {
            AndroidJavaObject cutout = new AndroidJavaClass("com.unity3d.player.UnityPlayer")
                .GetStatic<AndroidJavaObject>("currentActivity")
                .Call<AndroidJavaObject>("getWindow")
                .Call<AndroidJavaObject>("getDecorView")
                .Call<AndroidJavaObject>("getRootWindowInsets")
                .Call<AndroidJavaObject>("getDisplayCutout");

            if (cutout == null) return;
            int bottom = cutout.Call<int>("getSafeInsetBottom");
            int top = cutout.Call<int>("getSafeInsetTop");
            int left = 0;
            int right = 0;
            bool updated = safeAreaInsets.UpdateSafeArea(top, bottom, left, right);
            if(updated)
            {
                UnityEngine.RectTransform rt = (GlobalContext.Get().GetContextView() as UnityEngine.GameObject).GetComponent<UnityEngine.RectTransform>();
                this.Multiplier = this.CalculateMultiplier((float)UnityEngine.Screen.height, rt.rect.height);
                safeAreaInsets.SetMultiplier(Multiplier);
                SafeAreaUpdated.Dispatch();
            }            
        }
        Debug.Log("End");
#endif
    }

    private int GetSDKInt()
    {
        using (var version = new AndroidJavaClass("android.os.Build$VERSION"))
        {
            return version.GetStatic<int>("SDK_INT");
        }
    }

    public float CalculateMultiplier(float current, float target)
    {
        float multiplier = target / current;
        return multiplier;
    }
}
