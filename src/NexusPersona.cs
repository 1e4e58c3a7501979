/*
 * Persona record, with dates kept as strings, and a native array freed by an imported dispose
 * function.
 */
using System;
using System.Runtime.InteropServices;

public struct NimbleBridge_NexusPersona
{
    public string personaId;
    public string pidId;
    public string name;
    public string displayName;
    public string namespaceName;
    public bool isVisible;
    public string status;
    public string statusReasonCode;
    public string privacyLevel;
    public string dateCreated;
    public string lastAuthenticated;
};

internal struct NimbleBridge_NexusPersonaArray
{
    public Int32 Size;
    public IntPtr Personas;
    /// <summary>
    /// Receives the struct by value, so the caller's Size and Personas fields stay unchanged by the
    /// call.
    /// </summary>
    [DllImport("NimbleCInterfaceNexus2")]
    internal static extern void NimbleBridge_NexusPersonaArray_Dispose(NimbleBridge_NexusPersonaArray personas);
};
