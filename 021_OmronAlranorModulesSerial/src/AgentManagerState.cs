/*
 * Reacts to USB device and power events on behalf of the agent manager. Each public On* method
 * logs the event and calls a private worker. Each worker holds Context.SyncRoot, gets the device's
 * group names from SerialSettings.Devices, and looks up agents in AgentList by group and hardware
 * key. Installed loads each agent class from its assembly by reflection, then adds and starts one
 * agent per group that lacks one. Uninstalled and Disconnected only post messages to agents that
 * already exist. Connected installs on demand, then posts Accepted or Rejected depending on
 * ConnectionManager.
 */
using System;
using System.Linq;
using System.Reflection;
using System.IO;
using System.ServiceProcess;
using Omron.Alranor.Modules.Device;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.Serial.Properties;
using Omron.Alranor.Modules.Tracing;

namespace Omron.Alranor.Modules.Serial
{
	#region internal class AgentManagerState

	/// <summary class="summarytypography">
	///  Serial通信AgentManager状態基本クラスを提供します。
	/// </summary>
	internal class AgentManagerState : IAgentManagerState
	{
		/// <summary>
		/// The messages the agent manager handles: the device change and power events.
		/// </summary>
		public enum MessageType
		{
			/// <summary>
			/// Each member takes the numeric value of the matching UsbEventType, so the int
			/// EventType carried by device change and power messages lines up with this enum.
			/// </summary>
			device_uninstalled = UsbEventType.DeviceUninstalled,
			device_installed = UsbEventType.DeviceInstalled,
			device_disconnected = UsbEventType.DeviceDisconnected,
			device_connected = UsbEventType.DeviceConnected,
			device_suspend = UsbEventType.SuspendPowerEvent,
			device_resume = UsbEventType.ResumePowerEvent,
		}

		/// <summary class="summarytypography">
		/// 名前を取得します。
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Shared context that supplies the SyncRoot lock and the SerialSettings used by every
		/// worker.
		/// </summary>
		protected AgentManagerContext Context;
		
		/// <summary class="summarytypography">
		/// AgentManagerState クラスのインスタンスを初期化します。
		/// </summary>
		public AgentManagerState(AgentManagerContext context)
		{
			this.Context = context;
			// Uses the runtime type name, so a derived state reports its own class name.
			this.Name = this.GetType().Name;
		}

		/// <summary>
		/// Resume only logs. No agent is reconnected here.
		/// </summary>
		public void OnResume()
		{
			Logger.AgentManTrace.TraceInformation(Resources.IDS_Event_AgentManager_Resume);
			Logger.EventLogTrace.TraceInformation(Resources.IDS_Event_AgentManager_Resume);
		}

		public void OnSuspend()
		{
			Logger.AgentManTrace.TraceInformation(Resources.IDS_Event_AgentManager_Suspend);
			Logger.EventLogTrace.TraceInformation(Resources.IDS_Event_AgentManager_Suspend);

			// Suspend is handled as a disconnect of every listed agent's device. The enumeration
			// itself runs outside SyncRoot; each Disconnected call takes the lock on its own.
			foreach (ISerialAgent agent in AgentList.Values)
			{
				this.OnDisconnected(agent.TargetDevice.HardwareKey);
			}
		}

		/// <summary>
		/// A SerialException, such as the missing-library error 0x501 thrown by Installed, is
		/// stored in ServiceMain.Error. Any other exception is wrapped in a SerialException with
		/// code 0x504 and is not rethrown.
		/// </summary>
		public void OnInstalled(string hardwareKey)
		{
			try
			{
				Logger.AgentManTrace.TraceInformation(Resources.IDS_Event_AgentManager_Installed);
				this.Installed(hardwareKey);
			}
			catch (SerialException ex)
			{
				ServiceMain.Error = ex;
			}
			catch (Exception ex)
			{
				//想定しないもの
				// ReSharper disable ObjectCreationAsStatement
				new SerialException((uint)ExceptionSeed.CustomError, SerialException.ExceptionCodeSeed | 0x504, Resources.IDS_E_AgentManagerInstalled, ex);
				// ReSharper restore ObjectCreationAsStatement
			}
		}

