using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using Omron.Alranor.Modules.Device;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.Serial.Properties;

namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// USB interface driver events are sent to this class.
    /// Use with the USB agent with the function of providing USB interface driver events.
    /// USB interface driver event is the connection etc. of the USB interface drivers. 
    /// The appropriate event is sent based on device information to the USB agent.
    /// </summary>
    public class DeviceChangeNotifier
    {
        private Thread thread;
        private bool threading;
        /// <summary>event notify object of Device Connection.</summary>
        private EventWaitHandle notifyDevEnable;
        /// <summary>event notify object of Device Disconnection.</summary>
        private EventWaitHandle notifyDevDisable;
        /// <summary>
        /// Receives every device change message this class produces.
        /// </summary>
        private readonly AgentManager manager;
        /// <summary>
        /// Device key to connected flag from the last snapshot; each new snapshot is compared with
        /// it.
        /// </summary>
        private Dictionary<string, bool> old = new Dictionary<string, bool>();
        private Dictionary<string, bool> current = new Dictionary<string, bool>();

        // uninstall device list. It is possible to reconnect after aspect rotation.
        private readonly List<string> listUninstall = new List<string>();
        private readonly object syncRoot = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceChangeNotifier"/> class.
        /// </summary>
        /// <param name="manager">AgentManager</param>
        public DeviceChangeNotifier(AgentManager manager)
        {
            this.manager = manager;
        }

        public void Start()
        {
            try
            {
                Logger.DeviceNotifyTrace.Trace("DeviceChangeNotifier Starting.");
                // Named global events, so another process can signal device changes to this one;
                // both are manual reset and must be reset after each wake.
                notifyDevEnable = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\OCUsbAc_DeviceEnable");
                notifyDevDisable = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\OCUsbAc_DeviceDisable");
                notifyDevEnable.Reset();
                notifyDevDisable.Reset();

                threading = true;
                thread = new Thread(Execute);
                thread.IsBackground = true;
                thread.Start();
                Logger.DeviceNotifyTrace.Trace("DeviceChangeNotifier Started.");
            }
            catch (Exception e)
            {
                //logging 
                throw new SerialException(
                    (uint)ModuleErrorLevelType.ERRLEV_LOG,
                    (uint)SerialErrorCode.SID2_0401_FEINT_DEVICE_CHANGE_NOTIFIER_START,
                    Resources.IDS_E_DeviceChangeNotifierStart,
                    e);
            }
        }

        public void Stop()
        {
            Logger.DeviceNotifyTrace.Trace("DeviceChangeNotifier Stoping.");
            // End the thread.
            try
            {
                // The flag is cleared before the event is set, so the woken thread sees it and
                // returns instead of handling a change.
                threading = false;
                notifyDevEnable.Set();

                if (thread != null)
                {
                    // The handles are closed only after the thread has ended, so it never waits on
                    // a closed handle.
                    thread.Join();
                    thread = null;

                    notifyDevEnable.Close();
                    notifyDevDisable.Close();
                }
            }
            catch (Exception e)
            {
                // logging
                throw new SerialException(
                    (uint)ModuleErrorLevelType.ERRLEV_LOG,
                    (uint)SerialErrorCode.SID2_0401_FEINT_DEVICE_CHANGE_NOTIFIER_STOP,
                    Resources.IDS_E_DeviceChangeNotifierStop,
                    e);
            }
            Logger.DeviceNotifyTrace.Trace("DeviceChangeNotifier Stoped.");
        }

        /// <param name="settings">ServiceSettings</param>
        public void Initialize(ServiceSettings settings)
        {
            Logger.DeviceNotifyTrace.Trace("DeviceChangeNotifier Initializing.");
            listUninstall.Clear();
            try
            {
                // Takes the starting snapshot that PreInstall reports and that the first change is
                // compared against.
                old = SerialDeviceManager.GetDeviceStatusWithRepair();
                ConnectionManager.Initialize(settings, old);
            }
            catch (DeviceException e)
            {
                // Exception for USB cable whose driver has not been installed is not needed.
                //logging 
                throw new SerialException(
                    (uint)ModuleErrorLevelType.ERRLEV_INFO,
                    (uint)e.ErrorCode,
                    Resources.IDS_E_DeviceAccessError,
                    e);
            }
            catch (Exception e)
            {
                //logging 
                throw new SerialException(
                    (uint)ModuleErrorLevelType.ERRLEV_LOG,
                    (uint)SerialErrorCode.SID2_0401_FEINT_DEVICE_CHANGE_NOTIFIER_INITIALIZE,
                    Resources.IDS_E_DeviceChangeNotifierInitialize,
                    e);
            }
            Logger.DeviceNotifyTrace.Trace("DeviceChangeNotifier Initialized.");
        }

        public void Resume()
        {
            // Takes a new snapshot and reports every device again, as at startup.
            lock (syncRoot)
            {
                old = SerialDeviceManager.GetDeviceStatusWithRepair();
                PreInstall();
            }
        }

        public void Suspend()
        {
        }

        private void Execute()
        {
            // When the USB removing it is determinated as Disabled earlier from the event Removing
            // In the case of fast plug in, when Timing of Added and Removing are really close, there aren't now.
            // It's done like this while it is no operation for a while as a temporary measure ideally. 

            var waitHandles = new WaitHandle[] { notifyDevEnable, notifyDevDisable };
            // Announces the devices already present before waiting, so agents learn of them
            // without a change event.
            lock (syncRoot)
            {
                PreInstall();
            }

            Logger.DeviceNotifyTrace.TraceInformation("Wait USB connect/disconnect Event.");
            while (threading)
            {
                // Either event means something changed; the state is read again, so which event
                // fired is not used.
                int state = WaitHandle.WaitAny(waitHandles);
                // Both are reset before the state is read, so a signal arriving during processing
                // triggers another pass.
                notifyDevEnable.Reset();
                notifyDevDisable.Reset();

                if (!threading)
                {
                    // When threading is false(when stopping the service), the thread should be ended.
                    return;
                }

                Logger.DeviceNotifyTrace.TraceInformation(ServiceResources.IDS_Event_DeviceChangeNotifier_DeviceChange);
                lock (syncRoot)
                {
                // On a device read error this returns old itself, so the comparison finds no
                // change.
                current = GetDeviceStatus();
                try
                {
                    // When there is a new one, and there wasn't uninstall, it performs connection processing.
                    // In the case of fast plug in, when an event is received after uninstall processing, timing is changed because of the receiving event latency
                    foreach (var info in current.Where(info => !old.ContainsKey(info.Key)))
                    {
                        // New device keys. A key seen uninstalled earlier gets only Connected, not
                        // a second Installed.
                        if (info.Value)
                        {
                            ConnectionManager.Increment(info.Key);
                        }
                        if (listUninstall.Contains(info.Key))
                        {
                            Logger.DeviceNotifyTrace.TraceInformation("Reinstalled : " + info.Key);
                            // Don't send the event of installed USB SerialAgent with the USB cable plug aspect rotation.
                            listUninstall.Remove(info.Key);
                        }
                        else
                        {
                            Logger.DeviceNotifyTrace.TraceInformation("Installed : " + info.Key);
                            // send the event of new installed SerialAgent.
                            manager.PostMessage(new UsbDeviceChangeMessage(UsbEventType.DeviceInstalled, info.Key));
                        }
                        if (info.Value)
                        {
                            manager.PostMessage(new UsbDeviceChangeMessage(UsbEventType.DeviceConnected, info.Key));
                        }
                    }

                    // When it's uninstalled, it's uninstalled except when it reconnects after plug aspect rotation. The uninstall event is sent in this case.
                    foreach (var info in old.Where(info => !current.ContainsKey(info.Key)))
                    {
                        Logger.DeviceNotifyTrace.TraceInformation("Uninstalled : " + info.Key);
                        listUninstall.Add(info.Key);
                        manager.PostMessage(new UsbDeviceChangeMessage(UsbEventType.DeviceUninstalled, info.Key));
                        ConnectionManager.Decrement(info.Key);
                    }

                    // Connection/disconnection processing is performed
                    foreach (var info in current.Where(info => old.ContainsKey(info.Key) && !listUninstall.Contains(info.Key))
                        .Where(info => old[info.Key] != info.Value))
                    {
                        if (info.Value)
                        {
                            Logger.DeviceNotifyTrace.TraceInformation("Connected : " + info.Key);
                            ConnectionManager.Increment(info.Key);
                            manager.PostMessage(new UsbDeviceChangeMessage(UsbEventType.DeviceConnected, info.Key));
                        }
                        else
                        {
                            Logger.DeviceNotifyTrace.TraceInformation("Disconnected : " + info.Key);
                            manager.PostMessage(new UsbDeviceChangeMessage(UsbEventType.DeviceDisconnected, info.Key));
                            ConnectionManager.Decrement(info.Key);
                        }
                    }
                    // When GetDeviceStatus fell back to old, the two are one object, and clearing
                    // it would also empty current.
                    if (!ReferenceEquals(old, current))
                    {
                        old.Clear();
                    }
                    old = current;
                }
                catch (Exception e)
                {
                    //logging 
                    new SerialException(
                        (uint)ModuleErrorLevelType.ERRLEV_LOG,
                        (uint)SerialErrorCode.SID2_0401_FEINT_DEVICE_CHANGE_NOTIFIER_RUNTIME_ERROR,
                        Resources.IDS_E_DeviceChangeNotifierRunning,
                        e);
                }
                }
            }
        }

        /// <summary>
        /// Posts Installed for every key in old, plus Connected and an Increment for each connected
        /// one.
        /// </summary>
        private void PreInstall()
        {
            try
            {
                Logger.DeviceNotifyTrace.TraceInformation("Check USB connection status starting.");
                foreach (var info in old)
                {
                    Logger.DeviceNotifyTrace.TraceInformation("Installed : " + info.Key);
                    manager.PostMessage(new UsbDeviceChangeMessage(UsbEventType.DeviceInstalled, info.Key));

                    if (info.Value)
                    {
                        Logger.DeviceNotifyTrace.TraceInformation("Connected : " + info.Key);
                        ConnectionManager.Increment(info.Key);
                        manager.PostMessage(new UsbDeviceChangeMessage(UsbEventType.DeviceConnected, info.Key));
                    }
                }
                Logger.DeviceNotifyTrace.TraceInformation("Check USB connection status end.");
            }
            catch (Exception e)
            {
                //logging 
                new SerialException(
                    (uint)ModuleErrorLevelType.ERRLEV_LOG,
                    (uint)SerialErrorCode.SID2_0401_FEINT_DEVICE_CHANGE_NOTIFIER_RUNTIME_ERROR,
                    Resources.IDS_E_DeviceChangeNotifierRunning,
                    e);
            }
        }

        private Dictionary<string, bool> GetDeviceStatus()
        {
            Dictionary<string, bool> ret;

            try
            {
                Logger.DeviceNotifyTrace.TraceInformation("GetDeviceStatus start.");
                ret = SerialDeviceManager.GetDeviceStatus();
                Logger.DeviceNotifyTrace.TraceInformation("GetDeviceStatus end.");
            }
            catch (DeviceException e)
            {
                // Keeping the last snapshot means a failed read causes no events.
                ret = old;
                // Exception for USB cable whose driver has not been installed is not needed.
                //logging 
                new SerialException(
                    (uint)ModuleErrorLevelType.ERRLEV_INFO,
                    (uint)e.ErrorCode,
                    Resources.IDS_E_DeviceAccessError,
                    e);
            }
            return ret;
        }
    }
}
