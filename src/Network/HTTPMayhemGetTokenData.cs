/*
 * Holds the token fields Uid, SessionKey, ExpirationDate and IsLogglyEnabled and wraps them in an
 * HTTPGameData response; the copy constructor copies all four.
 */
using LitJson;

namespace Network
{
	public class MayhemGetTokenData
	{
		public string Uid = string.Empty;
		public string SessionKey = string.Empty;
		public long ExpirationDate = 0;
		public bool IsLogglyEnabled;
		
		public MayhemGetTokenData()
		{
		}
		
		public MayhemGetTokenData(MayhemGetTokenData copy)
		{
			Uid = copy.Uid;
			SessionKey = copy.SessionKey;
			ExpirationDate = copy.ExpirationDate;
			IsLogglyEnabled = copy.IsLogglyEnabled;
		}
		
		public override string ToString ()
		{
			// Produces one labelled line per field, joined with newlines, in declaration order.
			string result = "Uid: " + Uid +"\nSessionKey: " + SessionKey + "\nExpirationDate: " + ExpirationDate + "\nIsLogglyEnabled: " + IsLogglyEnabled;
			
		    return result;
		}
	}
	
	public class HTTPMayhemGetTokenData : HTTPGameData
	{
		public MayhemGetTokenData Token = new MayhemGetTokenData();

		public HTTPMayhemGetTokenData() : base()
		{	
		}
	}
}
