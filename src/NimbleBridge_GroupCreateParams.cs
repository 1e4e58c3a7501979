using System.Collections.Generic;
using UnityEngine;

/// @brief Holds group create parameters
/// @ingroup GroupsBridge
public struct NimbleBridge_GroupCreateParams
{
    public string name;
    public string shortName;
    public string groupType;
    public string password;
    /// <summary>
    /// Tracks whether JoinOptions was assigned, since a struct default cannot be told apart from
    /// values set on purpose.
    /// </summary>
    private bool joinOptionsSet;
    private NimbleBridge_GroupJoinOptions joinOptions;
    ///@brief In script methods, use the key-value pairs (Dictionary<string,string>) instead of the LabeledAttribute class
    public Dictionary<string, string> Attributes;

    public bool HasJoinOptions {
        get {
            return joinOptionsSet;
        }
    }

    public NimbleBridge_GroupJoinOptions JoinOptions {
        get {
            return joinOptions;
        }
        set {
            // Any assignment, even a default value, marks join options as present.
            joinOptionsSet = true;
            joinOptions = value;
        }
    }
}
