/*
 * Gives Unity code persistent file storage inside the web page. Static Write, Read and GetFiles
 * calls are queued until the page reports whether its database is available and connected. They
 * are then forwarded through Application.ExternalCall to a JavaScript object, and the page answers
 * by calling the On* methods on this game object by name. The first CheckComplete makes its object
 * the shared instance, injects the scripts and starts the handshake (isDbAvailable, then
 * connectToDb, then OnConnect), which stores the key used by every later call. Writes send base64
 * chunks one acknowledgment at a time, reads gather base64 chunks until the end event, and each
 * job is tracked first by file name and then by the key the page returns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// Implements file system persistent storage as JavaScript Web service accessible via Unity Javascript bridge
/// along with two JavaScript node libraries: Indexed DB shim and filesystem
/// Beware the commercial Unity3d license - use Unity's Update() for async operations and don't expect
/// a lot of debugging info when things go wrong
/// Most operations available but only subset was implemented (write, read and getFiles)

public class WebPlayerFilesystem : MonoBehaviour, ILoggable
{
	/// <summary>
	/// Tracks one write job; Offset counts the bytes already sent, so it equals Data.Length exactly
	/// when the last chunk has gone out.
	/// </summary>
	private class WriteInfo
	{
		public string FileName { get; set; }
		public byte[] Data { get; set; }
		public Action<bool, string> Callback { get; set; }
		public int Offset { get; set; }
	}

	/// <summary>
	/// Collects names as OnNextFile reports them, until OnEndFileList hands Files to Callback.
	/// </summary>
	private class FileListInfo
	{
		public List<string> Files { get; set; }
		public Action<IEnumerable<string>> Callback { get; set; }
	}

	/// <summary>
	/// Keeps each decoded chunk in arrival order so OnEndRead can join them into one array.
	/// </summary>
	private class ReadInfo
	{
		public string FileName { get; set; }
		public Action<bool, byte[], string> Callback { get; set; }
		public List<byte[]> Data { get; set; }
	}

	/// <summary>
	/// NotYetConnected queues calls, Unavailable fails them at once, and Connected forwards them to
	/// the page.
	/// </summary>
	private enum State
	{
		NotYetConnected,
		Unavailable,
		Connected
	}

	const string database = "HoDA.filesystem";
	const string jsObject = "fs";
	const string unityJsObject = "u";
	/// <summary>
	/// Largest slice sent per write call; 2.5 MB of data goes out as 1 MB, 1 MB and 0.5 MB before
	/// endWrite is sent.
	/// </summary>
	const int maxBytesToWrite = 1024 * 1024; //chunk by 1 mb

	/// <summary>
	/// Set by the first CheckComplete; while it is null GetState reports NotYetConnected, so every
	/// static call is queued.
	/// </summary>
	static WebPlayerFilesystem _instance = null;
	/// <summary>
	/// Deferred calls that Update runs one per frame once the state has left NotYetConnected;
	/// retries for a busy file are queued here too.
	/// </summary>
	static Queue<Action> _tasks = new Queue<Action>();

	State _state;
	/// <summary>
	/// Connection key from OnConnect, passed as the first argument of every database call; cleared
	/// when the connection closes.
	/// </summary>
	string _dbKey;
	/// <summary>
	/// Single slot holding a list request between getFileList and the page's OnGetFileList reply,
	/// which moves it into _fileLists under the returned key.
	/// </summary>
	FileListInfo _currentList;

	/// <summary>
	/// CheckComplete compares its argument with this to decide whether the IndexedDB shim is
	/// injected.
	/// </summary>
	private string CHECK_OPENDB_RESPONSE_SUCCESS = "1";


	/// <summary>
	/// Evaluated in the page after the scripts load; it creates the JS object that CallJS
	/// addresses.
	/// </summary>
	readonly string jsFilesystemInitializer = string.Format("var {0} = new HoDAFilesystem({1});", jsObject, unityJsObject);

	/// <summary>
	/// Pending writes are keyed by file name until the page returns a write key; after that they
	/// live in _writes under that key. A second write or read of the same file waits in _tasks
	/// until the first has begun.
	/// </summary>
	Dictionary<string, WriteInfo> _begunWrites = new Dictionary<string, WriteInfo>();
	/// <summary>
	/// Writes that have a write key from OnBeginWrite; each stays here until OnEndWrite,
	/// OnWriteError or OnEndWriteError removes it.
	/// </summary>
	Dictionary<string, WriteInfo> _writes = new Dictionary<string, WriteInfo>();
	/// <summary>
	/// List requests keyed by the page's list key, from OnGetFileList until OnEndFileList.
	/// </summary>
	Dictionary<string, FileListInfo> _fileLists = new Dictionary<string, FileListInfo>();
	/// <summary>
	/// Reads still waiting for OnBeginRead, keyed by file name; a second read of the same file is
	/// re-queued until the first one leaves this map.
	/// </summary>
	Dictionary<string, ReadInfo> _begunReads = new Dictionary<string, ReadInfo>();
	/// <summary>
	/// Reads that already have a read key; chunks accumulate in their Data until OnEndRead.
	/// </summary>
	Dictionary<string, ReadInfo> _reads = new Dictionary<string, ReadInfo>();

	/// <summary>
	/// Before connection the call is captured and later replayed by Update; the replay reruns this
	/// method, so it then takes the Unavailable or Connected branch.
	/// </summary>
	public static void Write(string fileName, byte[] data, Action<bool, string> callback)
	{
		State state = GetState();
		switch (state)
		{
			case State.NotYetConnected:
				_tasks.Enqueue(() => Write(fileName, data, callback));
				break;
			case State.Unavailable:
				if (callback != null)
					callback(false, "DB unavailable");
				break;
			case State.Connected:
				_instance.Write(new WriteInfo { FileName = fileName, Data = data, Callback = callback });
				break;
		}
	}

	public static void GetFiles(Action<IEnumerable<string>> callback)
	{
		State state = GetState();
		switch (state)
		{
			case State.NotYetConnected:
				_tasks.Enqueue(() => GetFiles(callback));
				break;
			case State.Unavailable:
				// An unavailable store reports an empty list rather than an error.
				if (callback != null)
					callback(new List<string>());
				break;
			case State.Connected:
				_instance.GetFiles(new FileListInfo { Files = new List<string>(), Callback = callback });
				break;
		}
	}

	public static void Read(string fileName, Action<bool, byte[], string> callback)
	{
		State state = GetState();
		switch (state)
		{
			case State.NotYetConnected:
				_tasks.Enqueue(() => Read(fileName, callback));
				break;
			case State.Unavailable:
				if (callback != null)
					callback(false, null, "DB unavailable");
				break;
			case State.Connected:
				_instance.Read(new ReadInfo { FileName = fileName, Callback = callback, Data = new List<byte[]>() });
				break;
		}
	}

	/// <summary>
	/// Calls the page function fs.&lt;method&gt; with args; replies come back only through the game
	/// object name and method name passed among the args.
	/// </summary>
	static void CallJS(string method, params object[] args)
	{
		Application.ExternalCall(string.Format("{0}.{1}", jsObject, method), args);
	}

	/// <summary>
	/// Loads a text asset from Resources and evaluates it in the page; the asset must exist as a
	/// TextAsset, or asset.text throws.
	/// </summary>
	static void InjectJSFromResource(string assetName)
	{
		TextAsset asset = Resources.Load(assetName) as TextAsset;
		string script = asset.text;
		Application.ExternalEval(script);
	}

	void Awake()
	{
	}

	void Start()
	{
	}

	/// <summary>
	/// Called from the page with the result of its WebSQL open check. The first object to call it
	/// becomes the shared instance and survives scene loads; later ones destroy themselves.
	/// </summary>
	public void CheckComplete(string res)
	{
		if (this.IsLogEnabled())
			this.LogInfo("WebSQL open db check complete res = " + res);
		if (_instance == null)
		{
			_instance = this;
			DontDestroyOnLoad(gameObject);
			if (!Application.isWebPlayer)
			{
				// Outside the web player the store is marked unavailable, so queued and later
				// calls fail straight away and isDbAvailable is never asked.
				_state = State.Unavailable;
			}
			else
			{
				// Only load IndexedDBShim if WebSQL open db is working
				if (res == CHECK_OPENDB_RESPONSE_SUCCESS)
				{
					InjectJSFromResource("JavaScript/IndexedDBShim.min.js");
				}
				InjectJSFromResource("JavaScript/filesystem.js");
				// Must run after filesystem.js has been evaluated, so that the constructor named
				// in the initializer exists.
				Application.ExternalEval(jsFilesystemInitializer);
			}
		}
		else
		{
			Destroy(gameObject);
		}

		// In the web player the state is still NotYetConnected here, so this starts the handshake
		// that the page answers through IsDbAvailable.
		if (GetState() == State.NotYetConnected)
			CallJS("isDbAvailable", gameObject.name, "IsDbAvailable");
	}

	void Update()
	{
		// Runs at most one deferred task per frame; a task re-queued because its file is busy
		// waits at least one more frame.
		if (GetState() != State.NotYetConnected && _tasks.Count > 0)
			_tasks.Dequeue()();
	}

	void OnDestroy()
	{
		if (this == _instance)
			_instance = null;
	}

	static State GetState()
	{
		return _instance != null ? _instance._state : State.NotYetConnected;
	}

	void Write(WriteInfo info)
	{
		// Only one write per file may wait for a key, because _begunWrites is keyed by file name;
		// a second write re-enters the queue and retries on a later frame.
		if (_begunWrites.ContainsKey(info.FileName))
		{
			_tasks.Enqueue(() => Write(info));
			return;
		}
		_begunWrites.Add(info.FileName, info);
		CallJS("beginWrite", _dbKey, info.FileName, gameObject.name);
	}

	/// <summary>
	/// Called once when the key arrives and again on each OnWrite acknowledgment, so only one chunk
	/// is in flight at a time; with empty data the first call goes straight to endWrite.
	/// </summary>
	void WriteIteration(string writeKey)
	{
		WriteInfo info = _writes[writeKey];
		if (info.Offset == info.Data.Length) //done
		{
			CallJS("endWrite", _dbKey, writeKey);
		}
		else
		{
			//write another chunk
			int bytesToWrite = Math.Min(maxBytesToWrite, info.Data.Length - info.Offset);
			string base64 = Convert.ToBase64String(info.Data, info.Offset, bytesToWrite);
			CallJS("write", _dbKey, writeKey, base64);
			// Offset advances after the call, so the next OnWrite resumes at the following byte.
			info.Offset += bytesToWrite;
		}
	}

	void GetFiles(FileListInfo info)
	{
		_currentList = info;
		CallJS("getFileList", _dbKey, gameObject.name);
	}

	void Read(ReadInfo info)
	{
		// Same per-file gate as Write, using _begunReads.
		if (_begunReads.ContainsKey(info.FileName))
		{
			_tasks.Enqueue(() => Read(info));
			return;
		}
		_begunReads.Add(info.FileName, info);
		CallJS("beginRead", _dbKey, info.FileName, gameObject.name);
	}

	////////////////////////////////////
	// these methods are consumed by JS !!! (by gameObject and method name provided in CallJS)

	void IsDbAvailable(string message)
	{
		// The page answers with the text "true"; anything else marks the store unavailable, which
		// lets queued calls run and fail.
		if (message == "true")
		{
			CallJS("connectToDb", database, gameObject.name);
		}
		else
		{
			_state = State.Unavailable;
			if(this.IsLogEnabled())
				this.LogError("Persistent file storage unavailable");
		}
	}

	//main DB events

	void OnConnect(string message)
	{
		// The message is semicolon separated, and its second field is the connection key.
		string key = message.Split(';')[1];
		_dbKey = key;
		_state = State.Connected;
		if(this.IsLogEnabled()) 
			this.LogInfo(string.Format("Connected to database {0} with key {1}", database, key));
	}

	void OnConnectError(string message)
	{
		string error = message.Split(';')[1];
		_state = State.Unavailable;
		if(this.IsLogEnabled())
			this.LogError(string.Format("Connection error to database {0}: {1}", database, error));
	}

	void OnConnectionClose(string dbKey)
	{
		if (this.IsLogEnabled())
			this.LogInfo(string.Format("Connection with key {0} closed", dbKey));
		_dbKey = null;
		// After a close the store stays Unavailable, so later calls fail immediately instead of
		// being queued.
		_state = State.Unavailable;
	}

	void OnConnectionCloseError(string message)
	{
		_dbKey = null;
		_state = State.Unavailable;
		string error = message.Split(';')[1];
		if (this.IsLogEnabled())
			this.LogError(string.Format("Error during closing connection with database {0}: {1}", database, error));
	}

	//write events

	void OnBeginWrite(string message)
	{
		// The message is fileName;writeKey. The job moves from the file-name map to the key map,
		// which frees the file for the next queued write, and then the first chunk is sent.
		string[] ss = message.Split(';');
		WriteInfo info;
		if (!_begunWrites.TryGetValue(ss[0], out info))
		{
			if(this.IsLogEnabled())
				this.LogError(string.Format("Begin write in unknown file {0}", ss[0]));
		}
		else
		{
			if (this.IsLogEnabled())
				this.LogInfo(string.Format("Begin write in file {0}", ss[0]));
			_begunWrites.Remove(ss[0]);
			_writes.Add(ss[1], info);
			WriteIteration(ss[1]);
		}
	}

	void OnBeginWriteError(string message)
	{
		string[] ss = message.Split(';');
		WriteInfo info;
		// In this message the file name is the second field and the error text is the third.
		if (!_begunWrites.TryGetValue(ss[1], out info))
		{
			if(this.IsLogEnabled())
				this.LogError(string.Format("Error on begin write in unknown file {0}: {1}", ss[1], ss[2]));
		}
		else
		{
			if (this.IsLogEnabled())
				this.LogError(string.Format("Error on begin write in file {0}: {1}", ss[1], ss[2]));
			if (info.Callback != null)
				info.Callback(false, ss[2]);
			_begunWrites.Remove(ss[1]);
		}
	}

	/// <summary>
	/// Acknowledges one chunk; WriteIteration then sends the next chunk or endWrite.
	/// </summary>
	void OnWrite(string writeKey)
	{
		WriteInfo info;
		if (!_writes.TryGetValue(writeKey, out info))
		{
			if(this.IsLogEnabled())
				this.LogError(string.Format("Unknown write key {0}", writeKey));
		}
		else
		{
			if (this.IsLogEnabled())
				this.LogInfo(string.Format("Writing in file {0}", info.FileName));
			WriteIteration(writeKey);
		}
	}

	void OnWriteError(string message)
	{
		// The message is writeKey;error. The job is dropped, so no further chunks are sent for it.
		string[] ss = message.Split(';');
		WriteInfo info;
		if (!_writes.TryGetValue(ss[0], out info))
		{
			if(this.IsLogEnabled())
				this.LogError(string.Format("Error writing in unknown write key {0}: {1}", ss[0], ss[1]));
		}
		else
		{
			if (this.IsLogEnabled())
				this.LogError(string.Format("Error writing in file {0}: {1}", info.FileName, ss[1]));
			if (info.Callback != null)
				info.Callback(false, ss[1]);
			_writes.Remove(ss[0]);
		}
	}

	/// <summary>
	/// Success is reported only here, once endWrite is confirmed, with an empty message.
	/// </summary>
	void OnEndWrite(string writeKey)
	{
		WriteInfo info;
		if (!_writes.TryGetValue(writeKey, out info))
		{
			if(this.IsLogEnabled())
				this.LogError(string.Format("End write with unknown write key {0}", writeKey));
		}
		else
		{
			if (this.IsLogEnabled())
				this.LogInfo(string.Format("End write in file {0}", info.FileName));
			if (info.Callback != null)
				info.Callback(true, string.Empty);
			_writes.Remove(writeKey);
		}
	}

	void OnEndWriteError(string message)
	{
		string[] ss = message.Split(';');
		WriteInfo info;
		if (!_writes.TryGetValue(ss[0], out info))
		{
			if(this.IsLogEnabled())
				this.LogError(string.Format("Error on end write with unknown write key {0}: {1}", ss[0], ss[1]));
		}
		else
		{
			if (this.IsLogEnabled())
				this.LogError(string.Format("Error on end write in file {0}", info.FileName));
			if (info.Callback != null)
				info.Callback(false, ss[1]);
			_writes.Remove(ss[0]);
		}
	}

	//file list events

	void OnGetFileList(string getListKey)
	{
		if (_currentList == null)
		{
			if(this.IsLogEnabled())
				this.LogError(string.Format("Start unknown file list with key {0}", getListKey));
		}
		else
		{
			if (this.IsLogEnabled())
				this.LogInfo(string.Format("Start file list with key {0}", getListKey));
			_fileLists.Add(getListKey, _currentList);
			_currentList = null;
		}
	}

	void OnGetFileListError(string error)
	{
		if (_currentList == null)
		{
			if(this.IsLogEnabled())
				this.LogError(string.Format("Error on start unknown file list: {0}", error));
		}
		else
		{
			if (this.IsLogEnabled())
				this.LogError(string.Format("Error on start file list: {0}", error));
			_currentList = null;
		}
	}

	void OnNextFile(string message)
	{
		// The message is listKey;fileName.
		string[] ss = message.Split(';');
		FileListInfo list;
		if (!_fileLists.TryGetValue(ss[0], out list))
		{
			if(this.IsLogEnabled())
				this.LogError(string.Format("Next file in list with unknown key {0}", ss[0]));
		}
		else
		{
			//direct adding to list - bad design but faster
			list.Files.Add(ss[1]);
			if (this.IsLogEnabled())
				this.LogInfo(string.Format("Next file in list with key {0}: {1}", ss[0], ss[1]));
		}
	}

	void OnEndFileList(string getListKey)
	{
		FileListInfo list;
		if (!_fileLists.TryGetValue(getListKey, out list))
		{
			if(this.IsLogEnabled())
				this.LogError(string.Format("End of file list with unknown key {0}", getListKey));
		}
		else
		{
			if (this.IsLogEnabled())
				this.LogInfo(string.Format("End of file list with key {0}", getListKey));
			if (list.Callback != null)
				list.Callback(list.Files);
			_fileLists.Remove(getListKey);
		}
	}

	//read events

	void OnBeginRead(string message)
	{
		// The message is fileName;readKey. Like OnBeginWrite, it frees the file name and then asks
		// for the first chunk.
		string[] ss = message.Split(';');
		ReadInfo info;
		if (!_begunReads.TryGetValue(ss[0], out info))
		{
			if(this.IsLogEnabled())
				this.LogError(string.Format("Begin read from unknown file {0}", ss[0]));
		}
		else
		{
			if (this.IsLogEnabled())
				this.LogInfo(string.Format("Begin read from file {0}", ss[0]));
			_begunReads.Remove(ss[0]);
			_reads.Add(ss[1], info);
			CallJS("read", _dbKey, ss[1]);
		}
	}
	void OnBeginReadError(string message)
	{
		string[] ss = message.Split(';');
		ReadInfo info;
		if (!_begunReads.TryGetValue(ss[0], out info))
		{
			if(this.IsLogEnabled())
				this.LogError(string.Format("Error on begin read from unknown file {0}: {1}", ss[0], ss[1]));
		}
		else
		{
			if (this.IsLogEnabled())
				this.LogError(string.Format("Error on begin read from file {0}: {1}", ss[0], ss[1]));
			if (info.Callback != null)
				info.Callback(false, null, ss[1]);
			_begunReads.Remove(ss[0]);
		}
	}
	void OnRead(string message)
	{
		// The message is readKey;base64. Each chunk is decoded and kept, and the next one is
		// requested, so reading goes on until the page calls OnEndRead instead.
		string[] ss = message.Split(';');
		ReadInfo info;
		if (!_reads.TryGetValue(ss[0], out info))
		{
			if(this.IsLogEnabled())
				this.LogError(string.Format("Read with unknown read key {0}", ss[0]));
		}
		else
		{
			byte[] bytes = Convert.FromBase64String(ss[1]);
			info.Data.Add(bytes);

			CallJS("read", _dbKey, ss[0]);
		}
	}

	void OnEndRead(string readKey)
	{
		ReadInfo info;
		if (!_reads.TryGetValue(readKey, out info))
		{
			if(this.IsLogEnabled())
				this.LogError(string.Format("End read with unknown read key {0}", readKey));
		}
		else
		{
			if (this.IsLogEnabled())
				this.LogInfo(string.Format("End read from file {0} with key {1}", info.FileName, readKey));
			if (info.Callback != null)
			{
				// Joins the chunks in two passes: the first sums their lengths and the second
				// copies each one at the running offset. Chunks of 3 and 2 bytes give a 5-byte
				// array with the second chunk starting at index 3, and no chunks give an empty
				// array.
				int size = 0;
				foreach(byte[] s in info.Data)
					size += s.Length;
				byte[] result = new byte[size];
				size = 0;
				foreach(byte[] s in info.Data)
				{
					s.CopyTo(result, size);
					size += s.Length;
				}
				info.Callback(true, result, string.Empty);
			}
			_reads.Remove(readKey);
		}
	}
}
