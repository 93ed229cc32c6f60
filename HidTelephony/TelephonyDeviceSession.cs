/*
 * Manages one telephony headset over HID: the constructor finds the device, probes which outputs,
 * inputs and vendor-protocol features it supports, and records them in capability flags. Those
 * flags decide later what the public setters write to the device through DeviceApi. Before most
 * setters will write, the caller has to win control via GetSyncApproval, which takes a named,
 * system-wide semaphore. The library's callbacks report attach, removal and input in the other
 * direction, and they are turned into the base class's change handlers. Output work and device
 * add/remove are serialized on LockObject, input dispatch on InputLockObject, and vendor-protocol
 * requests additionally on DashboardMutex.
 */
using System;
using System.IO;
using System.Threading;
using GN.DeviceInterface;
using GN.DeviceInterface.HID;

internal partial class TelephonyDeviceSession : FenlarioClientBase, IDisposable
{
	#region Constructor
	///Constructor initializes all default settings and variables.
	internal TelephonyDeviceSession(string deviceID, string appName)
	{
		// Two separate locks let input callbacks be handled while an output write or the
		// constructor holds LockObject, so button events are not held up by device writes.
		this.LockObject = new Object();
		this.InputLockObject = new Object();
		lock (this.LockObject)
		{
			// Starts at address 1 and changes to 0x08 only if the firmware query below first
			// answers NOT_IMPL; it is stored through SetDeviceAddress at the end only when
			// enhanced support is still on.
			byte deviceAddress = 1;
			// An AutoResetEvent that OnDeviceAttached sets when it adopts a device; each Set
			// releases one waiter and then resets.
			DeviceFoundEvent = new AutoResetEvent(false);
			SetDeviceId(deviceID);
			SetApplicationName(appName);
			SetActive(true);
			this.IsInstance = true;

			///Initialize class instance
			this.DeviceApi = new GNDeviceInterface(false, OnDeviceAttached, OnDeviceRemoved, OnInputButtonData, OnInputValueData, OnInputValueArrData, OnProtocolInputData, 1500, 8000);

			///Without the device there is nothing to set up.
			if (this.DeviceApi.GN_USB_ScanForDevice(deviceID) != GN_USB_RetCode.SUCCESS)
			{
				// On a failed scan the constructor returns with every capability flag at its
				// default and UniqueInstanceName unassigned, so later writes have nothing enabled
				// to act on.
				return;
			}

			///Populate device information in base class
			SetProductId(this.DeviceInfo.ProductID);
			SetProductName(this.DeviceInfo.DeviceName);
			SetDeviceName(this.DeviceInfo.DeviceName);
			SetSerialNumber(this.DeviceInfo.SerialNumber);
			// The packed version number keeps the major part in the high byte and the minor part
			// in the low byte; for example 0x0203 gives major 2 and minor 3, so Version 2.3.
			SetVersion(new Version(this.DeviceInfo.VersionNumber >> 8, this.DeviceInfo.VersionNumber & 0xFF));
			///Determine protocol support
			DeviceApi.GN_USB_IsGnProtocolSupported(this.DeviceInfo.DeviceID, out this.EnhancedSupported);

			GN_USB_RetCode error;
			// All vendor-protocol requests in this block run while holding DashboardMutex, and the
			// finally below releases it whether the block completes or throws.
			if (EnhancedSupported)
			{
				try
				{
					// When WaitOne throws AbandonedMutexException, the calling thread still owns
					// the mutex, so the code ignores the exception, goes on, and releases it in
					// the finally.
					try { DashboardMutex.WaitOne(); }
					catch (AbandonedMutexException) { }

					///Attempt to read firmware version info from GNP enhanced device
					bool tryagain = false;
					string verstring;
					// Runs at most twice: once at the default address and, after a first NOT_IMPL,
					// once more at address 0x08.
					do
					{
						error = DeviceApi.GN_USB_GetFirmwareVersion(this.DeviceInfo.DeviceID, out verstring);
						switch (error)
						{
							case GN_USB_RetCode.SUCCESS:
								tryagain = false;
								// If the firmware string does not parse as a Version, the
								// exception is dropped and the version taken from the packed
								// number stays in place.
								try { SetVersion(new Version(verstring)); }
								catch { }
								break;
							// A first NOT_IMPL switches the device address and retries. A second
							// NOT_IMPL turns off enhanced support, which skips the enhanced
							// queries below and selects the standard usage pages.
							case GN_USB_RetCode.NOT_IMPL:
								if (tryagain)
								{
									EnhancedSupported = false;
									tryagain = false;
								}
								else
								{
									///Switch to a different device addressing and try once more.
									deviceAddress = 0x08;
									DeviceApi.GN_USB_SetToDeviceAddress(this.DeviceInfo.DeviceID, deviceAddress);
									tryagain = true;
								}
								break;
							default:
								// Any other return code ends construction with an exception; the
								// finally still releases DashboardMutex.
								throw new HidConnectException(StringResources.GetString(254471928));
						}
					} while (tryagain);

					if (EnhancedSupported)
					{
						string audioDeviceName;
						// Only CNTRL_REQUEST_FAILED is fatal here. Any other failure code leaves
						// the device name as the product name set earlier.
						error = DeviceApi.GN_USB_GetAudioDeviceName(this.DeviceInfo.DeviceID, out audioDeviceName);
						switch (error)
						{
							case GN_USB_RetCode.SUCCESS:
								SetDeviceName(audioDeviceName);
								break;
							case GN_USB_RetCode.CNTRL_REQUEST_FAILED:
								throw new HidProtocolException(StringResources.GetString(254471896));
						}

						///Validate the HID usages for this device to enable capabilities
						CallControlSupported = this.DeviceApi.GN_USB_CheckValidUsage(this.DeviceInfo.DeviceID, 0xFF40, 0xFFFB, GN_USB_ReportType.OUTPUT_REPORT) == GN_USB_RetCode.SUCCESS;

						///Determine current call states
						uint CallStateFlags = 0;
						// The flags are a bit mask. For example 0x23 sets bit 0x01 (accept), 0x02
						// (off hook) and 0x20 (mute), while bit 0x04 (clear) is off.
						error = DeviceApi.GN_USB_GetCallStateFlags(this.DeviceInfo.DeviceID, out CallStateFlags);
						switch (error)
						{
							case GN_USB_RetCode.SUCCESS:
								OffHookState = !((CallStateFlags & 0x00000002) == 0);
								CallState_MuteSupported = !((CallStateFlags & 0x00000020) == 0);
								CallState_AcceptSupported = !((CallStateFlags & 0x00000001) == 0);
								CallState_ClearSupported = !((CallStateFlags & 0x00000004) == 0);
								break;
							case GN_USB_RetCode.CNTRL_REQUEST_FAILED:
								// Return codes other than SUCCESS and CNTRL_REQUEST_FAILED are
								// ignored, which leaves OffHookState and all CallState_ flags at
								// their earlier values.
								throw new HidProtocolException(StringResources.GetString(254471737));
						}

						// Caller-ID support is found by sending a caller-ID string; only a SUCCESS
						// result turns the feature on for SetCallerId.
						if (this.DeviceApi.GN_USB_SetCallerId(this.DeviceInfo.DeviceID, StringResources.GetString(254471705)) == GN_USB_RetCode.SUCCESS)
						{
							this.SendCallerIDSupported = true;
						}
						// The busylight's current state goes into BusyLightState at the same call
						// that decides whether SetBusylight will act.
						if (this.DeviceApi.GN_USB_GetBusylightState(this.DeviceInfo.DeviceID, out this.BusyLightState) == GN_USB_RetCode.SUCCESS)
						{
							this.IsBusyLightSupported = true;
						}
					}
				}
				finally
				{
					DashboardMutex.ReleaseMutex();
				}
			}

			// Enhanced devices are addressed on the vendor pages 0xFF40 and 0xFF30, and others on
			// 0x0008 and 0x000B. Every usage check and output write after this point uses the page
			// chosen here.
			LedUsagePage = (EnhancedSupported) ? (ushort)0xFF40 : (ushort)0x0008;
			TelephonyUsagePage = (EnhancedSupported) ? (ushort)0xFF30 : (ushort)0x000B;

			///Validate the HID usages for this device to enable capabilities
			Usage23Supported = this.DeviceApi.GN_USB_CheckValidUsage(this.DeviceInfo.DeviceID, this.LedUsagePage, 0x0017, GN_USB_ReportType.OUTPUT_REPORT) == GN_USB_RetCode.SUCCESS;
			Usage42Supported = this.DeviceApi.GN_USB_CheckValidUsage(this.DeviceInfo.DeviceID, this.LedUsagePage, 0x002A, GN_USB_ReportType.OUTPUT_REPORT) == GN_USB_RetCode.SUCCESS;
			Usage33Supported = this.DeviceApi.GN_USB_CheckValidUsage(this.DeviceInfo.DeviceID, this.LedUsagePage, 0x0021, GN_USB_ReportType.OUTPUT_REPORT) == GN_USB_RetCode.SUCCESS;
			Usage9Supported = this.DeviceApi.GN_USB_CheckValidUsage(this.DeviceInfo.DeviceID, this.LedUsagePage, 0x0009, GN_USB_ReportType.OUTPUT_REPORT) == GN_USB_RetCode.SUCCESS;
			Usage32Supported = this.DeviceApi.GN_USB_CheckValidUsage(this.DeviceInfo.DeviceID, this.LedUsagePage, 0x0020, GN_USB_ReportType.OUTPUT_REPORT) == GN_USB_RetCode.SUCCESS;
			Usage25Supported = this.DeviceApi.GN_USB_CheckValidUsage(this.DeviceInfo.DeviceID, this.LedUsagePage, 0x0019, GN_USB_ReportType.OUTPUT_REPORT) == GN_USB_RetCode.SUCCESS;
			Usage24Supported = this.DeviceApi.GN_USB_CheckValidUsage(this.DeviceInfo.DeviceID, this.LedUsagePage, 0x0018, GN_USB_ReportType.OUTPUT_REPORT) == GN_USB_RetCode.SUCCESS;
			// Ringer and the two input usages are checked on the telephony page, while the usages
			// above are checked as outputs on the LED page.
			RingerSupported = this.DeviceApi.GN_USB_CheckValidUsage(this.DeviceInfo.DeviceID, TelephonyUsagePage, 0x009E, GN_USB_ReportType.OUTPUT_REPORT) == GN_USB_RetCode.SUCCESS;
			Usage151Supported = this.DeviceApi.GN_USB_CheckValidUsage(this.DeviceInfo.DeviceID, TelephonyUsagePage, 0x0097, GN_USB_ReportType.INPUT_REPORT) == GN_USB_RetCode.SUCCESS;
			UsageFFFCSupported = this.DeviceApi.GN_USB_CheckValidUsage(this.DeviceInfo.DeviceID, TelephonyUsagePage, 0xFFFC, GN_USB_ReportType.INPUT_REPORT) == GN_USB_RetCode.SUCCESS;
			// The ringer-on and ringer-off checks look for feature reports on page 0xFF60, and the
			// same usage numbers come back as button input in OnInputButtonData.
			RingerOnFeatureSupported = this.DeviceApi.GN_USB_CheckValidUsage(this.DeviceInfo.DeviceID, 0xFF60, 0x0001, GN_USB_ReportType.FEATURE_REPORT) == GN_USB_RetCode.SUCCESS;
			RingerOffFeatureSupported = this.DeviceApi.GN_USB_CheckValidUsage(this.DeviceInfo.DeviceID, 0xFF60, 0x0002, GN_USB_ReportType.FEATURE_REPORT) == GN_USB_RetCode.SUCCESS;

			///RingerOn and RingerOff have button states to query
			if (this.RingerOnFeatureSupported)
			{
				bool buttonState = false;
				error = this.DeviceApi.GN_USB_GetButtonFeature(this.DeviceInfo.DeviceID, 0xFF60, 0x0001, out buttonState);
				// Success is checked against OK here, while the vendor-protocol calls above
				// compare with SUCCESS. A failed read is only traced, and the ringer state stays
				// unset.
				if (error == GN_USB_RetCode.OK)
				{
					SetRingerOnState(buttonState);
					if (buttonState)
					{
						// The input-button initialization runs only when the queried feature state
						// is on.
						this.DeviceApi.GN_USB_InitializeInputButtonOnUsage(this.DeviceInfo.DeviceID, 0xFF60, 0x0001);
					}
				}
				else { System.Diagnostics.Trace.WriteLine(StringResources.GetString(254471697)); }
			}

			if (this.RingerOffFeatureSupported)
			{
				bool buttonState = false;
				error = this.DeviceApi.GN_USB_GetButtonFeature(this.DeviceInfo.DeviceID, 0xFF60, 0x0002, out buttonState);
				if (error == GN_USB_RetCode.OK)
				{
					SetRingerOffState(buttonState);
					if (buttonState)
					{
						this.DeviceApi.GN_USB_InitializeInputButtonOnUsage(this.DeviceInfo.DeviceID, 0xFF60, 0x0002);
					}
				}
				else { System.Diagnostics.Trace.WriteLine(StringResources.GetString(254472097)); }
			}

			// Although the block is guarded by the LED-page flag, its lookup is for usage 0x0020
			// on the telephony page, and that same usage is dispatched to OnInputChanged in
			// OnInputButtonData.
			if (this.Usage23Supported)
			{
				GN_USB_UsageInfo info = new GN_USB_UsageInfo();
				info.DeviceID = this.DeviceInfo.DeviceID;
				info.UsagePage = this.TelephonyUsagePage;
				info.Usage = 0x0020;
				info.ReportType = GN_USB_ReportType.INPUT_REPORT;

				// GetUsageInfo looks up the usage named by the fields filled in above. When the
				// lookup fails, the hook input is treated as absolute.
				if (this.DeviceApi.GN_USB_GetUsageInfo(ref info) == GN_USB_RetCode.SUCCESS)
				{
					this.HookInputAbsolute = info.IsAbsolute;
				}
				else
				{
					this.HookInputAbsolute = true;
				}
				// The input-button initialization for the hook usage runs only when the input is
				// absolute and the call-state query reported off hook.
				if (this.HookInputAbsolute && this.OffHookState)
				{
					this.DeviceApi.GN_USB_InitializeInputButtonOnUsage(this.DeviceInfo.DeviceID, this.TelephonyUsagePage, 0x0020);
				}
			}

			// Either mute output qualifies, and the lookup is for input usage 0x002F, whose
			// MuteInputAbsolute value is passed to OnMuteChanged.
			if (this.Usage9Supported || this.Usage33Supported)
			{
				GN_USB_UsageInfo info = new GN_USB_UsageInfo();
				info.DeviceID = this.DeviceInfo.DeviceID;
				info.UsagePage = this.TelephonyUsagePage;
				info.Usage = 0x002f;
				info.ReportType = GN_USB_ReportType.INPUT_REPORT;

				if (this.DeviceApi.GN_USB_GetUsageInfo(ref info) == GN_USB_RetCode.SUCCESS)
				{
					// Without a successful lookup, MuteInputAbsolute keeps its earlier value.
					this.MuteInputAbsolute = info.IsAbsolute;
				}
			}

			// The call-control input is set up on the fixed page 0xFF30 even though
			// CallControlSupported was checked as an output on 0xFF40. It requires the mute bit
			// from the call-state flags as well.
			if (this.CallControlSupported && this.CallState_MuteSupported)
			{
				this.DeviceApi.GN_USB_InitializeInputButtonOnUsage(this.DeviceInfo.DeviceID, 0xFF30, 0xFFFB);
			}

			// The CallState_ flags stay false unless the call-state query succeeded, so on a
			// device without enhanced support these three setups never run.
			if (this.Usage151Supported && this.CallState_ClearSupported)
			{
				this.DeviceApi.GN_USB_InitializeInputButtonOnUsage(this.DeviceInfo.DeviceID, this.TelephonyUsagePage, 0x0097);
			}

			if (this.Usage42Supported && this.CallState_AcceptSupported)
			{
				this.DeviceApi.GN_USB_InitializeInputButtonOnUsage(this.DeviceInfo.DeviceID, this.TelephonyUsagePage, 0x002A);
			}

			///Update unique instance name
			UniqueInstanceName = deviceID;
			// The name is used as the semaphore name in GetSyncApproval. Characters that are not
			// allowed in file names become '_', so a device ID of "a/b" turns into "a_b" before
			// the prefix is added.
			foreach (char invalidFileNameChar in Path.GetInvalidFileNameChars()) UniqueInstanceName = UniqueInstanceName.Replace(invalidFileNameChar, '_');
			UniqueInstanceName = StringResources.GetString(254472179) + UniqueInstanceName;
			if (this.EnhancedSupported) SetDeviceAddress(deviceAddress);
		}
	}
	#endregion

