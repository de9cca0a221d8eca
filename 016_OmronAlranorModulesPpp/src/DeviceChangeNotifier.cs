/*
 * Tracks USB serial devices by hardware key, turns changes into messages posted to an
 * AgentManager, and keeps RasConnectionManager's group membership in step. Initialize must run
 * first: it takes the starting snapshot of key-to-connected flags and seeds RasConnectionManager
 * with it. Start then opens two named events and runs Execute on a worker thread, and Stop aborts
 * that thread and closes the events. The worker reports the starting devices, then, each time an
 * event is signaled, takes a new snapshot and compares it with the previous one. Arrivals are
 * reported only once WaitDeviceArrivaled sees the device in the RAS device list.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using Omron.Alranor.Modules.Device;
using Omron.Alranor.Modules.Ppp;
using Omron.Alranor.Modules.Ppp.Properties;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.Tracing;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// USB機器の抜き差しを監視して、状態変化に応じた処理を行うクラス。
    /// </summary>
    public class DeviceChangeNotifier
    {
        /// <summary>
        /// Receives every UsbDeviceChangeMessage this class produces, through PostMessage calls
        /// made on the worker thread.
        /// </summary>
        AgentManager manager;

        /// <summary>
        /// 監視を行うスレッド。
        /// </summary>
        private Thread thread;

        /// <summary>抜き差し監視用のイベント (Enable)。</summary>
        private EventWaitHandle notifyDevEnable;

        /// <summary>抜き差し監視用のイベント (Disable)。</summary>
        private EventWaitHandle notifyDevDisable;

        /// <summary>監視対象となるイベント名のプレフィクス。</summary>
        private const String EventPrefix = "Global\\OCUsbSerial_Device";

        /// <summary>監視対象となるイベント名の有効。</summary>
        private const String EnableSuffix = "Enable";

        /// <summary>監視対象となるイベント名の無効。</summary>
        private const String DisableSuffix = "Disable";

        private object locker = new object();

        /// <summary>変更前の接続中のハードウェアキー一覧。</summary>
        private Dictionary<String, Boolean> prev = new Dictionary<String, Boolean>();

         /// <summary>変更後の接続中のハードウェアキー一覧。</summary>
        private Dictionary<String, Boolean> next = new Dictionary<String, Boolean>();

        /// <summary>USB機器のアンインストールが発生したハードウェアキー一覧。</summary>
        private List<String> listUninstall = new List<String>();

        /// <summary>
        /// インスタンス化。
        /// </summary>
        /// <param name="manager"></param>
        public DeviceChangeNotifier(AgentManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// USB機器の抜き差しの監視を開始する。
        /// </summary>
        public void Start()
        {
            try
            {
                PppLogger.DeviceNotifyTrace.Trace("DeviceChangeNotifier Starting.");

                //イベントと、イベントを管理するオブジェクトを生成する。
                notifyDevEnable = new EventWaitHandle(false, EventResetMode.ManualReset, EventPrefix + EnableSuffix);
                // The names begin with Global\, so these are machine-wide kernel events. If
                // another process already created an event with the same name, this opens that
                // same event instead of a new one. Manual reset means a signal stays set until
                // Reset is called.
                notifyDevDisable = new EventWaitHandle(false, EventResetMode.ManualReset, EventPrefix + DisableSuffix);

                //初期化
                notifyDevEnable.Reset();
                // Clears any signal left set before Start, so an old signal does not wake the
                // worker's first WaitAny.
                notifyDevDisable.Reset();

                //スレッドを開始する。
                thread = new Thread(Execute);
                // The thread is created without IsBackground, so it is a foreground thread and
                // keeps the process alive until Stop aborts it.
                thread.Start();

                PppLogger.DeviceNotifyTrace.Trace("DeviceChangeNotifier Started.");
            }
            catch (Exception exception)
            {
                // Any failure while creating the events or the thread is wrapped as a critical
                // PppException with the start error code.
                throw new PppException(ErrorCode.Critical, (uint)ServiceError.DeviceChangeNotifierStart, Resources.IDS_E_DeviceChangeNotifierStart, exception);
            }
        }

        /// <summary>
        /// USB機器の抜き差しの監視を停止する。
        /// </summary>
        public void Stop()
        {
            PppLogger.DeviceNotifyTrace.Trace("DeviceChangeNotifier Stoping.");
            try
            {
                if (thread != null)
                {
                    // Abort raises ThreadAbortException inside Execute, which also interrupts
                    // WaitAny or Sleep; Join then blocks until the thread has ended.
                    thread.Abort();
                    thread.Join();
                }
            }
            catch (Exception exception)
            {
                throw new PppException(ErrorCode.Critical, (uint)ServiceError.DeviceChangeNotifierStop, Resources.IDS_E_DeviceChangeNotifierStop, exception);
            }
            // The events are closed only after the worker has been joined. If Abort or Join
            // throws, the method leaves before this point and the handles stay open. If Start was
            // never called, the thread and both events are null and Stop only logs.
            if (notifyDevEnable != null)
            {
                notifyDevEnable.Close();
            }
            if (notifyDevDisable != null)
            {
                notifyDevDisable.Close();
            }
            PppLogger.DeviceNotifyTrace.Trace("DeviceChangeNotifier Stoped.");
        }
        /// <summary>
        /// 初期化を行う。
        /// 抜き挿しの監視を開始する前に、１回実行しておく必要がある。
        /// </summary>
        /// <param name="settings"></param>
        public void Initialize(PppSettings settings)
        {
            PppLogger.DeviceNotifyTrace.Trace("DeviceChangeNotifier Initializing.");

            // Forgets keys remembered from earlier removals, so devices seen after a new
            // Initialize are reported as Installed rather than Reinstalled.
            listUninstall.Clear();

            try
            {
                //初期化時のデバイスを覚えておく。
                prev = PppDeviceManager.GetDeviceStatusWithRepair();

                // RasConnectionManager receives the same snapshot stored in prev, so its group
                // membership matches the devices Execute treats as already present. For that
                // reason Execute's first pass posts messages for them without calling Increment.
                RasConnectionManager.Initialize(settings, prev);
            }
            catch (DeviceException deviceException)
            {
                // Device access failures keep the device layer's own error code and are raised as
                // warnings; any other failure is raised as critical.
                throw new PppException(ErrorCode.Warning, (uint)deviceException.ErrorCode, Resources.IDS_E_DeviceAccessError, deviceException);
            }
            catch (Exception exception)
            {
                throw new PppException(ErrorCode.Critical, (uint)ServiceError.DeviceChangeNotifierInitialize, Resources.IDS_E_DeviceChangeNotifierInitialize, exception);
            }
            PppLogger.DeviceNotifyTrace.Trace("DeviceChangeNotifier Initialized.");
        }

        /// <summary>
        /// スレッドを動作させて、ポートの抜き差しを監視する。
        /// </summary>
        private void Execute()
        {
            try
            {
                //起動時点でのUSBデバイス接続状態を設定する。
                //ここではスレッドを開始しておくだけで、メインスレッドが無くならない限りはScan完了するはず。
                PppLogger.DeviceNotifyTrace.TraceInformation("Check USB connection status starting.");

                // The starting pass posts every key in the starting snapshot as Installed. Keys
                // flagged connected are also posted as Connected, but only once
                // WaitDeviceArrivaled returns true. For example, {A: true, B: false} posts
                // Installed A, Connected A, Installed B.
                foreach (KeyValuePair<string, bool> item in prev)
                {
                    try
                    {
                        PppLogger.EventLog.TraceInformation("Installed : " + item.Key);
                        manager.PostMessage(new UsbDeviceChangeMessage(UsbEventType.DeviceInstalled, item.Key));

                        if (item.Value == true && WaitDeviceArrivaled(item.Key) == true)
                        {
                            PppLogger.EventLog.TraceInformation("Connected : " + item.Key);
                            manager.PostMessage(new UsbDeviceChangeMessage(UsbEventType.DeviceConnected, item.Key));
                        }
                    }
                    catch (Exception itemException)
                    {
                        new PppException(ErrorCode.Critical, (uint)ServiceError.DeviceChangeNotifierRunnig, Resources.IDS_E_DeviceChangeNotifierRunning, itemException);
                        // A failure for one key, such as a DeviceException when the device cannot
                        // be looked up, is logged and the loop moves on to the next key.
                        PppLogger.EventLog.TraceInformation("Check USB connection status error : " + item.Key + " : " + itemException.Message);
                    }
                }

                PppLogger.DeviceNotifyTrace.TraceInformation("Check USB connection status end.");
            }
            catch (Exception exception)
            {
                new PppException(ErrorCode.Critical, (uint)ServiceError.DeviceChangeNotifierRunnig, Resources.IDS_E_DeviceChangeNotifierRunning, exception);
            }

            //以下、永久ループ。
            PppLogger.DeviceNotifyTrace.TraceInformation("Wait USB connect/disconnect Event.");
            // There is no exit condition; the loop ends only when Stop aborts the thread.
            while (true)
            {
                //イベント発生まで待機する。
                //Enable と Disable のどちらもしくはいずれも待機状態になる。
                // 0 : EventPrefix + EnableSuffix 
                // 1 : EventPrefix + DisableSuffix
                WaitHandle[] waits = new WaitHandle[]
                {
                    notifyDevEnable, 
                    notifyDevDisable
                };

                // Wait for event
                WaitHandle.WaitAny(waits);

                // Both events are manual reset, so without these resets WaitAny would return at
                // once on every pass. Because the reset happens before the snapshot below, any
                // change that set an event is already visible to that snapshot.
                notifyDevEnable.Reset();
                notifyDevDisable.Reset();

                //イベント発生を検出できた時に、実行される処理
                PppLogger.DeviceNotifyTrace.TraceInformation(global::Omron.Alranor.Modules.Ppp.Properties.ServiceResources.IDS_Event_DeviceChangeNotifier_DeviceChange);
                //詳細な情報が伴わないので、処理が発生したことが確定した後、実際のSerialを取得して比較するしかない。

                //デバイス検出処理
                next = GetDeviceStatus();

                // The three loops below run in order: keys new in next, then keys gone from next,
                // then keys present in both whose connected flag changed.
                try
                {
                    //パレットの増減を監視する
                    foreach (KeyValuePair<String, bool> item in next)
                    {
                        // A key absent from the previous snapshot is new, and it is counted and
                        // reported only if the RAS device list shows it. A previously removed key
                        // is posted as Reinstalled alone; any other key is posted as Installed
                        // followed by Connected. If the wait returns false, for example for a new
                        // key flagged disconnected that RAS does not list, nothing is posted or
                        // counted for it in this pass.
                        if (prev.ContainsKey(item.Key) == false)
                        {
                            if (WaitDeviceArrivaled(item.Key) == true)
                            {
                                RasConnectionManager.Increment(item.Key);

                                if (listUninstall.Contains(item.Key) == true)
                                {
                                    PppLogger.EventLog.TraceInformation("Reinstalled : " + item.Key);
                                    listUninstall.Remove(item.Key);
                                    manager.PostMessage(new UsbDeviceChangeMessage(UsbEventType.DeviceReinstalled, item.Key));
                                }
                                else
                                {
                                    PppLogger.EventLog.TraceInformation("Installed : " + item.Key);
                                    manager.PostMessage(new UsbDeviceChangeMessage(UsbEventType.DeviceInstalled, item.Key));
                                    manager.PostMessage(new UsbDeviceChangeMessage(UsbEventType.DeviceConnected, item.Key));
                                }
                            }
                        }
                    }
                    // A key missing from the new snapshot is posted as Uninstalled and remembered
                    // in listUninstall, so its later return is posted as Reinstalled. Decrement
                    // then drops it from whichever connection group held it.
                    foreach (KeyValuePair<String, bool> item in prev)
                    {
                        if (next.ContainsKey(item.Key) == false)
                        {
                            PppLogger.EventLog.TraceInformation("Uninstalled : " + item.Key);
                            listUninstall.Add(item.Key);
                            manager.PostMessage(new UsbDeviceChangeMessage(UsbEventType.DeviceUninstalled, item.Key));

                            RasConnectionManager.Decrement(item.Key);
                        }
                    }

                    //接続/切断を監視する
                    foreach (KeyValuePair<String, bool> item in next)
                    {
                        // Only keys present in both snapshots whose connected flag changed. A key
                        // still waiting for reinstall is reported as Reinstalled when it connects.
                        if ((prev.ContainsKey(item.Key) == true) && (prev[item.Key] != item.Value))
                        {
                            // For a change from disconnected to connected, the key is awaited in
                            // the RAS list, then counted. It is posted as Reinstalled if it was
                            // remembered as removed, otherwise as Connected.
                            if (item.Value == true)
                            {
                                if (WaitDeviceArrivaled(item.Key) == true)
                                {
                                    // Remove both tests for the remembered removal and clears it
                                    // in one step.
                                    if (listUninstall.Remove(item.Key) == true)
                                    {
                                        PppLogger.EventLog.TraceInformation("Reinstalled : " + item.Key);
                                        RasConnectionManager.Increment(item.Key);
                                        manager.PostMessage(new UsbDeviceChangeMessage(UsbEventType.DeviceReinstalled, item.Key));
                                    }
                                    else
                                    {
                                    PppLogger.EventLog.TraceInformation("Connected : " + item.Key);
                                    RasConnectionManager.Increment(item.Key);
                                    manager.PostMessage(new UsbDeviceChangeMessage(UsbEventType.DeviceConnected, item.Key));
                                    }
                                }
                            }
                            else if (listUninstall.Contains(item.Key) == false)
                            {
                                // For a change from connected to disconnected on a key not
                                // awaiting reinstall, the key is posted as Disconnected and
                                // removed from its connection group.
                                PppLogger.EventLog.TraceInformation("Disconnected : " + item.Key);
                                manager.PostMessage(new UsbDeviceChangeMessage(UsbEventType.DeviceDisconnected, item.Key));
                                RasConnectionManager.Decrement(item.Key);
                            }
                        }
                    }

                    // Clear empties the old dictionary object. When GetDeviceStatus fails, next is
                    // a copy of prev rather than prev itself, so clearing here does not empty the
                    // new snapshot. prev and next then refer to the same dictionary until the next
                    // pass replaces next.
                    prev.Clear();
                    prev = next;
                }
                catch (Exception exception)
                {
                    new PppException(ErrorCode.Critical, (uint)ServiceError.DeviceChangeNotifierRunnig, Resources.IDS_E_DeviceChangeNotifierRunning, exception);
                    PppLogger.EventLog.TraceInformation("Device change scan error : " + exception.Message);
                    // After a failed pass the new snapshot still becomes the baseline. Changes
                    // handled before the failure are therefore not reported again, and changes the
                    // pass did not reach are not reported either.
                    prev = next;
                }
            }
        }

        /// <summary>
        /// USB-Serialから、接続・切断変更を検知。
        /// </summary>
        /// <returns></returns>
        private Dictionary<String, Boolean> GetDeviceStatus()
        {
            // Only DeviceException is handled here; any other exception from the device layer
            // propagates to the caller.
            Dictionary<string, bool> list = new Dictionary<string, bool>();
            try
            {
                PppLogger.DeviceNotifyTrace.TraceInformation("GetDeviceStatus start.");

                list = PppDeviceManager.GetDeviceStatus();

                PppLogger.DeviceNotifyTrace.TraceInformation("GetDeviceStatus end.");
            }
            catch (DeviceException deviceException)
            {
                // A copy is returned rather than prev itself because Execute clears prev after
                // each pass. With a copy of prev the comparison finds no change. Inside
                // WaitDeviceArrivaled, a key not in prev then counts as absent, which ends the
                // wait with false.
                list = new Dictionary<String, Boolean>(prev);    //正しく返却値が返ってこない場合は、前回値に戻して、次の変更を待つ
                new PppException(ErrorCode.Warning, (uint)deviceException.ErrorCode, Resources.IDS_E_DeviceAccessError, deviceException);
            }
            return list;
        }

        /// <summary>
        /// RAS-APIを使用して、ダイアルアップの接続デバイスに、引数の環境が登録されるまで待機する。
        /// </summary>
        /// <param name="Hardwarekey"></param>
        /// <returns></returns>
        private bool WaitDeviceArrivaled(String Hardwarekey)
        {
            PppLogger.DeviceNotifyTrace.TraceInformation("WaitDeviceArrivaled start.");

            //USB デバイスの変化が遠隔接続サービスに反映されるまで、待機する。
            System.Threading.Thread.Sleep(3000);
            // GetDevice supplies the DisplayName compared against RAS device names below. An
            // unknown key throws DeviceException, which the callers in Execute catch.
            IUsbDevice device = PppDeviceManager.GetDevice(Hardwarekey);
            if (device == null)
            {
                throw new DeviceException (ErrCode.DeviceUnknown, Hardwarekey + " Device not exist.");
            }
            // Up to 600 attempts are made, each normally followed by a one-second sleep. After the
            // initial three seconds the wait therefore lasts at least about ten minutes before
            // giving up, and longer when RAS calls or a RasMan start are slow.
            for (int i = 1 ; i <= 600 ; i++)
            {
                try
                {
                    PppLogger.DeviceNotifyTrace.TraceInformation("RasEnumDevices : Start");
                    RasAPI.RASDEVINFO[] rasDev = RasAPI.RasEnumDevices();
                    PppLogger.DeviceNotifyTrace.TraceInformation("RasEnumDevices : End");
                    if (rasDev != null)
                    {
                        // USB 抜き刺しが反映しされていれば、ここで接続デバイス一覧に反映される。
                        foreach (RasAPI.RASDEVINFO rasDevInfo in rasDev)
                        {
                            // This is an exact, case-sensitive string match between the RAS device
                            // name and the device's display name.
                            if (rasDevInfo.szDeviceName == device.DisplayName)
                            {
                                PppLogger.DeviceNotifyTrace.TraceInformation("RasEnumDevices is success. : loop count->" + i.ToString());
                                PppLogger.DeviceNotifyTrace.TraceInformation("WaitDeviceArrivaled end.");
                                return true;
                            }
                        }
                    }

                    //DeviceStatusが変更した場合は、処理を抜ける
                    Dictionary<String, Boolean> status = GetDeviceStatus();
                    // The wait is abandoned as soon as a fresh status no longer contains the key
                    // or flags it disconnected, for example when the device is unplugged during
                    // the wait.
                    if ((status.ContainsKey(Hardwarekey) == false) || (status[Hardwarekey] == false))
                    {
                        PppLogger.DeviceNotifyTrace.TraceInformation("Stop RasEnumDevices : DeviceStatus is FALSE.");
                        PppLogger.DeviceNotifyTrace.TraceInformation("WaitDeviceArrivaled end.");
                        return false;
                    }
                     PppLogger.DeviceNotifyTrace.TraceInformation("Stop RasEnumDevices : DeviceStatus is TRUE.");

                     // On every 180th attempt (180, 360 and 540), roughly every three minutes,
                     // RasMan is checked and started if it is stopped.
                     if (i % 180 == 0)
                     {
                         RestartRasMan();
                     }

                    //1秒ごとに、正常に認識されるまで検索を続ける。
                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception)
                {
                    // An exception during an attempt, whether from RasEnumDevices or from a
                    // non-device failure in GetDeviceStatus, is swallowed and still uses up one of
                    // the 600 attempts.
                    System.Threading.Thread.Sleep(1000);
                }
            }
            new PppException(ErrorCode.Critical, (uint)ServiceError.DeviceChangeNotifierTimeout, Resources.IDS_E_DeviceChangeNotifierTimeout);
            PppLogger.DeviceNotifyTrace.TraceInformation("WaitDeviceArrivaled end.");
            // Reaching here means all 600 attempts passed without a name match; the callers treat
            // false as no arrival and post nothing.
            return false;
        }

        /// <summary>
        /// RasManサービスの状態を確認して、停止中の場合は、開始する。
        /// USB-Serialが再インストールしたタイミングでダイアルアップサービスが再起動せず、このサービスが取りこぼす時があるので、
        /// 先へ進めない場合は、定期的に再起動しているかの確認だけ行う。
        /// </summary>
        private void RestartRasMan()
        {
            try
            {
                PppLogger.DeviceNotifyTrace.TraceInformation("RasMan status check.");

                // ServiceController accepts a display name as well as a service name, and "." is
                // the local machine.
                ServiceController ctrl = new ServiceController("Remote Access Connection Manager", ".");

                PppLogger.DeviceNotifyTrace.TraceInformation("RasMan status is " + ctrl.Status.ToString() + ".");
                // Only the Stopped state triggers a start; pending, paused and running states are
                // left alone.
                if (ctrl.Status == ServiceControllerStatus.Stopped)
                {
                    PppLogger.EventLog.TraceInformation("[" + "Remote Access Connection Manager" + "] Service restarting.");
                    ctrl.Start();
                    // This waits up to the three-minute check interval until the service reports Running.
                    ctrl.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(180));
                    // This is logged only when WaitForStatus returns. If the service is not
                    // Running within the wait, System.ServiceProcess.TimeoutException goes to the
                    // catch below and the method returns without rethrowing.
                    PppLogger.EventLog.TraceInformation("[" + "Remote Access Connection Manager" + "] Service restarted.");
                }
            }
            catch (Exception exception)
            {
                new PppException(ErrorCode.Critical, (uint)ServiceError.DeviceChangeNotifierRasCannotStarting, "RasMan Service occured exception.", exception);
            }

        }
    }
}
