/*
 * Keeps the word-list dictionaries current and serves their bytes to the game.
 * UpdateDictionariesIfNeeded compares client versions (bundled in resources or saved in
 * SaveManager) with versions from remote constants. For each dictionary that differs it downloads
 * an .md5 text and a .zip, checks the zip's MD5 against that text, extracts the zip into a
 * per-version folder under persistent data, deletes the old folder and saves the new version.
 * Network replies come back through the IHTTPRequestListener methods, a popup drives cancel and
 * continue through the DownloadState field, and per-frame lifecycle updates refresh the progress
 * bar. GetDictData reads downloaded files when a version is saved and otherwise uses the assets
 * built into the app.
 */
using Dictionary;
using cyteria.bellevo.framework;
using Ionic.Zip;
using Network;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Systems;
using UnityEngine;
using Utils;

namespace Systems
{
    /// <summary>
    /// Singleton that acts as the listener for every request it creates. During an update it is
    /// also registered for lifecycle events, from UpdateDictionariesIfNeeded until Finallize or app
    /// quit.
    /// </summary>
    public class DictionariesUpdater : Singleton<DictionariesUpdater>, IHTTPRequestListener, ILifeCycleListener
    {
        /// <summary>
        /// GET request that sends itself: the constructor sets a 40 second timeout and calls
        /// Execute, so creating an instance is enough to send it.
        /// </summary>
        class DictsHTTPRequest : HTTPRequest
        {
            const float REQUEST_TIMEOUT = 40f;

            IHTTPRequestListener _httpRequestListener;
            RequestType _requestType;

            public DictsHTTPRequest(RequestType requestType, string url, IHTTPRequestListener httpRequestListener) : base(requestType, new HTTPDescription(url, HTTPMethod.METHOD_GET), httpRequestListener, null)
            {
                _httpRequestListener = httpRequestListener;
                _requestType = requestType;
                SetTimeoutTime(REQUEST_TIMEOUT);
                Execute();
            }

            /// <summary>
            /// After the base handling, reports the failure to the listener with the stored request
            /// type; here the listener is the updater, whose OnRequestFailed ends the update with
            /// Failure.
            /// </summary>
            public override void OnTransmissionFailed(TransmissionErrorCode code)
            {
                base.OnTransmissionFailed(code);
                _httpRequestListener.OnRequestFailed(_requestType, code);
            }

            /// <summary>
            /// After the base cancel, disposes the underlying web request and sets it to null.
            /// </summary>
            public override void Cancel()
            {
                base.Cancel();
                _webRequest.Dispose();
                _webRequest = null;
            }
        }

        /// <summary>
        /// One entry per downloadable dictionary. Member names also become folder names and
        /// SaveManager key suffixes through ToString, so renaming a member orphans its saved files
        /// and version.
        /// </summary>
        public enum Dicts
        {
            Collins,
            TWL,
            Merriam_Webster,
            French,
            Spanish,
            Italian,
            German,
            Portuguese
        }

        /// <summary>
        /// Outcome passed to Finallize. Updated and Failure show a result screen; None closes the
        /// popup after the user confirms cancellation.
        /// </summary>
        enum Result
        {
            None,
            Updated,
            Failure,
        }

        /// <summary>
        /// Get_Hash and Get_Dics are the two download phases. A Cancelled state means the user
        /// opened the cancel prompt during that phase; requests keep running, and a reply that
        /// completes the phase waits until ContinueDownload.
        /// </summary>
        enum DownloadState
        {
            None,
            Get_Hash,
            Get_Dics,
            Cancelled_GetHash,
            Cancelled_GetDics
        }

        /// <summary>
        /// Matches the eight members of Dicts.
        /// </summary>
        public const int DICTS_COUNT = 8;
        /// <summary>
        /// Base for both the .zip and .md5 URLs built by GetDictsUrl and GetDictionariesHashUrl.
        /// </summary>
        const string DICTIONARIES_BACKET_URL = "https://assets.example/dicts/";
        const int MAX_DECODED_SIZE = 1024 * 1024 * 20; //20M
        /// <summary>
        /// Seconds the success and failure screens stay up, passed to ShowResultForSeconds.
        /// </summary>
        const int SUCCESS_RESULT_RAMAINING_ON_THE_SCREEN_TIME_SEC = 8;
        const int FAILURE_RESULT_RAMAINING_ON_THE_SCREEN_TIME_SEC = 8;
        /// <summary>
        /// Prefixes joined with a Dicts name to form SaveManager keys. For example
        /// DictionaryVersionGerman holds the downloaded German version, and its presence alone
        /// marks that dictionary as downloaded.
        /// </summary>
        const string DictionaryVersionKey = "DictionaryVersion";
        const string DictLastUpdateTimeKey = "DictionarylastUpdateTime";

