/*
 * Tracks which connected serial devices belong to each configured connection group and which one
 * is the group's target, and decides whether a device may connect. Initialize must run first: it
 * stores the settings that Increment later reads, and it rebuilds the group table from a
 * device-status snapshot, making the lowest-numbered COM port each group's target. Increment and
 * Decrement then add or drop single hardware keys as devices come and go, and IsConnectionAccepted
 * reads the result. All four methods lock the shared table, so their updates and checks never
 * interleave.
 */
using System;
using System.ServiceModel;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.Serial.Properties;
using Omron.Alranor.Modules.Tracing.CustomTrace;

namespace Omron.Alranor.Modules.Serial
{
    static class ConnectionManager
    {
        /// <summary>
        /// Serialサービス監視対象設定
        /// </summary>
        private static ServiceSettings settings;

        /// <summary>
        /// 接続情報
        /// </summary>
        class ConnectionGroup
        {
            /// <summary>
            /// When true, IsConnectionAccepted admits only the target device, or any member while
            /// no target is set; when false, any member key is admitted.
            /// </summary>
            public bool Singleton = true;
            /// <summary>
            /// Hardware key of the group's chosen device; null when none is chosen, and reset to
            /// null by Decrement once the group has no keys left.
            /// </summary>
            public string TargetHardwareKey;
            /// <summary>
            /// Keys of connected devices whose product maps to this group; Increment skips keys
            /// already present, so it adds no duplicates.
            /// </summary>
            public readonly System.Collections.Generic.List<string> HardwareKeys = new System.Collections.Generic.List<string>();
        }

        /// <summary>
        /// Maps each configured group name to its ConnectionGroup; it is also the lock object for
        /// every method in this class.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, ConnectionGroup> List = new System.Collections.Generic.Dictionary<string, ConnectionGroup>();

        public static void Initialize(ServiceSettings setting, System.Collections.Generic.Dictionary<string, bool> deviceStatus)
        {
            lock (List)
            {
                Logger.ConnManTrace.Trace("UsbConnectionManager Initializing.");

                settings = setting;

                // Clearing first lets Initialize be called again: the table is rebuilt from the
                // new settings and snapshot rather than merged with the old one.
                List.Clear();

                foreach (ConnectionSetting connection in settings.Connections.Connection)
                {
                    ConnectionGroup group;

                    group = new ConnectionGroup();
                    group.HardwareKeys.Clear();
                    group.Singleton = connection.Singleton;

                    // The first matching device always wins, and a later one replaces it only with
                    // a strictly lower number. Example: members on COM5 then COM3 give min 5, then
                    // 3, so the COM3 device is the target. A device on COM256 or higher never
                    // becomes the target here.
                    int min = 256; // min : COM256 to Max : COM1

                    // 接続デバイスを設定
                    foreach (System.Collections.Generic.KeyValuePair<string, bool> ds in deviceStatus)
                    {
                        // Only entries flagged true in the snapshot are considered; false entries
                        // are ignored.
                        if (ds.Value)
                        {
                            // A key that the device manager cannot resolve is skipped without
                            // error.
                            Device.IUsbDevice device = Device.SerialDeviceManager.GetDevice(ds.Key, Device.Scope.Network);
                            if (device != null)
                            {
                                // A connected device is added only to the group matching its
                                // product, and the target is chosen among those devices.

                                // ターゲットデバイスを設定
                                Device.IProduct product = device.GetProduct();
                                if (product != null)
                                {
                                    // A product whose name maps to another group name leaves this
                                    // group untouched.
                                    if (connection.Group == settings.Devices.GetGroupName(product.Name))
                                    {
                                        group.HardwareKeys.Add(ds.Key);

                                        // Strips the prefix and parses the rest, so "COM3" gives
                                        // 3. A remainder that is not a number in Int16 range makes
                                        // Int16.Parse throw, and the exception propagates out of
                                        // Initialize.
                                        int com = Int16.Parse((device.ComPort).Replace("COM", ""));
                                        if (min > com)
                                        {
                                            min = com;
                                            group.TargetHardwareKey = device.HardwareKey;
                                        }
                                    }
                                }

                            }

                        }
                    }

                    // A group name repeated in the settings makes Dictionary.Add throw
                    // ArgumentException here.
                    List.Add(connection.Group, group);

                    Logger.ConnManTrace.Trace("ConnectedDevice[ " + connection.Group + " ] : " + group.HardwareKeys.Count);
                    Logger.ConnManTrace.Trace("TargetDevice[ " + connection.Group + " ] : " + group.TargetHardwareKey);
                }

                Logger.ConnManTrace.Trace("UsbConnectionManager Initialized.");
            }
        }

