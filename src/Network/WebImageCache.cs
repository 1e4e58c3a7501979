/*
 * Serves images by URL from, in turn, textures loaded in memory, PNG files listed in Catalog.xml
 * under the persistent data path, and new downloads through its own WebClient. _downloadedImages
 * maps URLs to cached files whose images load lazily. _imagesInProgress maps URLs to the WebImage
 * of a running download, so repeated requests share it. Finished downloads come back through the
 * IImageRequestListener methods and move into the disk cache. Each frame LC_OnUpdate pumps the web
 * client and, when flagged, prunes entries and rewrites the catalog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using cyteria.bellevo.framework;
using Game;
using Systems;
using UnityEngine;

namespace Network
{
public class WebImageCache : Singleton<WebImageCache>, IInitializable, IImageRequestListener, ILifeCycleListener, ILoggable
{
	[Inject]
	public ILifeCycle LifeCycle { get; set; }

	public void Initialize(InstanceInitializedCallback initializedCallback = null)
	{
		this.LifeCycle.AddListener(this);
		this.LoadCatalog();
		Singleton<UISignals>.Instance.DiskFullException.AddListener(new Action(this.OnDiskFullException));
		if (initializedCallback != null)
		{
			initializedCallback(this);
		}
	}

	public override void Shutdown()
	{
		this.LifeCycle.RemoveListener(this);
		Singleton<UISignals>.Instance.DiskFullException.RemoveListener(new Action(this.OnDiskFullException));
		this._webClient.Shutdown();
		base.Shutdown();
	}

	/// <summary>
	/// In-progress downloads left with no holders stop being tracked, but their requests keep
	/// running; when one answers, its URL is not found and the image is not cached.
	/// </summary>
	public void RemoveRequests(IWebImageHolder requestor)
	{
		List<string> list = new List<string>();
		foreach (WebImageCache.CachedImageInfo cachedImageInfo in this._downloadedImages.Values)
		{
			if (cachedImageInfo.Image != null)
			{
				cachedImageInfo.Image.RemoveHolder(requestor);
			}
		}
		foreach (KeyValuePair<string, WebImage> keyValuePair in this._imagesInProgress)
		{
			keyValuePair.Value.RemoveHolder(requestor);
			if (keyValuePair.Value.HoldersCount <= 0)
			{
				list.Add(keyValuePair.Key);
			}
		}
		foreach (string key in list)
		{
			this._imagesInProgress.Remove(key);
		}
	}

	/// <summary>
	/// For a cached URL, the request date is refreshed, the texture is read from disk if not
	/// loaded, and the holder gets it immediately. If the file cannot be read, a new download
	/// starts under the same URL. The holder is also registered, so it receives later updates.
	/// </summary>
	public void RequestImage(string url, IWebImageHolder imageHolder = null)
	{
		WebImage webImage = null;
		if (!string.IsNullOrEmpty(url))
		{
			if (this._downloadedImages.ContainsKey(url))
			{
				webImage = this._downloadedImages[url].Image;
				if (this._downloadedImages[url].UpdateRequestTime())
				{
					this._catalogUpdated = true;
				}
				if (webImage == null)
				{
					webImage = this.ReadImage(this._downloadedImages[url].FileName);
					this._downloadedImages[url].Image = webImage;
				}
				if (webImage != null && imageHolder != null)
				{
					imageHolder.TextureUpdated(webImage.Texture);
				}
			}
			else if (this._imagesInProgress.ContainsKey(url))
			{
				webImage = this._imagesInProgress[url];
			}
		}
		if (webImage == null)
		{
			webImage = new WebImage();
			this._imagesInProgress[url] = webImage;
			this._webClient.RequestImage(this, url, webImage);
		}
		if (imageHolder != null)
		{
			webImage.AddHolder(imageHolder);
		}
	}

	/// <summary>
	/// The URL is recovered by finding this WebImage by reference among in-progress entries.
	/// Holders get the texture either way, but only a found image is written to disk and recorded,
	/// replacing any older entry for the URL.
	/// </summary>
	public void OnAnswerReceived(Texture2D answerTexture, WebImage downloadedWebImage)
	{
		downloadedWebImage.Texture = answerTexture;
		downloadedWebImage.UpdateHolders();
		KeyValuePair<string, WebImage> keyValuePair = this._imagesInProgress.FirstOrDefault((KeyValuePair<string, WebImage> x) => x.Value == downloadedWebImage);
		if (keyValuePair.Key != null)
		{
			string key = keyValuePair.Key;
			this._imagesInProgress.Remove(key);
			WebImageCache.CachedImageInfo cachedImageInfo = new WebImageCache.CachedImageInfo();
			cachedImageInfo.Image = downloadedWebImage;
			cachedImageInfo.FileName = this.WriteImage(cachedImageInfo.Image);
			cachedImageInfo.UpdateRequestTime();
			this._downloadedImages[key] = cachedImageInfo;
			this._catalogUpdated = true;
		}
	}

	public void OnRequestFailed(WebImage failedImage)
	{
		failedImage.SendOnRequestFailedToHoldersIfNeeded();
		KeyValuePair<string, WebImage> keyValuePair = this._imagesInProgress.FirstOrDefault((KeyValuePair<string, WebImage> x) => x.Value == failedImage);
		if (!string.IsNullOrEmpty(keyValuePair.Key))
		{
			this._imagesInProgress.Remove(keyValuePair.Key);
		}
	}

	public void OnRequestCancelled(WebImage cancelledImage)
	{
		cancelledImage.SendOnRequestCancelledToHoldersIfNeeded();
		KeyValuePair<string, WebImage> keyValuePair = this._imagesInProgress.FirstOrDefault((KeyValuePair<string, WebImage> x) => x.Value == cancelledImage);
		if (keyValuePair.Key != null)
		{
			this._imagesInProgress.Remove(keyValuePair.Key);
		}
	}

	private string ImageCachePath()
	{
		return Path.Combine(Application.persistentDataPath, "ImageCache");
	}

	private string FileInCacheDirectory(string path)
	{
		return Path.Combine(this.ImageCachePath(), path);
	}

	/// <summary>
	/// The file is named after the MD5 hash of the PNG bytes, turned to text by ToHex, plus .png,
	/// so identical images share one file.
	/// </summary>
	private string GenerateFileName(byte[] imageData)
	{
		return string.Format("{0}.png", WebImageCache._md5.ComputeHash(imageData).ToHex());
	}

	/// <summary>
	/// A missing file or any exception yields null, which callers treat as not cached; LoadImage
	/// resizes the 0×0 placeholder texture.
	/// </summary>
	private WebImage ReadImage(string fileName)
	{
		try
		{
			string path = this.FileInCacheDirectory(fileName);
			if (File.Exists(path))
			{
				Texture2D texture2D = new Texture2D(0, 0);
				texture2D.LoadImage(File.ReadAllBytes(path));
				WebImage webImage = new WebImage
				{
					Texture = texture2D
				};
				// Apply with makeNoLongerReadable true uploads the texture and frees its CPU copy,
				// so its pixels cannot be read back afterwards.
				webImage.Texture.Apply(false, true);
				return webImage;
			}
		}
		catch (Exception)
		{
		}
		return null;
	}

	/// <summary>
	/// EncodeToPNG needs a readable texture, so it has to run before the Apply below. The name is
	/// returned even if the write fails, and a later ReadImage then returns null, so the image is
	/// downloaded again.
	/// </summary>
	private string WriteImage(WebImage image)
	{
		byte[] array = image.Texture.EncodeToPNG();
		string text = this.GenerateFileName(array);
		try
		{
			File.WriteAllBytes(this.FileInCacheDirectory(text), array);
		}
		catch (IOException)
		{
			// An IOException is treated as a full disk, and the signal leads to
			// OnDiskFullException, which deletes the whole cache folder.
			Singleton<UISignals>.Instance.DiskFullException.PostOnce();
		}
		catch (Exception)
		{
		}
		image.Texture.Apply(false, true);
		return text;
	}

	private void DeleteImage(string path)
	{
		try
		{
			File.Delete(this.FileInCacheDirectory(path));
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Each image element holds the file name as text and the url and lastRequest as attributes. A
	/// missing url attribute aborts the load and leaves the cache empty. For a duplicated URL, the
	/// last element wins.
	/// </summary>
	private void LoadCatalog()
	{
		if (!Directory.Exists(this.ImageCachePath()))
		{
			Directory.CreateDirectory(this.ImageCachePath());
		}
		if (File.Exists(this.FileInCacheDirectory("Catalog.xml")))
		{
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.XmlResolver = null;
			try
			{
				Dictionary<string, WebImageCache.CachedImageInfo> dictionary = new Dictionary<string, WebImageCache.CachedImageInfo>();
				xmlDocument.Load(this.FileInCacheDirectory("Catalog.xml"));
				XmlNodeList xmlNodeList = xmlDocument.SelectNodes("/images/image");
				foreach (object obj in xmlNodeList)
				{
					XmlNode xmlNode = (XmlNode)obj;
					WebImageCache.CachedImageInfo cachedImageInfo = new WebImageCache.CachedImageInfo();
					cachedImageInfo.FileName = xmlNode.InnerText;
					string innerText = xmlNode.Attributes["url"].InnerText;
					try
					{
						DateTime lastRequest;
						if (DateTime.TryParse(xmlNode.Attributes["lastRequest"].InnerText, out lastRequest))
						{
							cachedImageInfo.LastRequest = lastRequest;
							// The constructor already set today's date and flagged the entry, so a
							// date read from the catalog is marked as saved. A missing or
							// unparsable date keeps today and the flag.
							cachedImageInfo.UpdateNeeded = false;
						}
					}
					catch (Exception)
					{
					}
					dictionary[innerText] = cachedImageInfo;
				}
				this._downloadedImages = dictionary;
			}
			catch (Exception)
			{
			}
		}
	}

	private void UpdateCatalog()
	{
		XmlDocument xmlDocument = new XmlDocument();
		XmlNode xmlNode = xmlDocument.CreateElement("images");
		xmlDocument.AppendChild(xmlNode);
		foreach (KeyValuePair<string, WebImageCache.CachedImageInfo> keyValuePair in this._downloadedImages)
		{
			XmlNode xmlNode2 = xmlDocument.CreateElement("image");
			xmlNode2.InnerText = keyValuePair.Value.FileName;
			XmlAttribute xmlAttribute = xmlDocument.CreateAttribute("lastRequest");
			xmlAttribute.Value = keyValuePair.Value.LastRequest.ToShortDateString();
			xmlNode2.Attributes.Append(xmlAttribute);
			XmlAttribute xmlAttribute2 = xmlDocument.CreateAttribute("url");
			xmlAttribute2.Value = keyValuePair.Key;
			xmlNode2.Attributes.Append(xmlAttribute2);
			xmlNode.AppendChild(xmlNode2);
		}
		try
		{
			xmlDocument.Save(this.FileInCacheDirectory("Catalog.xml"));
		}
		catch (IOException)
		{
			Singleton<UISignals>.Instance.DiskFullException.PostOnce();
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Runs only when the catalog was flagged, and clears the flag. It returns true if any date
	/// changed or any entry was removed. An entry with no loaded image or no holders that was last
	/// requested more than 30 days ago loses its file and its entry.
	/// </summary>
	private bool UpdateImageInfo()
	{
		bool result = false;
		if (this._catalogUpdated)
		{
			this._catalogUpdated = false;
			List<string> list = new List<string>();
			foreach (KeyValuePair<string, WebImageCache.CachedImageInfo> keyValuePair in this._downloadedImages)
			{
				if (keyValuePair.Value.UpdateNeeded)
				{
					keyValuePair.Value.UpdateNeeded = false;
					result = true;
				}
				if (keyValuePair.Value.Unused() && keyValuePair.Value.TooOld())
				{
					list.Add(keyValuePair.Key);
					result = true;
				}
			}
			foreach (string text in list)
			{
				this.DeleteImage(this._downloadedImages[text].FileName);
				this._downloadedImages.Remove(text);
			}
		}
		return result;
	}

	private void UpdateFileCache()
	{
		if (this.UpdateImageInfo())
		{
			this.UpdateCatalog();
		}
	}

	private void OnDiskFullException()
	{
		SaveManager.DeleteDirectory(this.ImageCachePath());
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

	public void LC_OnUpdate(float dt)
	{
		if (this._webClient != null)
		{
			this._webClient.OnUpdate();
		}
		this.UpdateFileCache();
	}

	public void LC_OnUpdateGUI()
	{
	}

	public void LC_OnApplicationQuit()
	{
	}

	public void LC_OnTouch(TouchPhase touchPhase, Vector2 position, int touchID)
	{
	}

	private WebClient _webClient = new WebClient(false);

	private Dictionary<string, WebImageCache.CachedImageInfo> _downloadedImages = new Dictionary<string, WebImageCache.CachedImageInfo>();

	private Dictionary<string, WebImage> _imagesInProgress = new Dictionary<string, WebImage>();

	private bool _catalogUpdated;

	private const string _imageCachePath = "ImageCache";

	private const string _catalogFileName = "Catalog.xml";

	private static readonly MD5CryptoServiceProvider _md5 = new MD5CryptoServiceProvider();

	/// <summary>
	/// Per-URL record of a cached file. UpdateNeeded marks a request date that has not yet been
	/// written to the catalog.
	/// </summary>
	private class CachedImageInfo
	{
		public CachedImageInfo()
		{
			this.UpdateRequestTime();
		}

		public DateTime LastRequest
		{
			get
			{
				return this._lastRequest;
			}
			set
			{
				if (value != this._lastRequest)
				{
					this._lastRequest = value;
					this.UpdateNeeded = true;
				}
			}
		}

		private DateTime Now()
		{
			return DateTime.Now.Date;
		}

		/// <summary>
		/// Only the date is compared, so only the first request on a new day changes LastRequest.
		/// Returns true if the date changed now or an earlier change is still unsaved.
		/// </summary>
		public bool UpdateRequestTime()
		{
			this.LastRequest = this.Now();
			return this.UpdateNeeded;
		}

		/// <summary>
		/// Example: a last request 31 days ago gives 31 &gt; 30, so the entry is too old, while one
		/// 30 days ago is kept.
		/// </summary>
		public bool TooOld()
		{
			int days = this.Now().Subtract(this._lastRequest).Days;
			return days > 30;
		}

		public bool Unused()
		{
			return this.Image == null || this.Image.HoldersCount == 0;
		}

		private const int MAX_IMAGE_AGE = 30;

		public string FileName;

		public WebImage Image;

		private DateTime _lastRequest;

		public bool UpdateNeeded;
	}
}
}