        /// <summary>
        /// Callback run at once when no update is needed; otherwise it is handed to the popup
        /// handler.
        /// </summary>
        Action _finishAction;
        DictionariesLoadingPopupView _popupView;
        DictionariesLoadingViewHandler _viewHandler;
        /// <summary>
        /// Current download phase; None outside an update.
        /// </summary>
        DownloadState _state = DownloadState.None;

        /// <summary>
        /// Server-side code for each dictionary, inserted into the download URLs.
        /// </summary>
        Dictionary<Dicts, string> _serverDictCode = new Dictionary<Dicts, string>
        {
            {Dicts.Collins, "en.csw"},
            {Dicts.TWL, "en.twl"},
            {Dicts.Merriam_Webster, "en.mw"},
            {Dicts.French, "fr"},
            {Dicts.Spanish, "sp"},
            {Dicts.Italian, "it"},
            {Dicts.German, "de"},
            {Dicts.Portuguese, "pt"}
        };

        /// <summary>
        /// Root folder for downloaded dictionaries; each version lives in a subfolder named after
        /// the dictionary and then the version number.
        /// </summary>
        string DICTIONARIES_DIRECTORY_PATH = Path.Combine(Application.persistentDataPath, "Dictionaries");

        /// <summary>
        /// Client versions: built-in values, overridden by the versions of downloaded dictionaries.
        /// </summary>
        Dictionary<Dicts, int> _savedDictVersionMap = new Dictionary<Dicts, int>();
        /// <summary>
        /// Server versions. GetVersions replaces this map with the one from remote constants rather
        /// than filling it.
        /// </summary>
        Dictionary<Dicts, int> _serverDictVersionMap = new Dictionary<Dicts, int>();
        /// <summary>
        /// Dictionaries that need an update, each mapped to the server version to fetch. Every
        /// download and post-download step iterates this map.
        /// </summary>
        Dictionary<Dicts, int> _dictsDifferenceMap = new Dictionary<Dicts, int>();
        /// <summary>
        /// Request id to dictionary, one map per phase, so replies can be matched and their count
        /// compared with the number of requests sent.
        /// </summary>
        Dictionary<uint, Dicts> _hashRequestIdMap = new Dictionary<uint, Dicts>();
        Dictionary<uint, Dicts> _dictsRequestIdMap = new Dictionary<uint, Dicts>();
        /// <summary>
        /// MD5 text received for each dictionary. Below it, the finished WWW client for each
        /// dictionary, whose bytes are later hashed and extracted.
        /// </summary>
        Dictionary<Dicts, string> _downloadedHashMap = new Dictionary<Dicts, string>();
        Dictionary<Dicts, WWW> _wwwClientMap = new Dictionary<Dicts, WWW>();
        /// <summary>
        /// Zip download requests, kept for progress reporting and cancelling; hash requests are not
        /// listed here.
        /// </summary>
        List<DictsHTTPRequest> _dictsRequestList = new List<DictsHTTPRequest>();

        /// <summary>
        /// File bytes keyed by full path. A new version folder gives a new path, so bytes cached
        /// for an older version are not returned for a newer one.
        /// </summary>
        Dictionary<string, byte[]> _dictCached = new Dictionary<string, byte[]>();

        #region LifeCycle

        [Inject]
        public ILifeCycle LifeCycle { get; set; }

        /// <summary>
        /// Unregisters from lifecycle events and forgets the zip requests without cancelling them.
        /// </summary>
        public override void Shutdown()
        {
            if (LifeCycle != null)
            {
                LifeCycle.RemoveListener(this);
            }

            _dictsRequestList.Clear();
        }

        #endregion

        #region Public

        /// <summary>
        /// Entry point for an update. GetVersions must run before DictionariesAreUpToDate, which
        /// reads both version maps and fills _dictsDifferenceMap; that check is skipped when the
        /// feature is off. When nothing needs fetching, finishAction runs synchronously; otherwise
        /// the popup calls it later.
        /// </summary>
        public void UpdateDictionariesIfNeeded(Action finishAction)
        {
            GetVersions();

            if (!FeatureEnabled() || DictionariesAreUpToDate())
            {
                finishAction();
                return;
            }

            // From here the update is asynchronous. The class registers for per-frame updates that
            // drive progress and stores the callback before the popup reads it. It then sends the
            // hash requests.
            RiverManager.Instance.DisableAppLoadingTimeEvent();

            LifeCycle.AddListener(this);
            _finishAction = finishAction;
            ShowDictionariesUpdatingPopup();
            LoadCheckSum();
        }

