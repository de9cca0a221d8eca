/*
 * Keeps the hardware keys of connected USB devices and one target key for each configured
 * connection group, and uses them to decide whether a device may take a RAS connection. Initialize
 * must run first: it stores the settings, builds one group per configured connection from a
 * key-to-connected snapshot, and picks each group's target. DeviceChangeNotifier's worker then
 * calls Increment and Decrement as devices come and go, while IsRasConnectionAccepted may run on
 * other threads. Every method locks the shared dictionary.
 */
using System;
using System.Collections.Generic;
using Omron.Alranor.Modules.Device;
using Omron.Alranor.Modules.Tracing;
using Omron.Alranor.Modules.Ppp.Properties;

namespace Omron.Alranor.Modules.Ppp
{
    public static class RasConnectionManager
    {
        /// <summary>
        /// Keyed by group name; this dictionary is also the lock object for every method.
        /// </summary>
        private static Dictionary<String, ConnectionGroup> list = new Dictionary<string, ConnectionGroup>();

        /// <summary>
        /// Set by Initialize; Increment looks up group names through it, so it fails if called
        /// before Initialize.
        /// </summary>
        private static PppSettings settings = null;

        private class ConnectionGroup
        {
            /// <summary>
            /// Null when the group has no target; Initialize leaves it null if no connected device
            /// belongs to the group.
            /// </summary>
            public String TargetHardwareKey;

            /// <summary>
            /// Overwritten from each connection's setting in Initialize.
            /// </summary>
            public Boolean Singleton = true;

            public List<String> HardwareKeys = new List<string>();
        }

        public static void Initialize(PppSettings setting, Dictionary<String, Boolean> deviceStatus)
        {
            lock (list)
            {
                PppLogger.RasConnMan.Trace("RasConnectionManager Initializing.");

                settings = setting;
                list.Clear();

                // Each connection's group name becomes a key, and Dictionary.Add throws
                // ArgumentException if two connections share a group name.
                foreach (ConnectionSetting con in settings.Connections.Connection)
                {
                    ConnectionGroup group = new ConnectionGroup();
                    group.HardwareKeys.Clear();
                    group.Singleton = con.Singleton;

                    //同一グループ内の複数のUSB抜きさしを移行させるため、グループ毎にターゲットのUSB機器を事前に決める。
                    //「ComPortは最も小さいもの」という条件で決めている。
                    int comportTargetNum = 256;
                    // Only keys flagged connected whose product maps to this group are taken.
                    // Starting from 256, a lower COM number wins, and the strict comparison keeps
                    // the first device seen when numbers tie.
                    foreach (KeyValuePair<String, Boolean> stat in deviceStatus)
                    {
                        if (stat.Value == true)
                        {
                            IUsbDevice dev = PppDeviceManager.GetDevice(stat.Key);
                            if (dev != null)
                            {
                                IProduct product = dev.GetProduct();
                                if (product != null)
                                {
                                    if (con.Group == settings.Devices.GetGroupName(product.Name))
                                    {
                                        group.HardwareKeys.Add(stat.Key);
                                        String comportStr = String.Empty;
                                        // For a display name made of the device name plus
                                        // "(COM7)", the remainder is "(COM7)" and the collected
                                        // digits give 7. Digits anywhere in the remainder are
                                        // joined, and a remainder with no digits counts as 1.
                                        String comport = dev.DisplayName.Replace(dev.Name, "");

                                        foreach (Char ch in comport)
                                        {
                                            if ((0 <= ch.CompareTo('0')) && (ch.CompareTo('9') <= 0))
                                            {
                                                comportStr += ch;
                                            }
                                        }
                                       // Int16.Parse throws OverflowException above 32767, which
                                       // ends Initialize with an exception.
                                       Int16 comNum = Int16.Parse(comportStr == "" ? "1" : comportStr);

                                       if (comportTargetNum > comNum)
                                       {
                                           comportTargetNum = comNum;
                                           group.TargetHardwareKey = dev.HardwareKey;
                                       }
                                    }
                                }
                            }
                        }
                    }

                    list.Add(con.Group, group);

                    PppLogger.RasConnMan.Trace("ConnectedDevice[ " + con.Group + " ] : " + group.HardwareKeys.Count.ToString());
                    PppLogger.RasConnMan.Trace("TargetDevice[ " + con.Group + " ] : " + group.TargetHardwareKey);
                }
                PppLogger.RasConnMan.Trace("RasConnectionManager Initialized.");
            }
        }