		/// <summary>
		/// Every exception, SerialException included, is wrapped with code 0x506 and not rethrown;
		/// OnConnected and OnDisconnected follow the same pattern with 0x507 and 0x508.
		/// </summary>
		public void OnUninstalled(string hardwareKey)
		{
			try
			{
				Logger.AgentManTrace.TraceInformation(ServiceResources.IDS_Event_AgentManager_Uninstalled);
				this.Uninstalled(hardwareKey);
			}
			catch (Exception ex)
			{
				// ReSharper disable ObjectCreationAsStatement
				new SerialException((uint)ExceptionSeed.CustomError, SerialException.ExceptionCodeSeed | 0x506, Resources.IDS_E_AgentManagerUninstalled, ex);
				// ReSharper restore ObjectCreationAsStatement
			}
		}

		public void OnConnected(string hardwareKey)
		{
			try
			{
				Logger.AgentManTrace.TraceInformation(ServiceResources.IDS_Event_AgentManager_Connected);
				this.Connected(hardwareKey);
			}
			catch (Exception ex)
			{
				// ReSharper disable ObjectCreationAsStatement
				new SerialException((uint)ExceptionSeed.CustomError, SerialException.ExceptionCodeSeed | 0x507, Resources.IDS_E_AgentManagerConnected, ex);
				// ReSharper restore ObjectCreationAsStatement
			}
		}

		public void OnDisconnected(string hardwareKey)
		{
			try
			{
				Logger.AgentManTrace.TraceInformation(ServiceResources.IDS_Event_AgentManager_Disconnected);
				this.Disconnected(hardwareKey);
			}
			catch (Exception ex)
			{
				// ReSharper disable ObjectCreationAsStatement
				new SerialException((uint)ExceptionSeed.CustomError, SerialException.ExceptionCodeSeed | 0x508, Resources.IDS_E_AgentManagerDisconnected, ex);
				// ReSharper restore ObjectCreationAsStatement
			}
		}

