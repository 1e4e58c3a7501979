namespace Utils
{
	/// <summary>
	/// Parts of a save game entry
	/// </summary>
	public enum SGEntryType
	{
		sgValid = 0,
		sgName = 1,
		sgType = 2,
		sgValue = 3,
	}

	/// <summary>
	/// Value types of a save game entry
	/// </summary>
	public enum SGType
	{
		sgInt = 0,
		sgString = 1,
		sgBool = 2,
		sgBinary = 3,
		sgGroup = 4,
		sgUInt64 = 5,
		/// <summary>
		/// This is the number of value types above, not a type. Keep it last so it equals that
		/// count.
		/// </summary>
		sgCount = 6,
	}
}
