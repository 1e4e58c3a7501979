/*
 * Extends the default string manager with text packages that are downloaded as zip archives,
 * unpacked into a per-package folder under the persistent data path and parsed into the current
 * language's strings. DownloadStringsFromWebOrCache either loads a cached package at once or
 * queues its file name. LC_OnUpdate, run through the lifecycle listener added in Initialize, then
 * requests the head of the queue, one request at a time. The response callbacks unzip and load the
 * package, retry a failed request once, and then drop the head. LoadLanguage re-reads every cached
 * package for the new language.
 */
using System;
using System.Collections.Generic;
using cyteria.bellevo.framework;
using UnityEngine;
using System.IO;
using Network;

using Utils;

public class StringManager : DefaultStringManager, IGameDataListener, ILifeCycleListener
{
	private WebClient _client = new WebClient(true);
	/// <summary>
	/// True while the request for the queue head is in flight; it keeps LC_OnUpdate from starting a
	/// second download.
	/// </summary>
	private bool _waitingForResponse;
	/// <summary>
	/// Retries already spent on the current head; reset to zero whenever the head is removed.
	/// </summary>
	private int _retryRequestAttempts;
	/// <summary>
	/// File names, extension included, served front first; index 0 is always the package being
	/// fetched.
	/// </summary>
	private List<string> _packagesToDownload = new List<string>();
	/// <summary>
	/// Package names already loaded from cache; LoadLanguage reloads each of them.
	/// </summary>
	private List<string> _existedPackages = new List<string>();
	private const string _textsCachePath = "TextsCache";
	private static StringManager _instance;

	public StringManager(ILocStringDatabase locStringDb) : base(locStringDb)
	{
		_instance = this;
	}

	public static string GetCachePath()
	{
		return Path.Combine(Application.persistentDataPath, _textsCachePath);
	}

	public static string PackageInCacheDirectory(string package)
	{
		return Path.Combine(GetCachePath(), package);
	}

	public static string FileInPackage(string package, string file)
	{
		return Path.Combine(PackageInCacheDirectory(package), file);
	}

	[Inject]
	public ILifeCycle LifeCycle { get; set; }

	public static StringManager Instance
	{
		get { return _instance; }
	}

	public override cyteria.bellevo.framework.LangID CurrentLanguage
	{
		get { return Systems.GameSettings.Instance.LanguageID; }
	}

	public void Shutdown()
	{
		// Cancels pending requests so no callback reaches this instance after shutdown.
		_client.CancelRequests(this);
		_instance = null;
	}

	public string Localize(string key, bool returnKeyIfNotFound)
	{
		var localized = Localize(key);
		// An empty result counts as missing, so Localize("k", true) returns "k" when nothing is
		// found.
		if (String.IsNullOrEmpty(localized) && returnKeyIfNotFound)
		{
			return key;
		}
		return localized;
	}


	public override void Initialize(InstanceInitializedCallback initializedCallback = null)
	{
		LifeCycle.AddListener(this);
		base.Initialize(initializedCallback);
	}


	public void LC_OnUpdate(float dt)
	{
		_client.OnUpdate();
		// The next queued package is requested only after a callback clears the waiting flag.
		if (!_waitingForResponse && _packagesToDownload.Count > 0)
		{
			RequestTexts();
		}
	}

	public void LC_OnApplicationQuit()
	{
		LifeCycle.RemoveListener(this);
	}

	public void LC_OnPause(bool pause)
	{
		
	}

	public void LC_OnFocusChanged(bool focus)
	{
		
	}

	public void LC_OnScreenSizeChanged(int screenWidth, int screenHeight)
	{
		
	}

	public void LC_OnUpdateGUI()
	{
		
	}

	public void LC_OnTouch(TouchPhase touchPhase, Vector2 position, int touchID)
	{
		
	}

