/// <summary>
/// Where XML is located. Values start at 1, so the default value 0 names no member.
/// </summary>
public enum XmlLocation
{
	WWW=1,
	LocalStorage=2,
	Resources=3,		
}
