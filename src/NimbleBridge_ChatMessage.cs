using System;
using System.Runtime.InteropServices;

/// <summary>
/// Chat message whose text lives in the native messaging library; this object only forwards reads
/// and writes to it by handle.
/// </summary>
public class NimbleBridge_ChatMessage : NimbleBridge_MessagingMessage
{
	[DllImport ("NimbleCInterfaceMessaging")]
	private static extern string NimbleBridge_ChatMessage_getText (NimbleBridge_MessagingMessage wrapper);

	[DllImport ("NimbleCInterfaceMessaging")]
	private static extern void NimbleBridge_ChatMessage_setText (NimbleBridge_MessagingMessage wrapper, string text);

	[DllImport ("NimbleCInterfaceMessaging")]
	private static extern IntPtr NimbleBridge_ChatMessage_ChatMessage(string text);

	///Constructor.
	public NimbleBridge_ChatMessage (string text) : base (NimbleBridge_ChatMessage_ChatMessage(text))
	{
	}

	///Constructor.
	internal NimbleBridge_ChatMessage (IntPtr handle) : base (handle)
	{
	}

	///Text of this message.
	///The recipient of this message will have access to this text value.
	public string GetText()
	{
		// Each call reads from the native side, so the result reflects any change made through
		// SetText.
		return NimbleBridge_ChatMessage_getText(this);
	}

	///Text of this message.
	///The recipient of this message will have access to this text value.
	public void SetText (string text)
	{
		NimbleBridge_ChatMessage_setText (this, text);
	}

}
