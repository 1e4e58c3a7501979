/*
 * Keeps a file tree in memory, shared by every instance through the static `_root`, and mirrors it
 * to `WebPlayerFilesystem`. The constructor lists the stored files and loads each one into the
 * tree, starting each read from the callback of the one before. Paths are split on '/', so
 * "/data/a.txt" becomes "", "data", "a.txt", and the root's child named by the empty string is the
 * top folder. Writable streams work on a copy of a file's bytes and store them back on the `File`
 * and `WebPlayerFilesystem` when disposed. Most public methods log and swap exceptions for null or
 * empty results; `Open`, `FileExists`, `DirectoryExists` and `CreateDirectory` let them through.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class WebPlayerFileUtils : IFileUtils, ILoggable {
    const string _projectRoot = "/";
    const char PATH_SEPARATOR = '/';

	/// <summary>
	/// Starts loading the stored files into `_root` by handing the listed paths to `ReadFileCycle`,
	/// which walks them one at a time.
	/// </summary>
	public WebPlayerFileUtils() {

		WebPlayerFilesystem.GetFiles(fileList => 
		{
			using (var iter = fileList.GetEnumerator()) {
				ReadFileCycle(iter);
			}
		});
	}

	/// <summary>
	/// Reads the current path and then calls itself again from inside the read callback, so each
	/// read starts only after the previous one has answered. A failed read is logged and skipped.
	/// An exception from `CreateFileWithData` is caught and logged, and the cycle goes on. That
	/// exception comes from a path whose parent folder is not in the tree, or from a name that is
	/// already there.
	/// </summary>
	private void ReadFileCycle(IEnumerator<string> iter) {
		if (iter.MoveNext()) {
			WebPlayerFilesystem.Read(iter.Current, (success, data, error) =>
				{
				if (!success) {
				if (this.IsLogEnabled()) {
				this.LogError(error);
				}
				} else {
				try {
				_root.CreateFileWithData(iter.Current, data);
				} catch (Exception ex) {
				if (this.IsLogEnabled()) {
				this.LogError("ReadFileCycle exception: " + ex.ToString());
				}
				}
				}
				ReadFileCycle(iter);
				});
		}
	}

	/// <summary>
	/// The constructor with `true` builds "" -&gt; { temp, data, persistentData }, so `dataPath`
	/// "/data" resolves from here without `CreateDirectory`.
	/// </summary>
	static Directory _root = new Directory(true);
	#region Directory and File class

	class Directory {
        private Dictionary<string, Directory> _childs = new Dictionary<string, Directory>();
        private Dictionary<string, File> _files = new Dictionary<string, File>();

		public Directory(bool isRoot) {
			if (isRoot) {
				var folder = new Directory(false);
				folder._childs.Add("temp", new Directory(false));
				folder._childs.Add("data", new Directory(false));
				folder._childs.Add("persistentData", new Directory(false));
				this._childs.Add(string.Empty, folder);
			}
		}

		/// <summary>
		/// A path without a leading '/' such as "data/x" yields "data", "x" and will not match the
		/// root's empty-named child. A trailing '/' leaves an empty last segment.
		/// </summary>
		private string[] SeparatePath(string path) {
			return path.Split(new char[] {PATH_SEPARATOR});
		}

		/// <summary>
		/// Walks every segment except the last, so "/data/save.bin" steps through "" and then
		/// "data" and returns the data folder. It returns null as soon as one segment is missing.
		/// </summary>
		private Directory GetParentDirectoryByPath(string[] path) {
			Directory current = this;
			for (int i = 0; i < path.Length - 1; i++) {
				if (!current._childs.TryGetValue(path[i], out current)) {
					return null;
				}
			}
			return current;
		}

		public bool FileExists(string fullPath) {
			var result = false;
			var splitedPath = SeparatePath(fullPath);
			var parentDir = GetParentDirectoryByPath(splitedPath);
			if (parentDir != null) {
				result = parentDir._files.ContainsKey(splitedPath[splitedPath.Length - 1]);
			}
			return result;
		}

		/// <summary>
		/// Stores the given array itself, with no copy. Throws when the parent folder is missing
		/// (null parent) or the name already exists (duplicate key).
		/// </summary>
		public void CreateFileWithData(string fullPath, byte[] data) {
			var splitedPath = SeparatePath(fullPath);
			var parent = GetParentDirectoryByPath(splitedPath);
			var file = new File(fullPath);
			file.Data = data;
			parent._files.Add(splitedPath[splitedPath.Length - 1], file);
		}

		/// <summary>
		/// Unlike `Open` with `Create`, this does not replace an existing entry: a duplicate name
		/// throws.
		/// </summary>
		public System.IO.Stream CreateFile(string fullPath) {
			var splitedPath = SeparatePath(fullPath);
			var parent = GetParentDirectoryByPath(splitedPath);
			var file = new File(fullPath);
			parent._files.Add(splitedPath[splitedPath.Length - 1], file);
			return new MemoryFileStream(file);
		} // CreateFile

		/// <summary>
		/// Returns null instead of throwing when the file or its folder is missing.
		/// </summary>
		public System.IO.Stream OpenRead(string fullPath) {
			System.IO.Stream result = null;
			var file = GetFile(fullPath);
			if (file != null) {
				result = new ReadonlyMemoryFileStream (file);
			}
			return result;
		}

		/// <summary>
		/// Every mode first needs the parent folder to exist. Otherwise it throws
		/// `FileNotFoundException`, even for the modes that create files.
		/// </summary>
		public System.IO.Stream Open(string fullPath, System.IO.FileMode mode) {
			MemoryFileStream result = null;
			var splitedPath = SeparatePath(fullPath);
			var parent = GetParentDirectoryByPath(splitedPath);
			if (parent == null) {
				throw new System.IO.FileNotFoundException(string.Format("File \"{0}\" not found", fullPath));
			}
			File file = null;
			switch (mode) {
			case System.IO.FileMode.Append: // return file, position at end
				if (!parent._files.TryGetValue(splitedPath[splitedPath.Length - 1], out file)) {
					file = new File(fullPath);
					parent._files.Add(splitedPath[splitedPath.Length - 1], file);
				}
				result = new MemoryFileStream(file);
				result.Position = file.Data.Length;
				break;
			case System.IO.FileMode.Create: // creates or truncate
				// Create replaces the `File` object instead of clearing it, so streams already
				// open on the old entry keep writing to the detached object.
				parent._files.Remove(splitedPath[splitedPath.Length - 1]);
				file = new File(fullPath);
				parent._files.Add(splitedPath[splitedPath.Length - 1], file);
				result = new MemoryFileStream(file);
				break;
			case System.IO.FileMode.CreateNew: // if exist, exception
				if (parent._files.ContainsKey(splitedPath[splitedPath.Length - 1])) {
					throw new System.IO.IOException(string.Format("File \"{0}\" already exist", fullPath));
				}
				file = new File(fullPath);
				parent._files.Add(splitedPath[splitedPath.Length - 1], file);
				result = new MemoryFileStream(file);
				break;
			case System.IO.FileMode.Open:
				if (!parent._files.TryGetValue(splitedPath[splitedPath.Length - 1], out file)) {
					throw new System.IO.FileNotFoundException(string.Format("File \"{0}\" not found", fullPath));
				}
				result = new MemoryFileStream(file);
				break;
			case System.IO.FileMode.OpenOrCreate: // position at start
				if (!parent._files.TryGetValue(splitedPath[splitedPath.Length - 1], out file)) {
					file = new File(fullPath);
					parent._files.Add(splitedPath[splitedPath.Length - 1], file);
				}
				result = new MemoryFileStream(file);
				break;
			case System.IO.FileMode.Truncate:
				if (!parent._files.TryGetValue(splitedPath[splitedPath.Length - 1], out file)) {
					throw new System.IO.FileNotFoundException(string.Format("File \"{0}\" not found", fullPath));
				}
				// Truncate empties the same `File` in place, so a `ReadonlyMemoryFileStream`
				// opened earlier still sees the old array.
				file.Data = new byte[0];
				result = new MemoryFileStream(file);
				break;
			}

			// A mode not handled above leaves `result` null.
			return result;
		}

		public File GetFile(string fullPath) {
			File file = null;
			var splitedPath = SeparatePath(fullPath);
			var parent = GetParentDirectoryByPath(splitedPath);
			if (parent != null) {
				parent._files.TryGetValue(splitedPath[splitedPath.Length - 1], out file);
			}
			return file;
		}

		/// <summary>
		/// The whole path names a folder: its last segment is looked up among the parent's child
		/// folders. Each entry is built as `fullPath` + '/' + name, for example "/data" gives
		/// "/data/save.bin", in the dictionary's enumeration order.
		/// </summary>
		public string[] GetFiles(string fullPath) {
			string[] result = new string[0];
			var splitedPath = SeparatePath(fullPath);
			var parent = GetParentDirectoryByPath(splitedPath);
			if (parent != null && parent._childs.TryGetValue(splitedPath[splitedPath.Length - 1], out parent)) {
				result = new string[parent._files.Count];
				string pattern = fullPath + PATH_SEPARATOR + "{0}";
				int j = 0;
				foreach (var item in parent._files) {
					result[j] = string.Format(pattern, item.Key);
					j++;
				}
			}
			return result;
		}

		public void DeleteFile(string fullPath) {
			var splitedPath = SeparatePath(fullPath);
			var parent = GetParentDirectoryByPath(splitedPath);
			// A missing name is a no-op, but a missing parent folder throws a null reference.
			parent._files.Remove(splitedPath[splitedPath.Length - 1]);
		}

		/// <summary>
		/// `recursive` is not read. Removing the child entry drops its whole subtree from memory,
		/// and no `WebPlayerFilesystem` call is made here.
		/// </summary>
		public void DeletePath(string fullPath, bool recursive) {
			var splitedPath = SeparatePath(fullPath);
			var parent = GetParentDirectoryByPath(splitedPath);
			parent._childs.Remove(splitedPath[splitedPath.Length - 1]);
		}

		public string[] GetDirectories(string fullPath) {
			string[] result = new string[0];
			var splitedPath = SeparatePath(fullPath);
			var parent = GetParentDirectoryByPath(splitedPath);
			if (parent != null && parent._childs.TryGetValue(splitedPath[splitedPath.Length - 1], out parent)) {
				result = new string[parent._childs.Count];
				string pattern = fullPath + PATH_SEPARATOR + "{0}";
				int j = 0;
				foreach (var item in parent._childs) {
					result[j] = string.Format(pattern, item.Key);
					j++;
				}
			}

			return result;
		}

		public bool DirectoryExists(string fullPath) {
			var result = false;
			var splitedPath = SeparatePath(fullPath);
			var parentDir = GetParentDirectoryByPath(splitedPath);
			if (parentDir != null) {
				result = parentDir._childs.ContainsKey(splitedPath[splitedPath.Length - 1]);
			}
			return result;
		}

		/// <summary>
		/// Creates each missing segment in turn, starting from this node, and reuses the ones that
		/// exist. So "/data/a/b" adds "a" and then "b" under the data folder.
		/// </summary>
		public void CreateDirectory(string fullPath) {
			var splitedPath = SeparatePath(fullPath);
			var current = this;
			foreach (var item in splitedPath) {
				Directory target = null;
				if (!current._childs.TryGetValue(item, out target)) {
					target = new Directory(false);
					current._childs.Add(item, target);
				}
				current = target;
			}
		}
	} // Directory

	/// <summary>
	/// Copies the file's bytes into its own buffer. Writes change only that copy until `Dispose`.
	/// </summary>
	class MemoryFileStream : System.IO.MemoryStream {
        private File _file;
		public MemoryFileStream(File file) {
			this._file = file;
			this.Write(_file.Data, 0, _file.Data.Length);
			this.Position = 0;
		}

		/// <summary>
		/// On dispose, the buffer is copied back into `File.Data` and written to
		/// `WebPlayerFilesystem` with no callback. `_file` is cleared so that a second dispose does
		/// not write again. `LastWriteTime` is not updated here.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && _file != null) {
				_file.Data = this.ToArray();
				WebPlayerFilesystem.Write(_file.FullPath, _file.Data, null);
				_file = null;
			}
			base.Dispose(disposing);
		}
	} // MemoryFileStream

	class ReadonlyMemoryFileStream : System.IO.MemoryStream {
		/// <summary>
		/// Wraps the file's own array as non-writable: writes throw `NotSupportedException`, and
		/// disposing stores nothing.
		/// </summary>
		public ReadonlyMemoryFileStream(File file) : base(file.Data, false) {
		}
	}

	class File {
		public File(string fullPath) {
			this.Data = new byte[0];
			this.LastWriteTime = DateTime.UtcNow;
			this.IsReadOnly = false;
			this.FullPath = fullPath;
		}

		public DateTime LastWriteTime { get; set; }
		public byte[] Data { get; set; }
		public bool IsReadOnly { get; set; }
		public string FullPath { get; private set; }
	} // File

	#endregion Directory and File class

	public void RemoveReadOnly(string targetFile) {
		try {
			if (this.IsLogEnabled()) {
				this.LogInfo(string.Format("RemoveReadOnly: {0}", targetFile));
			}
			File file = _root.GetFile(targetFile);
			if (file != null) {
				file.IsReadOnly = false;
			}
		} catch (Exception ex) {
			if (this.IsLogEnabled()) {
				this.LogError("RemoveReadOnly exception: " + ex.ToString());
			}
		}
	} // RemoveReadOnly

	/// <summary>
	/// Returns null after logging if the folder is missing or the name already exists.
	/// </summary>
	public System.IO.Stream CreateFile(string targetFile) {
		System.IO.Stream stream = null;
		try {
			if (this.IsLogEnabled()) {
				this.LogInfo(string.Format("CreateFile: {0}", targetFile));
			}
			stream = _root.CreateFile (targetFile);
		} catch (Exception ex) {
			if (this.IsLogEnabled()) {
				this.LogError("CreateFile exception: " + ex.ToString());
			}
		}
		return stream;
	} // CreateFile

	public System.IO.Stream OpenRead(string targetFile) {
		System.IO.Stream stream = null;
		try {
			if (this.IsLogEnabled()) {
				this.LogInfo(string.Format("OpenRead: {0}", targetFile));
			}
			stream = _root.OpenRead (targetFile);
		} catch (Exception ex) {
			if (this.IsLogEnabled()) {
				this.LogError("OpenRead exception: " + ex.ToString());
			}
		}
		return stream;
	}

	/// <summary>
	/// No try/catch here, so `FileNotFoundException` and `IOException` from `Directory.Open` reach
	/// the caller.
	/// </summary>
	public System.IO.Stream Open(string targetFile, System.IO.FileMode mode) {
		if (this.IsLogEnabled()) {
			this.LogInfo(string.Format("FileUtils.Open: {0}", targetFile));
		}
		return _root.Open (targetFile, mode);
	}

	public void DeleteFile(string targetFile, bool force) {
		try {
			if (this.IsLogEnabled()) {
				this.LogInfo(string.Format("DeleteFile: {0}", targetFile));
			}
			_root.DeleteFile(targetFile);
		} catch (Exception ex) {
			if (this.IsLogEnabled()) {
				this.LogError("DeleteFile exception: " + ex.ToString());
			}
		}
	} // DeleteFile

	public string[] GetFiles(string path) {
		if (this.IsLogEnabled()) {
			this.LogInfo(string.Format("GetFiles: {0}", path));
		}
		string[] result = new string[0];
		try {
			result = _root.GetFiles(path);
		} catch (Exception ex) {
			if (this.IsLogEnabled()) {
				this.LogError("GetFiles exception: " + ex.ToString());
			}
		}
		return result;
	} // GetFiles

	public bool FileExists(string path) {
		return _root.FileExists(path);
	} // FileExists

	/// <summary>
	/// A missing file makes `GetFile` return null. The stream constructor then throws, and the
	/// method logs a warning and returns null. The bytes are decoded as UTF-8.
	/// </summary>
	public string ReadFile(string targetFile) {
		string result = null;
		try {
			File file = _root.GetFile (targetFile);
			using (var byteStream = new ReadonlyMemoryFileStream(file)) {
				using (var streamReader = new System.IO.StreamReader(byteStream, Encoding.UTF8)) {
					result = streamReader.ReadToEnd();
				}
			}
		} catch (Exception ex) {
			if (this.IsLogEnabled()) {
				this.LogWarning("Error reading file '" + targetFile + "': " + ex.ToString());
			}
		}
		return result;
	} // ReadFile

	public void SetLastWriteTimeUtc(string fullFilePath, DateTime dateTime) {
		try {
			// A missing file throws a null reference here, which is logged, so nothing changes.
			_root.GetFile(fullFilePath).LastWriteTime = dateTime;
		} catch (Exception ex) {
			if (this.IsLogEnabled()) {
				this.LogError("SetLastWriteTimeUtc exception: " + ex.ToString());
			}
		}
	} // SetLastWriteTimeUtc

	public void SetNoBackupFlag(string filePath) {
		// No backup supported on web player
	} // SetNoBackupFlag

	public void DeletePath(string targetPath, bool recursive) {
		try {
			if (this.IsLogEnabled()) {
				this.LogInfo(string.Format("DeletePath: {0}", targetPath));
			}
			_root.DeletePath(targetPath, recursive);
		} catch (Exception ex) {
			if (this.IsLogEnabled()) {
				this.LogError("DeletePath exception: " + ex.ToString());
			}
		}
	} // DeletePath

	public string[] GetDirectories(string path) {
		if (this.IsLogEnabled()) {
			this.LogInfo(string.Format("GetDirectories: {0}", path));
		}
		string[] result = new string[0];
		try {
			result = _root.GetDirectories(path);
		} catch (Exception ex) {
			if (this.IsLogEnabled()) {
				this.LogError("GetDirectories exception: " + ex.ToString());
			}
		}
		return result;
	} // GetDirectories

	public bool DirectoryExists(string path) {
		if (this.IsLogEnabled()) {
			this.LogInfo(string.Format("DirectoryExists: {0}", path));
		}
		return _root.DirectoryExists(path);
	} // DirectoryExists

	public void CreateDirectory(string path) {
		if (this.IsLogEnabled()) {
			this.LogInfo(string.Format("CreateDirectory: {0}", path));
		}
		_root.CreateDirectory(path);
	} // CreateDirectory

	public string GetProjectRoot() {
		if (this.IsLogEnabled()) {
			this.LogInfo("GetProjectRoot");
		}
		return _projectRoot;
	} // GetProjectRoot

	/// <summary>
	/// "/" + "data" = "/data", which matches the folder the root constructor creates. The same
	/// holds for "temp" and "persistentData".
	/// </summary>
	public string dataPath {
		get { return _projectRoot + "data"; }
	} // dataPath

	public string temporaryCachePath {
		get { return _projectRoot + "temp"; }
	} // temporaryCachePath

	public string persistentDataPath {
		get { return _projectRoot + "persistentData"; }
	} // persistentDataPath

	public char pathSeparator {
		get { return PATH_SEPARATOR; }
	} // pathSeparator
}
