/*
 * Holds game preferences as code/value string pairs in a list and wraps them in an HTTPGameData
 * response that starts with an empty preference set.
 */
using System.Collections.Generic;
using System.Collections.Generic;
using LitJson;

namespace Network
{
	public class MayhemGamePreferenceData
	{
		public string Code = string.Empty;
		public string Value = string.Empty;
		
		public MayhemGamePreferenceData()
		{
		}
		
		public MayhemGamePreferenceData(MayhemGamePreferenceData copy)
		{
			Code = copy.Code;
			Value = copy.Value;
		}
	}
	
	public class MayhemGamePreferencesData
	{
		public List<MayhemGamePreferenceData> List { get; private set;}
		
		public MayhemGamePreferencesData()
		{
			List = new List<MayhemGamePreferenceData>();
		}
		
		public MayhemGamePreferencesData(MayhemGamePreferencesData copy)
		{
			List = new List<MayhemGamePreferenceData>();
			// Adds a fresh copy of each entry, so edits to one list's entries leave the other's
			// untouched; a null copy.List throws.
			copy.List.ForEach(
				delegate(MayhemGamePreferenceData gamePreferece) { List.Add(new MayhemGamePreferenceData(gamePreferece));});
		}
	}	

	public class HTTPMayhemGamePreferencesData : HTTPGameData
	{	
		public MayhemGamePreferencesData GamePreferences = new MayhemGamePreferencesData();

		public HTTPMayhemGamePreferencesData() : base()
		{	
		}
	}
}
