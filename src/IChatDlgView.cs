/// <summary>
/// Chat dialog view contract: set mute state, receive submitted text.
/// </summary>
public interface IChatDlgView
{
    void ChangeMuteStatus(bool mute);
    void OnTextSubmitted(string text);
}
