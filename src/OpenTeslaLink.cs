using UnityEngine;

/// <summary>
/// Opens the customer-support page in the browser as soon as it is made.
/// </summary>
public class OpenTeslaLink
{
	private const string SUPPORT_URL = "https://support.example/contact";

	public OpenTeslaLink()
	{
		Application.OpenURL(SUPPORT_URL);
	}
}
