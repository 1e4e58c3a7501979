/*
 * Holds a user URI and a signup time, which default to empty and DateTime.MinValue, inside an
 * HTTPGameData response; the copy constructor copies both fields.
 */
using System;
using LitJson;

namespace Network
{
	public class MayhemGetUserData
	{		
		public string URI = string.Empty;
		public System.DateTime SignupTime = DateTime.MinValue;
		
		public MayhemGetUserData()
		{
		}
		
		public MayhemGetUserData(MayhemGetUserData copy)
		{
			URI = copy.URI;
			SignupTime = copy.SignupTime;
	 	}
	}
	
	public class HTTPMayhemGetUserData : HTTPGameData
	{
		public MayhemGetUserData User = new MayhemGetUserData();

		public HTTPMayhemGetUserData() : base()
		{	
		}
	}
}
