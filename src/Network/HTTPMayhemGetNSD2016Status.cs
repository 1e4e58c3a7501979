/*
 * Holds three long time values on an HTTPGameData response; the copy constructor copies only these
 * three and leaves url, ResultCode and ErrorData at their defaults.
 */
using LitJson;

namespace Network
{
	public class HTTPMayhemGetNSD2016Status : HTTPGameData
	{		
		public long EventStartTime = 0;
		public long EventFinishTime = 0;
		public long ServerTime = 0;
		
		public HTTPMayhemGetNSD2016Status() : base()
		{	
		}
	
		public HTTPMayhemGetNSD2016Status(HTTPMayhemGetNSD2016Status copy) : base()
		{
			ServerTime = copy.ServerTime;
			EventStartTime = copy.EventStartTime;
			EventFinishTime = copy.EventFinishTime;
		}
	}

}
