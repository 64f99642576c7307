/*
 * Runs a command-line check of Bluetooth error recovery on Windows. Main first requires
 * administrator rights, a single running instance, valid flags and a supported OS build, then runs
 * each requested action in a fixed order: probe, query, configure, PLDR test, product reset test.
 * Each action that talks to the driver switches a registry test-mode value on, which restarts the
 * Bluetooth device, sends one DeviceIoControl request, and switches test mode off again. The two
 * tests pass only when the interface-arrival callback signals the shared autoEvent within 50
 * seconds of the request. The static useIbtpldr flag chooses the registry value and the device
 * handle that later steps use; it is set by the OS check and by the query and configure branches.
 */
#pragma warning disable SYSLIB0011
#pragma warning disable CA1416

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Intel.Bluetooth;
using static Intel.Bluetooth.SetupApi;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace iBtERVerify
{
    /// <summary>
    /// All state is static and shared by Main and the helpers, so a flag set by one action stays
    /// set for the actions that run after it in the same process.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Named system mutex used for the single-instance check in Main; every instance must use
        /// the same name for that check to see the others.
        /// </summary>
        const string AppMutexName = "B16DF1DC-E08F-47D3-95F2-875231BE434C";
        /// <summary>
        /// Set from -v in Main; when true, the driver-request helpers also log the last Win32 error
        /// code.
        /// </summary>
        static internal bool verbose = false;
        /// <summary>
        /// When true, test mode uses the ibtusb EnableDebugDeviceInterface value and TestPLDR opens
        /// the debug device interface instead of the first radio. Nothing resets it, so once set it
        /// carries into every later action of the run.
        /// </summary>
        static internal bool useIbtpldr = false;
        /// <summary>
        /// Signalled by btNotifyCallback when an interface arrives. The tests reset it before their
        /// request and wait on it afterwards; being auto-reset, one arrival releases one wait.
        /// </summary>
        static internal AutoResetEvent autoEvent = new AutoResetEvent(false);
        /// <summary>
        /// Kept in a static field so the garbage collector cannot collect the delegate while native
        /// code still holds the pointer passed to CM_Register_Notification.
        /// </summary>
        static private NotifyCallback btCallback = new NotifyCallback(btNotifyCallback);
        /// <summary>
        /// Checks run in this order: admin, mutex, flags, OS build, then actions. The early returns
        /// before the try block never reach the finally, so the mutex is released only after
        /// WaitOne has succeeded. Each action flag is handled on its own, so "-p -t" probes and
        /// then tests in one run.
        /// </summary>
        static void Main(string[] args)
        {
            bool appIsNew = false;
            // The mutex is opened without taking ownership (initiallyOwned is false); ownership
            // comes from the zero-timeout WaitOne further down.
            Mutex appMutex = new Mutex(false, AppMutexName, out appIsNew);
            // Flags accepted by the validation loop. The array length, 7, also caps the argument
            // count, so more than seven tokens shows the usage text.
            string[] validArgs = {"-p", "-q", "-t", "-c", "-v", "-b", "-r"};
            // Create the log header
            Utils.Log("*******************ibterverify Entry****************", false);
            Utils.Log(string.Format("ibterverify Version: " + GetAssemblyFileVersion()), false);
            // The admin check comes before the mutex wait, so a run without admin rights never
            // owns the mutex.
            if (!IsUserAdministrator())
            {
                Console.WriteLine("Need administrator privileges to run the application..", true);
                return;
            }
            // Zero timeout: if another instance owns the mutex, this returns false at once instead
            // of blocking.
            if (!appMutex.WaitOne(0))
            {
                Console.WriteLine("An instance of application is already running...", true);
                return;
            }
            try
            {
                // IsHelpOn is true for -h or for an empty argument list, so running with no flags
                // prints the usage text.
                bool help = IsHelpOn(args);

                if (!help && args.Length > validArgs.Length)
                {
                    Utils.Log("Invalid commandline parameter", true);
                    help = true;
                }
                if (!help)
                {
                    int index = 0;
                    // If -c appears anywhere, the loop stops on its first pass and no token is
                    // checked. This lets the numeric value after -c through, along with any other
                    // token on the same line. Example: "-p -x" stops at "-x" and shows usage,
                    // while "-c 01 -x" passes.
                    for (; index < args.Length; index++)
                    {
                        if (Array.IndexOf(args, "-c") != -1)
                        {
                            break;
                        }
                        if (Array.IndexOf(validArgs, args[index]) == -1)
                        {
                            Utils.Log("Invalid commandline parameter", true);
                            help = true;
                            break;
                        }
                    }
                }
                if (help)
                {
                    Console.WriteLine("Usage: ibterverify -p -c -t -v -b -r");
                    Console.WriteLine("");
                    Console.WriteLine("-v\tEnables verbose logging");
                    Console.WriteLine("-p\tProbes if Error Recovery is supported");
                    Console.WriteLine("-q\tQueries Reset method configured");
                    Console.WriteLine("-c\tConfigure Reset Method for PLDR Error Recovery (supported VSEC/VGPIO/WDISABLE2 - -c 01/02/00");
                    Console.WriteLine("-t\tTests PLDR if functional");
                    Console.WriteLine("-r\tTests Product Reset if functional");
                    Console.WriteLine("-b\tReturns the build version");
                    return;
                }
                // -b prints the version but does not stop the run; any other flags still run after
                // it.
                PrintVersion(args);
                verbose = IsVerboseOn(args);

                string osVersion = null;
                // For builds 18362 to 18799 this call also sets useIbtpldr, before any action
                // runs.
                if (!checkOsVersion(out osVersion))
                {
                    Utils.Log(String.Format("This ({0}) version of Microsoft Windows does not support Bluetooth Error recovery", osVersion), true);
                    return;
                }

                // The action blocks below are independent ifs, so they run in the order p, q, c,
                // t, r whatever order the flags were typed in.
                if (IsProbe(args))
                {
                    if (IsBtAvailable() == false)
                    {
                        Utils.Log("Please ensure Bluetooth is turned on from setting", true);
                        return;
                    }

                    // Bit mask in which each supported recovery type sets the bit at its Utils
                    // position. Product reset support comes from the registry instead and is ORed
                    // in as one more bit.
                    int supportedError = Utils.GetRadioErrorRecoverySupportedTypes();
                    if(IsProductResetSupported())
                    {
                        supportedError |= (1 << Utils.ProductReset);
                    }
                    // Greater than zero means at least one bit is set. With none set the method
                    // returns, so later actions in the same run are skipped and only the finally
                    // runs.
                    if (supportedError > 0)
                    {
                        Utils.Log("Platform supports the following Bluetooth error recovery types:", true);
                        if ((supportedError & (1 << Utils.FunctionLevelDeviceReset)) > 0)
                        {
                            Utils.Log("\tFunction Level Device Reset (FLDR)", true);
                        }
                        if ((supportedError & (1 << Utils.PlatformLevelDeviceReset)) > 0)
                        {
                            Utils.Log("\tPlatform Level Device Reset (PLDR)", true);
                        }
                        if ((supportedError & (1 << Utils.ProductReset)) > 0)
                        {
                            Utils.Log("\tProduct Reset", true);
                        }
                    }
                    else
                    {
                        Utils.Log("Bluetooth error recovery is not supported or enabled on this platform", true);
                        return;
                    }
                }
                if (IsQueryReset(args))
                {
                    if (IsBtAvailable() == false)
                    {
                        Utils.Log("Please ensure Bluetooth is turned on from setting", true);
                        return;
                    }

                    Utils.AdjustTokenPrivileges();
                    Utils.Log("Querying BT Reset Method feature...", true);
                    Utils.Log("Checking and Enabling test mode...");
                    // Forced on so that test mode uses the ibtusb value that opens the debug
                    // interface. It stays set for the -c, -t and -r branches of this run.
                    useIbtpldr = true;
                    // Short-circuit: SetTestModeEnabled runs only when test mode is off, and
                    // turning it on restarts the device. The closing SetTestModeEnabled(false)
                    // still runs even if test mode was already on before the run.
                    if (!IsTestModeEnabled(false) && !SetTestModeEnabled(true, false))
                    {
                        Utils.Log("Enabling test mode Failed", true);
                        return;
                    }

                    // Checked again because enabling test mode restarts the Bluetooth device. If
                    // the device does not come back, test mode is switched off before returning.
                    if(IsBtAvailable() == false)
                    {
                        Utils.Log("Please ensure Bluetooth is turned on from setting", true);
                        SetTestModeEnabled(false, false);
                        return;
                    }

                    Utils.Log("Querying Reset Type...");
                    if (!QueryResetMethod())
                    {
                        Utils.Log("Querying Reset Type failed", true);
                    }
                    else
                    {
                        Utils.Log("Query successful on the Reset method provided", true);
                    }
                    // Switching test mode off restarts the device again, so each query run
                    // restarts it twice when test mode started off.
                    SetTestModeEnabled(false, false);
                }
                // Runs after -q in the same invocation, so "-q -c 01" logs the old method before
                // configuring the new one.
                if (IsConfigureReset(args))
                {
                    if (IsBtAvailable() == false)
                    {
                        Utils.Log("Please ensure Bluetooth is turned on from setting", true);
                        return;
                    }

                    Utils.AdjustTokenPrivileges();
                    Utils.Log("Configuring Bluetooth Reset Method feature...", true);
                    Utils.Log("Checking and Enabling test mode...");
                    useIbtpldr = true;
                    if (!IsTestModeEnabled(false) && !SetTestModeEnabled(true, false))
                    {
                        Utils.Log("Enabling test mode Failed", true);
                        return;
                    }

                    if (IsBtAvailable() == false)
                    {
                        Utils.Log("Please ensure Bluetooth is turned on from setting", true);
                        SetTestModeEnabled(false, false);
                        return;
                    }

                    Utils.Log("Configuring Reset Type...");
                    // The value is the token right after -c. A missing or non-numeric token counts
                    // as a failed configuration. Only 0, 1 and 2 are accepted further on, as listed
                    // in the usage text.
                    int cValueIndex = Array.IndexOf(args, "-c") + 1;
                    int resetMethodValue = 0;
                    // The order of the short-circuit matters: the index check guards
                    // args[cValueIndex], and ConfigResetMethod is called only with a value that
                    // parsed. Example: "-c 02" parses to 2.
                    if (cValueIndex >= args.Length || !int.TryParse(args[cValueIndex], out resetMethodValue) || !ConfigResetMethod(resetMethodValue))
                    {
                        Utils.Log("Configuring Reset Type failed", true);
                    }
                    else
                    {
                        Utils.Log("Configured the Reset method provided", true);
                    }
                    SetTestModeEnabled(false, false);
                }
                if (IsTest(args))
                {
                    if (IsBtAvailable() == false)
                    {
                        Utils.Log("Please ensure Bluetooth is turned on from setting", true);
                        return;
                    }
                    // Only the PLDR bit from GetRadioErrorRecoverySupportedTypes is checked here;
                    // the registry product-reset bit plays no part in -t.
                    if ((Utils.GetRadioErrorRecoverySupportedTypes() & (1 << Utils.PlatformLevelDeviceReset)) == 0x0)
                    {
                        Utils.Log("PLDR is not supported on this platform", true);
                        return;
                    }

                    Utils.AdjustTokenPrivileges();
                    Utils.Log("Testing Bluetooth Error Recovery feature...", true);
                    Utils.Log("Checking and Enabling test mode...");
                    // Unlike -q and -c, this branch does not force useIbtpldr. The registry value
                    // it uses therefore depends on the OS build check or on an earlier -q or -c in
                    // the same run.
                    if (!IsTestModeEnabled(false) && !SetTestModeEnabled(true, false))
                    {
                        Utils.Log("Enabling test mode Failed", true);
                        return;
                    }

                    if (IsBtAvailable() == false)
                    {
                        Utils.Log("Please ensure Bluetooth is turned on from setting", true);
                        SetTestModeEnabled(false, false);
                        return;
                    }

                    Utils.Log("Testing PLDR...");
                    // A failed test is only logged; test mode is still switched off below.
                    if (!TestPLDR())
                    {
                        Utils.Log("PLDR Test failed", true);
                    }

                    SetTestModeEnabled(false, false);
                }
                if(IsProductResetTest(args))
                {
                    if (IsBtAvailable() == false)
                    {
                        Utils.Log("Please ensure Bluetooth is turned on from setting", true);
                        return;
                    }
                    // Reads the registry PLDRSupported bit rather than the Utils bit mask used by
                    // -t.
                    if (!IsProductResetSupported())
                    {
                        Utils.Log("Product Reset is not supported on this platform", true);
                        return;
                    }

                    Utils.AdjustTokenPrivileges();
                    Utils.Log("Testing Bluetooth Error Recovery feature (Product Reset)...", true);
                    Utils.Log("Checking and Enabling test mode...");
                    // Passing true selects the ibtusb value whatever useIbtpldr holds, which
                    // matches TestProductReset's use of the debug device interface.
                    if (!IsTestModeEnabled(true) && !SetTestModeEnabled(true, true))
                    {
                        Utils.Log("Enabling test mode Failed", true);
                        return;
                    }

                    if (IsBtAvailable() == false)
                    {
                        Utils.Log("Please ensure Bluetooth is turned on from setting", true);
                        SetTestModeEnabled(false, true);
                        return;
                    }

                    Utils.Log("Testing Product Reset...");
                    if (!TestProductReset())
                    {
                        Utils.Log("Product Reset Test failed", true);
                    }
                    SetTestModeEnabled(false, true);
                }
            }
            finally
            {
               // Runs on every exit from the try, including the early returns, so "Test Done" is
               // logged even when a test was skipped.
               if(IsTest(args) || IsProductResetTest(args))
                {
                    Utils.Log("Test Done", true);
                }
                // Reached only after WaitOne succeeded, because the earlier returns sit outside
                // the try.
                appMutex.ReleaseMutex();
            }
        }

        internal static string GetAssemblyFileVersion()
        {
            // Reads the file version resource of the running assembly, not its assembly version.
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }
        internal static bool IsUserAdministrator()
        {
            try
            {
#pragma warning disable CA1416
                // Tests the current process token for the built-in Administrators role.
                bool isAdministrator = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent()).IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
#pragma warning restore CA1416 
                return isAdministrator;
            }
            catch
            {
                // Any exception during the check counts as not being an administrator.
                Utils.Log("Admin privilege check failed");
                return false;
            }

        }
        /// <summary>
        /// Only an arrival signals autoEvent, so a test passes only once the interface comes back;
        /// a removal on its own is only logged. Other actions fall through, and the return value is
        /// 0 in every case.
        /// </summary>
        public static uint btNotifyCallback(
           HCMNOTIFICATION notify,
           IntPtr context,
           CM_NOTIFY_ACTION action,
           IntPtr eventData,
           uint EventDataSize)
        {
            Utils.Log("btNotifyCallback");
            switch (action)
            {
                case CM_NOTIFY_ACTION.CM_NOTIFY_ACTION_DEVICEINTERFACEARRIVAL:
                    Utils.Log("CM_NOTIFY_ACTION_DEVICEINTERFACEARRIVAL");
                    Utils.Log("BT Driver Reloaded");
                    autoEvent.Set();
                    break;
                case CM_NOTIFY_ACTION.CM_NOTIFY_ACTION_DEVICEINTERFACEREMOVAL:
                    Utils.Log("CM_NOTIFY_ACTION_DEVICEINTERFACEREMOVAL");
                    Utils.Log("BT Driver unloaded");
                    Utils.Log("Waiting for BT Driver Reload...");
                    break;
            }
            return 0;
        }
        /// <summary>
        /// This registers for interface arrival and removal events of the given interface class
        /// GUID. The notification handle is local; the callback is held in a static field. The
        /// registration result is only logged, so a failed registration shows up later as a wait
        /// timeout.
        /// </summary>
        internal static void RegisterBTNotification()
        {
            CM_NOTIFY_FILTER filter = new CM_NOTIFY_FILTER();
            HCMNOTIFICATION hNotification = new HCMNOTIFICATION();
            uint ret = 0;
            Utils.Log("Registering device notification");
            // cbSize must hold the marshalled size of the structure for the filter to be read
            // correctly.
            filter.cbSize = (uint)Marshal.SizeOf(filter);
            filter.FilterType = CM_NOTIFY_FILTER_TYPE.CM_NOTIFY_FILTER_TYPE_DEVICEINTERFACE;
            // Only interfaces of this class trigger btNotifyCallback.
            filter.vals.ClassGuid = new Guid("{0850302A-B344-4fda-9BE9-90576B8D46F0}");
            // The context is IntPtr.Zero, so the callback gets no per-registration data and
            // reports through the static autoEvent instead.
            ret = CM_Register_Notification(ref filter, IntPtr.Zero, btCallback, out hNotification);
            if (ret == 0)
            {
                Utils.Log("Register device notification successfully done");
            }
            else
            {
                Utils.Log(string.Format("Register device notification failed with error {0}", ret));
            }
        }

        /// <summary>
        /// Sends the reset request with input value 1. Returns true only when the last error after
        /// the request is 0 or 997 and an interface arrival follows within 50 seconds. Any failure
        /// to open the device or allocate the buffer returns false before a request is sent.
        /// </summary>
        internal static bool TestPLDR()
        {
            bool retval = false;
            SafeFileHandle radio = null;
            uint ioctlcode = 0;
            int err = 0;
            string deviceIfcPath = null;
            // Registered before the request so an arrival that follows the reset cannot be missed.
            RegisterBTNotification();
            // With useIbtpldr, the path comes from Utils.GetDbgdeviceIfcPath and one IOCTL code is
            // used; otherwise the first radio found by the Bluetooth API is used with a different
            // code.
            if (useIbtpldr)
            {
                if (!Utils.GetDbgdeviceIfcPath(ref deviceIfcPath))
                {
                    return false;
                }
                radio = Win32.CreateFile(deviceIfcPath, 0xC0000000,
                0x3, IntPtr.Zero, 0x3, 0x0, IntPtr.Zero);
                if (radio == null)
                {
                    return false;
                }
                ioctlcode = 0x223940;
            }
            else
            {
                // The using disposes the find handle returned by BluetoothFindFirstRadio; the
                // radio handle from the out parameter stays open for the request below.
                using (Win32.BluetoothFindFirstRadio(new Win32.BluetoothFindRadioParams(), out radio))
                {
                    ioctlcode = 0x41114C;
                }
            }
            // Both branches end here, so this check catches a failed CreateFile as well as a
            // search that found no radio.
            if (radio.IsInvalid)
            {
                Utils.Log("Open device failed");
                err = Marshal.GetLastWin32Error();
                if (verbose && err != 0)
                {
                    Utils.Log(String.Format("Last error {0}", err));
                }
                return false;
            }

            // Four-byte input buffer. The value 1 written next is what sets this request apart
            // from TestProductReset, which sends 2 with the same debug IOCTL code.
            IntPtr pBuffer = Marshal.AllocHGlobal(sizeof(int));
            if (pBuffer == IntPtr.Zero)
            {
                Utils.Log("AllocHGlobal failed");
                radio.Dispose();
                return false;
            }
            Marshal.WriteInt32(pBuffer, 0x1);
            // Cleared before the request so a signal left over from earlier cannot make the wait
            // pass at once.
            autoEvent.Reset();
            UInt32 len = 0;
            // An overlapped structure with its own event is passed, but nothing waits on that
            // event; the result is judged only by the last error.
            NativeOverlapped overlapped = new NativeOverlapped();
            ManualResetEvent hEvent = new ManualResetEvent(false);
            overlapped.EventHandle = hEvent.SafeWaitHandle.DangerousGetHandle();
            Win32.DeviceIoControl(radio, ioctlcode, pBuffer, (uint)sizeof(int), IntPtr.Zero, 0, ref len, ref overlapped);
            Marshal.FreeHGlobal(pBuffer);
            // The return value of DeviceIoControl is not read, so this error code alone decides
            // whether the request was accepted.
            err = Marshal.GetLastWin32Error();
            radio.Dispose();
            // Codes 0 and 997 both count as accepted; any other code skips the wait and returns
            // false.
            if (err == 0 || err == 997)
            {
                Utils.Log("Error Recovery feature (PLDR) is functional");
                Utils.Log("Waiting for BT Driver Unload...");
                // 50000 ms: the interface has to come back within 50 seconds of the request for
                // the test to pass.
                if (autoEvent.WaitOne(50000))
                {
                    Utils.Log("PLDR Test completed successfully", true);
                    retval = true;
                }
                else
                {
                    Utils.Log("PLDR Test Timedout out waiting for BT events");
                }
            }
            // In verbose mode 997 is logged here as well, even when the test passed.
            if (verbose && err != 0)
            {
                Utils.Log(String.Format("Test failed - Last error {0}", err));
            }
            return retval;
        }
        /// <summary>
        /// Same steps as the useIbtpldr branch of TestPLDR, except that it always uses the debug
        /// device interface and sends 2 instead of 1. Main enables test mode with ProductReset true
        /// before calling it.
        /// </summary>
        internal static bool TestProductReset()
        {
            bool retval = false;
            SafeFileHandle radio = null;
            uint ioctlcode = 0;
            int err = 0;
            string deviceIfcPath = null;
            RegisterBTNotification();
            if (!Utils.GetDbgdeviceIfcPath(ref deviceIfcPath))
            {
                return false;
            }
            radio = Win32.CreateFile(deviceIfcPath, 0xC0000000,
            0x3, IntPtr.Zero, 0x3, 0x0, IntPtr.Zero);
            if (radio == null)
            {
                return false;
            }
            ioctlcode = 0x223940;
            if (radio.IsInvalid)
            {
                Utils.Log("Open device failed");
                err = Marshal.GetLastWin32Error();
                if (verbose && err != 0)
                {
                    Utils.Log(String.Format("Last error {0}", err));
                }
                return false;
            }

            IntPtr pBuffer = Marshal.AllocHGlobal(sizeof(int));
            if (pBuffer == IntPtr.Zero)
            {
                Utils.Log("AllocHGlobal failed");
                radio.Dispose();
                return false;
            }
            // 2 selects product reset under the shared IOCTL code; TestPLDR sends 1.
            Marshal.WriteInt32(pBuffer, 0x2);
            autoEvent.Reset();
            UInt32 len = 0;
            NativeOverlapped overlapped = new NativeOverlapped();
            ManualResetEvent hEvent = new ManualResetEvent(false);
            overlapped.EventHandle = hEvent.SafeWaitHandle.DangerousGetHandle();
            Win32.DeviceIoControl(radio, ioctlcode, pBuffer, (uint)sizeof(int), IntPtr.Zero, 0, ref len, ref overlapped);
            Marshal.FreeHGlobal(pBuffer);
            err = Marshal.GetLastWin32Error();
            radio.Dispose();
            if (err == 0 || err == 997)
            {
                Utils.Log("Error Recovery feature (ProductReset) is functional");
                Utils.Log("Waiting for BT Driver Unload...");
                // Same 50-second arrival wait as TestPLDR; false on timeout.
                if (autoEvent.WaitOne(50000))
                {
                    Utils.Log("Product Reset Test completed successfully", true);
                    retval = true;
                }
                else
                {
                    Utils.Log("Product Reset Timedout out waiting for BT events");
                }
            }
            if (verbose && err != 0)
            {
                Utils.Log(String.Format("Test failed - Last error {0}", err));
            }
            return retval;
        }
        /// <summary>
        /// Asks the debug interface for the configured reset method and logs its name. The request
        /// has no input; it has an 8-byte output read back as an Int64.
        /// </summary>
        internal static bool QueryResetMethod()
        {
            bool retval = false;
            SafeFileHandle radio = null;
            uint ioctlcode = 0;
            Int32 err = 0;
            Int64 value = 0;
            string deviceIfcPath = null;
            // The numbers match those ConfigResetMethod accepts and the usage text lists: 0
            // wdisable2, 1 vsec, 2 vgpio.
            Dictionary<long, string> resetMethodCfg = new Dictionary<Int64, string>
            {
                {0, "wdisable2"},
                {1, "vsec"},
                {2, "vgpio"}
            };
            RegisterBTNotification();
            if (!Utils.GetDbgdeviceIfcPath(ref deviceIfcPath))
            {
                return false;
            }
            radio = Win32.CreateFile(deviceIfcPath, 0xC0000000,
            0x3, IntPtr.Zero, 0x3, 0x0, IntPtr.Zero);
            if (radio == null)
            {
                return false;
            }
            ioctlcode = 0x223950;
            if (radio.IsInvalid)
            {
                Utils.Log("Open device failed");
                err = Marshal.GetLastWin32Error();
                if (verbose && err != 0)
                {
                    Utils.Log(String.Format("Last error {0}", err));
                }
                return false;
            }

            IntPtr pBuffer = Marshal.AllocHGlobal(sizeof(int));
            if (pBuffer == IntPtr.Zero)
            {
                Utils.Log("AllocHGlobal failed");
                radio.Dispose();
                return false;
            }
            UInt32 len = 0;
            NativeOverlapped overlapped = new NativeOverlapped();
            ManualResetEvent hEvent = new ManualResetEvent(false);
            overlapped.EventHandle = hEvent.SafeWaitHandle.DangerousGetHandle();
            IntPtr pBuf = Marshal.AllocHGlobal(8);
            if (pBuf == IntPtr.Zero)
            {
                Utils.Log("AllocHGlobal failed");
                radio.Dispose();
                return false;
            }
            // Zeroed first, so if nothing is written back the read below yields 0.
            Marshal.WriteInt64(pBuf, value);
            Win32.DeviceIoControl(radio, ioctlcode, IntPtr.Zero, 0x0, pBuf, 0x8, ref len, ref overlapped);
            // Read before the error check, so value is filled in every case but only used when the
            // error is 0 or 997.
            value = Marshal.ReadInt64(pBuf);
            Marshal.FreeHGlobal(pBuf);
            err = Marshal.GetLastWin32Error();
            radio.Dispose();
            if (err == 0 || err == 997)
            {
                Utils.Log("Querying the reset Method configured");
                Utils.Log("Reset Method Configured is: " + resetMethodCfg[value], true);
                retval = true;
            }
            if (verbose && err != 0)
            {
                Utils.Log(String.Format("Test failed - Last error {0}", err));
            }
            return retval;
        }
        /// <summary>
        /// Sends the reset method to the debug interface as a four-byte input. Only 0, 1 and 2 are
        /// sent; any other value is rejected after the device is opened and before any request.
        /// </summary>
        internal static bool ConfigResetMethod(int resetMethod)
        {
            bool retval = false;
            SafeFileHandle radio = null;
            uint ioctlcode = 0;
            int err = 0;
            string deviceIfcPath = null;
            RegisterBTNotification();
            if (!Utils.GetDbgdeviceIfcPath(ref deviceIfcPath))
            {
                return false;
            }
            radio = Win32.CreateFile(deviceIfcPath, 0xC0000000,
            0x3, IntPtr.Zero, 0x3, 0x0, IntPtr.Zero);
            if (radio == null)
            {
                return false;
            }
            ioctlcode = 0x22394C;
            if (radio.IsInvalid)
            {
                Utils.Log("Open device failed");
                err = Marshal.GetLastWin32Error();
                if (verbose && err != 0)
                {
                    Utils.Log(String.Format("Last error {0}", err));
                }
                return false;
            }

            IntPtr pBuffer = Marshal.AllocHGlobal(sizeof(int));
            if (pBuffer == IntPtr.Zero)
            {
                Utils.Log("AllocHGlobal failed");
                radio.Dispose();
                return false;
            }
            // Example: "-c 03" parses to 3 and is rejected here, while "-c 02" passes and 2 is
            // written to the buffer.
            if (resetMethod != 0 && resetMethod != 1 && resetMethod != 2)
            {
                Utils.Log("Wrong reset method sent from user", true);
                retval = false;
                return retval;
            }
            Marshal.WriteInt32(pBuffer, resetMethod);
            UInt32 len = 0;
            NativeOverlapped overlapped = new NativeOverlapped();
            ManualResetEvent hEvent = new ManualResetEvent(false);
            overlapped.EventHandle = hEvent.SafeWaitHandle.DangerousGetHandle();
            Win32.DeviceIoControl(radio, ioctlcode, pBuffer, (uint)sizeof(int), IntPtr.Zero, 0x0, ref len, ref overlapped);
            Marshal.FreeHGlobal(pBuffer);
            err = Marshal.GetLastWin32Error();
            radio.Dispose();
            // Same acceptance rule as the tests, 0 or 997, but there is no arrival wait after a
            // configure.
            if (err == 0 || err == 997)
            {
                Utils.Log("Configured reset method as given input successfully", true);
                retval = true;
            }
            if (verbose && err != 0)
            {
                Utils.Log(String.Format("Test failed - Last error {0}", err));
            }
            return retval;
        }

        /// <summary>
        /// Scans every WMI Win32_PnPEntity and returns true at the first whose Name contains
        /// "Bluetooth(R)" and whose Status is exactly "OK". Example: a matching device whose Status
        /// is anything other than "OK" does not count, and the scan goes on.
        /// </summary>
        internal static bool IsBtAvailable()
        {
            bool btAvailable = false;
            ManagementObjectSearcher mos = new ManagementObjectSearcher("Select Name, Status from Win32_PnPEntity");
            if (mos != null)
            {
                foreach (ManagementObject mo in mos.Get())
                {
                    if (mo != null)
                    {
                        object name = mo.GetPropertyValue("Name");
                        if (name != null)
                        {
                            string btModuleName = name.ToString() ?? String.Empty;
                            object status = mo.GetPropertyValue("Status");
                            if (status != null)
                            {
                                string btStatus = status.ToString() ?? string.Empty;
                                // The match is a case-sensitive substring test on the name and an
                                // exact test on the status.
                                if (btModuleName != null && btModuleName.Contains("Bluetooth(R)") && btStatus == "OK")
                                {
                                    btAvailable = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return btAvailable;
        }

        /// <summary>
        /// Called by SetTestModeEnabled after each registry change. The fixed sleep does not
        /// confirm the device is back, which is why Main checks IsBtAvailable again after enabling
        /// test mode.
        /// </summary>
        internal static void RestartBluetoothDevice()
        {
            Utils.Log("Restarting Bluetooth device...");
            Utils.RestartDevice();
            // Sleep to wait for device to restart
            Thread.Sleep(4000);
            Utils.Log("Done");
        }

        /// <summary>
        /// Accepts only major version 10 with build 18362 or higher. Example: build 18363 returns
        /// true and sets useIbtpldr; 19041 returns true and leaves the flag unchanged; 17763
        /// returns false. If the RtlGetVersion wrapper returns true, the check fails with osVersion
        /// still null.
        /// </summary>
        internal static bool checkOsVersion(out string osVersion)
        {
            osVersion = null;
            Utils.Log("Checking OS Version...");
            Win32.OSVERSIONINFOEX osVersionInfo = new Win32.OSVERSIONINFOEX();
            osVersionInfo.OSVersionInfoSize = Marshal.SizeOf(typeof(Win32.OSVERSIONINFOEX));
            if (Win32.RtlGetVersion(ref osVersionInfo))
            {
                return (false);
            }
            // Example: major 10 with build 19045 gives "Win-10 Build-19045", which Main logs if
            // the check fails.
            osVersion = "Win-" + osVersionInfo.MajorVersion.ToString() + " Build-" + osVersionInfo.BuildNumber.ToString();
            Utils.Log(String.Format("OS: {0}", osVersion));
            // Any major version other than 10 falls through to false.
            if (osVersionInfo.MajorVersion == 10)
            {
                if (osVersionInfo.BuildNumber < 18362)
                {
                    return false;
                }
                else if (osVersionInfo.BuildNumber < 18800)
                {
                    Utils.Log("OS build is 19H1");
                    useIbtpldr = true;
                }
                else
                {
                    Utils.Log("OS build is 20H1 or above");
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Each flag helper matches whole tokens exactly, so "-P" or "-p1" does not count as the
        /// flag.
        /// </summary>
        internal static bool IsProbe(string[] args)
        {
            if (Array.Exists(args, element => element == "-p"))
            {
                return true;
            }
            return false;
        }
        internal static bool IsTest(string[] args)
        {
            if (Array.Exists(args, element => element == "-t"))
            {
                return true;
            }
            return false;
        }
        internal static bool IsConfigureReset(string[] args)
        {
            if (Array.Exists(args, element => element == "-c"))
            {
                return true;
            }
            return false;
        }
        internal static bool IsQueryReset(string[] args)
        {
            if (Array.Exists(args, element => element == "-q"))
            {
                return true;
            }
            return false;
        }
        internal static bool IsProductResetTest(string[] args)
        {
            if (Array.Exists(args, element => element == "-r"))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// -h is not in validArgs, but it is caught here before the validation loop runs.
        /// </summary>
        internal static bool IsHelpOn(string[] args)
        {
            if (Array.IndexOf(args, "-h") != -1)
            {
                return true;
            }
            if (args.Length == 0)
            {
                return true;
            }
            return false;
        }
        internal static bool IsVerboseOn(string[] args)
        {
            if (Array.IndexOf(args, "-v") != -1)
            {
                return true;
            }
            return false;
        }
        internal static void PrintVersion(string[] args)
        {
            // Logs the version when -b is present; the header already logged it once at startup.
            if (Array.IndexOf(args, "-b") != -1)
            {
                Utils.Log(string.Format("ibterverify Version: " + GetAssemblyFileVersion()), true);
            }
        }
        /// <summary>
        /// Reads the test-mode DWORD: ibtusb EnableDebugDeviceInterface when useIbtpldr or
        /// ProductReset is set, otherwise BTHPORT TestEnabled. A missing key or value reads as off.
        /// A value that is not a DWORD throws on the cast and also reads as off. Example: 1 gives
        /// true, 0 gives false.
        /// </summary>
        internal static bool IsTestModeEnabled(bool ProductReset)
        {
            bool bTestMode = false;
            RegistryKey parameterKey = null;
            String TestControlParameter = null;
            Utils.Log("Checking if TestMode is enabled");
            try
            {
#pragma warning disable CA1416
                // Non-short-circuit | on two plain bool values, which gives the same result as ||.
                if (useIbtpldr|ProductReset)
                {
                    parameterKey = Registry.LocalMachine.OpenSubKey("System\\" + "\\CurrentControlSet" + "\\Services" + "\\ibtusb" + "\\Parameters");
#pragma warning restore CA1416
                    TestControlParameter = "EnableDebugDeviceInterface";
                }
                else
                {
                    parameterKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("System\\" + "\\CurrentControlSet" + "\\Services" + "\\BTHPORT" + "\\Parameters");
                    TestControlParameter = "TestEnabled";
                }
                if (parameterKey != null)
                {
                    if (parameterKey.GetValueNames().Contains(TestControlParameter))
                    {
                        // Cast through Int32 because a DWORD value comes back as int. A negative
                        // value becomes a large ulong but is still nonzero, so it reads as true.
                        ulong value = (ulong)(Int32)parameterKey.GetValue(TestControlParameter);
                        Utils.Log(String.Format("KeyValue: {0}", value));
                        bTestMode = Convert.ToBoolean(value);
                    }
                    parameterKey.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception caught:" + ex);
                Utils.Log("Registry access failed");
                return false;
            }
            return bTestMode;
        }
        /// <summary>
        /// Reads ibtusb PLDRSupported and tests bit 0x02. Example: 3 gives 3 &amp; 2 = 2, so it is
        /// supported; 1 gives 0, so it is not. A missing key or value, or an exception, gives
        /// false.
        /// </summary>
        internal static bool IsProductResetSupported()
        {
            ulong value = 0;
            RegistryKey parameterKey = null;
            String PLDRSupported = null;
            bool productResetSupported = false;
            Utils.Log("Checking if Product reset is supported");
            try
            {
#pragma warning disable CA1416
                parameterKey = Registry.LocalMachine.OpenSubKey("System\\" + "\\CurrentControlSet" + "\\Services" + "\\ibtusb" + "\\Parameters");
#pragma warning restore CA1416
                PLDRSupported = "PLDRSupported";
                if (parameterKey != null)
                {
                    if (parameterKey.GetValueNames().Contains(PLDRSupported))
                    {
                        value = (ulong)(Int32)parameterKey.GetValue(PLDRSupported);
                        Utils.Log(String.Format("KeyValue: {0}", value));
                        if (Convert.ToBoolean(value & 0x02))
                        {
                            Utils.Log("Product reset supported");
                            productResetSupported = true;
                        }
                        else
                        {
                            Utils.Log("Product reset is not supported");
                        }
                    }
                    parameterKey.Close();
                }
            }
            catch (Exception ex)
            {
                Utils.Log("Exception caught:" + ex, true);
                Utils.Log("Registry access failed");
                return false;
            }
            return productResetSupported;
        }
        /// <summary>
        /// Writes or removes the test-mode value, chosen the same way as in IsTestModeEnabled, then
        /// restarts the device. Returns true only when the key opened writable and no exception
        /// occurred; the restart's own outcome is not checked.
        /// </summary>
        internal static bool SetTestModeEnabled(bool value, bool ProductReset)
        {
            RegistryKey parameterKey = null;
            String TestControlParameter = null;
            String key = null;
            try
            {
#pragma warning disable CS8604
                if (useIbtpldr|ProductReset)
                {
                    key = "SYSTEM\\CurrentControlSet\\Services\\ibtusb\\Parameters";
#pragma warning disable CA1416
                    parameterKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key, true);
#pragma warning restore CA1416
                    TestControlParameter = "EnableDebugDeviceInterface";
                }
                else
                {
                    key = "SYSTEM\\CurrentControlSet\\Services\\BTHPORT\\Parameters";
#pragma warning disable CA1416
                    parameterKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key, true);
#pragma warning restore CA1416
                    TestControlParameter = "TestEnabled";
                }
                // A missing key returns false before any write or restart.
                if (parameterKey == null)
                {
                    return false;
                }
                if (value)
                {
#pragma warning disable CA1416
                    // SetValue with an int stores a DWORD, which is the type IsTestModeEnabled
                    // casts to.
                    parameterKey.SetValue(TestControlParameter, 0x1);
#pragma warning restore CA1416 
                    Utils.Log("Test mode has been enabled");
                }
                else
                {
                    // Writes 0 and then deletes the value, so afterwards it is absent, which
                    // IsTestModeEnabled reads as off.
                    parameterKey.SetValue(TestControlParameter, 0x0);
                    parameterKey.DeleteValue(TestControlParameter);
                    Utils.Log("Test mode has been disabled");
                }
#pragma warning restore CS8604
                parameterKey.Close();
                // The restart follows both enabling and disabling, so every successful call costs
                // a device restart plus the 4-second sleep.
                RestartBluetoothDevice();
            }
            catch (Exception ex)
            {
                Utils.Log("Exception caught:" + ex, true);
                Utils.Log("Registry access failed");
                return false;
            }
            return true;
        }
    }
}
