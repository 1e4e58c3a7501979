/*
 * Wraps one message string, empty by default, in an HTTPGameData response; the copy constructor
 * copies only that string.
 */
using LitJson;

namespace Network
{
	public class MayhemGetMesageData
	{
		public string Message = string.Empty;
		
		public MayhemGetMesageData()
		{
		}
		
		public MayhemGetMesageData(MayhemGetMesageData copy)
		{
			Message = copy.Message;
		}
	}
	
	public class HTTPMayhemGetMessageData : HTTPGameData
	{
		public MayhemGetMesageData MessageData = new MayhemGetMesageData();

		public HTTPMayhemGetMessageData() : base()
		{	
		}
	}
}
