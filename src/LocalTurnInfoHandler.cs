/// <summary>
/// Handler for LocalTurnInfoView prefab
/// </summary>
public class LocalTurnInfoHandler : BaseTurnInfoHandler
{
}