        /// <summary>
        /// Reads a downloaded file from the saved version folder, or returns cached bytes when the
        /// same path was read before. Any exception, such as a missing file, leaves the result null
        /// and caches nothing, so the next call tries the disk again.
        /// </summary>
        byte[] LoadDictDataFromFile(Dicts dictId, string dictionaryFileName)
        {
            dictionaryFileName += ".bytes";
            string path = Path.Combine(GetDownloadedDictFolder(dictId), dictionaryFileName);

            byte[] bytes = null;
            if (_dictCached.ContainsKey(path))
            {
                bytes = _dictCached[path];
            }
            else
            {
                try
                {
                    // open file
                    using (FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // read file to memory
                        bytes = new byte[fs.Length];
                        fs.Read(bytes, 0, (int)fs.Length);
                    }

                    // save value to cache
                    _dictCached[path] = bytes;
                }
                catch (Exception)
                {
                }
            }
            return bytes;
        }

        /// <summary>
        /// Loads the copy built into the app from Resources under Dictionaries; the file name is
        /// used without the .bytes extension here.
        /// </summary>
        byte[] LoadDictDataFromAsset(string dictionaryFileName)
        {
            string path = "Dictionaries/" + dictionaryFileName;
            TextAsset textAsset = Resources.Load(path) as TextAsset;
            return textAsset.bytes;
        }

        /// <summary>
        /// Downloaded data wins when a version is saved for this dictionary, and a null from the
        /// file read falls back to the built-in asset. Example: dictEnglishTwl, common, dict reads
        /// EN_TWL_Common_Dict.bytes from the TWL version folder if a TWL version is saved, and the
        /// EN_TWL_Common_Dict resource otherwise.
        /// </summary>
        public byte[] GetDictData(DictType dictType, DictCategory dictCat, DictLoader.DictFileType dictFileType)
        {
            Dicts dictionaryId = DictTypeToDicts(dictType);
            string dictionaryFileName = GetDictFileName(dictionaryId, dictCat, dictFileType);

            byte[] bytes = null;
            if (!UseBakedInBuildDictionary(dictionaryId))
            {
                bytes = LoadDictDataFromFile(dictionaryId, dictionaryFileName);
            }

            if (bytes == null)
            {
                bytes = LoadDictDataFromAsset(dictionaryFileName);
            }

            return bytes;
        }

        /// <summary>
        /// Returns the saved update time formatted for the current culture. The result is an empty
        /// string when SaveManager is absent or nothing is stored.
        /// EnsureDictsLastUpdateTimeSavedToPrefs stores a time even for dictionaries that were
        /// never updated.
        /// </summary>
        public string GetLastDictLastUpdateTime(DictType dictType)
        {
            var dict = DictTypeToDicts(dictType);
            string dictLastUpdateTimeKey = DictLastUpdateTimeKey + dict.ToString();

            if (SaveManager.Instance != null && SaveManager.Instance.HasKey(dictLastUpdateTimeKey))
            {
                string dateString = SaveManager.Instance.GetString(dictLastUpdateTimeKey);
                return CultureUtils.GetLocalizedDateStringFromString(dateString, false);
            }

            return string.Empty;
        }

