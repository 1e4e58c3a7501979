/*
 * Loads one language's key/value strings from a Resources text file into a dictionary and answers
 * lookups from it. LoadLanguage builds the resource path, reads the asset and passes its text to
 * the line parser. TryLocalize reads the same dictionary. ParseLanguageFileAndUpdate merges extra
 * text into it until the next LoadLanguage clears it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using cyteria.bellevo.framework;

	public class LocStringDatabase : ILocStringDatabase, ILoggable {
		private const string LOC_FILE_RESOURCE_DIR = "Localization";
		private const string LOC_FILE_RESOURCE_NAME = "Loc_{0}.txt";
		private const string MISSING_LOC_KEY_FORMAT = "[{0}]";
		private const char cutChar = '|';

		Dictionary<string, string> _currentLanguage = new Dictionary<string, string>();
		string _path;
		string _fileNamePattern;

		public LocStringDatabase() {
			_path = LOC_FILE_RESOURCE_DIR;
			_fileNamePattern = LOC_FILE_RESOURCE_NAME;
		}

		public LocStringDatabase(string path, string fileNamePattern) {
			_path = path;
			_fileNamePattern = fileNamePattern;
		}

		/// <summary>
		/// Clearing comes first, so an UNDEFINED language or a missing file leaves the table empty
		/// and every lookup falls back to the bracketed key.
		/// </summary>
		public virtual void LoadLanguage(LangID language) {
			_currentLanguage.Clear();
			if (language != LangID.UNDEFINED) {
				string path = Path.Combine(_path, string.Format(_fileNamePattern, language.ToString()));
				string fileText = null;
				if (!TryReadFromResources(path, out fileText)) {
					if (this.IsLogEnabled())
						this.LogError("Cannot find the language file for " + language.ToString() + " at " + path);
					return;
				}

				ParseLanguageFile(_currentLanguage, fileText);
			}
		}

		public virtual bool TryLocalize(string key, out string result) {
			bool success = _currentLanguage.TryGetValue(key, out result);
			if (!success) {
				// A miss still yields displayable text: key "TITLE" gives "[TITLE]" and the method
				// returns false.
				result = string.Format(MISSING_LOC_KEY_FORMAT, key);
			}
			return success;
		}

		bool TryReadFromResources(string path, out string text) {
			// Resources.Load expects forward slashes and no extension, so backslashes from
			// Path.Combine and every ".txt" are removed.
			path = path.Replace('\\', '/');
			TextAsset asset = Resources.Load(path.Replace(".txt", string.Empty)) as TextAsset;
			text = asset != null ? asset.text : null;
			return text != null;
		}

		/// <summary>
		/// Each line must be "key|value" with exactly one separator. Blank lines, lines starting
		/// with "#", and lines with zero or several '|' are skipped. A repeated key keeps its first
		/// value with a warning by default. It is overwritten only when both flags are true, and
		/// kept silently when only ignoreDuplicates is set.
		/// </summary>
		void ParseLanguageFile(Dictionary<string, string> database, string fileText, bool ignoreDuplicates = false, bool updateExisted = false) {
			string[] entries = fileText.Split('\n');
			int cnt = entries.Length;
			for (int i = 0; i < cnt; i++) {
				string entry = entries[i];
				if (string.IsNullOrEmpty(entry))
					continue;
				if (entry.StartsWith("#"))
					continue;
				string[] parts = entry.Split(cutChar);
				if (parts.Length == 2) {
					if (database.ContainsKey(parts[0]))
					{
                        if (!ignoreDuplicates)
                        {
                            if (this.IsLogEnabled())
                                this.LogWarning("Duplicate entry = " + parts[0]);
                        }
                        else if (updateExisted)
                        {
                            database[parts[0]] = parts[1];
                        }
					}
					else
					{
						database.Add(parts[0], parts[1]);
					}
				}
			}
		}

		/// <summary>
		/// Overwrites keys that already exist and adds new ones, without clearing the loaded
		/// language.
		/// </summary>
		public virtual void ParseLanguageFileAndUpdate(string fileText)
		{
			ParseLanguageFile(_currentLanguage, fileText, true, true);
		}
	}
