/*
 * Plain response holders: HTTPGameData carries the URL, result code and error, its subclasses add
 * a raw string or byte array, and the Mayhem error type adds field, type and words details.
 */
using System;
using Elements;
using LitJson;



namespace Network
{
	#region Common Server Server Data 
	
	public class HTTPErrorData
	{
		public string Message = string.Empty;
	}

	public class HTTPSynergyErrorData : HTTPErrorData
	{
	}

	public class HTTPMayhemErrorData : HTTPErrorData
	{
		public string Field = string.Empty;
		public string Type  = string.Empty;
		public string Words = string.Empty;
	}

	public class HTTPGameData
	{
		public string url;
		public int ResultCode = 0;
		
		public HTTPErrorData ErrorData;
	}	
	
	public class HTTPWebRequestData : HTTPGameData
	{
		public string rawData = string.Empty;
	}

	public class HTTPWebRequestBinaryData : HTTPGameData
	{
		public byte[] rawData;
	}
	#endregion
}