        /// <summary>
        /// Sums the sizes of all downloaded files across every dictionary, category and file type.
        /// Built-in assets are not counted, and combinations without a file add zero.
        /// </summary>
        public long GetUsedDiskSpace()
        {
            long result = 0;

            Array dictsArray = Enum.GetValues(typeof(Dicts));
            Array dictCategoryArray = Enum.GetValues(typeof(DictCategory));
            Array dictFileTypeArray = Enum.GetValues(typeof(DictLoader.DictFileType));

            foreach (Dicts dict in dictsArray)
            {
                foreach (DictCategory cat in dictCategoryArray)
                {
                    foreach (DictLoader.DictFileType type in dictFileTypeArray)
                    {
                        string dictionaryFileName = GetDictFileName(dict, cat, type);
                        result += GetDictFileSize(dict, dictionaryFileName);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns zero when the dictionary has no saved version, when the file is missing or when
        /// reading its size throws.
        /// </summary>
        long GetDictFileSize(Dicts dictId, string dictionaryFileName)
        {
            string path = GetDownloadedDictFolder(dictId);
            if (string.IsNullOrEmpty(path))
            {
                return 0;
            }

            var combinedPath = Path.Combine(path, dictionaryFileName + ".bytes");

            // check file
            long result = 0;
            try
            {
                if (File.Exists(combinedPath))
                {
                    FileInfo fileInfo = new FileInfo(combinedPath);
                    result = fileInfo.Length;
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Builds the name from three parts; for example Collins, exotic, addr gives
        /// EN_CSW_Exotic_Addr. An enum value not listed adds nothing for its part.
        /// </summary>
        string GetDictFileName(Dicts dictId, DictCategory dictCat, DictLoader.DictFileType fileType)
        {
            string dictionaryFileName = string.Empty;

            switch (dictId)
            {
                case Dicts.TWL:
                    dictionaryFileName += "EN_TWL";
                    break;
                case Dicts.Merriam_Webster:
                    dictionaryFileName += "EN_MW";
                    break;
                case Dicts.Collins:
                    dictionaryFileName += "EN_CSW";
                    break;
                case Dicts.French:
                    dictionaryFileName += "FR_1";
                    break;
                case Dicts.Spanish:
                    dictionaryFileName += "SP_1";
                    break;
                case Dicts.Italian:
                    dictionaryFileName += "IT_1";
                    break;
                case Dicts.German:
                    dictionaryFileName += "DE_1";
                    break;
                case Dicts.Portuguese:
                    dictionaryFileName += "PT_1";
                    break;
                default:
                    break;
            }

            switch (dictCat)
            {
                case DictCategory.common:
                    dictionaryFileName += "_Common";
                    break;
                case DictCategory.exotic:
                    dictionaryFileName += "_Exotic";
                    break;
                case DictCategory.profanities:
                    dictionaryFileName += "_Profanities";
                    break;
            }

            switch (fileType)
            {
                case DictLoader.DictFileType.addr:
                    dictionaryFileName += "_Addr";
                    break;
                case DictLoader.DictFileType.dict:
                    dictionaryFileName += "_Dict";
                    break;
                case DictLoader.DictFileType.startingNodeAddr:
                    dictionaryFileName += "_StartingNodeAddr";
                    break;
            }

            return dictionaryFileName;
        }

        /// <summary>
        /// True when SaveManager is missing or no downloaded version is saved for the dictionary,
        /// meaning the built-in asset must be used.
        /// </summary>
        bool UseBakedInBuildDictionary(Dicts dictId)
        {
            if (SaveManager.Instance != null)
            {
                string dictFolder = DictionaryVersionKey + dictId.ToString();

                bool noDownloadedDict = !SaveManager.Instance.HasKey(dictFolder);
                return noDownloadedDict;
            }
            return true;
        }

        /// <summary>
        /// Folder of the saved version; for example German version 3 gives Dictionaries/German/3
        /// under persistent data. Returns an empty string when no version is saved. It reads
        /// SaveManager.Instance without a null check, so callers must run after it exists.
        /// </summary>
        string GetDownloadedDictFolder(Dicts dictId)
        {
            string dictFolder = DictionaryVersionKey + dictId.ToString();
            if (SaveManager.Instance.HasKey(dictFolder))
            {
                int version = SaveManager.Instance.GetInt(dictFolder, 0);
                var result = Path.Combine(DICTIONARIES_DIRECTORY_PATH, dictId.ToString() + "/" + version.ToString());
                return result;
            }
            return string.Empty;
        }

        /// <summary>
        /// Maps the game's dictionary type to this class's enum. Unlisted types fall back to
        /// Collins, which also corresponds to dictTypeFirst.
        /// </summary>
        Dicts DictTypeToDicts(DictType dictType)
        {
            Dicts dict = Dicts.Collins;
            switch (dictType)
            {
                case DictType.dictEnglishMerriamWebster:
                    dict = Dicts.Merriam_Webster;
                    break;
                case DictType.dictEnglishTwl:
                    dict = Dicts.TWL;
                    break;
                case DictType.dictTypeFirst:
                    dict = Dicts.Collins;
                    break;
                case DictType.dictGermanFirst:
                    dict = Dicts.German;
                    break;
                case DictType.dictFrenchFirst:
                    dict = Dicts.French;
                    break;
                case DictType.dictItalianFirst:
                    dict = Dicts.Italian;
                    break;
                case DictType.dictPortugueseFirst:
                    dict = Dicts.Portuguese;
                    break;
                case DictType.dictSpanishFirst:
                    dict = Dicts.Spanish;
                    break;
                default:
                    break;
            }
            return dict;
        }

        /// <summary>
        /// Inverse of DictTypeToDicts, used to get display names for the updated dictionaries.
        /// </summary>
        DictType DictsToDictType(Dicts dictId)
        {
            DictType dictType = DictType.dictTypeFirst;
            switch (dictId)
            {
                case Dicts.Merriam_Webster:
                    dictType = DictType.dictEnglishMerriamWebster;
                    break;
                case Dicts.TWL:
                    dictType = DictType.dictEnglishTwl;
                    break;
                case Dicts.Collins:
                    dictType = DictType.dictTypeFirst;
                    break;
                case Dicts.German:
                    dictType = DictType.dictGermanFirst;
                    break;
                case Dicts.French:
                    dictType = DictType.dictFrenchFirst;
                    break;
                case Dicts.Italian:
                    dictType = DictType.dictItalianFirst;
                    break;
                case Dicts.Portuguese:
                    dictType = DictType.dictPortugueseFirst;
                    break;
                case Dicts.Spanish:
                    dictType = DictType.dictSpanishFirst;
                    break;
                default:
                    break;
            }

            return dictType;
        }

        #endregion

        #region Dictionaries Version

        /// <summary>
        /// Remote switch; when it is false, UpdateDictionariesIfNeeded finishes at once.
        /// </summary>
        bool FeatureEnabled()
        {
            var featureEnabled = Singleton<RemoteConstants.RemoteConstantsManager>.Instance.DictionariesUpdatingFeatureEnabled;
            return featureEnabled;
        }

        /// <summary>
        /// Adds each dictionary whose server version differs from its client version, higher or
        /// lower, to _dictsDifferenceMap; dictionaries missing from the server map are skipped. The
        /// client map has all eight entries from the built-in version file, so the indexer finds
        /// each one. Example: server TWL 4 and client TWL 3 adds TWL mapped to 4 and returns false.
        /// </summary>
        bool DictionariesAreUpToDate()
        {
            foreach (Dicts dict in Enum.GetValues(typeof(Dicts)))
            {
                if (_serverDictVersionMap.ContainsKey(dict) &&
                    _serverDictVersionMap[dict] != _savedDictVersionMap[dict])
                {
                    _dictsDifferenceMap.Add(dict, _serverDictVersionMap[dict]);
                }
            }

            if (_dictsDifferenceMap.Count == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Client versions load first; then the server map is taken from remote constants.
        /// </summary>
        void GetVersions()
        {
            LoadClientDictsVersions();
            _serverDictVersionMap = Singleton<RemoteConstants.RemoteConstantsManager>.Instance.DictionaryVersionArray;
        }

        /// <summary>
        /// Order matters: built-in versions load before downloaded ones, so a saved download
        /// version overwrites the built-in value.
        /// </summary>
        void LoadClientDictsVersions()
        {
            EnsureDictsLastUpdateTimeSavedToPrefs();
            LoadBackedInDictsVersion();
            LoadDownloadedDictsVersions();
        }

        /// <summary>
        /// Reads the built-in version of each dictionary from the dictionary.versions JSON
        /// resource; the Spanish key uses the sp code.
        /// </summary>
        void LoadBackedInDictsVersion()
        {
            string path = "Dictionaries/dictionary.versions";
            TextAsset textAsset = Resources.Load(path) as TextAsset;

            JSONDataReader reader = new JSONDataReader(textAsset.text);
            reader.Open();
            int version = 0;

            reader.Read("dictionary.version.en.csw", ref version);
            _savedDictVersionMap[Dicts.Collins] = version;

            reader.Read("dictionary.version.en.mw", ref version);
            _savedDictVersionMap[Dicts.Merriam_Webster] = version;

            reader.Read("dictionary.version.en.twl", ref version);
            _savedDictVersionMap[Dicts.TWL] = version;

            reader.Read("dictionary.version.fr", ref version);
            _savedDictVersionMap[Dicts.French] = version;

            reader.Read("dictionary.version.de", ref version);
            _savedDictVersionMap[Dicts.German] = version;

            reader.Read("dictionary.version.it", ref version);
            _savedDictVersionMap[Dicts.Italian] = version;

            reader.Read("dictionary.version.pt", ref version);
            _savedDictVersionMap[Dicts.Portuguese] = version;

            reader.Read("dictionary.version.sp", ref version);
            _savedDictVersionMap[Dicts.Spanish] = version;

            reader.Close();
        }

        /// <summary>
        /// Overrides client versions with those saved after a download; these keys are absent until
        /// a first update completes.
        /// </summary>
        void LoadDownloadedDictsVersions()
        {
            foreach (Dicts dict in Enum.GetValues(typeof(Dicts)))
            {
                string dictFolder = DictionaryVersionKey + dict.ToString();

                if (SaveManager.Instance.HasKey(dictFolder))
                {
                    _savedDictVersionMap[dict] = SaveManager.Instance.GetInt(dictFolder);
                }
            }
        }

        /// <summary>
        /// Gives each dictionary without a stored time a last update time of now, so
        /// GetLastDictLastUpdateTime has a value for built-in dictionaries.
        /// </summary>
        void EnsureDictsLastUpdateTimeSavedToPrefs()
        {
            foreach (Dicts dict in Enum.GetValues(typeof(Dicts)))
            {
                string dictLastUpdateTimeKey = DictLastUpdateTimeKey + dict.ToString();
                if (!SaveManager.Instance.HasKey(dictLastUpdateTimeKey))
                {
                    SaveManager.Instance.SetString(dictLastUpdateTimeKey, DateTime.Now.ToString());
                }
            }
        }

        #endregion

        #region Download

        /// <summary>
        /// Sends one .md5 request per dictionary to update. Each request starts in its constructor,
        /// and its id is mapped to the dictionary so OnDataReceived can file the reply.
        /// </summary>
        void LoadCheckSum()
        {
            foreach (var dictsDifference in _dictsDifferenceMap)
            {
                var request = new DictsHTTPRequest(RequestType.GET_DICTS_HASH, GetDictionariesHashUrl(dictsDifference.Key, dictsDifference.Value), this);
                _hashRequestIdMap.Add(request.RequestId, dictsDifference.Key);
            }

            _state = DownloadState.Get_Hash;
        }

        /// <summary>
        /// Runs once all hashes are in. The state check makes it wait while the cancel prompt is
        /// open, and ContinueDownload calls it again later. Switching to Get_Dics before sending
        /// also keeps a second call from sending the requests twice.
        /// </summary>
        void LoadDictionaries()
        {
            if (_state != DownloadState.Get_Hash)
            {
                return;
            }

            _state = DownloadState.Get_Dics;
            foreach (var dictsDifference in _dictsDifferenceMap)
            {
                var request = new DictsHTTPRequest(RequestType.GET_DICTS, GetDictsUrl(dictsDifference.Key, dictsDifference.Value), this);
                _dictsRequestList.Add(request);
                _dictsRequestIdMap.Add(request.RequestId, dictsDifference.Key);
            }
        }

        /// <summary>
        /// For example French version 5 gives the base followed by dictionary.fr.5.zip;
        /// GetDictionariesHashUrl builds the same name ending in .md5.
        /// </summary>
        string GetDictsUrl(Dicts dictId, int version)
        {
            string url = DICTIONARIES_BACKET_URL;
            url += "dictionary.";
            url += _serverDictCode[dictId] + ".";
            url += version.ToString();
            url += ".zip";
            return url;
        }

        string GetDictionariesHashUrl(Dicts dictId, int version)
        {
            string url = DICTIONARIES_BACKET_URL;
            url += "dictionary.";
            url += _serverDictCode[dictId] + ".";
            url += version.ToString();
            url += ".md5";
            return url;
        }

        /// <summary>
        /// Complete when one hash has been stored for each hash request sent.
        /// </summary>
        bool AllChecksumAreDownloaded()
        {
            return _downloadedHashMap.Count == _hashRequestIdMap.Count;
        }

        /// <summary>
        /// Complete when one client has been stored for each zip request sent; a repeated reply for
        /// a dictionary overwrites its entry rather than adding one.
        /// </summary>
        bool AllDictionariesAreDownloaded()
        {
            return _wwwClientMap.Count == _dictsRequestIdMap.Count;
        }


        #endregion

        #region UI

        /// <summary>
        /// The cancel button only marks the phase as paused; requests keep running until
        /// ConfirmCancelDownload.
        /// </summary>
        void CancelDownload()
        {
            if (_state == DownloadState.Get_Hash)
            {
                _state = DownloadState.Cancelled_GetHash;
            }
            else if (_state == DownloadState.Get_Dics)
            {
                _state = DownloadState.Cancelled_GetDics;
            }
        }

        /// <summary>
        /// Cancels the zip requests, then closes the popup through Finallize with Result.None. Hash
        /// requests are not in the list, so they are not cancelled here.
        /// </summary>
        void ConfirmCancelDownload()
        {
            foreach (var request in _dictsRequestList)
            {
                request.Cancel();
            }

            _dictsRequestList.Clear();
            Finallize();
        }

        /// <summary>
        /// Restores the active phase and performs the step a reply could not run while paused. If
        /// all hashes arrived it sends the zip requests; if all zips arrived it refreshes progress
        /// one last time, then verifies and saves.
        /// </summary>
        void ContinueDownload()
        {
            if (_state == DownloadState.Cancelled_GetHash)
            {
                _state = DownloadState.Get_Hash;
                if (AllChecksumAreDownloaded())
                {
                    LoadDictionaries();
                }
            }
            else if (_state == DownloadState.Cancelled_GetDics)
            {
                _state = DownloadState.Get_Dics;
                if (AllDictionariesAreDownloaded())
                {
                    UpdateDownloadedDataPercentage();
                    SaveDownloadedDictsToDisk();
                }
            }
        }

        /// <summary>
        /// Creates the popup and wires its buttons to this class's cancel flow. FinishAction is
        /// read from _finishAction here, so UpdateDictionariesIfNeeded stores it before calling
        /// this.
        /// </summary>
        void ShowDictionariesUpdatingPopup()
        {
            _popupView = DictionariesLoadingPopupView.Create();
            _viewHandler = _popupView.DictionariesLoadingPopupHandler;
            _viewHandler.FinishAction = _finishAction;
            _viewHandler.CancelAction = () => { CancelDownload(); };
            _viewHandler.ConfirmCancelDownloadAction = () => { ConfirmCancelDownload(); };
            _viewHandler.ContinueDownloadAction = () => { ContinueDownload(); };
        }

        /// <summary>
        /// Each request adds its share of 100; with two requests at progress 0.5 and 1.0 the total
        /// is 25 plus 50, giving 75. Each share is truncated to an int on its own, and the popup is
        /// updated after each addition, ending with the full sum. Runs every frame through
        /// LC_OnUpdate, but only in Get_Dics.
        /// </summary>
        void UpdateDownloadedDataPercentage()
        {
            if (_state != DownloadState.Get_Dics)
            {
                return;
            }

            int dictsCount = _dictsRequestList.Count;
            int dictPercentage = 0;
            foreach (DictsHTTPRequest request in _dictsRequestList)
            {
                dictPercentage += (int)(100f * request.GetProgress() / dictsCount);
                _popupView.SetDownloadProgress(dictPercentage);
            }
        }

        #endregion

        /// <summary>
        /// Compares each zip's MD5 with its downloaded text by exact string equality, then extracts
        /// the zip into the folder of the new version. The first mismatch ends the update with
        /// Failure and stops; zips already extracted stay on disk but no version is saved, so reads
        /// keep using the old folder.
        /// </summary>
        void SaveDownloadedDictsToDisk()
        {
            foreach (KeyValuePair<Dicts, WWW> wwwClient in _wwwClientMap)
            {
                byte[] zipData = wwwClient.Value.bytes;
                Dicts dict = wwwClient.Key;

                string fileHash = ZipUtils.GetMD5Hash(zipData);
                if (fileHash == _downloadedHashMap[dict])
                {
                    string dictDirPath = Path.Combine(DICTIONARIES_DIRECTORY_PATH, dict.ToString() + "/" + _dictsDifferenceMap[dict].ToString());
                    ZipUtils.DecodeZipToDir(ref zipData, zipData.Length, dictDirPath);
                }
                else
                {
                    Finallize(Result.Failure);
                    return;
                }
            }

            Finallize(Result.Updated);
        }

        /// <summary>
        /// Deletes the folder of each updated dictionary's previous version, read from
        /// _savedDictVersionMap, so it must run before the saved versions are reloaded. Only files
        /// directly inside the folder are deleted before the folder itself.
        /// </summary>
        void DeleteOldDictionaries()
        {
            foreach (KeyValuePair<Dicts, int> savedDict in _dictsDifferenceMap)
            {
                Dicts dict = savedDict.Key;
                int dictVersion = _savedDictVersionMap[dict];
                string dictPath = Path.Combine(DICTIONARIES_DIRECTORY_PATH, dict.ToString() + "/" + dictVersion.ToString());

                DirectoryInfo dictDir = new DirectoryInfo(dictPath);
                if (dictDir.Exists)
                {
                    FileInfo[] files = dictDir.GetFiles();
                    foreach (var dictFile in files)
                    {
                        dictFile.Delete();
                    }
                    dictDir.Delete();
                }
            }
        }

        /// <summary>
        /// Saves the new version and the current time for each updated dictionary, then reloads
        /// client versions so the client map reflects the update.
        /// </summary>
        void SaveDownloadedDictionariesVersionsToPrefs()
        {
            foreach (KeyValuePair<Dicts, int> savedDict in _dictsDifferenceMap)
            {
                string dictFolder = DictionaryVersionKey + savedDict.Key.ToString();
                SaveManager.Instance.SetInt(dictFolder, savedDict.Value);

                dictFolder = DictLastUpdateTimeKey + savedDict.Key.ToString();
                SaveManager.Instance.SetString(dictFolder, DateTime.Now.ToString());
            }

            LoadClientDictsVersions();
        }

        /// <summary>
        /// Passes the short display names of the updated dictionaries to the popup and shows the
        /// success screen.
        /// </summary>
        void ShowUpdatedDictionaries()
        {
            List<string> updatedDicts = new List<string>();
            foreach (KeyValuePair<Dicts, int> savedDict in _dictsDifferenceMap)
            {
                DictType dictType = DictsToDictType(savedDict.Key);
                updatedDicts.Add(LangSelectDlgView.GetShortDictName(dictType));
            }

            _popupView.SetUpdatedDicts(updatedDicts);
            _viewHandler.ShowResultForSeconds(true, SUCCESS_RESULT_RAMAINING_ON_THE_SCREEN_TIME_SEC);
        }

        /// <summary>
        /// Single exit for every outcome. On Updated the steps must stay in this order, because old
        /// folders are found through the versions that SaveDownloadedDictionariesVersionsToPrefs
        /// replaces. Every outcome unregisters from lifecycle events and resets the state to None.
        /// </summary>
        void Finallize(Result result = Result.None)
        {
            switch (result)
            {
                case Result.Updated:
                    DeleteOldDictionaries();
                    SaveDownloadedDictionariesVersionsToPrefs();
                    ShowUpdatedDictionaries();
                    break;
                case Result.Failure:
                    _viewHandler.ShowResultForSeconds(false, FAILURE_RESULT_RAMAINING_ON_THE_SCREEN_TIME_SEC);
                    break;
                case Result.None:
                    _viewHandler.Close();
                    break;
                default:
                    break;
            }

            LifeCycle.RemoveListener(this);
            _state = DownloadState.None;
        }

        #region IHTTPRequestListener

        /// <summary>
        /// Routes replies by request type and by the id maps filled when the requests were sent.
        /// </summary>
        public void OnDataReceived(RequestType request, WWW client, ref string text, uint requestId, bool hasErrorAnswerInJSON)
        {
            switch (request)
            {
                case RequestType.GET_DICTS:
                    try
                    {
                        // Stores the WWW client. When it is the last one and no cancel prompt is
                        // open, verification and extraction start; any exception ends the update
                        // with Failure.
                        if (_dictsRequestIdMap.ContainsKey(requestId))
                        {
                            _wwwClientMap[_dictsRequestIdMap[requestId]] = client;
                            if (AllDictionariesAreDownloaded() && _state == DownloadState.Get_Dics)
                            {
                                SaveDownloadedDictsToDisk();
                            }
                            else if (_state == DownloadState.Cancelled_GetHash)
                            {
                                // Moves the paused state to the dictionary phase so
                                // ContinueDownload checks for zip completion.
                                _state = DownloadState.Cancelled_GetDics;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        Finallize(Result.Failure);
                    }
                    break;
                case RequestType.GET_DICTS_HASH:
                    // No state check here, because LoadDictionaries itself waits while paused. A
                    // reply with an unknown id ends the update with Failure.
                    if (_hashRequestIdMap.ContainsKey(requestId))
                    {
                        _downloadedHashMap.Add(_hashRequestIdMap[requestId], text);
                        if (AllChecksumAreDownloaded())
                        {
                            LoadDictionaries();
                        }
                    }
                    else
                    {
                        Finallize(Result.Failure);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Any transmission failure, in either phase, ends the update with Failure.
        /// </summary>
        public void OnRequestFailed(RequestType requestType, TransmissionErrorCode code)
        {
            Finallize(Result.Failure);
        }

        //empty methods
        public void OnRequestSucceed(RequestType requestType) { }
        public void OnRequestCancelled(RequestType requestType) { }
        /// <summary>
        /// Failed requests are never retried.
        /// </summary>
        public bool IsRetryNeeded(IRequest request, RequestType requestType) { return false; }

        #endregion

        #region ILifeCycle

        public void OnRestart() { }
        public void LC_OnPause(bool pause) { }
        public void LC_OnFocusChanged(bool focus) { }
        public void LC_OnScreenSizeChanged(int screenWidth, int screenHeight) { }
        /// <summary>
        /// Drives progress every frame while the class is registered.
        /// </summary>
        public void LC_OnUpdate(float dt)
        {
            UpdateDownloadedDataPercentage();
        }
        public void LC_OnUpdateGUI() { }
        public void LC_OnApplicationQuit()
        {
            LifeCycle.RemoveListener(this);
        }
        public void LC_OnTouch(TouchPhase touchPhase, Vector2 position, int touchID) { }

        #endregion
    }
}