	public void DownloadStringsFromWebOrCache(string fileName)
	{
		// The package name is the file name without its extension; for example "menu.zip" gives
		// "menu".
		var packageName = GetPackageName(fileName);
		if (string.IsNullOrEmpty(packageName))
		{
			return;
		}
		if (!Directory.Exists(GetCachePath()))
		{
			Directory.CreateDirectory(GetCachePath());
		}
		var packageDirectory = PackageInCacheDirectory(packageName);

		// An existing folder counts as cached even when it is empty: nothing is queued and nothing
		// is loaded.
		if (Directory.Exists(packageDirectory))
		{
			var textFiles = Directory.GetFiles(packageDirectory);
			if (textFiles.Length > 0 && !_existedPackages.Contains(packageName))
			{
				_existedPackages.Add(packageName);
				LoadLanguageFromLocalStorage(packageName);
			}
			return;
		}

		// The queue holds file names, so duplicates are detected by file name, not by package
		// name.
		if (_packagesToDownload.Contains(fileName))
		{
			return;
		}

		_packagesToDownload.Add(fileName);
	}

	private void LoadLanguageFromLocalStorage(string packageName)
	{
		if (!IsCurrentLanguageValid())
		{
			return;
		}

		// Each package folder holds one text file per language, named after the current language
		// plus .txt.
		var filePath = Path.Combine(PackageInCacheDirectory(packageName), _currentLanguage + ".txt");
		if (!File.Exists(filePath))
		{
			return;
		}
		string fileContent = null;
		// Read errors are swallowed; a file that cannot be read, or is empty, leaves the strings
		// unchanged.
		try
		{
			using (TextReader tr = new StreamReader(filePath))
			{
				fileContent = tr.ReadToEnd();
				tr.Close();
			}
		}
		catch (Exception)
		{
			// ignored
		}
		if (string.IsNullOrEmpty(fileContent))
		{
			return;
		}
		ParseLanguageFileAndUpdate(fileContent);
	}

	public override void LoadLanguage(cyteria.bellevo.framework.LangID newLanguage)
	{
		// The base load runs first, then every cached package is re-read for the new language.
		base.LoadLanguage(newLanguage);
		foreach (var package in _existedPackages)
		{
			LoadLanguageFromLocalStorage(package);
		}
	}

	private string GetPackageName(string fileName)
	{
		return Path.GetFileNameWithoutExtension(fileName);
	}

	public void OnRequestSucceed(RequestType requestType, HTTPGameData gameData)
	{
		// Any other request type, or a response that carries error data, takes the failure path
		// and may be retried.
		if (requestType == RequestType.GET_SCRABBLE_TEXTS && gameData.ErrorData == null)
		{
			// The response is taken to belong to the queue head, since only one request is in
			// flight at a time.
			var packageName = GetPackageName(_packagesToDownload[0]);
			var packageDirectory = PackageInCacheDirectory(packageName);
			var webRequestData = gameData as HTTPWebRequestBinaryData;
			if (webRequestData != null && webRequestData.rawData != null)
			{
				try
				{
					// Unzip
					ZipUtils.DecodeZipToDir(ref webRequestData.rawData, webRequestData.rawData.Length, packageDirectory);


					// The package is registered only if unpacking left files in the folder.
					var textFiles = Directory.GetFiles(packageDirectory);
					if (textFiles.Length > 0 && !_existedPackages.Contains(packageName))
					{
						_existedPackages.Add(packageName);
						LoadLanguageFromLocalStorage(packageName);
					}
				}
				catch (Exception e)
				{
					this.LogError("Can't unzip texts for " + packageName + ". " + e);
				}
			}

			// The head is removed even when unzipping failed or no data came back, so that package
			// is not requested again.
			_waitingForResponse = false;
			_packagesToDownload.RemoveAt(0);
			_retryRequestAttempts = 0;
		}
		else
		{
			HandleFailedJSONRequest();
		}
	}

	public void OnRequestFailed(RequestType requestType, TransmissionErrorCode code)
	{
		HandleFailedJSONRequest();
	}

	public void OnRequestCancelled(RequestType requestType)
	{
		HandleFailedJSONRequest();
	}

	private void HandleFailedJSONRequest()
	{
		// One retry per package: the first failure requests it again at once, the second drops the
		// head.
		if (_retryRequestAttempts <= 0)
		{
			_retryRequestAttempts++;
			RequestTexts();
		}
		else
		{
			_waitingForResponse = false;
			_packagesToDownload.RemoveAt(0);
			_retryRequestAttempts = 0;
		}
	}

	private void RequestTexts()
	{
		_waitingForResponse = true;
		// The request path is the base path plus the queued file name.
		_client.GETRequest(this, "https://content-cdn.example/texts/" + _packagesToDownload[0], RequestType.GET_SCRABBLE_TEXTS);
	}
}
