/*
 * Abstracts file and directory access, plus the platform's data, cache and persistent paths and
 * its separator character. Files are handed out as Stream objects, for creating, reading, or
 * opening with a chosen mode.
 */
using UnityEngine;
using System;
using System.IO;

/// <summary>
/// Handles writing to the file system across different platforms and .NET
/// versions
/// </summary>
public interface IFileUtils
{
    string[] GetFiles(string path);
    bool FileExists(string path);
    Stream CreateFile(string targetFile);
    Stream OpenRead(string targetFile);
    /// <summary>
    /// The mode is the standard System.IO.FileMode, so the caller chooses create, append, open or
    /// truncate behaviour.
    /// </summary>
    Stream Open(string targetFile , FileMode mode);
    void DeleteFile(string targetFile , bool force);
    string ReadFile(string targetFile);
    void SetLastWriteTimeUtc(string fullFilePath , DateTime dateTime);
    void SetNoBackupFlag(string filePath);
    void RemoveReadOnly(string targetFile);
    string[] GetDirectories(string path);
    bool DirectoryExists(string path);
    void CreateDirectory(string path);
    void DeletePath(string targetPath, bool recursive);
    string GetProjectRoot();
    string dataPath { get; }
    string temporaryCachePath { get; }
    string persistentDataPath { get; }
    char pathSeparator{ get; }
}
