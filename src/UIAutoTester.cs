/*
 * Records and replays UI interaction scripts. In Save mode, Update captures clicks on the selected
 * object and buffers input fields and scrollbars until the next click. AddEvent timestamps the
 * events, and LateUpdate moves each frame's events into the container, which is written to XML on
 * pause, focus loss or quit. In Execute mode, Initialize prepares a log and a screenshot batch
 * file, and SetEventContainerForExecute loads events up to the first click. Update then waits for
 * expected views, applies inputs and runs clicks through coroutines that hold _waitingForAction,
 * so only one action runs at a time; the run ends when the queue empties or the result is Fail.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIAutoTester : MonoBehaviour, ILoggable
{
  public UIAutomationMode Mode
  {
    get
    {
      return _automationMode;
    }
  }

  private UITAEventContainer _uiEventContainer;
  /// <summary>
  /// Advanced only by UpdatePendingEventList, in batches that each end with a click event.
  /// </summary>
  private List<UITAEvent>.Enumerator _eventContainerEnumerator;
  private float _prevTime;
  private float _currentTime;
  private int _screenshotCounter;
  private int _numberOfInputEvents;
  private bool _isWorkStopped;
  private bool _waitingForAction;
  private ScenarioResult _scenarioResult = ScenarioResult.Success;
  private bool _quitPending;
  private long _startScenarioTime;
  private float _lastTimeEventExecuted;
  private int _savedSleepTimeout;

  /// <summary>
  /// In Save mode this holds the current frame's recorded events until LateUpdate flushes them; in
  /// Execute mode it holds the loaded batch still to be awaited or performed.
  /// </summary>
  private List<UITAEvent> _pendingEventList = new List<UITAEvent>();
  private List<GameObject> _pendingInputList = new List<GameObject>();
  /// <summary>
  /// Paths of views that opened while no matching event was awaited, kept in arrival order.
  /// </summary>
  private List<String> _unexpectedViewList = new List<String>();

  private float _eventTimeDeltaScale = 1.0f;
  private UIAutomationMode _automationMode = UIAutomationMode.Save;
  private string XmlFilePathToSave = "Actions.xml";
  private string VersionOrientationName = "calvirel_scrabblefree_5.20.0.508";
  private string BrandVersionResolution = "calvirel_5.20.0.508";

  private const string LogFileName = "Testlog.txt";
  private const string NetworkErrorWidgetName = "/Canvas/NetworkErrorWidget";
  private bool _networkErrorOccurred = false;

  private void Start()
  {
  }

  public void Initialize(UITAEventContainer events, UIAutomationMode automationMode, bool isPortrait)
  {
    _uiEventContainer = events;
    // Replay waits are shortened to a fraction of the recorded gap: half in the editor, three
    // quarters on a device.
    _eventTimeDeltaScale = Application.isEditor ? 0.5f : 0.75f;
    _lastTimeEventExecuted = 0f;
    _networkErrorOccurred = false;
    _automationMode = automationMode;
    _scenarioResult = ScenarioResult.Success;
    _quitPending = false;

    if (Mode == UIAutomationMode.None)
    {
      GameObject.Destroy(gameObject);
    }
    else if (Mode == UIAutomationMode.Save)
    {
      // Save mode discards the container passed in and starts a fresh one; the XML name gets a
      // version-and-orientation prefix ahead of "Actions.xml".
      _uiEventContainer = new UITAEventContainer(isPortrait);
      VersionOrientationName = VersionOrientationName + "_" + _uiEventContainer.Orientation.ToString() + "_";
      XmlFilePathToSave = VersionOrientationName + XmlFilePathToSave;
    }
    else if (Mode == UIAutomationMode.Execute)
    {
      _startScenarioTime = System.DateTime.Now.Ticks;
      _savedSleepTimeout = Screen.sleepTimeout;
      // Keeps the screen awake during replay; Update forces this again if something changes it,
      // and the saved value is restored when the run ends.
      Screen.sleepTimeout = SleepTimeout.NeverSleep;

      _logFile = CreateTextFile(LogFileName);
      LogFormat("Script {0} execution started {1}", _uiEventContainer.ScenarioPath, GetDate());

      if (ShouldCreateListOfScreenshots())
      {
        // Appends the resolution, e.g. 1920x1080 gives "_1920x1080", so screenshot names and the
        // batch file's folder differ per resolution.
        BrandVersionResolution = string.Format("{0}_{1}x{2}", BrandVersionResolution,
          Screen.currentResolution.width, Screen.currentResolution.height);
        FetchScreenshotsFileName = string.Format(FetchScreenshotsFileNamePattern, BrandVersionResolution);

        _fetchScreenshotsFile = CreateTextFile(FetchScreenshotsFileName);
        if (_fetchScreenshotsFile != null)
        {
          _fetchScreenshotsFile.WriteLine("@rem Script execution started " + GetDate() + " @ " + GetTimestamp());
          _fetchScreenshotsFile.WriteLine("@if exist \"{0}\" del \"{1}\\*.png\"", BrandVersionResolution, BrandVersionResolution);
          _fetchScreenshotsFile.WriteLine("@if not exist \"{0}\" md \"{1}\"", BrandVersionResolution, BrandVersionResolution);
        }
      }
      // Runs after the resolution suffix is added, so only this resolution's earlier screenshots
      // are deleted.
      DeleteScreenshots();
    }
  }

  private void OnDestroy()
  {
    this.Log("UIAutoTester has destroyed");
    CloseLog();
  }

  /// <summary>
  /// Pulls script events into the pending list, up to and including the next ButtonClick, or until
  /// the script ends.
  /// </summary>
  private void UpdatePendingEventList()
  {
    do
    {
      bool hasEv = _eventContainerEnumerator.MoveNext();
      if (!hasEv)
      {
        break;
      }

      UITAEvent ev = _eventContainerEnumerator.Current;
      List<GameObject> obj = null;
      if (ev.Type == UITAEventType.ViewOpened)
      {
        obj = FindGameObject(ev.GameObjectName, true);
      }

      // A ViewOpened whose view already exists and was earlier reported as unexpected has already
      // happened. Its name and all older unexpected names are dropped, every pending event is
      // purged, and the event itself is skipped.
      if (obj != null && obj.Count > 0 && _unexpectedViewList.Contains(ev.GameObjectName))
      {
        _unexpectedViewList.RemoveRange(0, _unexpectedViewList.IndexOf(ev.GameObjectName) + 1);
        for (int i = 0; i < _pendingEventList.Count; ++i)
        {
          this.Log("Delayed view event purged: " + _pendingEventList[i].ToString());
        }
        _pendingEventList.Clear();
        this.Log("Delayed view event skipped: " + ev.ToString());
      }
      else
      {
        _pendingEventList.Add(ev);
        this.Log("Script event added to _temporaryEventList: " + ev.ToString());
        _lastTimeEventExecuted = Time.realtimeSinceStartup;
      }
    } while (_eventContainerEnumerator.Current.Type != UITAEventType.ButtonClick);
  }

  /// <summary>
  /// Returns true while the first awaited ViewOpened event is still pending. A view is given up on
  /// only after a second check: an optional one once its wait passes TimeDelta, a required one once
  /// the wait passes both TimeDelta and 15 s. For example, with TimeDelta 2 a required view is
  /// dropped after 15 s and the result becomes Outdated.
  /// </summary>
  private bool ShouldWaitView()
  {
    for (int i = 0; i < _pendingEventList.Count; ++i)
    {
      UITAEvent ev = _pendingEventList[i];
      
      if (ev.Type == UITAEventType.ViewOpened)
      {
        // The first check only stamps the start of the wait.
        if (ev.FirstAccessTime == 0)
        {
          ev.FirstAccessTime = Time.realtimeSinceStartup;
        }
        else
        {
          float timeToWait = Time.realtimeSinceStartup - ev.FirstAccessTime;
          if (ev.Optional && timeToWait > ev.TimeDelta)
          {
            this.Log("Optional script event skipped: " + ev.ToString());
            // Decrementing i keeps the loop on the element that moved into the removed slot.
            _pendingEventList.RemoveAt(i--);
            continue;
          }
          else if (timeToWait > ev.TimeDelta && timeToWait > InactivityInterval)
          {
            _countLongInactivity = 0;
            _scenarioResult = ScenarioResult.Outdated;
            this.Log("Delayed ViewOpened event skipped: " + ev.ToString());
            _pendingEventList.RemoveAt(i--);
            continue;
          }
        }

        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Inputs take priority over clicks. The method returns straight after removing the event, so the
  /// foreach never continues over the changed list.
  /// </summary>
  private bool TryPerformInput()
  {
    foreach (UITAEvent ev in _pendingEventList)
    {
      if (ev.Type == UITAEventType.TextInput)
      {
        _pendingEventList.Remove(ev);
        _waitingForAction = true;
        StartCoroutine(PerformInputAfterDelay(ev));
        return true;
      }

      if (ev.Type == UITAEventType.SliderInput)
      {
        _pendingEventList.Remove(ev);
        _waitingForAction = true;
        StartCoroutine(PerformSliderAfterDelay(ev));
        return true;
      }
    }

    return false;
  }

  private const float QuitDelay       = 3f;
  private int         _countLongInactivity;
  private const float InactivityInterval = 15f;
  private const int   InactivityThreshold = 3;

  private string FetchScreenshotsFileName;
  private const string FetchScreenshotsFileNamePattern = "FetchScreenshots_{0}.bat";
  private StreamWriter _logFile;
  private StreamWriter _fetchScreenshotsFile;

  void Update()
  {
    // Each 15 s with no executed event adds one to the counter and restarts the timer, so the
    // fourth such stretch, about 60 s of silence, sets Fail.
    if(_lastTimeEventExecuted != 0f &&
      Time.realtimeSinceStartup - _lastTimeEventExecuted > InactivityInterval)
    {
      this.Log("Long inactivity");
      ++_countLongInactivity;
      if(_countLongInactivity > InactivityThreshold)
      {
        _countLongInactivity = 0;
        _scenarioResult = ScenarioResult.Fail;
      }
      _lastTimeEventExecuted = Time.realtimeSinceStartup;
    }

    // Once quitting is scheduled, only the inactivity check above keeps running.
    if (_quitPending)
    {
      return;
    }

    if (Mode == UIAutomationMode.Execute && Screen.sleepTimeout != SleepTimeout.NeverSleep)
    {
      _savedSleepTimeout = Screen.sleepTimeout;
      Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    // The run ends when the queue is finished and no action coroutine is still running, or at once
    // on Fail.
    if ((_isWorkStopped && !_waitingForAction) || _scenarioResult == ScenarioResult.Fail)
    {
      if (Mode == UIAutomationMode.Execute)
      {
        Screen.sleepTimeout = _savedSleepTimeout;
        TimeSpan d = new TimeSpan(DateTime.Now.Ticks - _startScenarioTime);
        LogFormat("Script execution finished in {0}:{1:00}", d.Minutes, d.Seconds);
        if (_networkErrorOccurred)
        {
          this.Log("Warning: network error occurred while running test");
        }
        switch (_scenarioResult)
        {
          case ScenarioResult.Fail:
            this.Log("FAIL");
            break;
          case ScenarioResult.Success:
            this.Log("SUCCESS");
            break;
          case ScenarioResult.Outdated:
            this.Log("OUTDATED");
            break;
        }
        CloseLog();
        if (_fetchScreenshotsFile != null)
        {
          _fetchScreenshotsFile.WriteLine("@rem Script execution finished @ " + GetTimestamp());
          _fetchScreenshotsFile.Close();
          _fetchScreenshotsFile = null;
        }
        if (Application.platform == RuntimePlatform.Android)
        {
          UpdateFolder(Application.persistentDataPath);
        }
        _quitPending = true;
        // Any result other than Fail, Outdated included, is reported as succeeded.
        string msg = string.Format("Script execution {0} in {1}:{2:00}",
          _scenarioResult == ScenarioResult.Fail ? "failed" : "succeeded",
          d.Minutes, d.Seconds);
        AchievementPopupView.Create("UI Automation Tool", msg, "OK");
        if (UIAutomationBootstrapView.ShouldShutdownAfterScenario)
        {
          // Returns without destroying, so the object lives until the application quits.
          StartCoroutine(QuitAfterDelay());
          return;
        }
      }
      _scenarioResult = ScenarioResult.Success;
      GameObject.Destroy(this.gameObject);
      return;
    }

    if (Mode == UIAutomationMode.Save)
    {
      if(Input.GetMouseButtonUp(0))
      {
        GameObject go = EventSystem.current.currentSelectedGameObject;
      
        if (go != null)
        {
          // Input fields and scrollbars are only remembered here; their values are read later,
          // when the next click is recorded.
          if (go.GetComponent<InputField>() != null ||
            go.GetComponent<Scrollbar>() != null)
          {
            _pendingInputList.Add(go);
          }
          else
          {
            // Flushing buffered inputs first makes them precede the click that follows them.
            AddInputEvents();
            AddEvent(UITAEventType.ButtonClick, go);
          }
        }
      }
    }
    else if (Mode == UIAutomationMode.Execute)
    {
      if (!ShouldWaitView() && !_waitingForAction)
      {
        if (_pendingEventList.Count > 0)
        {
          // Events are removed before their coroutine starts, so each event is performed once.
          if (!TryPerformInput())
          {
            //perform click event
            UITAEvent ev = _pendingEventList.First();
            _pendingEventList.Remove(ev);
            _waitingForAction = true;
            StartCoroutine(ExecuteClickAfterDelay(ev));
          }
        }
        else
        {
          // When the queue is empty, a final screenshot is taken; the end branch above waits until
          // that coroutine clears _waitingForAction.
          _waitingForAction = true;
          StartCoroutine(MakeScreenshotAfterDelay());
          _isWorkStopped = true;
        }
      }
    }

    // Frame time accumulated here is the clock that AddEvent measures gaps with.
    _currentTime += Time.deltaTime;
  }

  /// <summary>
  /// First looks for an exact full-path match. Unless strictSearch is set, it then tries ever
  /// shorter path endings, e.g. "/A/B/C", then "/B/C", then "/C", and stops at the first pass
  /// that finds an object.
  /// </summary>
  private List<GameObject> FindGameObject(string objectName, bool strictSearch = false)
  {
    List<GameObject> goList = new List<GameObject>();

    GameObject[] goArray = (GameObject[])GameObject.FindObjectsOfType(typeof(GameObject));
    string[] goPath = new string[goArray.Length];

    //first - strict search by full path
    for (int i = 0; i < goArray.Length; i++)
    {
      // Each path is computed once and reused by the suffix pass below.
      goPath[i] = GetParentHierarchy(goArray[i].transform);

      if (goPath[i].Equals(objectName))
      {
        goList.Add(goArray[i]);
      }
    }

    if (goList.Count > 0 || strictSearch)
    {
      return goList;
    }

    //second - partial search by last part of path, longest suffix first, until one matches
    string objectNameEnd = objectName;
    while (goList.Count == 0)
    {
      for (int i = 0; i < goArray.Length; i++)
      {
        int goIndex = goPath[i].LastIndexOf(objectNameEnd);
        if (goIndex != -1)
        {
          string restOfGoPath = goPath[i].Substring(goIndex + objectNameEnd.Length);

          // A suffix counts as a match when no '/' follows its last occurrence in the object's
          // path; only the first such object is taken.
          if (restOfGoPath.IndexOf('/') == -1)
          {
            goList.Add(goArray[i]);
            break;
          }
        }
      }

      // Drops the leading segment, e.g. "/A/B/C" becomes "/B/C"; the loop ends when only one
      // segment is left to try.
      int startIndexSearch = objectNameEnd.IndexOf('/', 1);
      if (startIndexSearch == -1)
      {
        break;
      }
      objectNameEnd = objectNameEnd.Substring(startIndexSearch);
    }

    return goList;
  }

  /// <summary>
  /// Clicks every object found. A missing click handler fails the attempt only when exactly one
  /// object was found; with several, it is just logged.
  /// </summary>
  private bool TryToExecuteClick(UITAEvent ev)
  {
    List<GameObject> goList = FindGameObject(ev.GameObjectName);

    if (goList != null && goList.Count > 0)
    {
      // Taken before the click, so the screenshot shows the screen being acted on.
      MakeScreenshot(ev);
      PointerEventData pointerData = new PointerEventData(EventSystem.current);

      for (int i = 0; i < goList.Count; i++)
      {
        if (!ExecuteEvents.Execute(goList[i], pointerData, ExecuteEvents.pointerClickHandler))
        {
          this.Log("No handler for " + ev.ToString(), true);
          if (goList.Count == 1)
          {
            return false;
          }
        }
      }

      return true;
    }
    else
    {
      return false;
    }
  }

  private IEnumerator ExecuteClickAfterDelay(UITAEvent ev)
  {
    // For example, TimeDelta 2 waits 1.1 s in the editor and 1.6 s on a device, or the full 2 s
    // when FixedTimeDelta is set.
    yield return new WaitForSeconds(ev.FixedTimeDelta ? ev.TimeDelta : GetShortEventTimeDelta(ev.TimeDelta));

    // Loading the next batch before clicking means any view the click opens is already awaited
    // when it reports itself.
    UpdatePendingEventList();
    this.Log("Script event executing: " + ev.ToString());
    _lastTimeEventExecuted = Time.realtimeSinceStartup;

    if (!TryToExecuteClick(ev))
    {
      // The retry waits the full recorded gap plus 0.1 s; failing twice fails the run unless the
      // event is optional.
      yield return new WaitForSeconds(AdjustEventTimeDelta(ev.TimeDelta));

      if (!TryToExecuteClick(ev))
      {
        if (ev.Optional)
        {
          this.Log("Optional script event skipped: " + ev.ToString());
        }
        else
        {
          this.Log("No GameObject for " + ev.ToString(), true);
          _scenarioResult = ScenarioResult.Fail;
        }
      }
      else
      {
        this.Log("Script event executed in second try: " + ev.ToString());
      }
    }
    else
    {
      this.Log("Script event executed: " + ev.ToString());
    }

    _lastTimeEventExecuted = Time.realtimeSinceStartup;
    // Clearing this flag lets Update pick the next event.
    _waitingForAction = false;
  }

  private IEnumerator PerformInputAfterDelay(UITAEvent ev)
  {
    // A missing object or component is ignored without logging, and the flag is still cleared.
    yield return new WaitForSeconds(_uiEventContainer.InputDelay);

    GameObject obj = GameObject.Find(ev.GameObjectName);
    if (obj != null)
    {
      InputField input = obj.GetComponent<InputField>();
      if (input != null)
      {
        input.text = ev.InputValue;
      }
    }
    _waitingForAction = false;
  }

  private IEnumerator PerformSliderAfterDelay(UITAEvent ev)
  {
    yield return new WaitForSeconds(_uiEventContainer.InputDelay);

    GameObject obj = GameObject.Find(ev.GameObjectName);
    if (obj != null)
    {
      Scrollbar input = obj.GetComponent<Scrollbar>();
      if (input != null)
      {
        input.value = ev.SliderValue;
      }
    }
    _waitingForAction = false;
  }

  private IEnumerator MakeScreenshotAfterDelay()
  {
    yield return new WaitForSeconds(_uiEventContainer.ScreenshotDelay);
    
    MakeScreenshot(null);
    _waitingForAction = false;
  }

  private IEnumerator QuitAfterDelay()
  {
    yield return new WaitForSeconds(QuitDelay);

    Application.Quit();
  }

  private float GetShortEventTimeDelta(float timeDelta)
  {
    return timeDelta * _eventTimeDeltaScale + 0.1f;
  }

  private float AdjustEventTimeDelta(float timeDelta)
  {
    return timeDelta + 0.1f;
  }

  /// <summary>
  /// The batch list is made only when screenshots are enabled and the run is in the Windows editor
  /// or on Android.
  /// </summary>
  private bool ShouldCreateListOfScreenshots()
  {
    return UIAutomationBootstrapView.ShouldMakeScreenshots
      && (Application.isEditor && Application.platform == RuntimePlatform.WindowsEditor
        || Application.platform == RuntimePlatform.Android);
  }

  private void MakeScreenshot(UITAEvent ev)
  {
    if (UIAutomationBootstrapView.ShouldMakeScreenshots)
    {
      // The counter gives three-digit names, e.g. counter 7 gives
      // "<BrandVersionResolution>_007.png".
      string fileName = string.Format("{0}_{1:000}.png", BrandVersionResolution, _screenshotCounter);
      string path = Application.isEditor
        ? Path.Combine(Application.persistentDataPath, fileName)
        : fileName;
      Application.CaptureScreenshot(path);
      if (_fetchScreenshotsFile != null)
      {
        if (Application.isEditor && Application.platform == RuntimePlatform.WindowsEditor)
        {
          _fetchScreenshotsFile.WriteLine(string.Format("@copy \"{0}\" \"{1}\\{2}\" >nul", path, BrandVersionResolution, fileName));
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
          path = Path.Combine(Application.persistentDataPath, fileName);
          // The batch file is given the emulated/legacy form of the device path in place of
          // emulated/0.
          if (path.StartsWith("/storage/emulated/0/"))
          {
            path = path.Replace("/storage/emulated/0/", "/storage/emulated/legacy/");
          }
          _fetchScreenshotsFile.WriteLine(string.Format("@adb pull \"{0}\" \"{1}\\{2}\"", path, BrandVersionResolution, fileName));
          _fetchScreenshotsFile.WriteLine(string.Format("@adb shell rm \"{0}\"", path));
        }
      }
      _screenshotCounter++;
    }
  }

  private void DeleteScreenshots()
  {
    string[] ff = Directory.GetFiles(Application.persistentDataPath, "*.png");

    if (ff != null && ff.Length > 0)
    {
      var prefix = string.Format("{0}_", BrandVersionResolution);
      foreach (string f in ff)
      {
        var fileName = Path.GetFileName(f);
        if (fileName.StartsWith(prefix))
        {
          File.Delete(f);
        }
      }
    }
  }

  /// <summary>
  /// Replaces any existing file; AutoFlush writes each line to disk right away.
  /// </summary>
  private StreamWriter CreateTextFile(string fileName)
  {
    string fullPath = Path.Combine(Application.persistentDataPath, fileName);

    if (File.Exists(fullPath))
    { 
      File.Delete(fullPath); 
    }

    StreamWriter logFile = File.CreateText(fullPath);
    if (logFile != null)
    {
      logFile.AutoFlush = true;
    }
    return logFile;
  }

  void LateUpdate()
  {
    if (Mode == UIAutomationMode.Save)
    {
      AddAccumulatedEvents();
    }
  }

  private void AddAccumulatedEvents()
  {
    // Runs every LateUpdate in Save mode, so at most one frame's events are ever pending.
    _uiEventContainer.UIEvents.AddRange(_pendingEventList);
    _pendingEventList.Clear();
  }

  private void AddInputEvents()
  {
    foreach (GameObject go in _pendingInputList)
    {
      if (go == null)
      {
        continue;
      }
      if (go.GetComponent<InputField>() != null)
      {
        var input = go.GetComponent<InputField>();
        // Inserting at the running count keeps inputs in recorded order at the front of the
        // pending list.
        _pendingEventList.Insert(_numberOfInputEvents++, new UITAEvent(UITAEventType.TextInput, GetParentHierarchy(go.transform), 0f, input.text));
      }
      else if (go.GetComponent<Scrollbar>() != null)
      {
        var input = go.GetComponent<Scrollbar>();
        _pendingEventList.Insert(_numberOfInputEvents++, new UITAEvent(UITAEventType.SliderInput, GetParentHierarchy(go.transform), 0f, input.value));
      }
    }
    _pendingInputList.Clear();
  }

  /// <summary>
  /// Builds a path from the root down, e.g. a Button under Panel under Canvas gives
  /// "/Canvas/Panel/Button"; a null parent ends the recursion with an empty string.
  /// </summary>
  public static string GetParentHierarchy(Transform tr)
  {
    if (tr != null && tr.transform != null)
    {
      return GetParentHierarchy(tr.transform.parent) + "/" + tr.name;
    }
    else if (tr)
    {
      return tr.name;
    }
    else
    {
      return string.Empty;
    }
  }

  private void AddEvent(UITAEventType type, GameObject gameObject)
  {
    // The gap since the previous recorded event; it is forced to 0 for the very first event.
    float dt = _currentTime - _prevTime;

    if (this.IsLogEnabled())
    {
      this.LogWarning("dt: " + dt);
    }

    if (_prevTime == 0.0f)
    {
      dt = 0.0f;
    }

    _prevTime = _currentTime;

    if (type == UITAEventType.ButtonClick)
    {
      // A click takes the largest gap among the events pending with it, and those events get zero
      // gap, so replay waits once, before the click.
      if (_pendingEventList.Count > 0)
      {
        float delay = 0;
        foreach (UITAEvent e in _pendingEventList)
        {
          if (e.TimeDelta > delay)
          {
            delay = e.TimeDelta;
          }
          e.TimeDelta = 0;
        }

        dt = delay;
      }

      if (this.IsLogEnabled())
      {
        this.LogWarning("The gameObject " + gameObject.name + " is clicked.");
      }

      // The click is placed after the buffered inputs and before any views recorded in the same
      // frame; the input count then restarts for the next click.
      _pendingEventList.Insert(_numberOfInputEvents, new UITAEvent(type, GetParentHierarchy(gameObject.transform), dt));
      _numberOfInputEvents = 0;
    }
    else
    {
      _pendingEventList.Add(new UITAEvent(type, GetParentHierarchy(gameObject.transform), dt));
    }
  }

  private UITAEvent SearchForEventInTempList(UITAEventType eventType, string gameObjectName)
  {
    foreach (UITAEvent ev in _pendingEventList)
    {
      if (ev.Type == eventType && ev.GameObjectName == gameObjectName)
      {
        return ev;
      }
    }

    return null;
  }

  /// <summary>
  /// Called on quit, pause and focus loss, so a recording is saved even if the app is closed
  /// abruptly; the whole container is rewritten each time.
  /// </summary>
  private void SaveXmlIfNeeded()
  {
    if (Mode == UIAutomationMode.Save)
    {
      var path = GetSavePath();
      if (this.IsLogEnabled())
      {
        this.LogWarning("Saving xml script file to: " + path);
      }

      _uiEventContainer.Save(path);
    }
  }

  private string GetTimestamp()
  {
    return DateTime.Now.ToString("HH:mm:ss.ff");
  }

  private string GetDate()
  {
    return DateTime.Now.ToString("MM/dd/yyyy");
  }

  public string GetSavePath()
  {
    return Path.Combine(Application.persistentDataPath, XmlFilePathToSave);
  }

  /// <summary>
  /// Calls the named Java method on the current activity through the player class; it does nothing
  /// if either handle comes back null.
  /// </summary>
  private static void CallJNI(string methodName, params System.Object[] parameters)
  {
    using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
    {
      if (jc != null)
      {
        using (AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity"))
        {
          if (activity != null)
          {
            activity.Call(methodName, parameters);
          }
        }
      }
    }
  }

  public static void UpdateFolder(string path)
  {
    CallJNI("updateFolder", path, false);
  }

  public static void UpdateFile(string path)
  {
    CallJNI("updateFile", path);
  }

  /// <summary>
  /// Call after Initialize in Execute mode; loading the first batch is what lets Update start
  /// replaying.
  /// </summary>
  public void SetEventContainerForExecute()
  {
    _eventContainerEnumerator = _uiEventContainer.UIEvents.GetEnumerator();
    UpdatePendingEventList();
  }

  public void OnApplicationQuit()
  {
    if (this.IsLogEnabled())
    {
      this.LogWarning("Exiting UIAutoTester...");
    }

    SaveXmlIfNeeded();

    if (Mode == UIAutomationMode.Execute && _logFile != null)
    {
      this.Log("Application quit");
      CloseLog();
    }
  }

  public void OnApplicationPause(bool isPaused)
  {
    if (isPaused)
    {
      SaveXmlIfNeeded();
    }
  }

  public void OnApplicationFocus(bool focusStatus)
  {
    if (!focusStatus)
    {
      SaveXmlIfNeeded();
    }
  }

  /// <summary>
  /// In Execute mode, an awaited view is removed from the queue, which releases ShouldWaitView. The
  /// network error widget only sets a flag, and any other view is remembered as unexpected so
  /// UpdatePendingEventList can skip it later.
  /// </summary>
  public void PerformShowViewEvent(GameObject view)
  {
    if (Mode == UIAutomationMode.Save)
    {
      AddEvent(UITAEventType.ViewOpened, view);
    }
    else if (Mode == UIAutomationMode.Execute)
    {
      var viewName = GetParentHierarchy(view.transform);
      UITAEvent evViewOpened = SearchForEventInTempList(UITAEventType.ViewOpened, viewName);
      if(evViewOpened == null)
      {
        if (viewName.Equals(NetworkErrorWidgetName))
        {
          _networkErrorOccurred = true;
          this.Log("Network error occurred. Trying to workaround", true);
        }
        else
        {
          this.Log("Event is not in awaiting events list: "
            + "GameObject Name = " + viewName
            + "; Type = " + UITAEventType.ViewOpened.ToString()
            , true);
          _unexpectedViewList.Add(viewName);
        }
      }
      else
      {
        this.Log("View opened: " + evViewOpened.GameObjectName);
        _pendingEventList.Remove(evViewOpened);
      }
    }
  }

  private void LogFormat(string format, params object[] args)
  {
    string message = string.Format(format, args);
    this.Log(message);
  }

  /// <summary>
  /// Lines are written to the log file only until quitting is scheduled, each prefixed with a time
  /// stamp.
  /// </summary>
  private void Log(string message, bool writeToUnityConsole = false)
  {
    if (this.IsLogEnabled())
    {
      this.LogWarning(message);
    }

    if (!_quitPending && _logFile != null)
    {
      string line = string.Format("{0} {1}", GetTimestamp(), message);
      _logFile.WriteLine(line);
    }

    if (writeToUnityConsole)
    {
      Debug.Log(message);
    }
  }

  private void CloseLog()
  {
    if (_logFile != null)
    {
      _logFile.Close();
      _logFile = null;
    }
  }

  private enum ScenarioResult
  {
    Success,
    Fail,
    Outdated
  }
}