        /// <summary>
        /// 操作元の接続順位に基づいて接続を許可するか調べる
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="hardwareKey"></param>
        /// <returns>true:許可 / false:拒否</returns>
        public static bool IsConnectionAccepted(string groupName, string hardwareKey)
        {
            lock (List)
            {
                // groupName must be a group created by Initialize; any other name makes the
                // indexer throw KeyNotFoundException.
                ConnectionGroup group = List[groupName];
                // A device not recorded in the group is refused whatever the Singleton setting.
                if (group.HardwareKeys.Contains(hardwareKey))
                {
                    if (!group.Singleton)
                    {
                        return true;
                    }
                    else
                    {
                        // With no target chosen, any member is admitted even in singleton mode.
                        if (group.TargetHardwareKey == null)
                        {
                            return true;
                        }
                        else
                        {
                            if (group.TargetHardwareKey == hardwareKey)
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// デバイスの接続数を増加させる
        /// </summary>
        public static void Increment(string hardwareKey)
        {
            lock (List)
            {
                Logger.ConnManTrace.Trace("UsbConnectionManager : Increment Starting.");

                // A key that does not resolve to a device, or a device without a product, is
                // ignored.
                Device.IUsbDevice device = Device.SerialDeviceManager.GetDevice(hardwareKey, Device.Scope.Network);
                if (device != null)
                {
                    Device.IProduct product = device.GetProduct();
                    if (product != null)
                    {
                        // settings is assigned only by Initialize, so Increment must not run
                        // before it.
                        string groupName = settings.Devices.GetGroupName(product.Name);

                        // Products with no group name are not tracked.
                        if (!string.IsNullOrEmpty(groupName))
                        {
                            ConnectionGroup group;

                            // A group name that is not configured as a connection makes the
                            // indexer throw KeyNotFoundException.
                            group = List[groupName];
                            if (!group.HardwareKeys.Contains(hardwareKey))
                            {
                                // Unlike Initialize, no COM port comparison happens here: the
                                // first device added to a group with no target becomes the target.
                                if (group.TargetHardwareKey == null)
                                {
                                    group.TargetHardwareKey = hardwareKey;
                                }
                                group.HardwareKeys.Add(hardwareKey);

                                Logger.ConnManTrace.Trace("UsbConnectionManager : ConnectedDevice[ " + groupName + " ] : " + group.HardwareKeys.Count);
                                Logger.ConnManTrace.Trace("UsbConnectionManager : TargetDevice[ " + groupName + " ] : " + group.TargetHardwareKey);
                            }
                        }
                    }
                }
                Logger.ConnManTrace.Trace("UsbConnectionManager : Increment Started.");
            }
        }
        /// <summary>
        /// デバイスの接続数を減少させる
        /// </summary>
        public static void Decrement(string hardwareKey)
        {
            lock (List)
            {
                Logger.ConnManTrace.Trace("UsbConnectionManager : Decrement Starting.");

                foreach (System.Collections.Generic.KeyValuePair<string, ConnectionGroup> cg in List)
                {
                    ConnectionGroup group = cg.Value;
                    // The key is removed from every group holding it.
                    if (group.HardwareKeys.Contains(hardwareKey))
                    {
                        group.HardwareKeys.Remove(hardwareKey);

                        Logger.ConnManTrace.Trace("UsbConnectionManager : ConnectedDevice[ " + cg.Key + " ] : " + group.HardwareKeys.Count);
                        // Once the last key is removed the target is reset, so the next Increment
                        // for this group picks a new one.
                        if (group.HardwareKeys.Count == 0)
                        {
                            group.TargetHardwareKey = null;

                            Logger.ConnManTrace.Trace("UsbConnectionManager : TargetDevice[ " + cg.Key + " ] : None");
                        }
                        else
                        {
                            Logger.ConnManTrace.Trace("UsbConnectionManager : TargetDevice[ " + cg.Key + " ] : " + group.TargetHardwareKey);
                        }
                    }
                }
                Logger.ConnManTrace.Trace("UsbConnectionManager : Decrement Started.");
            }
        }
    }
}
