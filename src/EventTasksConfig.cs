using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class EventTaskInfo {
    public string EventName;
    public int TaskID;
    /// <summary>String id of the task text; "[#_X]" in it stands for the task's target count.</summary>
    public string DescriptionStringID;
    public Sprite TaskIcon;
    public Sprite TileIcon;
}

/// <summary>
/// Text and icons of each event task, lazily loaded from Resources. Lookups give null when the
/// asset or the task is missing.
/// </summary>
public class EventTasksConfig : ScriptableObject {
    public const string AssetName = "InfoAssets/EventTasksConfig";

    private static EventTasksConfig _instance;

    public List<EventTaskInfo> Tasks = new List<EventTaskInfo>();

    public static EventTasksConfig Instance {
        get {
            if (_instance == null) {
                _instance = Resources.Load<EventTasksConfig>(AssetName);
            }
            return _instance;
        }
    }

    public static string GetTaskDescription(string eventName, int taskID) {
        var task = Find(eventName, taskID);
        return task != null ? task.DescriptionStringID : null;
    }

    public static Sprite GetTaskIcon(string eventName, int taskID) {
        var task = Find(eventName, taskID);
        return task != null ? task.TaskIcon : null;
    }

    /// <summary>
    /// The board square tile shown in the task's hint.
    /// </summary>
    public static Sprite GetTileIcon(string eventName, int taskID) {
        var task = Find(eventName, taskID);
        return task != null ? task.TileIcon : null;
    }

    private static EventTaskInfo Find(string eventName, int taskID) {
        if (Instance == null) {
            return null;
        }
        return Instance.Tasks.Find(item => item.EventName == eventName && item.TaskID == taskID);
    }
}
