/*
 * Runs as a Windows service that loads settings on start, reads the system's link-local
 * autoconfiguration flag to pick a state, and opens two named-pipe WCF hosts. In the Normal state
 * it fills the interface table from saved settings and starts two timers. One timer finds new
 * adapters and starts an agent and a MediaSense for each valid one. The other timer calls Update
 * on every MediaSense, and address-change events post each agent its DHCP flag and address list.
 * All three callbacks serialize on mEventSync and return early once mStopRequested is set, and
 * Terminate closes the hosts and waits for the agents.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Data;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using Omron.Alranor.Modules.Tracing;

namespace Omron.Alranor.Modules.AutoIP
{
	public class AutoIpWinService : ServiceBase
	{
		/// <summary>
		/// Held by both timer callbacks and the address-change handler, so adapter walks, agent
		/// creation and MediaSense updates never overlap.
		/// </summary>
		private static object mEventSync = new object();
		/// <summary>
		/// Adapter names already handled. A name is added once its NetworkInterface is found,
		/// whether or not it validated, so a rejected adapter is not retried. A name missing from
		/// the managed list is not added, so it is retried on the next tick.
		/// </summary>
		private static List<string> mDetectedNicIDs = new List<string>();

		private IContainer components = null;
		private ServiceHost publisherHost = null;
		private ServiceHost autoIpServiceHost = null;
		/// <summary>
		/// Kept in static fields so the System.Threading timers stay referenced and are not
		/// collected while the service runs.
		/// </summary>
		private static Timer mMediaSenseTimer = null;
		private static Timer mNicDetectionTimer = null;
		/// <summary>
		/// Holds one MediaSense per started agent. It is only created in the Normal state, which is
		/// also the only state that starts the timer that reads it.
		/// </summary>
		private List<MediaSense> mMedias;
		/// <summary>
		/// Set by Terminate. Callbacks test it before taking the lock, so a callback already inside
		/// the lock still finishes its pass.
		/// </summary>
		private bool mStopRequested;

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		/// <param name="disposing">マネージリソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region コンポーネント デザイナで生成されたコード

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// AutoIpWinService
			// 
			this.CanShutdown = true;
			this.ServiceName = "Service1";
		}

		#endregion
		
		public AutoIpWinService()
		{
			InitializeComponent();
		}

		~AutoIpWinService()
		{
			OnStop();
		}

		/// <summary>
		/// A missing key or a missing value counts as enabled, because the default is 1. Only an
		/// explicit 0 returns false. The cast expects the value to be stored as a DWORD.
		/// </summary>
		private Boolean IsApipaEnabled()
		{
			const string REG_PATH = @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters";
			bool ret = true;
			Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(REG_PATH);
			if (key != null)
			{
				int val = (int)key.GetValue("IPAutoconfigurationEnabled", 1);
				if (val == 0)
				{
					ret = false;
				}
				key.Close();
			}
			return (ret);
		}

		protected override void OnStart(string[] args)
		{
			AutoIpLogger.ServiceTrace.TraceInformation(Properties.Resources.ServiceStarting);
			AutoIpLogger.EventLogTrace.TraceInformation(Properties.Resources.ServiceStarting);

			AutoIpWcfSetting autoIpWcfSetting = new AutoIpWcfSetting();
			ServiceInfo.Setting = new AutoIpSetting();
			ServiceInfo.Setting.Load();

			// The state is decided before the hosts open. The hosts open in either state, and a
			// host failure only logs a warning while start-up continues.
			if (IsApipaEnabled())
			{
				// With the system setting on, IsCheckApipa decides the outcome. If true, the state
				// stays ApipaEnabled, and no interfaces, agents or timers are set up below. If
				// false, the state is forced to Normal with a warning.
				if (ServiceInfo.Setting.IsCheckApipa)
				{
					ServiceInfo.State = AutoIpServiceState.ApipaEnabled;
					AutoIpLogger.ServiceTrace.TraceError(Properties.Resources.ServiceErrorApipaEnabled);
					AutoIpLogger.EventLogTrace.TraceError(Properties.Resources.ServiceErrorApipaEnabled);
				}
				else
				{
					ServiceInfo.State = AutoIpServiceState.Normal;
					AutoIpLogger.ServiceTrace.TraceWarning(Properties.Resources.ServiceForcedStart);
					AutoIpLogger.EventLogTrace.TraceWarning(Properties.Resources.ServiceForcedStart);
				}
			}
			else
			{
				ServiceInfo.State = AutoIpServiceState.Normal;
			}

			try
			{
				publisherHost = new ServiceHost(typeof(AutoIpSubscriptionService));
				publisherHost.AddServiceEndpoint(typeof(IAutoIpSubscriptionService), autoIpWcfSetting.GetBinding(), autoIpWcfSetting.GetAddress("net.pipe://localhost/Omron.Alranor.Modules.AutoIP.Subscription/"));
				publisherHost.Description.Behaviors.Add(autoIpWcfSetting.GetServiceThrottlingBehavior());
				publisherHost.Open();
				AutoIpLogger.ServiceTrace.TraceInformation("Opened Publish WCF");
			}
			catch (Exception ex)
			{
				AutoIpLogger.ServiceTrace.TraceWarning(Properties.Resources.WcfErrorCantOpenPublishService + ex.Message);
				AutoIpLogger.EventLogTrace.TraceWarning(Properties.Resources.WcfErrorCantOpenPublishService + ex.Message);
			}

			try
			{
				autoIpServiceHost = new ServiceHost(typeof(AutoIpService));
				autoIpServiceHost.AddServiceEndpoint(typeof(IAutoIpService), autoIpWcfSetting.GetBinding(), autoIpWcfSetting.GetAddress("net.pipe://localhost/Omron.Alranor.Modules.AutoIP/"));
				autoIpServiceHost.Description.Behaviors.Add(autoIpWcfSetting.GetServiceThrottlingBehavior());
				autoIpServiceHost.Open();
				AutoIpLogger.ServiceTrace.TraceInformation("Opened Service WCF");
			}
			catch (Exception ex)
			{
				AutoIpLogger.ServiceTrace.TraceWarning(Properties.Resources.WcfErrorCantOpenApiService + ex.Message);
				AutoIpLogger.EventLogTrace.TraceWarning(Properties.Resources.WcfErrorCantOpenApiService + ex.Message);
			}

			if (ServiceInfo.State == AutoIpServiceState.Normal)
			{
				// Rebuilt on every start from the saved interfaces, keyed by Id. A duplicate Id
				// would make Add throw.
				ServiceInfo.AutoIPInterfaces = new Dictionary<string, AutoIpInterface>();
				foreach (AutoIpInterface temp in AutoIpSetting.GetInterfaces())
				{
					ServiceInfo.AutoIPInterfaces.Add(temp.Id, temp);
				}

				mMedias = new List<MediaSense>();

				NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);
				int interval = ServiceInfo.Setting.Interval;
				// Negative intervals fall back to 500 ms for media sensing and 3000 ms for adapter
				// detection. A due time of 0 runs the first callback at once on a pool thread.
				if (interval < 0)
				{
					interval = 500;
				}
				mMediaSenseTimer = new Timer(new TimerCallback(this.MediaSenseTimerEvent), null, 0, interval);
				int detectionInterval = ServiceInfo.Setting.NicDetectionInterval;
				if (detectionInterval < 0)
				{
					detectionInterval = 3000;
				}
				mNicDetectionTimer = new Timer(new TimerCallback(this.NicDetectionTimerEvent), null, 0, detectionInterval);
			}

			AutoIpLogger.ServiceTrace.TraceInformation(Properties.Resources.ServiceStarted);
			AutoIpLogger.EventLogTrace.TraceInformation(Properties.Resources.ServiceStarted);
		}

		protected override void OnShutdown()
		{
			AutoIpLogger.ServiceTrace.TraceInformation("OnShutdown()");
			Terminate();
		}

		protected override void OnStop()
		{
			AutoIpLogger.ServiceTrace.TraceInformation("OnStop()");
			Terminate();
		}

		/// <summary>
		/// Shared by stop and shutdown. The stop flag is set first so that callbacks arriving later
		/// return without touching agents. Each host is closed only if it is not already Closed,
		/// and a close failure is only logged.
		/// </summary>
		private void Terminate()
		{
			AutoIpLogger.ServiceTrace.TraceInformation(Properties.Resources.ServiceStop);
			AutoIpLogger.EventLogTrace.TraceInformation(Properties.Resources.ServiceStop);

			mStopRequested = true;
			if (publisherHost != null && publisherHost.State != CommunicationState.Closed)
			{
				try
				{
					publisherHost.Close();
				}
				catch
				{
					AutoIpLogger.ServiceTrace.TraceWarning(Properties.Resources.WcfErrorCantClosePublishService);
					AutoIpLogger.EventLogTrace.TraceWarning(Properties.Resources.WcfErrorCantClosePublishService);
				}
			}
			if (autoIpServiceHost != null && autoIpServiceHost.State != CommunicationState.Closed)
			{
				try
				{
					autoIpServiceHost.Close();
				}
				catch
				{
					AutoIpLogger.ServiceTrace.TraceWarning(Properties.Resources.WcfErrorCantCloseApiService);
					AutoIpLogger.EventLogTrace.TraceWarning(Properties.Resources.WcfErrorCantCloseApiService);
				}
			}
			// Every agent is asked to stop and its TerminateEvent is collected, with one 3000 ms
			// wait covering all of them. The Count check skips WaitAll when there are no agents,
			// because WaitAll rejects an empty array.
			List<ManualResetEvent> list = new List<ManualResetEvent>();
			foreach (AutoIPAgent agent in AutoIPAgent.AllAgent.Values)
			{
				agent.Stop();
				list.Add(agent.TerminateEvent);
			}

			if (list.Count > 0 && !WaitHandle.WaitAll(list.ToArray(), 3000, false))
			{
				AutoIpLogger.ServiceTrace.TraceWarning(Properties.Resources.AgentErrorCantTerminate);
				AutoIpLogger.EventLogTrace.TraceWarning(Properties.Resources.AgentErrorCantTerminate);

				// After the timeout, any agent whose thread is not Stopped is aborted, and a
				// failed abort is logged. A second wait of up to 2000 ms follows.
				List<ManualResetEvent> list2 = new List<ManualResetEvent>();
				foreach (AutoIPAgent agent in AutoIPAgent.AllAgent.Values)
				{
					if (agent.ThreadState != ThreadState.Stopped)
					{
						try
						{
							AutoIpLogger.ServiceTrace.TraceWarning(Properties.Resources.AbortAgentThread + " : " + agent.Id);
							AutoIpLogger.EventLogTrace.TraceWarning(Properties.Resources.AbortAgentThread + " : " + agent.Id);
							list2.Add(agent.TerminateEvent);
							agent.Abort();
						}
						catch
						{
							AutoIpLogger.EventLogTrace.TraceWarning(Properties.Resources.CannotAbortAgentThread + " : " + agent.Id);
							AutoIpLogger.ServiceTrace.TraceWarning(Properties.Resources.CannotAbortAgentThread + " : " + agent.Id);
						}
					}
				}
				if (!WaitHandle.WaitAll(list.ToArray(), 2000, false))
				{
					AutoIpLogger.EventLogTrace.TraceWarning(Properties.Resources.CannotAbortAgentThread);
					AutoIpLogger.ServiceTrace.TraceWarning(Properties.Resources.CannotAbortAgentThread);
				}
			}
			AutoIpLogger.ServiceTrace.TraceInformation(Properties.Resources.ServiceStopped);
			AutoIpLogger.EventLogTrace.TraceInformation(Properties.Resources.ServiceStopped);
		}

		/// <summary>
		/// Each tick calls Update on every MediaSense under the shared lock. The list only grows
		/// inside NicDetectionTimerEvent under the same lock, so the enumeration never meets a
		/// concurrent Add.
		/// </summary>
		private void MediaSenseTimerEvent(Object state)
		{
			if (mStopRequested)
			{
				return;
			}
			lock (mEventSync)
			{
				AutoIpLogger.ServiceTrace.Trace("MediaSenseTimerEvent()");
				foreach (MediaSense media in mMedias)
				{
					media.Update();
				}
			}
		}

		/// <summary>
		/// Maps NetworkInterface.Id to the interface. If enumeration throws, whatever was collected
		/// is returned, possibly empty. Callers then treat those adapters as not found, so they are
		/// retried later.
		/// </summary>
		private Dictionary<string, NetworkInterface> GetNicInformation()
		{
			Dictionary<string, NetworkInterface> nics = new Dictionary<string, NetworkInterface>();
			try
			{
				foreach (NetworkInterface temp in NetworkInterface.GetAllNetworkInterfaces())
				{
					nics.Add(temp.Id, temp);
				}
			}
			catch (Exception ex)
			{
				AutoIpLogger.ServiceTrace.Trace("Failed to NetworkInterface.GetAllNetworkInterfaces(). " + ex.Message);
			}
			return (nics);
		}

		/// <summary>
		/// Fetches the raw adapter buffer, copies its first record into IPAdapterInfo, and follows
		/// NextPointer through the native linked list. A Win32Exception or a null buffer ends this
		/// tick quietly, and the next tick tries again.
		/// </summary>
		private void NicDetectionTimerEvent(Object state)
		{
			if (mStopRequested)
			{
				return;
			}
			lock (mEventSync)
			{
				AutoIpLogger.ServiceTrace.Trace("NicDetectionTimerEvent()");

				// Filled lazily, at most once per tick, and only when an unseen adapter name
				// appears.
				Dictionary<string, NetworkInterface> nics = null;
				IPAdapterInfo AdapterInfo = new IPAdapterInfo();
				byte[] info;
				
				try
				{
					info = MediaSenseIPHelper.GetAdapterInfos();
				}
				catch (System.ComponentModel.Win32Exception ex)
				{
					AutoIpLogger.ServiceTrace.Trace("Win32Exception: " + ex.ErrorCode);
					return;
				}
				
				if (info == null)
				{
					return;
				}

				MemoryCopier.ByteArray_To_IPAdapterInfo(ref AdapterInfo, info, Marshal.SizeOf(AdapterInfo));
				IntPtr next;
				do
				{
					if (!(mDetectedNicIDs.Contains(AdapterInfo.AdapterName)))
					{
						AutoIpLogger.ServiceTrace.TraceInformation("Detect " + AdapterInfo.AdapterName);
						if (nics == null)
						{
							nics = GetNicInformation();
						}
						// The native AdapterName is matched against the managed Id. A match marks
						// the adapter as handled.
						if (nics.ContainsKey(AdapterInfo.AdapterName))
						{
							NetworkInterface nic = nics[AdapterInfo.AdapterName];
							if (AutoIpUtil.ValidateAdapter(nic))
							{
								// SettingSync guards the shared AutoIPInterfaces table. Saved
								// Active and LastIPAddress values are reused when the Id is known;
								// otherwise a new entry is created and registered.
								lock (ServiceInfo.SettingSync)
								{
									AutoIpLogger.ServiceTrace.TraceInformation("Create Agent " + nic.Name);
									AutoIpInterface _interface;
									if (ServiceInfo.AutoIPInterfaces.ContainsKey(nic.Id))
									{
										_interface = ServiceInfo.AutoIPInterfaces[nic.Id];
									}
									else
									{
										_interface = new AutoIpInterface(nic.Id);
										ServiceInfo.AutoIPInterfaces.Add(_interface.Id, _interface);
									}
									// The agent is started before its MediaSense is added, so
									// every tracked MediaSense refers to a running agent.
									AutoIPAgent agent = AutoIPAgent.CreateInstance(nic.Id, _interface.Active, _interface.LastIPAddress, nic);
									agent.Start();
									mMedias.Add(new MediaSense(agent, nic));
								}
							}
							mDetectedNicIDs.Add(AdapterInfo.AdapterName);
						}
					}
					// The loop ends when NextPointer is zero. The do-while always processes the
					// first record, which exists once info is non-null.
					next = AdapterInfo.NextPointer;
					if (next != IntPtr.Zero)
					{
						MemoryCopier.IntPtr_To_IPAdapterInfo(ref AdapterInfo, next, Marshal.SizeOf(AdapterInfo));
					}
				} while (next != IntPtr.Zero);
			}
		}

		/// <summary>
		/// For each adapter that has an agent (AllAgent is looked up by adapter name), this
		/// collects the DhcpEnabled flag and every address in the IPAddressList chain, then posts
		/// an AddressChangeMessage.
		/// </summary>
		private void NetworkChange_NetworkAddressChanged(Object sender, EventArgs e)
		{
			if (mStopRequested)
			{
				return;
			}
			lock (mEventSync)
			{
				AutoIpLogger.ServiceTrace.Trace("NetworkChange_NetworkAddressChanged()");
				IPAdapterInfo AdapterInfo = new IPAdapterInfo();
				byte[] info;
				try
				{
					info = MediaSenseIPHelper.GetAdapterInfos();
				}
				catch (System.ComponentModel.Win32Exception ex)
				{
					AutoIpLogger.ServiceTrace.Trace("Win32Exception: " + ex.ErrorCode);
					return;
				}

				if (info == null)
				{
					return;
				}

				MemoryCopier.ByteArray_To_IPAdapterInfo(ref AdapterInfo, info, Marshal.SizeOf(AdapterInfo));
				IPAddrString AddressList = new IPAddrString();
				IntPtr next;
				do
				{
					if (AutoIPAgent.AllAgent.ContainsKey(AdapterInfo.AdapterName))
					{
						AutoIPAgent agent = AutoIPAgent.AllAgent[AdapterInfo.AdapterName];
						// Any nonzero DhcpEnabled value becomes true.
						bool isDyn = Convert.ToBoolean(AdapterInfo.DhcpEnabled);
						List<string> addressList = new List<string>();
						// The first address is embedded in the adapter record, and further ones
						// are reached through NextPointer. For example, an adapter with two
						// addresses yields the embedded one plus one copied node, giving an array
						// of two.
						addressList.Add(AdapterInfo.IPAddressList.IPAddressString);
						AutoIpLogger.ServiceTrace.TraceInformation("ListItem.IPAddressString: " + AdapterInfo.IPAddressList.IPAddressString);
						IntPtr currentAddress = AdapterInfo.IPAddressList.NextPointer;
						while (currentAddress != IntPtr.Zero)
						{
							MemoryCopier.IntPtr_To_IPAddrString(ref AddressList, currentAddress, Marshal.SizeOf(AddressList));
							addressList.Add(AddressList.IPAddressString);
							AutoIpLogger.ServiceTrace.TraceInformation("ListItem.IPAddressString: " + AddressList.IPAddressString);
							currentAddress = AddressList.NextPointer;
						}
						AddressChangeMessage message = new AddressChangeMessage(isDyn, addressList.ToArray());
						// A failed post is only logged, and the walk goes on to the remaining
						// adapters.
						try
						{
							agent.PostMessage(message);
						}
						catch
						{
							AutoIpLogger.ServiceTrace.TraceWarning("can't post message. ID is " + agent.Id);
						}
					}
					next = AdapterInfo.NextPointer;
					if (next != IntPtr.Zero)
					{
						MemoryCopier.IntPtr_To_IPAdapterInfo(ref AdapterInfo, next, Marshal.SizeOf(AdapterInfo));
					}
				} while (next != IntPtr.Zero);
			}
		}
	}
}
