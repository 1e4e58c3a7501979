using UnityEngine;

/// <summary>
/// This class is for creating singleton MonoBehaviour instances that will automatically spawn themselves if no other instance is found. 
/// Example usage:
/// public class CommonUI : SingletonMonoBehaviour<CommonUI>, NetworkUI{...}
/// 
/// Use it by calling CommonUI.Instance.SomeMethod();
/// 
/// If CommonUI exists in the scene, it will return its instance. If not, it will spawn its own GameObject called CommonUI, put the CommonUI script on it, and return its instance.
/// </summary>
/// <typeparam name="T"></typeparam>
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour {
	static T _instance;
	static bool Destroyed = false;
	public static T Instance
	{
		get
		{
			// Once any T is destroyed, Instance returns null for the rest of the run. The static
			// flag is never reset, so no new GameObject is spawned afterwards.
			if (Destroyed)
			{
				return null;
	}
			if (_instance == null)
			{
				// The scene is searched only while the cached reference is null or destroyed.
				_instance = FindObjectOfType<T>();
			}	
			if(_instance == null)
			{
				var go = new GameObject();
				go.name = typeof(T).ToString();
				_instance = go.AddComponent<T>();
			}
			return _instance;
	}
}

	void OnDestroy()
	{
		Destroyed = true;
	}
}
