/*
 * Keeps the game's saved state in a static tree of SGEntry nodes rooted at "ROOT" and moves it
 * between that tree, the LocalPrefs key-value store this class extends, and JSON files in a cache
 * folder. Initialize registers for lifecycle and disk-full signals, bumps a launch counter, and
 * then either restores a legacy save or calls LoadGame, which rebuilds the tree and parses each
 * listed group's JSON string from prefs into it. SaveGame runs when the app pauses and writes the
 * offline groups back as JSON strings, while SaveOnlineMatches writes one online group to a .json
 * file and empties its prefs key. GetAllDataAsEncodedString and SetAllDataFromString export and
 * import a hex-encoded bundle of prefs values and group JSON, and the import ends with LoadGame so
 * the tree matches the restored prefs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using cyteria.bellevo.framework;
using Game;
using UnityEngine;
using Utils;

namespace Systems
{
  /// <summary>
  /// Works as a singleton of sorts: the constructor publishes itself through Instance and Shutdown
  /// clears it, while the tree in _rootGroup is static and so outlives any one instance and
  /// Shutdown.
  /// </summary>
  public class SaveManager : LocalPrefs, ILifeCycleListener, IInitializable, ILoggable
  {
    private ILifeCycle _lifeCycle;
    /// <summary>
    /// Delegates are only added and removed here; nothing in this class calls them.
    /// </summary>
    private List<ISaveManagerDelegate> _delegates = new List<ISaveManagerDelegate>();
    /// <summary>
    /// Created lazily by RootGroup; the instance ParseJsonSave passes it by ref so the static
    /// parser can fill it in place.
    /// </summary>
    private static SGEntry _rootGroup;
    private static SaveManager _instance;
    /// <summary>
    /// Size in characters preset on the builder in SaveOnlineMatches, so a large group's JSON can
    /// be built without the builder regrowing.
    /// </summary>
    private const int _stringBuilderCapacity = 100000;
    private const string _matchesCachePath = "MatchesCache";
    private const string NothingToTransfer = "NothingToTransfer";

    /// <summary>
    /// Each name is both a prefs key holding that group's JSON and the name of a child of the root
    /// tree; LoadGame, SaveGame and the export/import all walk this list in this order.
    /// </summary>
    private List<string> groupsToSave = new List<string>()
    { "GameSetupVsCpu",
      "GameSetupPassNPlay",
      "GameSetupMe",
      "SessionVsCpu",
      "SessionPassNPlay",
      "SessionGuest",
      "SessionOrigin",
      "SessionFacebook",
      "SessionMasterEdition"
    };

    /// <summary>
    /// A subset of groupsToSave that SaveGame skips; these groups are written to files by
    /// SaveOnlineMatches, which also empties their prefs key.
    /// </summary>
    private List<string> onlineGamesGroupsToSave = new List<string>()
    {
      "SessionGuest",
      "SessionOrigin",
      "SessionFacebook"
    };

    [Inject] public IAudioPlayer AudioPlayer { get; set; }

    /// <summary>
    /// Set only in Initialize when RestoreLegacySave reports success; in that case LoadGame is not
    /// called there.
    /// </summary>
    public bool ThereWasLegacySave { get; private set; }

    /// <summary>
    /// Every caller goes through this getter, so the tree is never null once read; it starts as an
    /// empty group named "ROOT" with no parent.
    /// </summary>
    public SGEntry RootGroup
    {
      get
      {
        if (_rootGroup == null)
        {
          _rootGroup = new SGEntry("ROOT", SGType.sgGroup, null);
        }

        return _rootGroup;
      }
    }

    public static SaveManager Instance { get { return _instance; } }

    public bool OrginRestoreRequired { get; set; }

    /// <summary>
    /// Each construction overwrites Instance, so the most recently built manager is the one other
    /// code reaches.
    /// </summary>
    public SaveManager()
    {
      _instance = this;
    }

    /// <summary>
    /// Deletes only the files directly inside target_dir, then removes the directory
    /// non-recursively; if it holds subdirectories or any delete fails, the exception is swallowed
    /// and the directory stays in place.
    /// </summary>
    public static void DeleteDirectory(string target_dir)
    {
      try
      {
        string[] files = System.IO.Directory.GetFiles(target_dir);

        foreach (string file in files)
        {
          File.Delete(file);
        }
        System.IO.Directory.Delete(target_dir, false);
      }
      catch (System.Exception)
      {
      }
    }

    /// <summary>
    /// The callback runs from the finally block, so the caller is notified even if lookup, signal
    /// registration or loading throws; such a failure is only logged.
    /// </summary>
    public virtual void Initialize(InstanceInitializedCallback initializedCallback = null)
    {
      try
      {
        _lifeCycle = GlobalContext.Get().GetInstance<ILifeCycle>();
        _lifeCycle.AddListener(this);

        UISignals.Instance.DiskFullException.AddListener(OnDiskFullException);

        int count = GetInt("LaunchCount", 0);
        // The counter is incremented before anything is loaded, so after the very first launch it
        // is 1; GetAllDataAsEncodedString exports data only once it reaches 2.
        SetInt("LaunchCount", ++count, true);

        // A successful legacy restore takes the place of LoadGame here, so the current-format
        // prefs groups are not parsed on that launch.
        if (RestoreLegacySave())
        {
          ThereWasLegacySave = true;
        }
        else
        {
          LoadGame();
        }
      }
      catch (Exception ex)
      {
        if (this.IsLogEnabled())
        {
          this.LogError("Something went wrong with SaveManager Initialization:" + ex);
        }
      }
      finally
      {
        if (initializedCallback != null)
        {
          initializedCallback(this);
        }
      }
    }

    /// <summary>
    /// Unregisters the disk-full listener and clears Instance; the static tree in _rootGroup is
    /// left as it is.
    /// </summary>
    public virtual void Shutdown()
    {
      UISignals.Instance.DiskFullException.RemoveListener(OnDiskFullException);

      _instance = null;
    }

    public void AddDelegate(ISaveManagerDelegate saveDelegate)
    {
      _delegates.Add(saveDelegate);
    }

    public void RemoveDelegate(ISaveManagerDelegate saveDelegate)
    {
      _delegates.Remove(saveDelegate);
    }

    /// <summary>
    /// Saving happens only when the app pauses; LC_OnApplicationQuit does nothing, so pausing is
    /// the point at which offline groups are written back to prefs.
    /// </summary>
    public virtual void LC_OnPause(bool pause)
    {
      if (pause)
      {
        SaveGame();
      }
    }

    public virtual void LC_OnFocusChanged(bool focus)
    {
    }

    public virtual void LC_OnScreenSizeChanged(int screenWidth, int screenHeight)
    {
    }

    public virtual void LC_OnUpdate(float dt)
    {
    }

    public virtual void LC_OnUpdateGUI()
    {
    }

    public virtual void LC_OnTouch(TouchPhase touchPhase, Vector2 position, int touchID)
    {
    }

    public virtual void LC_OnApplicationQuit()
    {
    }

    /// <summary>
    /// Delegates entirely to a new LegacySaveManager; its result decides in Initialize whether
    /// LoadGame runs.
    /// </summary>
    public bool RestoreLegacySave()
    {
      LegacySaveManager legacySaveManager = new LegacySaveManager();
      return legacySaveManager.LoadLegacySave();
    }

    /// <summary>
    /// Clearing first means groups removed from prefs do not linger in the tree; the tree is then
    /// rebuilt from its initial shape before stored JSON is laid on top.
    /// </summary>
    public void LoadGame()
    {
      RootGroup.Clear();
      Game.Serializer.BuildInitialTree(RootGroup);

      foreach (string groupToSave in groupsToSave)
      {
        string jsonSave = GetString(groupToSave, string.Empty);

        if (!string.IsNullOrEmpty(jsonSave))
        {
          // A stored group missing from the initial tree is added as a new group, so JSON saved
          // under any listed name is loaded even if BuildInitialTree did not create that node.
          var group = RootGroup.FindItem(groupToSave);
          if (group == null)
          {
            group = RootGroup.AddItem(groupToSave, SGType.sgGroup, null);
          }

          // Uses the static parser on the child node, which clears the child and reads the JSON
          // into it; the group's name and type are then taken from the JSON's own N and T fields.
          ParseJsonSave(jsonSave, ref group);
        }
      }

      // These managers load after the tree has been rebuilt; the last completed-games view time is
      // read straight from prefs, with an empty string when the key is absent.
      StatisticsManager.Instance.Load();
      OnboardingManager.Instance.Load();
      MatchSessionManager.Instance.SetLastCompletedOnlineMatchesViewTime(GetString("LastCompletedGamesViewTime", string.Empty));
    }

    public static string GetCachePath()
    {
      return Path.Combine(Application.persistentDataPath, _matchesCachePath);
    }

    public static string FileInCacheDirectory(string path)
    {
      return Path.Combine(GetCachePath(), path);
    }

    public static string GetGroupFileNameJson(string groupName)
    {
      return FileInCacheDirectory(groupName);
    }

    /// <summary>
    /// Writes one group of the tree as JSON to "&lt;cache&gt;/&lt;groupName&gt;.json" and empties
    /// the group's prefs key, so LoadGame finds nothing for it there and SaveGame never writes it;
    /// an absent or empty group writes nothing and logs size 0.
    /// </summary>
    public void SaveOnlineMatches(string groupName)
    {
      float saveOngoingGroupsStart = Time.realtimeSinceStartup;
      int sizeOfGroup = 0;

      if (!Directory.Exists(GetCachePath()))
      {
        Directory.CreateDirectory(GetCachePath());
      }

      var json = new StringBuilder();
      json.Capacity = _stringBuilderCapacity;

      var myTurnGames = RootGroup.FindItem(groupName);
      if (!SGEntry.IsNullOrEmpty(myTurnGames))
      {
        string group = myTurnGames.ToJson(json);
        sizeOfGroup = group.Length;
        // The prefs key is emptied before the file write is attempted, so if the write fails the
        // group is stored in neither place.
        SetString(groupName, string.Empty, true);

        try
        {
          using (var sw = new StreamWriter(GetGroupFileNameJson(groupName + ".json")))
          {
            sw.Write(group);
            sw.Close();
          }
        }
        catch (System.IO.IOException)
        {
          // An IOException is taken as a full disk: the signal is posted once, and
          // OnDiskFullException responds by deleting the whole cache directory; every other
          // exception is ignored.
          UISignals.Instance.DiskFullException.PostOnce();
        }
        catch (System.Exception)
        {
        }
        // Resets the builder's length after the write; its capacity is kept.
        json.Length = 0;
      }
      // Turns the start timestamp into elapsed seconds of real time, for example a start of 12.50
      // and an end of 12.53 logs 0.03.
      saveOngoingGroupsStart = Time.realtimeSinceStartup - saveOngoingGroupsStart;

      if (this.IsLogEnabled())
      {
        this.Log(string.Format("SaveOnlineMatches. Saved {0} bytes of {1} in {2}", sizeOfGroup, groupName, saveOngoingGroupsStart));
      }
    }

    /// <summary>
    /// Listens for the disk-full signal registered in Initialize and drops every cached match file
    /// to free space.
    /// </summary>
    private void OnDiskFullException()
    {
      DeleteDirectory(GetCachePath());
    }

    /// <summary>
    /// Writes every non-empty offline group as a JSON string into prefs, then has the statistics
    /// and onboarding managers save, and ends with a single Save() call after all the writes.
    /// </summary>
    public void SaveGame()
    {
      foreach (string groupToSaveName in groupsToSave)
      {
        // Online groups are skipped because SaveOnlineMatches keeps them in files instead of
        // prefs.
        if (onlineGamesGroupsToSave.Contains(groupToSaveName)) continue;

        SGEntry groupToSave = RootGroup.FindItem(groupToSaveName);
        if (!SGEntry.IsNullOrEmpty(groupToSave))
        {
          string json = groupToSave.ToJson(null);
          SetString(groupToSaveName, json, false);
        }
      }

      StatisticsManager.Instance.Save(false);
      OnboardingManager.Instance.Save(false);
      Save();
    }

    /// <summary>
    /// Parses json into the shared static root; the root is cleared here and cleared again by the
    /// static overload once the reader opens.
    /// </summary>
    public bool ParseJsonSave(string json, bool legacy = false)
    {
      RootGroup.Clear();
      return ParseJsonSave(json, ref _rootGroup, legacy);
    }

    /// <summary>
    /// Reads json into rootGroup, creating the node when rootGroup is null, and picks the legacy or
    /// current reader; it returns true on every path, including when the reader fails to open and
    /// nothing is read.
    /// </summary>
    public static bool ParseJsonSave(string json, ref SGEntry rootGroup, bool legacy = false)
    {
      JSONDataReader jsonReader = new JSONDataReader(json);

      // Only when the reader opens is rootGroup cleared, so a failed open leaves the existing
      // contents untouched.
      if (jsonReader.Open())
      {
        if (rootGroup != null)
        {
          rootGroup.Clear();
        }

        if (legacy)
        {
          LegacySaveManager.ReadItem(jsonReader, ref rootGroup);
        }
        else
        {
          ReadItem(jsonReader, ref rootGroup);
        }
        jsonReader.Close();
      }

      return true;
    }

    /// <summary>
    /// Reads one node at the reader's current position: N is the name, T the type code and V the
    /// value, or for a group an array of child nodes read recursively; a missing T gives -1, which
    /// matches no case, so such a node has no value set.
    /// </summary>
    private static SGEntry ReadItem(JSONDataReader jsonReader, ref SGEntry group)
    {
      string name = string.Empty;
      int type = 0;

      if (group == null)
      {
        group = new SGEntry();
      }

      jsonReader.ReadOut("N", out name, string.Empty);
      group.Name = name;

      jsonReader.ReadOut("T", out type, -1);
      group.Type = (SGType)type;

      // Each value type has its own default when V is missing: false, -1, -1L or the empty string;
      // sgUInt64 is read as a signed long.
      switch (group.Type)
      {
        case SGType.sgBool:
          {
            bool value;
            jsonReader.ReadOut("V", out value, false);
            group.Value = value;
            break;
          }
        case SGType.sgInt:
          {
            int value;
            jsonReader.ReadOut("V", out value, -1);
            group.Value = value;
            break;
          }
        case SGType.sgUInt64:
          {
            long value;
            jsonReader.ReadOut("V", out value, -1L);
            group.Value = value;
            break;
          }
        case SGType.sgString:
          {
            string value;
            jsonReader.ReadOut("V", out value, string.Empty);
            group.Value = value;
            break;
          }
        // A group's V is an array; each element becomes a new child entry, read by a recursive
        // call and appended in array order, after which the reader steps to the next element.
        case SGType.sgGroup: {
          var arraySize = jsonReader.BeginArray("V", null);
          if (arraySize > 0)
          {
            for (int i = 0; i < arraySize; i++)
            {
              SGEntry entry = null;
              ReadItem(jsonReader, ref entry);
              group.AddItem(entry);

              jsonReader.GoToNextArrayElement();
            }
            jsonReader.EndArray();
          }

          break;
        }
      }

      // Every node read here is marked valid, whatever its type code.
      group.Valid = true;
      return group;
    }

    /// <summary>
    /// Builds a text form of the stored data for transfer:
    /// "CommonSettingsGroup_&lt;length&gt;_&lt;json&gt;", or NothingToTransfer when the app has
    /// launched fewer than two times, then writes each character as its hexadecimal code.
    /// </summary>
    public string GetAllDataAsEncodedString()
    {
      StringBuilder resultString = new StringBuilder();
      string encodedString;

      // On a first launch Initialize has set LaunchCount to 1, so the condition fails and the
      // export is NothingToTransfer.
      if (HasKey("LaunchCount") && GetInt("LaunchCount", 0) >= 2)
      {
        SGEntry currentGroup = new SGEntry("CommonSettingsGroup", SGType.sgGroup, null);

        currentGroup.AddItem("EnableShareUsage", SGType.sgBool, GetBool("EnableShareUsage", true));
        currentGroup.AddItem("EnableOpponentTurnAnimationOnGameStart", SGType.sgBool, GetBool("EnableOpponentTurnAnimationOnGameStart", true));
        currentGroup.AddItem("EnableNotifications", SGType.sgBool, GetBool("EnableNotifications", true));
        currentGroup.AddItem("StoreTheme", SGType.sgInt, GetInt("StoreTheme", (int)GameSettings.Instance.StoreTheme));
        currentGroup.AddItem("StoreTileSet", SGType.sgInt, GetInt("StoreTileSet", (int)GameSettings.Instance.StoreTileset));
        currentGroup.AddItem("LegalAgreementLegalsAccepted", SGType.sgBool, GetBool("LegalAgreementLegalsAccepted", true));

        string languageStr = GetString("Language", GameSettings.Instance.Language);
        currentGroup.AddItem("Language", SGType.sgString, languageStr);

        currentGroup.AddItem("WordsList", SGType.sgString, GetString("WordsList", GameSettings.Instance.GetStringCodeFromWordsList(GameSettings.Instance.WordsList)));
        currentGroup.AddItem("MusicVolume", SGType.sgInt, GetInt("MusicVolume", 0));
        currentGroup.AddItem("SoundVolume", SGType.sgInt, GetInt("SoundVolume", 0));
        currentGroup.AddItem("AutoNudgeEnabled", SGType.sgBool, GetBool("AutoNudgeEnabled", false));
        currentGroup.AddItem("ShowSwipeMessageEnabled", SGType.sgBool, GetBool("ShowSwipeMessageEnabled", false));
        currentGroup.AddItem("ShowFirstTutorialEnabled", SGType.sgBool, GetBool("ShowFirstTutorialEnabled", false));
        currentGroup.AddItem("ShowChatTutorialEnabled", SGType.sgBool, GetBool("ShowChatTutorialEnabled", false));
        currentGroup.AddItem("ShowTeacherTutorialEnabled", SGType.sgBool, GetBool("ShowTeacherTutorialEnabled", false));
        currentGroup.AddItem("FriendsGameTurnCount", SGType.sgInt, GetInt("FriendsGameTurnCount", 0));
        currentGroup.AddItem("StoreKit", SGType.sgInt, GetInt("StoreKit", 0));
        currentGroup.AddItem("HasWonLuxuryThemeAndTileSet", SGType.sgBool, GetBool("HasWonLuxuryThemeAndTileSet", false));
        currentGroup.AddItem("HasTileTracking", SGType.sgBool, GetBool("HasTileTracking", false));
        currentGroup.AddItem("ShowMETutorialDisabled", SGType.sgBool, GetBool("ShowMETutorialDisabled", false));
        currentGroup.AddItem("Onboarding", SGType.sgString, GetString("Onboarding", string.Empty));
        currentGroup.AddItem("FunWithFriendsLaunchCount", SGType.sgInt, GetInt("FunWithFriendsLaunchCount", 0));
        currentGroup.AddItem("LastVersion", SGType.sgString, GetString("LastVersion", string.Empty));
        currentGroup.AddItem("LastCompletedGamesViewTime", SGType.sgString, GetString("LastCompletedGamesViewTime", string.Empty));
        currentGroup.AddItem("FacebookFirstTimeLogin", SGType.sgBool, GetBool("FacebookFirstTimeLogin", false));
        currentGroup.AddItem("FrenchPopupShown", SGType.sgBool, GetBool("FrenchPopupShown", false));
        currentGroup.AddItem("FlightOriginConnected", SGType.sgBool, GetBool("FlightOriginConnected", false));
        currentGroup.AddItem("LoginOriginPopupShown", SGType.sgBool, GetBool("LoginOriginPopupShown", false));
        currentGroup.AddItem("TimeAdGuestUser", SGType.sgInt, GetInt("TimeAdGuestUser", 0));
        currentGroup.AddItem("OrigineAccountUID", SGType.sgString, GetString("OrigineAccountUID", string.Empty));
        currentGroup.AddItem("RTACount", SGType.sgInt, GetInt("RTACount", 0));
        currentGroup.AddItem("RTATimestamp", SGType.sgUInt64, GetLong("RTATimestamp", 0L));
        currentGroup.AddItem("RTARated", SGType.sgBool, GetBool("RTARated", false));
        currentGroup.AddItem("MayhemServerAddress", SGType.sgString, GetString("MayhemServerAddress", string.Empty));
        currentGroup.AddItem("IsKontagentDebug", SGType.sgBool, GetBool("IsKontagentDebug", false));
        currentGroup.AddItem("BurstlyEnvironment", SGType.sgInt, GetInt("BurstlyEnvironment", 0));
        currentGroup.AddItem("InactivityPromptDayShown", SGType.sgBool, GetBool("InactivityPromptDayShown", false));
        currentGroup.AddItem("InactivityPromptFirstSetupDone", SGType.sgBool, GetBool("InactivityPromptFirstSetupDone", false));
        currentGroup.AddItem("MyTurnGamesIsCollapsed", SGType.sgBool, GetBool("MyTurnGamesIsCollapsed", false));
        currentGroup.AddItem("TheirTurnGamesIsCollapsed", SGType.sgBool, GetBool("TheirTurnGamesIsCollapsed", false));
        currentGroup.AddItem("OfflineGamesIsCollapsed", SGType.sgBool, GetBool("OfflineGamesIsCollapsed", false));
        currentGroup.AddItem("CompletedGamesIsCollapsed", SGType.sgBool, GetBool("CompletedGamesIsCollapsed", false));
        currentGroup.AddItem("IsMayhemAddressDebug", SGType.sgBool, GetBool("IsMayhemAddressDebug", false));
        currentGroup.AddItem("AnonymousAccountID", SGType.sgString, GetString("AnonymousAccountID", string.Empty));
        // The access token and expiration date come from the bridge component rather than from
        // prefs, and the date is stored as its ToString text.
        string accessToken = NimbleBridge_Facebook.GetComponent().GetAccessToken();
        string expirationDate = NimbleBridge_Facebook.GetComponent().GetExpirationDate().ToString();
        currentGroup.AddItem("FacebookAccessToken", SGType.sgString, accessToken);
        currentGroup.AddItem("FacebookExpirationDate", SGType.sgString, expirationDate);
        currentGroup.AddItem("NumberOfWins", SGType.sgInt, GetInt("NumberOfWins", 0));
        currentGroup.AddItem("NumberOfDraws", SGType.sgInt, GetInt("NumberOfDraws", 0));
        currentGroup.AddItem("NumberOfLosses", SGType.sgInt, GetInt("NumberOfLosses", 0));
        currentGroup.AddItem("NumberOfBingos", SGType.sgInt, GetInt("NumberOfBingos", 0));
        currentGroup.AddItem("AverageWordPoints", SGType.sgInt, GetInt("AverageWordPoints", 0));
        currentGroup.AddItem("NumberOfWordsPlayed", SGType.sgInt, GetInt("NumberOfWordsPlayed", 0));
        currentGroup.AddItem("BestWordPoints", SGType.sgInt, GetInt("BestWordPoints", 0));
        currentGroup.AddItem("BestWordString", SGType.sgString, GetString("BestWordString", string.Empty));
        currentGroup.AddItem("AverageGamePoints", SGType.sgInt, GetInt("AverageGamePoints", 0));
        currentGroup.AddItem("BestGamePoints", SGType.sgInt, GetInt("BestGamePoints", 0));
        currentGroup.AddItem("BestTurnPoints", SGType.sgInt, GetInt("BestTurnPoints", 0));
        currentGroup.AddItem("CoppaValidated", SGType.sgBool, GetBool("CoppaValidated", false));
        currentGroup.AddItem("CoppaUnderage", SGType.sgBool, GetBool("CoppaUnderage", false));
        currentGroup.AddItem("CoppaYearOfBirth", SGType.sgInt, GetInt("CoppaYearOfBirth", 0));
        currentGroup.AddItem("DeviceIdentifier", SGType.sgString, GetString("DeviceIdentifier", string.Empty));
        currentGroup.AddItem("InventoryHeatMap", SGType.sgInt, GetInt("InventoryHeatMap", 0));
        currentGroup.AddItem("InventorySpy", SGType.sgInt, GetInt("InventorySpy", 0));
        currentGroup.AddItem("InventoryUndoTurn", SGType.sgInt, GetInt("InventoryUndoTurn", 0));
        currentGroup.AddItem("InventoryExtraTime", SGType.sgInt, GetInt("InventoryExtraTime", 0));
        currentGroup.AddItem("InventoryExtraTurn", SGType.sgInt, GetInt("InventoryExtraTurn", 0));
        currentGroup.AddItem("InventoryFreeTileExchange", SGType.sgInt, GetInt("InventoryFreeTileExchange", 0));
        currentGroup.AddItem("InventoryExtraLife", SGType.sgInt, GetInt("InventoryExtraLife", 0));
        currentGroup.AddItem("InventoryForcePass", SGType.sgInt, GetInt("InventoryForcePass", 0));
        currentGroup.AddItem("InventoryTileTracking", SGType.sgInt, GetInt("InventoryTileTracking", 0));
        currentGroup.AddItem("InventoryPlayHint", SGType.sgInt, GetInt("InventoryPlayHint", 0));
        currentGroup.AddItem("TIMERMODEShowNudgeBubble", SGType.sgBool, GetBool("TIMERMODEShowNudgeBubble", false));
        currentGroup.AddItem("InventoryToSubPrefix_", SGType.sgInt, GetInt("InventoryToSubPrefix_", 0));
        currentGroup.AddItem("InventoryToSubRequestType", SGType.sgInt, GetInt("InventoryToSubRequestType", 0));
        currentGroup.AddItem("InventoryToSubItemCode", SGType.sgInt, GetInt("InventoryToSubItemCode", 0));
        currentGroup.AddItem("InventoryToSubQuantity", SGType.sgInt, GetInt("InventoryToSubQuantity", 0));
        currentGroup.AddItem("InventoryToSubFailOccurs", SGType.sgInt, GetInt("InventoryToSubFailOccurs", 0));

        // Each listed group with stored JSON is nested as a plain string value, so the export
        // holds JSON strings inside the outer JSON; online groups emptied by SaveOnlineMatches are
        // left out.
        foreach (string groupToSaveName in groupsToSave)
        {
          string json = GetString(groupToSaveName, string.Empty);
          if (!string.IsNullOrEmpty(json))
          {
            currentGroup.AddItem(groupToSaveName, SGType.sgString, json);
          }
        }

        string serializedString = currentGroup.ToJson(null);
        // The length prefix lets the importer cut the JSON out exactly; for an 1234-character JSON
        // the text is "CommonSettingsGroup_1234_" followed by that JSON.
        encodedString = "CommonSettingsGroup_" + serializedString.Length.ToString() + "_" + serializedString;
      }
      else
      {
        encodedString = NothingToTransfer;
      }

      // The format "{0,2:X}" writes the code as uppercase hex right-aligned to two places, so 'C'
      // (67) becomes "43" and a code below 16 such as 10 becomes " A" with a leading space.
      foreach (var c in encodedString)
      {
        resultString.Append(string.Format("{0,2:X}", (int)c));
      }
      return resultString.ToString();
    }

    /// <summary>
    /// Reverses GetAllDataAsEncodedString: decodes the hex pairs, and if the text starts with
    /// CommonSettingsGroup it writes every exported value back to prefs, reloads settings, language
    /// and audio, and rebuilds the tree; NothingToTransfer also counts as success, and any other
    /// text returns false.
    /// </summary>
    public bool SetAllDataFromString(string encodedData, ref double _facebookExpireDate)
    {
      StringBuilder resultString = new StringBuilder();
      // Reads two characters at a time; Trim removes the padding space that the export puts before
      // single-digit codes, so " A" parses as 10.
      for (int i = 0; i < encodedData.Length; i += 2)
      {
        resultString.Append(Convert.ToChar(Convert.ToInt32(encodedData.Substring(i, 2).Trim(), 16)));
      }

      string dataString = resultString.ToString();

      bool parsingSuccessful = false;
      int offset = 0;
      if (String.CompareOrdinal(dataString, offset, "CommonSettingsGroup", 0, "CommonSettingsGroup".Length) == 0)
      {
        int saveStartIndex = offset + "CommonSettingsGroup".Length + 1; // saveStartIndex points to the first character after 'CommonSettingsGroup' and the '_'
        int saveEndIndex = dataString.IndexOf('_', saveStartIndex) - 1; // saveEndIndex points to the last character before the second '_'

        string dataLenghtLabel = dataString.Substring(saveStartIndex, saveEndIndex - saveStartIndex + 1); // we can get the original save size now

        int dataLength = Convert.ToInt32(dataLenghtLabel);
        // Worked through for "CommonSettingsGroup_12_{...}": saveStartIndex is 20, the second '_'
        // is at 22 so saveEndIndex is 21, the label is "12", and the JSON is the 12 characters
        // starting at 23.
        string serializedString = dataString.Substring(saveEndIndex + 2, dataLength);

        // Parsed into a separate tree, so the shared root is not touched until LoadGame runs at
        // the end.
        SGEntry rootGroup = new SGEntry("CommonSettingsGroup", SGType.sgGroup, null);
        ParseJsonSave(serializedString, ref rootGroup);

        StoreTheme storeTheme = StoreTheme.classicStoreTheme;
        StoreTileSet storeTileSet = StoreTileSet.classicStoreTileSet;

        // The modern theme and tile set are the values used below when the import has no
        // StoreTheme or StoreTileSet entry.
        storeTheme = StoreTheme.modernStoreTheme;
        storeTileSet = StoreTileSet.modernStoreTileSet;

        SetBool("EnableShareUsage", Convert.ToBoolean(rootGroup.GetValue("EnableShareUsage", true)));
        SetBool("EnableOpponentTurnAnimationOnGameStart", Convert.ToBoolean(rootGroup.GetValue("EnableOpponentTurnAnimationOnGameStart", true)));
        SetBool("EnableNotifications", Convert.ToBoolean(rootGroup.GetValue("EnableNotifications", true)));
        SetInt("StoreTheme", Convert.ToInt32(rootGroup.GetValue("StoreTheme", (int)storeTheme)));
        SetInt("StoreTileSet", Convert.ToInt32(rootGroup.GetValue("StoreTileSet", (int)storeTileSet)));
        SetBool("LegalAgreementLegalsAccepted", Convert.ToBoolean(rootGroup.GetValue("LegalAgreementLegalsAccepted", true)));
        SetString("WordsList", rootGroup.GetValue("WordsList", GameSettings.Instance.GetStringCodeFromWordsList(GameSettings.Instance.WordsList)) as string);

        string language = rootGroup.GetValue("Language", GameSettings.Instance.LoadSystemLanguage()) as string;
        SetString("Language", language);

        // When absent from the import, the volumes default to 100 here, while the export side
        // falls back to 0 when prefs lacks them.
        SetInt("MusicVolume", Convert.ToInt32(rootGroup.GetValue("MusicVolume", 100)));
        SetInt("SoundVolume", Convert.ToInt32(rootGroup.GetValue("SoundVolume", 100)));
        SetBool("AutoNudgeEnabled", Convert.ToBoolean(rootGroup.GetValue("AutoNudgeEnabled", false)));
        SetBool("ShowSwipeMessageEnabled", Convert.ToBoolean(rootGroup.GetValue("ShowSwipeMessageEnabled", false)));
        SetBool("ShowFirstTutorialEnabled", Convert.ToBoolean(rootGroup.GetValue("ShowFirstTutorialEnabled", false)));
        SetBool("ShowChatTutorialEnabled", Convert.ToBoolean(rootGroup.GetValue("ShowChatTutorialEnabled", false)));
        SetBool("ShowTeacherTutorialEnabled", Convert.ToBoolean(rootGroup.GetValue("ShowTeacherTutorialEnabled", false)));
        SetInt("FriendsGameTurnCount", Convert.ToInt32(rootGroup.GetValue("FriendsGameTurnCount", 0)));
        SetInt("StoreKit", Convert.ToInt32(rootGroup.GetValue("StoreKit", 0)));
        SetBool("HasWonLuxuryThemeAndTileSet", Convert.ToBoolean(rootGroup.GetValue("HasWonLuxuryThemeAndTileSet", false)));
        SetBool("HasTileTracking", Convert.ToBoolean(rootGroup.GetValue("HasTileTracking", false)));
        SetBool("ShowMETutorialDisabled", Convert.ToBoolean(rootGroup.GetValue("ShowMETutorialDisabled", false)));
        SetString("Onboarding", rootGroup.GetValue("Onboarding", string.Empty) as string);
        SetInt("FunWithFriendsLaunchCount", Convert.ToInt32(rootGroup.GetValue("FunWithFriendsLaunchCount", 0)));
        SetString("LastVersion", rootGroup.GetValue("LastVersion", string.Empty) as string);
        SetString("LastCompletedGamesViewTime", rootGroup.GetValue("LastCompletedGamesViewTime", string.Empty) as string);
        SetBool("FacebookFirstTimeLogin", Convert.ToBoolean(rootGroup.GetValue("FacebookFirstTimeLogin", false)));
        SetBool("FrenchPopupShown", Convert.ToBoolean(rootGroup.GetValue("FrenchPopupShown", false)));
        SetBool("FlightOriginConnected", Convert.ToBoolean(rootGroup.GetValue("FlightOriginConnected", false)));
        SetBool("LoginOriginPopupShown", Convert.ToBoolean(rootGroup.GetValue("LoginOriginPopupShown", false)));
        SetInt("TimeAdGuestUser", Convert.ToInt32(rootGroup.GetValue("TimeAdGuestUser", 0)));
        SetString("OrigineAccountUID", rootGroup.GetValue("OrigineAccountUID", string.Empty) as string);
        SetInt("RTACount", Convert.ToInt32(rootGroup.GetValue("RTACount", 0)));
        SetLong("RTATimestamp", Convert.ToInt64(rootGroup.GetValue("RTATimestamp", 0)));
        SetBool("RTARated", Convert.ToBoolean(rootGroup.GetValue("RTARated", false)));
        SetString("MayhemServerAddress", rootGroup.GetValue("MayhemServerAddress", string.Empty) as string);
        SetBool("IsKontagentDebug", Convert.ToBoolean(rootGroup.GetValue("IsKontagentDebug", false)));
        SetInt("BurstlyEnvironment", Convert.ToInt32(rootGroup.GetValue("BurstlyEnvironment", 0)));
        SetBool("InactivityPromptDayShown", Convert.ToBoolean(rootGroup.GetValue("InactivityPromptDayShown", false)));
        SetBool("InactivityPromptFirstSetupDone", Convert.ToBoolean(rootGroup.GetValue("InactivityPromptFirstSetupDone", false)));
        SetBool("MyTurnGamesIsCollapsed", Convert.ToBoolean(rootGroup.GetValue("MyTurnGamesIsCollapsed", false)));
        SetBool("TheirTurnGamesIsCollapsed", Convert.ToBoolean(rootGroup.GetValue("TheirTurnGamesIsCollapsed", false)));
        SetBool("OfflineGamesIsCollapsed", Convert.ToBoolean(rootGroup.GetValue("OfflineGamesIsCollapsed", false)));
        SetBool("CompletedGamesIsCollapsed", Convert.ToBoolean(rootGroup.GetValue("CompletedGamesIsCollapsed", false)));
        SetBool("IsMayhemAddressDebug", Convert.ToBoolean(rootGroup.GetValue("IsMayhemAddressDebug", false)));
        SetString("AnonymousAccountID", rootGroup.GetValue("AnonymousAccountID", string.Empty) as string);
        SetString("FacebookAccessToken", rootGroup.GetValue("FacebookAccessToken", string.Empty) as string);
        _facebookExpireDate = Convert.ToDouble(rootGroup.GetValue("FacebookExpirationDate", string.Empty) as string);
        SetInt("NumberOfWins", Convert.ToInt32(rootGroup.GetValue("NumberOfWins", 0)));
        SetInt("NumberOfDraws", Convert.ToInt32(rootGroup.GetValue("NumberOfDraws", 0)));
        SetInt("NumberOfLosses", Convert.ToInt32(rootGroup.GetValue("NumberOfLosses", 0)));
        SetInt("NumberOfBingos", Convert.ToInt32(rootGroup.GetValue("NumberOfBingos", 0)));
        SetInt("AverageWordPoints", Convert.ToInt32(rootGroup.GetValue("AverageWordPoints", 0)));
        SetInt("NumberOfWordsPlayed", Convert.ToInt32(rootGroup.GetValue("NumberOfWordsPlayed", 0)));
        SetInt("BestWordPoints", Convert.ToInt32(rootGroup.GetValue("BestWordPoints", 0)));
        SetString("BestWordString", rootGroup.GetValue("BestWordString", string.Empty) as string);
        SetInt("AverageGamePoints", Convert.ToInt32(rootGroup.GetValue("AverageGamePoints", 0)));
        SetInt("BestGamePoints", Convert.ToInt32(rootGroup.GetValue("BestGamePoints", 0)));
        SetInt("BestTurnPoints", Convert.ToInt32(rootGroup.GetValue("BestTurnPoints", 0)));
        SetBool("CoppaValidated", Convert.ToBoolean(rootGroup.GetValue("CoppaValidated", false)));
        SetBool("CoppaUnderage", Convert.ToBoolean(rootGroup.GetValue("CoppaUnderage", false)));
        SetInt("CoppaYearOfBirth", Convert.ToInt32(rootGroup.GetValue("CoppaYearOfBirth", 0)));
        SetString("DeviceIdentifier", rootGroup.GetValue("DeviceIdentifier", string.Empty) as string);
        SetInt("InventoryHeatMap", Convert.ToInt32(rootGroup.GetValue("InventoryHeatMap", 0)));
        SetInt("InventorySpy", Convert.ToInt32(rootGroup.GetValue("InventorySpy", 0)));
        SetInt("InventoryUndoTurn", Convert.ToInt32(rootGroup.GetValue("InventoryUndoTurn", 0)));
        SetInt("InventoryExtraTime", Convert.ToInt32(rootGroup.GetValue("InventoryExtraTime", 0)));
        SetInt("InventoryExtraTurn", Convert.ToInt32(rootGroup.GetValue("InventoryExtraTurn", 0)));
        SetInt("InventoryFreeTileExchange", Convert.ToInt32(rootGroup.GetValue("InventoryFreeTileExchange", 0)));
        SetInt("InventoryExtraLife", Convert.ToInt32(rootGroup.GetValue("InventoryExtraLife", 0)));
        SetInt("InventoryForcePass", Convert.ToInt32(rootGroup.GetValue("InventoryForcePass", 0)));
        SetInt("InventoryTileTracking", Convert.ToInt32(rootGroup.GetValue("InventoryTileTracking", 0)));
        SetInt("InventoryPlayHint", Convert.ToInt32(rootGroup.GetValue("InventoryPlayHint", 0)));
        SetInt("InventoryToSubPrefix_", Convert.ToInt32(rootGroup.GetValue("InventoryToSubPrefix_", 0)));
        SetInt("InventoryToSubRequestType", Convert.ToInt32(rootGroup.GetValue("InventoryToSubRequestType", 0)));
        SetInt("InventoryToSubItemCode", Convert.ToInt32(rootGroup.GetValue("InventoryToSubItemCode", 0)));
        SetInt("InventoryToSubQuantity", Convert.ToInt32(rootGroup.GetValue("InventoryToSubQuantity", 0)));
        SetInt("InventoryToSubFailOccurs", Convert.ToInt32(rootGroup.GetValue("InventoryToSubFailOccurs", 0)));

        // Only non-empty group strings are written back, so a group absent from the import keeps
        // whatever JSON prefs already held under that key.
        foreach (string groupToSaveName in groupsToSave)
        {
          string json = rootGroup.GetValue(groupToSaveName, string.Empty) as string;
          if (!string.IsNullOrEmpty(json))
          {
            SetString(groupToSaveName, json);
          }
        }

        // This is the only call in this method that passes true as the third argument, and it
        // comes after every other value has been written.
        SetBool("TIMERMODEShowNudgeBubble", Convert.ToBoolean(rootGroup.GetValue("TIMERMODEShowNudgeBubble", false)), true);

        // Settings are reloaded from the restored prefs before the language is loaded and
        // announced, since the language ID comes from those settings.
        GameSettings.Instance.LoadSettings();
        StringManager.Instance.LoadLanguage(GameSettings.Instance.LanguageID);
        GameSignals.Instance.LanguageSelected.Post(GameSettings.Instance.LanguageID);

        AudioPlayer.LoadOptionsFromLocalPrefs();

        // Rebuilds the root tree from the group JSON just written to prefs, so the in-memory game
        // state matches the imported data.
        LoadGame();
        parsingSuccessful = true;
      }
      else if (dataString.StartsWith(NothingToTransfer))
      {
        parsingSuccessful = true;
      }

      return parsingSuccessful;
    }
  }
}
