using System;
using System.IO;
using UnityEngine;

/// <summary>
/// IFileUtils over the device's own file system.
/// </summary>
public class DefaultFileUtils : IFileUtils, ILoggable
{
    public string[] GetFiles(string path)
    {
        return Directory.GetFiles(path);
    }

    public bool FileExists(string path)
    {
        return File.Exists(path);
    }

    /// <summary>
    /// File.Create truncates an existing file. The caller owns the returned stream and must dispose
    /// it.
    /// </summary>
    public Stream CreateFile(string targetFile)
    {
        return File.Create(targetFile);
    }

    public Stream OpenRead(string targetFile)
    {
        return File.OpenRead(targetFile);
    }

    public Stream Open(string targetFile, FileMode mode)
    {
        return File.Open(targetFile, mode);
    }

    public void DeleteFile(string targetFile, bool force)
    {
        // File.Delete throws on a read-only file, so force clears that attribute first.
        if (force)
        {
            RemoveReadOnly(targetFile);
        }

        File.Delete(targetFile);
    }

    public string ReadFile(string targetFile)
    {
        return File.ReadAllText(targetFile);
    }

    public void SetLastWriteTimeUtc(string fullFilePath, DateTime dateTime)
    {
        File.SetLastWriteTimeUtc(fullFilePath, dateTime);
    }

    /// <summary>
    /// Only iOS backs files up; elsewhere there is no flag to set.
    /// </summary>
    public void SetNoBackupFlag(string filePath)
    {
    }

    public void RemoveReadOnly(string targetFile)
    {
        // A missing file is left alone, and File.Delete then does nothing either.
        if (File.Exists(targetFile))
        {
            FileAttributes attributes = File.GetAttributes(targetFile);
            // Only the read-only bit is cleared. Every other attribute stays as it was.
            File.SetAttributes(targetFile, attributes & ~FileAttributes.ReadOnly);
        }
    }

    public string[] GetDirectories(string path)
    {
        return Directory.GetDirectories(path);
    }

    public bool DirectoryExists(string path)
    {
        return Directory.Exists(path);
    }

    public void CreateDirectory(string path)
    {
        Directory.CreateDirectory(path);
    }

    public void DeletePath(string targetPath, bool recursive)
    {
        // Without recursive, a directory that still has entries throws IOException.
        Directory.Delete(targetPath, recursive);
    }

    public string GetProjectRoot()
    {
        // This is the process working directory, not Application.dataPath.
        return Directory.GetCurrentDirectory();
    }

    public string dataPath
    {
        get { return Application.dataPath; }
    }

    public string temporaryCachePath
    {
        get { return Application.temporaryCachePath; }
    }

    public string persistentDataPath
    {
        get { return Application.persistentDataPath; }
    }

    public char pathSeparator
    {
        get { return Path.DirectorySeparatorChar; }
    }
}
