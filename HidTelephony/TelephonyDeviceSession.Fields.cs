/*
 * Holds the headset session's state fields, its IHidTelephonyDevice properties and its disposal.
 * Each interface property calls a Get method, so it reports whatever the matching setter last
 * stored. The two connection-state flags map to HookInputAbsolute and EnhancedSupported. The two
 * value-report callbacks only write a trace line. Dispose releases ownership first, then closes
 * and clears the shared-access semaphore.
 */
using System;
using System.Threading;
using GN.DeviceInterface;
using JabraHidTelephonyApi;

internal partial class TelephonyDeviceSession : IHidTelephonyDevice
{
	/// <summary>
	/// Set once a busy-light probe has met a blind reader or found no colour that answers; it is
	/// static, so later probes in this process are skipped.
	/// </summary>
	protected static bool BusylightProbeFailed;

	protected object LockObject;
	protected object InputLockObject;
	protected AutoResetEvent DeviceFoundEvent;
	protected bool IsInstance;
	protected GNDeviceInterface DeviceApi;
	protected GN_USB_DeviceInfo DeviceInfo;
	protected string UniqueInstanceName;
	protected Semaphore SharedAccessHandle;
	protected bool SyncApproved;

	protected bool EnhancedSupported;
	protected bool CallControlSupported;
	protected bool CallState_MuteSupported;
	protected bool CallState_AcceptSupported;
	protected bool CallState_ClearSupported;
	protected bool SendCallerIDSupported;
	protected bool IsBusyLightSupported;
	protected bool BusyLightState;
	protected ushort LedUsagePage;
	protected ushort TelephonyUsagePage;
	protected bool Usage23Supported;
	protected bool Usage42Supported;
	protected bool Usage33Supported;
	protected bool Usage9Supported;
	protected bool Usage32Supported;
	protected bool Usage25Supported;
	protected bool Usage24Supported;
	protected bool Usage151Supported;
	protected bool UsageFFFCSupported;
	protected bool RingerSupported;
	protected bool RingerOnFeatureSupported;
	protected bool RingerOffFeatureSupported;
	protected bool HookInputAbsolute;
	protected bool MuteInputAbsolute;
	protected bool CallActive;
	protected bool HoldState;

	public event EventHandler DeviceRemoved;

	public string Name { get { return GetDeviceName(); } }
	public Version FirmwareVersion { get { return GetVersion(); } }
	public string SerialNumber { get { return GetSerialNumber(); } }
	public int ProductId { get { return GetProductId(); } }
	public string DeviceInstanceId { get { return GetDeviceId(); } }
	/// <summary>
	/// The hook input reports an absolute state.
	/// </summary>
	public bool IsJackConnectionStateSupported { get { return HookInputAbsolute; } }
	/// <summary>
	/// The device speaks the enhanced protocol.
	/// </summary>
	public bool IsQDConnectionStateSupported { get { return EnhancedSupported; } }

	private void OnInputValueData(ushort deviceID, ushort usagePage, ushort usage, int value)
	{
		// With usage page 0x0B, usage 0x20 and value 1, the line reads "<app>: value report
		// 000B/0020 = 1".
		System.Diagnostics.Trace.WriteLine(string.Format("{0}: value report {1:X4}/{2:X4} = {3}", GetApplicationName(), usagePage, usage, value));
	}

	private void OnInputValueArrData(ushort deviceID, ushort usagePage, ushort usage, byte[] values)
	{
		// BitConverter.ToString prints the bytes as dash-separated hex, so the bytes 1 and 2 show
		// as 01-02.
		System.Diagnostics.Trace.WriteLine(string.Format("{0}: value report {1:X4}/{2:X4} = {3}", GetApplicationName(), usagePage, usage, BitConverter.ToString(values)));
	}

	public void Dispose()
	{
		ReleaseOwnership();
		if (SharedAccessHandle != null)
		{
			SharedAccessHandle.Close();
			// Clearing the field makes a second Dispose skip the Close call.
			SharedAccessHandle = null;
		}
	}
}
