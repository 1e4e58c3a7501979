/// <summary>
/// Defines ads that report readiness and can be shown, with a completion callback that says whether
/// the ad was clicked.
/// </summary>
public delegate void ShowCompletedDelegate(bool wasClicked);

public interface IArubaAd
{
    void Show(ShowCompletedDelegate showCompleted);

    bool IsLoaded { get; }
}