		private void Installed(string hardwareKey)
		{
			lock (this.Context.SyncRoot)
			{
				// If no USB device is found for the key, nothing is installed.
				IUsbDevice usbDevice = SerialDeviceManager.GetDevice(hardwareKey, Scope.UsbDevice);
				if (usbDevice == null)
				{
					return;
				}

				IProduct product = usbDevice.GetProduct();

				// A product with no group name in the settings counts as unsupported: it is logged
				// to the event log and no agent is created.
				string groupName = this.Context.SerialSettings.Devices.GetGroupName(product.Name);
				if (string.IsNullOrEmpty(groupName))
				{
					Logger.EventLogTrace.TraceWarning(product.Name + " : " + ServiceResources.IDS_Warning_NotSupport_Product);
					return;
				}

				// The groups to create agents for come from the device name and key, not from the
				// product's group name.
				string[] groups = this.Context.SerialSettings.Devices.GetGroupNames(usbDevice.Name, hardwareKey);
				if (groups == null)
				{
					return;
				}

				foreach (string group in groups)
				{
					// Skipping groups that already have an agent keeps repeated install events
					// from creating a second agent.
					if (AgentList.Find(group, hardwareKey) != null)
					{
						continue;
					}

					// The setting is looked up by device and key, so every group in the loop loads
					// the same assembly and class.
					AgentSetting agentSetting = this.Context.SerialSettings.Devices.GetAgentSetting(usbDevice.Name, hardwareKey);

					// The agent library is looked for next to the entry assembly. If it is
					// missing, the exception leaves the loop, and agents already started for
					// earlier groups stay in AgentList.
					string dllpath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), agentSetting.Assembly);
					if (!File.Exists(dllpath))
					{
						throw new SerialException((uint) ExceptionSeed.CustomError, SerialException.ExceptionCodeSeed | 0x501, Resources.IDS_E_AgentLiblaryNotFound + " (" + agentSetting.Assembly + ")");
					}

					Assembly dll = Assembly.LoadFrom(dllpath);
					Type type = dll.GetType(agentSetting.Class);
					// The agent class must expose a public static CreateInstance taking (group,
					// IUsbDevice, SerialSettings) and returning an ISerialAgent. If the class name
					// is not found, GetType returns null and the failure reaches OnInstalled's
					// general catch.
					MethodInfo methodCreateInstance = type.GetMethod("CreateInstance", BindingFlags.Static | BindingFlags.Public);
					ISerialAgent agent = (ISerialAgent)methodCreateInstance.Invoke(null, new object[] { group, usbDevice, this.Context.SerialSettings });

					// The agent is listed before Start, so later lookups by group and key find it.
					AgentList.Add(agent);
					agent.Start();
				}
			}
		}

		private void Uninstalled(string hardwareKey)
		{
			lock (this.Context.SyncRoot)
			{
				// The device name is derived from the key alone rather than by querying the
				// device.
				string deviceName = SerialDeviceManager.ToName(hardwareKey);
				string[] groups = this.Context.SerialSettings.Devices.GetGroupNames(deviceName, hardwareKey);
				if (groups == null)
				{
					return;
				}

				// Agents are not removed from AgentList here; they are only sent
				// UninstalledMessage.
				foreach (ISerialAgent agent in groups.Select(group => AgentList.Find(group, hardwareKey)).Where(agent => agent != null))
				{
					agent.PostMessage(new UninstalledMessage());
				}
			}
		}

		private void Connected(string hardwareKey)
		{
			lock (this.Context.SyncRoot)
			{
				IUsbDevice usbDevice = SerialDeviceManager.GetDevice(hardwareKey, Scope.UsbDevice);
				if (usbDevice == null)
				{
					return;
				}

				IProduct product = usbDevice.GetProduct();

				// Unlike Installed, only the single group from the product name is used here.
				string groupName = this.Context.SerialSettings.Devices.GetGroupName(product.Name);
				if (!string.IsNullOrEmpty(groupName))
				{
					// When no agent exists, Installed is called while SyncRoot is still held; lock
					// is reentrant on the same thread, so the nested lock succeeds.
					ISerialAgent agent = AgentList.Find(groupName, usbDevice.HardwareKey);
					if (agent == null)
					{
						//対象のエージェントが存在しない。
						this.Installed(hardwareKey);
						// This is still null if the install added no agent for this group, for
						// example when GetGroupNames returned null; in that case nothing is
						// posted.
						agent = AgentList.Find(groupName, usbDevice.HardwareKey);
					}

					if (agent != null)
					{
						// ConnectionManager decides whether another connection for this group and
						// key is within the channel limit.
						if (ConnectionManager.IsConnectionAccepted(groupName, usbDevice.HardwareKey))
						{
							agent.PostMessage(new AcceptedMessage());
						}
						else
						{
							//チャンネル上限値を超えたら情報イベントログを出力して拒否する
							Logger.EventLogTrace.TraceWarning(agent.AgentName + " : " + ServiceResources.IDS_Information_AccessCountOver);
							agent.PostMessage(new RejectedMessage());
						}
					}
				}
				else
				{
					Logger.EventLogTrace.TraceWarning(product.Name + " : " + ServiceResources.IDS_Warning_NotSupport_Product);
				}
			}
		}

		private void Disconnected(string hardwareKey)
		{
			lock (this.Context.SyncRoot)
			{
				// The group names come the same way as in Uninstalled, but each existing agent
				// receives a DisconnectedMessage instead.
				string deviceName = SerialDeviceManager.ToName(hardwareKey);
				Logger.AgentManTrace.TraceInformation("Disconnected() " + deviceName);

				string[] groups = this.Context.SerialSettings.Devices.GetGroupNames(deviceName, hardwareKey);
				if (groups == null)
				{
					return;
				}
				
				foreach (string group in groups)
				{
					Logger.AgentManTrace.TraceInformation("Disconnected() group:" + group);

					ISerialAgent agent = AgentList.Find(group, hardwareKey);
					if (agent != null)
					{
						agent.PostMessage(new DisconnectedMessage());
					}
				}
			}
		}
	}

	#endregion
}
