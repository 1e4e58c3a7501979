/*
 * Holds per-user stat rows, each with a user ID, a stat type ID and value, a string value and a
 * rank, and gathers them in the StatsUser list of an HTTPGameData response.
 */
using System.Collections.Generic;
using System.Collections.Generic;
using LitJson;

namespace Network
{
	public class MayhemGetUserStatsData
	{
		public string UserId = string.Empty;
		public int StatTypeId = 0;
		public int Value = 0;
		public string StringValue = string.Empty;
		public string Rank = string.Empty; 
		
		public MayhemGetUserStatsData()
		{
		}
		
		/// <summary>
		/// Copies every field, including Rank.
		/// </summary>
		public MayhemGetUserStatsData(MayhemGetUserStatsData copy)
		{
			StatTypeId = copy.StatTypeId;
			UserId = copy.UserId;
			Value = copy.Value;
			StringValue = copy.StringValue;
			Rank = copy.Rank;
		}
	}
	
	public class HTTPMayhemGetUserStatsData : HTTPGameData
	{		
		public List<MayhemGetUserStatsData> StatsUser { get; private set;}
		
	
		public HTTPMayhemGetUserStatsData() : base()
		{	
			StatsUser = new List<MayhemGetUserStatsData>();
		}
	
		public HTTPMayhemGetUserStatsData(HTTPMayhemGetUserStatsData copy) : base()
		{
			StatsUser = new List<MayhemGetUserStatsData>();
			// Copies each row into a new object, so the two lists share no rows; url, ResultCode
			// and ErrorData are not copied.
			copy.StatsUser.ForEach(
				delegate(MayhemGetUserStatsData statsData) { StatsUser.Add(new MayhemGetUserStatsData(statsData));});
		}
		
	}
}