        public static Boolean IsRasConnectionAccepted(string Group, string HardwareKey)
        {
            lock (list)
            {
                // An unknown group name throws KeyNotFoundException.
                ConnectionGroup group = list[Group];

                // For a Singleton group holding {A, B} with target A, A is accepted and B is
                // refused. With Singleton false both are accepted, and a key not in the group is
                // refused either way.
                if (group.HardwareKeys.Contains(HardwareKey) == true)
                {
                    //・同一グループ内で複数の端末から接続要求があった場合に事前に決めたターゲットのUSB機器のみ接続を受け入れる為、
                    //　ターゲット以外のUSB機器から接続されても接続を許可しない。
                    if (group.Singleton == false)
                    {
                        return true;
                    }

                    if (group.TargetHardwareKey == null)
                    {
                        return true;
                    }

                    if (group.TargetHardwareKey == HardwareKey)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        public static void Increment(string hardwareKey)
        {
            lock (list)
            {
                PppLogger.RasConnMan.Trace("RasConnectionManager : Increment Starting.");

                IUsbDevice device = PppDeviceManager.GetDevice(hardwareKey);
                if(device != null)
                {
                    IProduct product = device.GetProduct();
                    if (product != null)
                    {
                        // A device whose product has no group name is ignored. A group name with
                        // no configured connection makes list[group] throw KeyNotFoundException.
                        String group = settings.Devices.GetGroupName(product.Name);

                        if ((group != null) && (group != ""))
                        {
                            ConnectionGroup con = list[group];

                            // Adding a key that is already present does nothing, so repeated
                            // Increment calls do not inflate the count.
                            if (con.HardwareKeys.Contains(hardwareKey) == false)
                            {
                                //ターゲットが未設定の時は、接続されたUSB機器をターゲットとして記憶しておく
                                if (con.TargetHardwareKey == null)
                                {
                                    // The first key to join a group that has no target becomes its
                                    // target.
                                    con.TargetHardwareKey = hardwareKey;
                                }
                                con.HardwareKeys.Add(hardwareKey);

                                PppLogger.RasConnMan.Trace("RasConnectionManager : ConnectedDevice[ " + group + " ] : " + con.HardwareKeys.Count.ToString());
                                PppLogger.RasConnMan.Trace("RasConnectionManager : TargetDevice[ " + group + " ] : " + con.TargetHardwareKey);
                            }
                        }
                    }
                }
                PppLogger.RasConnMan.Trace("RasConnectionManager : Increment Started.");
            }
        }

        public static void Decrement(string hardwareKey)
        {
            lock (list)
            {
                PppLogger.RasConnMan.Trace("RasConnectionManager : Decrement Starting.");
                foreach (KeyValuePair<String, ConnectionGroup> item in list)
                {
                    ConnectionGroup con = item.Value;
                    // The key is removed from every group that holds it, not just the first one
                    // found.
                    if (con.HardwareKeys.Contains(hardwareKey) == true)
                    {
                        con.HardwareKeys.Remove(hardwareKey);

                        PppLogger.RasConnMan.Trace("RasConnectionManager : ConnectedDevice[ " + item.Key + " ] : " + con.HardwareKeys.Count.ToString());
                        //要素数が０になったら、ターゲットデバイスの設定を解除
                        if (con.HardwareKeys.Count == 0)
                        {
                            // Only an empty group loses its target. If the target key is removed
                            // while other keys remain, the old target is kept, so a Singleton
                            // group refuses those keys until the target returns or the group
                            // empties.
                            con.TargetHardwareKey = null;
                            PppLogger.RasConnMan.Trace("RasConnectionManager : TargetDevice[ " + item.Key + " ] : None");
                        }
                        else
                        {
                            PppLogger.RasConnMan.Trace("RasConnectionManager : TargetDevice[ " + item.Key + " ] : " + con.TargetHardwareKey);
                        }
                    }
                }
                PppLogger.RasConnMan.Trace("RasConnectionManager : Decrement Started.");
            }
        }
    }
}
