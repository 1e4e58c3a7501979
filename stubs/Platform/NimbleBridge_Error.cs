// Stands in for the Nimble SDK's error handle (NimbleBridge_Error): "null" when there is no error,
// otherwise a code and a reason. Errors made by the stand-ins carry their code without a native object.
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_Error : SafeHandle
{
    private readonly bool _isSet;
    private readonly int _code;
    private readonly string _reason;

    /// <summary>No error.</summary>
    public NimbleBridge_Error() : base(IntPtr.Zero, true)
    {
    }

    /// <summary>Wraps a native error pointer; a zero pointer means no error.</summary>
    public NimbleBridge_Error(IntPtr handle) : base(IntPtr.Zero, true)
    {
        SetHandle(handle);
    }

    /// <summary>An error answered by a stand-in.</summary>
    public NimbleBridge_Error(int code, string reason) : base(IntPtr.Zero, true)
    {
        _isSet = true;
        _code = code;
        _reason = reason;
    }

    public override bool IsInvalid
    {
        get { return handle == IntPtr.Zero; }
    }

    /// <summary>Nothing native is ever handed out on this host, so there is nothing to free.</summary>
    protected override bool ReleaseHandle()
    {
        return true;
    }

    /// <summary>True when there is no error.</summary>
    public bool IsNull()
    {
        return !_isSet && handle == IntPtr.Zero;
    }

    public int GetCode()
    {
        return _code;
    }

    public string GetReason()
    {
        return _reason ?? string.Empty;
    }

    public override string ToString()
    {
        return IsNull() ? "no error" : _code + ": " + GetReason();
    }
}
