/*
 * Builds the parts of an HTTP request: a URL with escaped query parameters appended, a body that
 * is given directly, form-encoded from a dictionary or written as JSON, the HTTP method and a
 * header collection. URL and body are computed once in the constructors and exposed read-only,
 * while Headers returns the HTTPHeaders instance itself.
 */
using System.Collections.Generic;
using System.Text;
using LitJson;
using UnityEngine;

namespace Network {
	public class HTTPDescription 
	{
		private string _url;
		private HTTPMethod _HTTPMethod;
		private string _postBody = string.Empty;
		private HTTPHeaders _HTTPHeaders = new HTTPHeaders();
		/// <summary>
		/// Separator placed between key=value pairs of a form body; it is a carriage return alone.
		/// </summary>
		private const string NEW_LINE = "\r";
		
		// create from dictionary
		public HTTPDescription (string url, Dictionary<string, string> urlParam, System.Collections.Generic.Dictionary<string, object> postBodyDictionary, HTTPMethod httpMethod, bool isJsonPostBody = false)
		{
			_HTTPMethod = httpMethod;
			// For {"a":"b"} the JSON branch gives {"a":"b"} and the form branch gives a=b.
			_postBody = isJsonPostBody ? FromDictionaryToJson (postBodyDictionary) : GenerateBodyString (postBodyDictionary);
			_url = GenerateUrlString (url, urlParam);
		}
		
		/// <summary>
		/// The body keeps the empty string from its field initializer.
		/// </summary>
		public HTTPDescription (string url, Dictionary<string, string> urlParam, HTTPMethod httpMethod)
		{
			_HTTPMethod = httpMethod;
			_url = GenerateUrlString (url, urlParam);
		}
		
		/// <summary>
		/// The URL is used unchanged; no query string is appended.
		/// </summary>
		public HTTPDescription (string url, HTTPMethod httpMethod)
		{
			_HTTPMethod = httpMethod;
			_postBody = string.Empty;
			_url = url;
		}
		
		public HTTPDescription(string url, Dictionary<string, string> urlParam, string postBody, HTTPMethod httpMethod)
		{
			_HTTPMethod = httpMethod;
			_postBody = postBody;
			_url = GenerateUrlString (url, urlParam);
		}
		
		public string Url {
			get {
				return _url;
			}
		}
		
		public string Body {
			get {
				return _postBody;
			}
		}

		public string FormattedHeaders {
			get {
				return _HTTPHeaders.GetFormattedHeaders();
			}
		}

		public HTTPHeaders Headers {
			get {
				return _HTTPHeaders;
			}
		}

		public HTTPMethod HTTPMethod {
			get {
				return _HTTPMethod;
			}
		}
		
		private string GenerateUrlString (string url, Dictionary<string, string> urlParam)
		{
			return url + GenerateUrlParamString (urlParam);
		}
		
		private string GenerateBodyString (System.Collections.Generic.Dictionary<string, object> postBodyDictionary)
		{
			var bodyString = new StringBuilder ();
			foreach (KeyValuePair<string, object> pair in postBodyDictionary) {
				// Appended only when something is already written, so there is no leading
				// separator.
				if (bodyString.Length != 0) {
					bodyString.Append (NEW_LINE);
				}
				
				bodyString.Append (pair.Key);
				bodyString.Append ("=");
				// Only the value is escaped; the key is appended as is, and the value is read with
				// an as-cast to string.
				bodyString.Append (WWW.EscapeURL(pair.Value as string));
			}
			return bodyString.ToString ();
		}

		public string FromDictionaryToJson(Dictionary<string, object> dictionary)
		{
			StringBuilder bodyString = new StringBuilder("{");
			foreach (var pair in dictionary)
			{
				if (pair.Value is string)
				{
					bodyString.Append (string.Format("\"{0}\":\"{1}\",", pair.Key, pair.Value));
				}
				else if (pair.Value is List<string>)
				{
					var list = pair.Value as List<string>;
					JsonWriter writer = new JsonWriter();
					
					writer.WriteArrayStart();
					foreach (var value in list)
					{
						writer.Write (value);
					}
					writer.WriteArrayEnd();
					
					bodyString.Append (string.Format("\"{0}\":{1},", pair.Key, writer.ToString()));
				}
				else if (pair.Value is bool)
				{
					// Written as literals because bool.ToString gives "True" and "False", which
					// are not JSON booleans.
					bodyString.Append (string.Format("\"{0}\":{1},", pair.Key, (bool)pair.Value ? "true":"false"));
				}

				else if (pair.Value is List<Elements.PlayData>)
				{
					
					var list = pair.Value as List<Elements.PlayData>;
					JsonWriter writer = new JsonWriter();
					
					writer.WriteArrayStart();

					foreach (Elements.PlayData playData in list)
					{
						writer.WriteObjectStart();
						// Row is written under "x" and Column under "y".
						writer.WritePropertyName("x");
						writer.Write(playData.Row);
						writer.WritePropertyName("y");
						writer.Write(playData.Column);
						writer.WritePropertyName("tileId");
						writer.Write(playData.TileId);
						
						string letter = playData.Letter.ToString();
						
						// A space letter is sent as "A".
						if (playData.Letter == ' ')
						   letter = "A";

						writer.WritePropertyName("letter");
						writer.Write(letter);
						writer.WriteObjectEnd();
					}

					writer.WriteArrayEnd();
					
					
					bodyString.Append (string.Format("\"{0}\":{1},", pair.Key, writer.ToString()));					
				}
				else 
				{
					// Values of any other type are logged and left out of the object.
					Debug.LogError ("Unknow type of value");
				}
			}
			
			// Every written entry ends with a comma, so this drops the last one: {"a":"b", becomes
			// {"a":"b"}. With no entries only "{" remains and the result is {}.
			if (bodyString.Length > 1)
				bodyString.Remove(bodyString.Length - 1, 1);
			
			bodyString.Append ("}");
			
			return bodyString.ToString();
		}
		
		private string GenerateUrlParamString (Dictionary<string, string> urlParam)
		{
			try
			{
				var paramStr = new StringBuilder ("?");
				foreach (KeyValuePair<string, string> param in urlParam) {
					paramStr.Append (WWW.EscapeURL (param.Key));
					paramStr.Append ('=');
					paramStr.Append (WWW.EscapeURL (param.Value));
					// For {a:1, b:2} this builds "?a=1&b=2&", and the trailing '&' is removed
					// below.
					paramStr.Append ('&');
				}
				// With an empty dictionary this removes the lone '?', giving an empty string, so
				// the URL is unchanged.
				paramStr.Remove (paramStr.Length - 1, 1);
				return paramStr.ToString ();
			}
			catch
			{
				// A null dictionary makes the foreach throw; the exception is caught here, so the
				// base URL is used with no query string.
				return string.Empty;
			}
		}
	}
}
