/*
 * Handles the agent manager's device and power events by creating, finding and messaging per-group
 * PPP agents. Each public On handler logs the event and calls a private worker inside a try block,
 * wrapping failures in PppException objects. For installs, a PppException raised by the worker is
 * stored in PppService.Error. The workers take the context's SyncRoot lock and turn a hardware key
 * into device and group names through PppDeviceManager and the settings. They then either load an
 * agent class from a configured assembly and register and start it, or post a message to agents
 * already in AgentList.
 */
using System;
using System.Reflection;
using System.IO;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.Device;
using Omron.Alranor.Modules.Tracing;
using Omron.Alranor.Modules.Ppp;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// AgentManagerの状態を表すクラスです。
    /// </summary>
    internal class AgentManagerState : IAgentManagerState
    {
        /// <summary>
        /// AgentManagerContextを格納します。
        /// </summary>
        protected AgentManagerContext Context;

        /// <summary>
        /// AgentManagerStateクラスのインスタンスを生成します。
        /// </summary>
        /// <param name="context"></param>
        public AgentManagerState(AgentManagerContext context)
        {
            // Name comes from the runtime type, so for this class it equals the name the context
            // uses to pick its initial state.
            Context = context;
            Name = GetType().Name;
        }

        #region IAgentState メンバ
        /// <summary>
        /// AgentManagerの状態を表す文字列を取得します。
        /// </summary>
        public String Name { get; private set; }

        /// <summary>
        /// サスペンド復帰時に発行されるメッセージを処理するメソッドです。
        /// </summary>
        public void OnResume()
        {
            PppLogger.AgentManTrace.TraceInformation(Omron.Alranor.Modules.Ppp.Properties.Resources.IDS_Event_AgentManager_Resume);
        }

        /// <summary>
        /// サスペンド時に発行されるメッセージを処理するメソッドです。
        /// </summary>
        public void OnSuspend()
        {
            PppLogger.AgentManTrace.TraceInformation(Omron.Alranor.Modules.Ppp.Properties.Resources.IDS_Event_AgentManager_Suspend);
        }

        /// <summary>
        /// インストール時に発行されるメッセージを処理するメソッドです。
        /// </summary>
        /// <param name="hardwareKey"></param>
        public void OnInstalled(String hardwareKey)
        {
            try
            {
                PppLogger.AgentManTrace.TraceInformation(Omron.Alranor.Modules.Ppp.Properties.Resources.IDS_Event_AgentManager_Installed);
                Installed(hardwareKey);
            }
            catch (PppException pe)
            {
                // A PppException from Installed, such as the one for a missing agent library, is
                // kept in PppService.Error, where the WCF GetError call reads it.
                PppService.Error = pe;
            }
            catch (Exception e)
            {
                // Any other exception becomes the inner exception of a new critical PppException
                // carrying the install error code.
                new PppException(ErrorCode.Critical, (uint)ServiceError.AgentManagerInstalled, Omron.Alranor.Modules.Ppp.Properties.Resources.IDS_E_AgentManagerInstalled, e);
            }
        }

        /// <summary>
        /// リインストール時に発行されるメッセージを処理するメソッドです。
        /// </summary>
        /// <param name="hardwareKey"></param>
        public void OnReinstalled(String hardwareKey)
        {
            try
            {
                PppLogger.AgentManTrace.TraceInformation(Omron.Alranor.Modules.Ppp.Properties.Resources.IDS_Event_AgentManager_Reinstalled);
                Reinstalled(hardwareKey);
            }
            catch (Exception e)
            {
                new PppException(ErrorCode.Critical, (uint)ServiceError.AgentManagerReinstalled, Omron.Alranor.Modules.Ppp.Properties.Resources.IDS_E_AgentManagerReinstalled, e);
            }
        }

        /// <summary>
        /// アンインストール時に発行されるメッセージを処理するメソッドです。
        /// </summary>
        /// <param name="hardwareKey"></param>
        public void OnUninstalled(String hardwareKey)
        {
            try
            {
                PppLogger.AgentManTrace.TraceInformation(Omron.Alranor.Modules.Ppp.Properties.ServiceResources.IDS_Event_AgentManager_Uninstalled);
                Uninstalled(hardwareKey);
            }
            catch (Exception e)
            {
                new PppException(ErrorCode.Critical, (uint)ServiceError.AgentManagerUninstalled, Omron.Alranor.Modules.Ppp.Properties.Resources.IDS_E_AgentManagerUninstalled, e);
            }
        }

        /// <summary>
        /// 接続時に発行されるメッセージを処理するメソッドです。
        /// </summary>
        /// <param name="hardwareKey"></param>
        public void OnConnected(String hardwareKey)
        {
            try
            {
                PppLogger.AgentManTrace.TraceInformation(Omron.Alranor.Modules.Ppp.Properties.ServiceResources.IDS_Event_AgentManager_Connected);
                Connected(hardwareKey);
            }
            catch (Exception e)
            {
                new PppException(ErrorCode.Critical, (uint)ServiceError.AgentManagerConnected, Omron.Alranor.Modules.Ppp.Properties.Resources.IDS_E_AgentManagerConnected, e);
            }
        }

        /// <summary>
        /// 切断時に発行されるメッセージを処理するメソッドです。
        /// </summary>
        /// <param name="hardwareKey"></param>
        public void OnDisconnected(String hardwareKey)
        {
            try
            {
                PppLogger.AgentManTrace.TraceInformation(Omron.Alranor.Modules.Ppp.Properties.ServiceResources.IDS_Event_AgentManager_Disconnected);
                Disconnected(hardwareKey);
            }
            catch (Exception e)
            {
                new PppException(ErrorCode.Critical, (uint)ServiceError.AgentManagerDisconnected, Omron.Alranor.Modules.Ppp.Properties.Resources.IDS_E_AgentManagerDisconnected, e);
            }
        }
        #endregion

        #region プライベートメソッドです。

        /// <summary>
        /// GroupAgentを起動/追加するためのメソッドです。
        /// </summary>
        /// <param name="hardwareKey">
        /// USBデバイスのプロパティ</param>
        private void Installed(String hardwareKey)
        {
            // Every worker here takes the same SyncRoot lock, so the find-then-create sequence
            // below runs as one step with respect to the other workers.
            lock (Context.SyncRoot)
            {
                IUsbDevice Device = PppDeviceManager.GetDevice(hardwareKey);
                // An unknown key, or a device with no group names, ends the install quietly
                // without creating any agents.
                if (Device == null) return;

                String[] groups = Context.PppSettings.Devices.GetGroupNames(Device.Name, hardwareKey);
                if (groups == null) return;

                foreach (String g in groups)
                {
                    // Groups that already have an agent for this key are skipped, so repeated
                    // install or connect events create no duplicates.
                    if (AgentList.Find(g, hardwareKey) == null)
                    {
                        // The setting is looked up by device name and key only, so every group of
                        // one device gets the same assembly and class.
                        AgentSetting s = Context.PppSettings.Devices.GetAgentSetting(Device.Name, hardwareKey);

                        // dllを参照し、GroupAgentのインスタンスを生成する
                        String path = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                        // The assembly path is relative to the folder of the running executable.
                        // If the file is absent, the PppException thrown here stops the loop, and
                        // agents already made for earlier groups stay registered and started.
                        String filename = Path.Combine(path, s.Assembly);
                        if(File.Exists(filename) == false)
                        {
                            throw new PppException(ErrorCode.Critical, (uint)ServiceError.AgentLiblaryNotFound, 
                                Omron.Alranor.Modules.Ppp.Properties.Resources.IDS_E_AgentLiblaryNotFound + " (" + s.Assembly + ")"
                                );
                        }
                        Assembly agentAssembly = Assembly.LoadFrom(filename);
                        Type agentType = agentAssembly.GetType(s.Class);
                        // The configured class must offer a public static CreateInstance that
                        // takes a group name, the device and the settings, and returns something
                        // that can be cast to IPppAgent.
                        MethodInfo agentInfo = agentType.GetMethod("CreateInstance", BindingFlags.Public | BindingFlags.Static);
                        IPppAgent agent = (IPppAgent)agentInfo.Invoke(null, new object[] { g, Device, Context.PppSettings });

                        // リストに登録する
                        AgentList.Add(agent);
                        // 初期化する
                        agent.Start();
                    }
                }
            }
        }

        /// <summary>
        /// GroupAgentを再追加するためのメソッドです。
        /// </summary>
        /// <param name="hardwareKey">
        /// USBデバイスのプロパティ</param>
        private void Reinstalled(String hardwareKey)
        {
            // A reinstall is handled exactly like a connect, and the connect path itself installs
            // agents when none exist for the key.
            Connected(hardwareKey);
        }

        /// <summary>
        /// GroupAgentを停止/削除するためのメソッドです。
        /// </summary>
        /// <param name="hardwareKey">
        /// USBデバイスのプロパティ</param>
        private void Uninstalled(String hardwareKey)
        {
            lock (Context.SyncRoot)
            {
                // Here the name comes from ToName rather than GetDevice, so this lookup does not
                // need a device object.
                String name = PppDeviceManager.ToName(hardwareKey);

                String[] groups = Context.PppSettings.Devices.GetGroupNames(name, hardwareKey);
                if (groups != null)
                {
                    foreach (String group in groups)
                    {
                        IPppAgent agent = AgentList.Find(group, hardwareKey);
                        // Each agent found is only sent an uninstall message; none is removed from
                        // AgentList here.
                        if (agent != null) agent.PostMessage(new DeviceUninstalledMessage());
                    }
                }
            }
        }

        /// <summary>
        /// デバイスの接続を開始するためのメソッドです。
        /// </summary>
        /// <param name="hardwareKey">
        /// USBデバイスのプロパティ</param>
        private void Connected(String hardwareKey)
        {
            lock (Context.SyncRoot)
            {
                IUsbDevice Device = PppDeviceManager.GetDevice(hardwareKey);
                if (Device == null) return;

                IProduct product = Device.GetProduct();
                // Connect uses a single group name taken from the product name, whereas install
                // and disconnect ask the settings for all group names of the device.
                String name = Context.PppSettings.Devices.GetGroupName(product.Name);
                if (string.IsNullOrEmpty(name) == false)
                {
                    IPppAgent agent = AgentList.Find(name, Device.HardwareKey);
                    if(agent == null)
                    {
                        // SyncRoot is already held here, and a C# lock is reentrant on the same
                        // thread, so the lock in Installed does not block.
                        Installed(hardwareKey);
                        // Found again because Installed returns nothing; the result stays null
                        // when Installed created no agent under this group name.
                        agent = AgentList.Find(name, Device.HardwareKey);
                    }
                    if (agent != null)
                    {
                        // RasConnectionManager decides, per group and key, whether the device may
                        // use a RAS connection. A refusal is logged as a warning and passed to the
                        // agent as a rejected message; the agent is not stopped.
                        if(RasConnectionManager.IsRasConnectionAccepted(name, Device.HardwareKey) == true)
                        {
                            agent.PostMessage(new RasConnectionAcceptedMessage());
                        }
                        else
                        {
                            PppLogger.EventLog.TraceWarning(
                                agent.AgentName + " : " + Omron.Alranor.Modules.Ppp.Properties.ServiceResources.IDS_Information_AccessCountOver
                                );
                            agent.PostMessage(new RasConnectionRejectedMessage());
                        }
                    }
                }
                else
                {
                    // A product with no configured group gets only a warning, and no agent is
                    // created for it.
                    PppLogger.EventLog.TraceWarning(
                        product.Name + " : " + Omron.Alranor.Modules.Ppp.Properties.ServiceResources.IDS_Warning_NotSupport_Product
                        );
                }
            }
        }

        /// <summary>
        /// デバイスの切断を開始するためのメソッドです。
        /// </summary>
        /// <param name="hardwareKey">
        /// USBデバイスのプロパティ</param>
        private void Disconnected(String hardwareKey)
        {
            lock (Context.SyncRoot)
            {
                String name = PppDeviceManager.ToName(hardwareKey);

                // Disconnect works like uninstall: for each group, the agent for this key gets a
                // disconnected message if it exists, and missing agents are skipped.
                String[] groups = Context.PppSettings.Devices.GetGroupNames(name, hardwareKey);
                if (groups != null)
                {
                    foreach (String group in groups)
                    {
                        IPppAgent agent = AgentList.Find(group, hardwareKey);
                        if (agent != null) agent.PostMessage(new DeviceDisconnectedMessage());
                    }
                }
            }
        }
        #endregion
    }
}
