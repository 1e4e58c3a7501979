/// <summary>
/// Cached resource contract with separate Release and Reset operations.
/// </summary>
public interface IResourceCacheElement
{
	void Release();
	void Reset();
}