	#region Application sync control
	/// <summary>
	/// System wide IPC Synchronization to guarantee application control over the device.
	/// </summary>
	/// <returns>If the application is allowed to write device values.</returns>
	public bool GetSyncApproval()
	{
		// The handle is created once and then reused; OnDeviceRemoved disposes it and sets it back
		// to null, so a later call creates it again.
		if (SharedAccessHandle == null)
		{
			try
			{
				///Named semaphore allows system wide synchronization so that only one application controls the device.
				bool createdNew;
				// With initial and maximum count both 1, only one holder in the whole system can
				// have the semaphore taken at a time. createdNew is false when another process or
				// instance already made it.
				SharedAccessHandle = new Semaphore(1, 1, UniqueInstanceName, out createdNew);
				if (!createdNew)
				{
					// The handle the constructor opened is closed once the existing object is open.
					Semaphore createdHandle = SharedAccessHandle;
					// When the semaphore already existed, a second handle is opened with
					// OpenExisting, the handle from the constructor is disposed, and the opened
					// one is kept.
					SharedAccessHandle = Semaphore.OpenExisting(UniqueInstanceName);
					createdHandle.Dispose();
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(StringResources.GetString(254471983) + ex.Message);
				// If creating or opening fails, the error is traced and the handle left null, so
				// the method returns the current SyncApproved without trying to take control.
				SharedAccessHandle = null;
			}
		}

		///When the shared handle is available, make an attempt to take control.
		if ((SharedAccessHandle != null) && !SyncApproved)
		{
			try
			{
				// Waits at most 10 ms. Once the semaphore has been won it is not waited on again,
				// because a second wait would block while this instance itself holds the only
				// count.
				SyncApproved = SharedAccessHandle.WaitOne(10);
				System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254472058), GetApplicationName(), SyncApproved ? StringResources.GetString(254472363) : StringResources.GetString(254472030)));
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(StringResources.GetString(254472378) + ex.Message);
				SyncApproved = false;
			}
		}
		// True only while this instance holds the semaphore's single count; every setter that
		// checks SyncApproved throws StoreException until this has returned true.
		return SyncApproved;
	}//GetSyncApproval

	/// <summary>
	/// Release the sync status for this application
	/// </summary>
	public void ReleaseOwnership()
	{
		// Releasing only when SyncApproved is set keeps the count from being raised by an instance
		// that never took it.
		if ((SharedAccessHandle != null) && SyncApproved)
		{
			try
			{
				// Giving the count back lets another holder's WaitOne in GetSyncApproval succeed.
				SharedAccessHandle.Release();
				System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254472430), GetApplicationName()));
			}
			catch (Exception ex) { System.Diagnostics.Trace.WriteLine(StringResources.GetString(254472386) + ex.Message); }
			// Approval is cleared even when Release threw, so the next GetSyncApproval will try to
			// wait again.
			SyncApproved = false;
		}
	}
	#endregion

	#region Device controls
	/// <summary>
	/// Writes usage 0x0017 on the LED page. Without sync approval it throws StoreException, and
	/// with no attached device ChannelException. OffHookState follows the requested state only when
	/// the write returns OK, and failures are passed to RetCodeHandler.
	/// </summary>
	public virtual void SetOutputUsage23(bool state)
	{
		// The approval check comes before the lock is taken, and reads SyncApproved without
		// holding LockObject.
		if (!SyncApproved) { throw new StoreException(StringResources.GetString(254472200)); }

		lock (this.LockObject)
		{
			if (this.DeviceInfo == null) { throw new ChannelException(StringResources.GetString(254472129)); }

			if (Usage23Supported)
			{
				System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254472208), GetApplicationName(), state));
				GN_USB_RetCode retValue = DeviceApi.GN_USB_SetButtonOutput(this.DeviceInfo.DeviceID, LedUsagePage, 0x0017, state, true);
				if (retValue != GN_USB_RetCode.OK)
				{
					System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254472307), GetApplicationName(), state));
					RetCodeHandler(retValue);
				}
				else
				{
					OffHookState = state;
				}
			}
		}
	}

	/// <summary>
	/// Writes only when the requested mute differs from MuteState. It uses usage 0x0021 if
	/// supported, or else 0x0009. MuteState changes only on an OK result, so if the write fails or
	/// neither usage is supported, the next call with the same value tries again.
	/// </summary>
	public virtual void SetOutputUsage33Or9(bool mute)
	{
		if (!SyncApproved) { throw new StoreException(StringResources.GetString(254472200)); }

		lock (this.LockObject)
		{
			if (this.DeviceInfo == null) { throw new ChannelException(StringResources.GetString(254472129)); }

			if (MuteState != mute)
			{
				if (Usage33Supported)
				{
					System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254472620), GetApplicationName(), mute));
					GN_USB_RetCode retValue = DeviceApi.GN_USB_SetButtonOutput(this.DeviceInfo.DeviceID, LedUsagePage, 0x0021, mute, true);
					if (retValue != GN_USB_RetCode.OK)
					{
						System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254472582), GetApplicationName(), mute));
						RetCodeHandler(retValue);
					}
					else
					{
						MuteState = mute;
					}
				}
				else if (Usage9Supported)
				{
					System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254472694), GetApplicationName(), mute));
					GN_USB_RetCode retValue = DeviceApi.GN_USB_SetButtonOutput(this.DeviceInfo.DeviceID, LedUsagePage, 0x0009, mute, true);
					if (retValue != GN_USB_RetCode.OK)
					{
						System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254472661), GetApplicationName(), mute));
						RetCodeHandler(retValue);
					}
					else
					{
						MuteState = mute;
					}
				}
			}
		}
	}

	/// <summary>
	/// Stores CallActive, then picks outputs. If the call is inactive, usage 0x0018 and the ringer
	/// are both switched off. If it is active and forced or off hook, usage 0x0018 is preferred
	/// over the ringer. If it is active and on hook, the ringer is preferred over 0x0018.
	/// </summary>
	public virtual void SetCallActive(bool isActive, bool forceUpdate)
	{
		if (!SyncApproved) { throw new StoreException(StringResources.GetString(254472200)); }

		lock (this.LockObject)
		{
			if (this.DeviceInfo == null) { throw new ChannelException(StringResources.GetString(254472129)); }

			// CallActive is set before any write and is not undone when a write fails.
			CallActive = isActive;
			if (!isActive)
			{
				if (Usage24Supported)
				{
					System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254472458), GetApplicationName()));
					GN_USB_RetCode retValue = DeviceApi.GN_USB_SetButtonOutput(this.DeviceInfo.DeviceID, LedUsagePage, 0x0018, false, true);
					if (retValue != GN_USB_RetCode.OK)
					{
						System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254472555), GetApplicationName()));
						RetCodeHandler(retValue);
					}
				}
				// Each of the two switch-offs is tried on its own, so a failed 0x0018 write does
				// not skip the ringer.
				if (RingerSupported)
				{
					System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254472514), GetApplicationName()));
					GN_USB_RetCode retValue = DeviceApi.GN_USB_SetButtonOutput(this.DeviceInfo.DeviceID, TelephonyUsagePage, 0x009E, false, true);
					if (retValue != GN_USB_RetCode.OK)
					{
						System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254472869), GetApplicationName()));
						RetCodeHandler(retValue);
					}
				}
			}
			else if (forceUpdate || IsOffHook())
			{
				// In this branch only one output is written; the ringer is used only when usage
				// 0x0018 is not supported.
				if (Usage24Supported)
				{
					System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254472862), GetApplicationName()));
					GN_USB_RetCode retValue = DeviceApi.GN_USB_SetButtonOutput(this.DeviceInfo.DeviceID, LedUsagePage, 0x0018, true, true);
					if (retValue != GN_USB_RetCode.OK)
					{
						System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254472958), GetApplicationName()));
						RetCodeHandler(retValue);
					}
				}
				else if (RingerSupported)
				{
					System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254472916), GetApplicationName()));
					GN_USB_RetCode retValue = DeviceApi.GN_USB_SetButtonOutput(this.DeviceInfo.DeviceID, TelephonyUsagePage, 0x009E, true, true);
					if (retValue != GN_USB_RetCode.OK)
					{
						System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254472758), GetApplicationName()));
						RetCodeHandler(retValue);
					}
				}
			}
			else if (RingerSupported)
			{
				// Active but not forced and not off hook: the ringer comes first, and usage 0x0018
				// is the fallback.
				System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254472916), GetApplicationName()));
				GN_USB_RetCode retValue = DeviceApi.GN_USB_SetButtonOutput(this.DeviceInfo.DeviceID, TelephonyUsagePage, 0x009E, true, true);
				if (retValue != GN_USB_RetCode.OK)
				{
					System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254472758), GetApplicationName()));
					RetCodeHandler(retValue);
				}
			}
			else if (Usage24Supported)
			{
				System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254472862), GetApplicationName()));
				GN_USB_RetCode retValue = DeviceApi.GN_USB_SetButtonOutput(this.DeviceInfo.DeviceID, LedUsagePage, 0x0018, true, true);
				if (retValue != GN_USB_RetCode.OK)
				{
					System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254472958), GetApplicationName()));
					RetCodeHandler(retValue);
				}
			}
		}
	}

	/// <summary>
	/// HoldState is updated before the write and whether or not usage 0x0020 is supported or the
	/// write succeeds.
	/// </summary>
	public virtual void SetOutputUsage32(bool state)
	{
		if (!SyncApproved) { throw new StoreException(StringResources.GetString(254472200)); }

		lock (this.LockObject)
		{
			if (this.DeviceInfo == null) { throw new ChannelException(StringResources.GetString(254472129)); }

			HoldState = state;
			if (Usage32Supported)
			{
				System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254472814), GetApplicationName(), state));
				GN_USB_RetCode retValue = DeviceApi.GN_USB_SetButtonOutput(this.DeviceInfo.DeviceID, LedUsagePage, 0x0020, state, true);
				if (retValue != GN_USB_RetCode.OK)
				{
					System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254472781), GetApplicationName(), state));
					RetCodeHandler(retValue);
				}
			}
		}
	}

	/// <summary>
	/// Unlike the setters above, this one does not check SyncApproved, so it writes usage 0x0019
	/// even when this instance has not won control.
	/// </summary>
	public virtual void SetOutputUsage25(bool state)
	{
		lock (this.LockObject)
		{
			if (this.DeviceInfo == null) { throw new ChannelException(StringResources.GetString(254472129)); }

			if (Usage25Supported)
			{
				System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254473122), GetApplicationName(), state));
				GN_USB_RetCode retValue = DeviceApi.GN_USB_SetButtonOutput(this.DeviceInfo.DeviceID, LedUsagePage, 0x0019, state, true);
				if (retValue != GN_USB_RetCode.OK)
				{
					System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254473119), GetApplicationName(), state));
					RetCodeHandler(retValue);
				}
			}
		}
	}

	/// <summary>
	/// Null or empty caller IDs are skipped silently. The write is a vendor-protocol request, so
	/// besides LockObject it also holds DashboardMutex, the same one the constructor and
	/// ConfigureSoftphone hold.
	/// </summary>
	public virtual void SetCallerId(string callerId)
	{
		if (!SyncApproved) { throw new StoreException(StringResources.GetString(254472200)); }

		lock (this.LockObject)
		{
			if (this.DeviceInfo == null) { throw new ChannelException(StringResources.GetString(254472129)); }

			// SendCallerIDSupported is set only by the probe in the constructor, which needs
			// enhanced support.
			if (SendCallerIDSupported && !string.IsNullOrEmpty(callerId))
			{
				try
				{
					try { DashboardMutex.WaitOne(); }
					catch (AbandonedMutexException) { }

					System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254473154), GetApplicationName(), callerId));
					GN_USB_RetCode retValue = DeviceApi.GN_USB_SetCallerId(this.DeviceInfo.DeviceID, callerId);
					if (retValue != GN_USB_RetCode.SUCCESS)
					{
						System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254472994), GetApplicationName(), callerId));
						RetCodeHandler(retValue);
					}
				}
				finally
				{
					DashboardMutex.ReleaseMutex();
				}
			}
		}
	}

	/// <summary>
	/// Writes the busylight under LockObject and DashboardMutex. Failure is judged against SUCCESS
	/// and handed to RetCodeHandler.
	/// </summary>
	public virtual void SetBusylight(bool state)
	{
		if (!SyncApproved) { throw new StoreException(StringResources.GetString(254472200)); }

		lock (this.LockObject)
		{
			if (this.DeviceInfo == null) { throw new ChannelException(StringResources.GetString(254472129)); }

			if (IsBusyLightSupported)
			{
				try
				{
					try { DashboardMutex.WaitOne(); }
					catch (AbandonedMutexException) { }

					System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254472984), GetApplicationName(), state));
					GN_USB_RetCode retValue = DeviceApi.GN_USB_SetBusylightState(this.DeviceInfo.DeviceID, state);
					if (retValue != GN_USB_RetCode.SUCCESS)
					{
						System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254473086), GetApplicationName(), state));
						RetCodeHandler(retValue);
					}
				}
				finally
				{
					DashboardMutex.ReleaseMutex();
				}
			}
		}
	}

	/// <summary>
	/// Writes usage 0x002A on the LED page without a SyncApproved check, the same usage number that
	/// OnInputButtonData passes to OnLineChanged when it arrives as input.
	/// </summary>
	public virtual void SetOutputUsage42(bool state)
	{
		lock (this.LockObject)
		{
			if (this.DeviceInfo == null) { throw new ChannelException(StringResources.GetString(254472129)); }

			if (Usage42Supported)
			{
				System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254473386), GetApplicationName(), state));
				GN_USB_RetCode retValue = DeviceApi.GN_USB_SetButtonOutput(this.DeviceInfo.DeviceID, LedUsagePage, 0x002A, state, true);
				if (retValue != GN_USB_RetCode.OK)
				{
					System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254473356), GetApplicationName(), state));
					RetCodeHandler(retValue);
				}
			}
		}
	}

	/// <summary>
	/// Writes usage 0xFFFB on the fixed page 0xFF40, the usage that set CallControlSupported in the
	/// constructor, and does not check SyncApproved.
	/// </summary>
	public virtual void SetHookSwitch(bool state)
	{
		lock (this.LockObject)
		{
			if (this.DeviceInfo == null) { throw new ChannelException(StringResources.GetString(254472129)); }

			if (CallControlSupported)
			{
				System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254473444), GetApplicationName(), state));
				GN_USB_RetCode retValue = DeviceApi.GN_USB_SetButtonOutput(this.DeviceInfo.DeviceID, 0xFF40, 0xFFFB, state, true);
				if (retValue != GN_USB_RetCode.OK)
				{
					System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254473438), GetApplicationName(), state));
					RetCodeHandler(retValue);
				}
			}
		}
	}
	#endregion

	#region Application shared port initialization
	/// <summary>
	/// Make this application the preferred softphone of the device.
	/// </summary>
	public void ConfigureSoftphone()
	{
		// Without enhanced support this returns before the approval check, so it never throws
		// StoreException in that case.
		if (!EnhancedSupported)
		{
			return;
		}
		if (!SyncApproved)
		{
			throw new StoreException(StringResources.GetString(254472200));
		}

		lock (this.LockObject)
		{
			if (this.DeviceInfo == null) { throw new ChannelException(StringResources.GetString(254472129)); }

			try
			{
				try { DashboardMutex.WaitOne(); }
				catch (AbandonedMutexException) { }

				///Get the telephony mode
				byte preferredSoftphone;
				GN_USB_RetCode retValue = this.DeviceApi.GN_USB_GetPreferredSoftphone(this.DeviceInfo.DeviceID, out preferredSoftphone);
				// The device's preferred softphone is changed only when it could be read and is
				// not already 0x07. The feature write further down runs in either case.
				if ((retValue == GN_USB_RetCode.SUCCESS) && (preferredSoftphone != 0x07))
				{
					bool settingsPermission = false;
					bool endConfigModeRequired = false;
					retValue = this.DeviceApi.GN_USB_GetConfigModePermission(this.DeviceInfo.DeviceID, out settingsPermission);
					// SUCCESS uses the permission the device returned and means config mode must
					// be ended afterwards. NOT_IMPL and AUTHORIZATION_FAILED are treated as
					// permission granted without ending config mode. Any other code leaves the
					// returned permission as it is.
					switch (retValue)
					{
						case GN_USB_RetCode.SUCCESS:
							endConfigModeRequired = true;
							break;
						case GN_USB_RetCode.NOT_IMPL:
						case GN_USB_RetCode.AUTHORIZATION_FAILED:
							settingsPermission = true;
							System.Diagnostics.Trace.WriteLine(StringResources.GetString(254473230) + retValue);
							break;
						default:
							System.Diagnostics.Trace.WriteLine(StringResources.GetString(254473230) + retValue);
							break;
					}
					///Only applications with settings permission can change the preferred softphone
					if (settingsPermission)
					{
						// A failed set is only traced, and config mode is still ended below.
						if (this.DeviceApi.GN_USB_SetPreferredSoftphone(this.DeviceInfo.DeviceID, 0x07) != GN_USB_RetCode.SUCCESS)
						{
							System.Diagnostics.Trace.WriteLine(StringResources.GetString(254473289));
						}

						// EndConfigMode runs only when the permission query succeeded and granted
						// permission; if it succeeded without permission, the else below only
						// traces.
						if (endConfigModeRequired)
						{
							retValue = this.DeviceApi.GN_USB_EndConfigMode(this.DeviceInfo.DeviceID);
							if (retValue != GN_USB_RetCode.SUCCESS) { System.Diagnostics.Trace.WriteLine(StringResources.GetString(254473660) + retValue); }
						}
					} else { System.Diagnostics.Trace.WriteLine(StringResources.GetString(254473708)); }
				}

				// Feature 0xFFFF on page 0xFF30 is set on whenever the device reports it as valid,
				// independent of the preferred-softphone outcome.
				if (this.DeviceApi.GN_USB_CheckValidUsage(this.DeviceInfo.DeviceID, 0xFF30, 0xFFFF, GN_USB_ReportType.FEATURE_REPORT) == GN_USB_RetCode.SUCCESS)
				{
					System.Diagnostics.Trace.WriteLine(StringResources.GetString(254473689));
					retValue = this.DeviceApi.GN_USB_SetButtonFeature(this.DeviceInfo.DeviceID, 0xFF30, 0xFFFF, true);
					if (retValue != GN_USB_RetCode.OK)
					{
						System.Diagnostics.Trace.WriteLine(StringResources.GetString(254473499));
					}
				}
			}
			finally
			{
				DashboardMutex.ReleaseMutex();
			}
		}
	}
	#endregion

	#region Device callbacks
	/// <summary>
	/// Only the first device reported is adopted. Later attach callbacks are traced and ignored
	/// while DeviceInfo is set, and the lock orders this against the constructor and
	/// OnDeviceRemoved.
	/// </summary>
	private void OnDeviceAttached(GN_USB_DeviceInfo deviceInfo)
	{
		System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254473559), deviceInfo.DeviceName, deviceInfo.DeviceID, deviceInfo.MainUsagePage));
		lock (this.LockObject)
		{
			if (this.DeviceInfo == null)
			{
				this.DeviceInfo = deviceInfo;
				DeviceFoundEvent.Set();
			}
		}
	}

	/// <summary>
	/// Ignores removal of any device other than the adopted one. For the adopted device it gives up
	/// sync ownership, disposes the semaphore handle and clears DeviceInfo, so the setters throw
	/// ChannelException from then on.
	/// </summary>
	private void OnDeviceRemoved(ushort deviceID)
	{
		System.Diagnostics.Trace.WriteLine(StringResources.GetString(254473872) + deviceID);
		bool removed = false;
		lock (this.LockObject)
		{
			if (this.DeviceInfo == null)
			{
				return;
			}
			if (this.DeviceInfo.DeviceID == deviceID)
			{
				removed = true;
				try
				{
					if (SharedAccessHandle != null)
					{
						if (SyncApproved)
						{
							// A held count is released before the handle is closed, so another
							// holder can win approval after this device goes away.
							SharedAccessHandle.Release();
							SyncApproved = false;
						}
						SharedAccessHandle.Close();
						SharedAccessHandle.Dispose();
						SharedAccessHandle = null;
					}
					this.DeviceInfo = null;
				}
				catch (Exception) { }
			}
		}
		// DeviceRemoved is raised after the lock is released, so its handlers do not run while
		// LockObject is held.
		if (removed && DeviceRemoved != null)
		{
			DeviceRemoved.Invoke(this, new EventArgs());
		}
	}

	/// <summary>
	/// Routes button input to the base class's handlers by usage page and usage. Page 0x000B and
	/// page 0xFF30 share one table, so input is handled the same whichever page the device uses.
	/// </summary>
	private void OnInputButtonData(ushort deviceID, ushort usagePage, ushort usage, bool value)
	{
		System.Diagnostics.Trace.WriteLine(string.Format(StringResources.GetString(254473978), GetApplicationName(), usagePage, usage, value));
		// DeviceInfo is checked without a lock; input that arrives after removal is dropped here.
		if (this.DeviceInfo == null)
		{
			return;
		}

		lock (this.InputLockObject)
		{
			try
			{
				switch (usagePage)
				{
					case 0x000B:
					case 0xFF30:
						switch (usage)
						{
							case 0x0020:
								// When IsInstance is set, hook and usage 0x0024 input from another
								// device ID is ignored. Usages 0x002A and 0x0097 below always
								// require a matching ID, and the other usages are accepted from
								// any device.
								if (IsInstance && deviceID != this.DeviceInfo.DeviceID) { break; }
								// Hook input carries the HookInputAbsolute flag found by the usage
								// lookup in the constructor.
								OnInputChanged(value, HookInputAbsolute);
								break;
							case 0x0021:
								OnInputChanged(ChangeSource.Flash, value);
								break;
							case 0x0024:
								if (IsInstance && deviceID != this.DeviceInfo.DeviceID) { break; }
								OnInputChanged(ChangeSource.Redial, value);
								break;
							case 0x002A:
								if (deviceID == this.DeviceInfo.DeviceID)
								{
									OnLineChanged(value);
								}
								break;
							case 0x002B:
								OnInputChanged(ChangeSource.SpeakerPhone, value);
								break;
							case 0x002F:
								// Mute input carries MuteInputAbsolute, which is set only when the
								// constructor's usage lookup succeeds.
								OnMuteChanged(value, MuteInputAbsolute);
								break;
							case 0x0050:
								OnInputChanged(ChangeSource.SpeedDial, value);
								break;
							case 0xFFFD:
								OnInputChanged(ChangeSource.VendorFunction, value);
								break;
							case 0x0070:
								OnInputChanged(ChangeSource.VoiceMail, value);
								break;
							case 0x00B0:
								OnInputChanged(ChangeSource.Key0, value);
								break;
							case 0x00B1:
								OnInputChanged(ChangeSource.Key1, value);
								break;
							case 0x00B2:
								OnInputChanged(ChangeSource.Key2, value);
								break;
							case 0x00B3:
								OnInputChanged(ChangeSource.Key3, value);
								break;
							case 0x00B4:
								OnInputChanged(ChangeSource.Key4, value);
								break;
							case 0x00B5:
								OnInputChanged(ChangeSource.Key5, value);
								break;
							case 0x00B6:
								OnInputChanged(ChangeSource.Key6, value);
								break;
							case 0x00B7:
								OnInputChanged(ChangeSource.Key7, value);
								break;
							case 0x00B8:
								OnInputChanged(ChangeSource.Key8, value);
								break;
							case 0x00B9:
								OnInputChanged(ChangeSource.Key9, value);
								break;
							case 0x00BA:
								OnInputChanged(ChangeSource.KeyStar, value);
								break;
							case 0x00BB:
								OnInputChanged(ChangeSource.KeyPound, value);
								break;
							case 0x0097:
								if (deviceID == this.DeviceInfo.DeviceID)
								{
									OnRejectCall(value);
								}
								break;
							case 0xFFFC:
								OnSpecialFunction(value);
								break;
							case 0xFFFB:
								OnCallControl(value);
								break;
						}
						break;
					// On page 0x000C only usage 0x0107 is handled; other usages on that page are
					// ignored.
					case 0x000C:
						if (usage == 0x0107)
						{
							OnInputChanged(ChangeSource.ConsumerButton, value);
						}
						break;
					// These are the ringer usages that the constructor checked and read as feature
					// reports on page 0xFF60.
					case 0xFF60:
						switch (usage)
						{
							case 0x0001:
								OnRingerOnChanged(value);
								break;
							case 0x0002:
								OnRingerOffChanged(value);
								break;
						}
						break;
					case 0x0009:
						switch (usage)
						{
							case 0x0001:
								OnInputChanged(ChangeSource.Button1, value);
								break;
							case 0x0002:
								OnInputChanged(ChangeSource.Button2, value);
								break;
							case 0x0003:
								OnInputChanged(ChangeSource.Button3, value);
								break;
							case 0x0007:
								OnInputChanged(ChangeSource.Button7, value);
								break;
						}
						break;
				}
			}
			catch (Exception ex)
			{
				// Any exception from a handler is traced and swallowed, so it never returns into
				// the library's callback.
				System.Diagnostics.Trace.WriteLine(StringResources.GetString(254473753) + ex.Message);
			}
		}
	}

	/// <summary>
	/// Decodes two fixed frame layouts from raw vendor-protocol input and ignores all other frames.
	/// In both layouts byte 3 equals the frame length.
	/// </summary>
	private void OnProtocolInputData(ushort deviceID, byte[] data)
	{
		lock (this.InputLockObject)
		{
			try
			{
				// Length is tested first, so the index reads cannot run past the array. A frame
				// matching this layout with byte 5 other than 1 or 2 still returns without raising
				// anything.
				if (data.Length == 8 && data[3] == 8 && data[4] == 13 && data[6] == 1 && data[7] == 10)
				{
					if (data[5] == 1)
					{
						OnProtocolStateChanged(true);
					}
					else if (data[5] == 2)
					{
						OnProtocolStateChanged(false);
					}
					return;
				}
				// In a 7-byte frame with bytes 3, 4 and 5 equal to 7, 18 and 8, byte 6 is the
				// setting; any nonzero value counts as true.
				if (data.Length == 7 && data[3] == 7 && data[4] == 18 && data[5] == 8)
				{
					byte setting = data[6];
					OnProtocolSettingChanged(setting != 0);
				}
			}
			catch (Exception ex)
			{
				// Exceptions, including the one from a null data array, are traced and dropped.
				System.Diagnostics.Trace.WriteLine(StringResources.GetString(254473805) + ex.Message);
			}
		}
	}
	#endregion
}
