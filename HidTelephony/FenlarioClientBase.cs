/*
 * Holds a device session's identity and input state, and turns raw input changes into StateChanged
 * events. Get/Set pairs store identity values through public setters. The protected On... methods
 * are the entry points for inputs, and all of them end in OnInputChanged(ChangeSource, bool?),
 * which builds a StatusEventArgs with the source and value and raises StateChanged. Hook and mute
 * keep their own state in OffHookState and MuteState, ringer changes update the ringer flags
 * first, and the rest pass the value straight through. RetCodeHandler turns a failed device return
 * code into an exception.
 */
using System;
using System.Threading;
using GN.DeviceInterface;

/// <summary>
/// What a device session reports to its application: the device's identity, its hook, mute and
/// ringer states, and every input change as a StateChanged event.
/// </summary>
internal abstract class FenlarioClientBase
{
    /// <summary>
    /// One mutex for every session on the machine, held around enhanced protocol requests.
    /// </summary>
    protected static readonly Mutex DashboardMutex = new Mutex(false, @"Global\HidTelephonyDashboard");

    /// <summary>
    /// Relative hook reports toggle this value, so its starting value decides every later reported
    /// hook state.
    /// </summary>
    protected bool OffHookState;
    /// <summary>
    /// Mute state, toggled the same way by relative mute reports.
    /// </summary>
    protected bool MuteState;

    private string deviceId;
    private string applicationName;
    private bool active;
    private int productId;
    private string productName;
    private string deviceName;
    private string serialNumber;
    private Version version;
    private bool ringerOnState;
    private bool ringerOffState;
    private byte deviceAddress;

    public event EventHandler<StatusEventArgs> StateChanged;

    public string GetDeviceId()
    {
        return deviceId;
    }
    public void SetDeviceId(string value)
    {
        deviceId = value;
    }
    public string GetApplicationName()
    {
        return applicationName;
    }
    public void SetApplicationName(string value)
    {
        applicationName = value;
    }
    public bool GetActive()
    {
        return active;
    }
    public void SetActive(bool value)
    {
        active = value;
    }
    public int GetProductId()
    {
        return productId;
    }
    public void SetProductId(int value)
    {
        productId = value;
    }
    public string GetProductName()
    {
        return productName;
    }
    public void SetProductName(string value)
    {
        productName = value;
    }
    public string GetDeviceName()
    {
        return deviceName;
    }
    public void SetDeviceName(string value)
    {
        deviceName = value;
    }
    public string GetSerialNumber()
    {
        return serialNumber;
    }
    public void SetSerialNumber(string value)
    {
        serialNumber = value;
    }
    public Version GetVersion()
    {
        return version;
    }
    public void SetVersion(Version value)
    {
        version = value;
    }
    public bool GetRingerOnState()
    {
        return ringerOnState;
    }
    public void SetRingerOnState(bool value)
    {
        ringerOnState = value;
    }
    public bool GetRingerOffState()
    {
        return ringerOffState;
    }
    public void SetRingerOffState(bool value)
    {
        ringerOffState = value;
    }
    public byte GetDeviceAddress()
    {
        return deviceAddress;
    }
    public void SetDeviceAddress(byte value)
    {
        deviceAddress = value;
    }

    /// <summary>
    /// Returns the tracked state, not a fresh read from the device.
    /// </summary>
    public bool IsOffHook()
    {
        return OffHookState;
    }

    /// <summary>
    /// Hands a failed device request to the caller.
    /// </summary>
    protected void RetCodeHandler(GN_USB_RetCode code)
    {
        // Only SUCCESS passes; the exception message names the returned code.
        if (code != GN_USB_RetCode.SUCCESS)
            throw new HidProtocolException(string.Format("Device request failed: {0}", code));
    }

    /// <summary>
    /// An absolute hook input gives the off-hook state; a relative one flips it on a press and
    /// reports nothing on the release.
    /// </summary>
    protected void OnInputChanged(bool value, bool absolute)
    {
        // Example with relative reports and OffHookState false: a press (true) flips it to true
        // and raises TelephonyOffHook true, the release (false) returns with no event, and the
        // next press flips it back to false.
        if (absolute)
            OffHookState = value;
        else if (value)
            OffHookState = !OffHookState;
        else
            return;
        OnInputChanged(ChangeSource.TelephonyOffHook, OffHookState);
    }

    /// <summary>
    /// Same rule as the hook input, applied to MuteState and ChangeSource.Mute; a relative release
    /// raises nothing.
    /// </summary>
    protected void OnMuteChanged(bool value, bool absolute)
    {
        if (absolute)
            MuteState = value;
        else if (value)
            MuteState = !MuteState;
        else
            return;
        OnInputChanged(ChangeSource.Mute, MuteState);
    }

    protected void OnLineChanged(bool value)
    {
        OnInputChanged(ChangeSource.Line, value);
    }

    protected void OnRejectCall(bool value)
    {
        OnInputChanged(ChangeSource.RejectCall, value);
    }

    protected void OnSpecialFunction(bool value)
    {
        OnInputChanged(ChangeSource.SpecialFunction, value);
    }

    protected void OnCallControl(bool value)
    {
        OnInputChanged(ChangeSource.CallControl, value);
    }

    protected void OnRingerOnChanged(bool value)
    {
        // The flag is stored before the event, so a handler that calls GetRingerOnState sees the
        // new value.
        SetRingerOnState(value);
        OnInputChanged(ChangeSource.RingerOn, value);
    }

    protected void OnRingerOffChanged(bool value)
    {
        SetRingerOffState(value);
        OnInputChanged(ChangeSource.RingerOff, value);
    }

    protected void OnProtocolStateChanged(bool value)
    {
        OnInputChanged(ChangeSource.ProtocolState, value);
    }

    protected void OnProtocolSettingChanged(bool value)
    {
        OnInputChanged(ChangeSource.ProtocolSetting, value);
    }

    /// <summary>
    /// The value is nullable in the event, though every caller here passes a bool.
    /// </summary>
    protected void OnInputChanged(ChangeSource source, bool? value)
    {
        StatusEventArgs args = new StatusEventArgs();
        args.Source(source);
        args.Value(value);
        // Copying the delegate first keeps a handler that is removed meanwhile from causing a null
        // call.
        EventHandler<StatusEventArgs> handler = StateChanged;
        if (handler != null)
            handler(this, args);
    }
}
