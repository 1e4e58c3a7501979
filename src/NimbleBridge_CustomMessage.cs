using System;
using System.Runtime.InteropServices;

/// <summary>
/// Custom message carrying a recipient, a type and a string payload, all stored natively and read
/// back through the handle.
/// </summary>
public class NimbleBridge_CustomMessage : NimbleBridge_MessagingMessage
{
	[DllImport ("NimbleCInterfaceMessaging")]
	private static extern string NimbleBridge_CustomMessage_getRecipientUserId (NimbleBridge_MessagingMessage wrapper);

	[DllImport ("NimbleCInterfaceMessaging")]
	private static extern string NimbleBridge_CustomMessage_getCustomType (NimbleBridge_MessagingMessage wrapper);

	[DllImport ("NimbleCInterfaceMessaging")]
	private static extern string NimbleBridge_CustomMessage_getPayload (NimbleBridge_MessagingMessage wrapper);

	[DllImport ("NimbleCInterfaceMessaging")]
	private static extern string NimbleBridge_CustomMessage_getPayloadType (NimbleBridge_MessagingMessage wrapper);

	/// <summary>
	/// Nulls pass straight through as native strings; payloadType defaults to null when the caller
	/// omits it.
	/// </summary>
	[DllImport ("NimbleCInterfaceMessaging")]
	private static extern IntPtr NimbleBridge_CustomMessage_CustomMessage(string recipientUserId, string customType, string payload, string payloadType);

	///Constructor.
	public NimbleBridge_CustomMessage (string recipientUserId, string customType, string payload, string payloadType = null) :
		base (NimbleBridge_CustomMessage_CustomMessage(recipientUserId, customType, payload, payloadType))
	{
	}

	///Constructor.
	internal NimbleBridge_CustomMessage (IntPtr handle) : base (handle)
	{
	}

	///Recipient userId to send this message to.
	public string GetRecipientUserId()
	{
		return NimbleBridge_CustomMessage_getRecipientUserId(this);
	}

	///Custom type of this message. The recipient application can use this field to determine
	/// the action it needs to take for a given message.
	public string GetCustomType()
	{
		// The recipient uses this value to decide how to handle the message, so sender and
		// receiver must agree on its spelling.
		return NimbleBridge_CustomMessage_getCustomType(this);
	}

	///Payload of this message. Client can optionally specify custom data in the form of string
	/// values in the this payload field.
	public string GetPayload()
	{
		return NimbleBridge_CustomMessage_getPayload(this);
	}

	///Type of payload.
	public string GetPayloadType()
	{
		return NimbleBridge_CustomMessage_getPayloadType(this);
	}

}
