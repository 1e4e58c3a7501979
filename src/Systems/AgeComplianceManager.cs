using cyteria.bellevo.framework;

namespace Systems
{
	/// <summary>
	/// Youth protection: a player marked underage by the age gate ("CoppaUnderage") gets no
	/// tracking, notifications, events or best word.
	/// </summary>
	public class AgeComplianceManager : Singleton<AgeComplianceManager>
	{
		public bool IsUserUnderage()
		{
			SaveManager saveManager = SaveManager.Instance;
			return saveManager != null && saveManager.GetBool("CoppaUnderage", false);
		}
	}
}
