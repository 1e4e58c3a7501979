namespace Engine
{
	/// <summary>
	/// Interface which is used to encapsulate the logic required to determine the final score
	/// of a given player.
	/// </summary>
	public interface IPlayerScoreSetter
	{
		int GetValueToSet();
	}
}
