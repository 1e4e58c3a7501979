/*
 * Builds Graph API request URLs for the signed-in user's profile, the user's friends, the user's
 * invitable friends and a profile looked up by id. Each method fills a parameter dictionary with a
 * field list and the access token. The last three methods also add an ids value. Each then passes
 * the base URL, a versioned path and the parameters to NimbleManager.GenerateURL.
 */
using System.Collections.Generic;

public static class FactoryRequestFacebook
{
	private const string URL = "https://graph.facebook.com";
	/// <summary>
	/// Prefixed with "v" in every path, so each request path begins with the version segment, such
	/// as "/v2.6/me".
	/// </summary>
	private const string API_VERSION = "2.6";

    // https://developers.facebook.com/docs/graph-api/reference/user/picture/
    private const string kImageSizeFB = "100";

	public static string GetUrlMyInfo(string token)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("fields", "id,name,birthday,picture.width(" + kImageSizeFB + ").height(" + kImageSizeFB + ")");
        parameters.Add("access_token", token);

		return cyteria.bellevo.framework.NimbleManager.GenerateURL(URL, "/v" + API_VERSION + "/me", parameters);
	}

    public static string GetUrlFriends(string token, string userId)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("ids", userId);
		parameters.Add("fields", "id,first_name,name,picture.width(" + kImageSizeFB + ").height(" + kImageSizeFB + ")");
        parameters.Add("access_token", token);

		return cyteria.bellevo.framework.NimbleManager.GenerateURL(URL, "/v" + API_VERSION + "/friends", parameters);
    }

    public static string GetUrlFriendsInvitable(string token, string userId)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("ids", userId);
		parameters.Add("fields", "id,first_name,name,picture.width(" + kImageSizeFB + ").height(" + kImageSizeFB + ")");
        parameters.Add("access_token", token);

		return cyteria.bellevo.framework.NimbleManager.GenerateURL(URL, "/v" + API_VERSION + "/invitable_friends", parameters);
    }

    public static string GetProfileInfo(string token, string userId)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("ids",         userId );
        parameters.Add("fields",    "id,name,picture.width(" + kImageSizeFB + ").height(" + kImageSizeFB + ")" );
        parameters.Add("access_token",         token );

		// Unlike the other three, the path ends at the version root, so the requested profiles are
		// chosen only by the ids parameter.
		return cyteria.bellevo.framework.NimbleManager.GenerateURL(URL, "/v" + API_VERSION + "/",       parameters );
    }
}
