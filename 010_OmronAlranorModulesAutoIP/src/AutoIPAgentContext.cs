/*
 * Holds the per-adapter state machine context and performs the OS calls that give an adapter its
 * automatic address. CreateInstance builds the context, registers the six states, starts in
 * LinkDownState and maps each AutoIpEventType to a handler name. The states then drive the address
 * request and advertise workers through the Start and Stop methods. They install the result with
 * AddIPAddress and remove it with DeleteIPAddress, which are linked by the NTEContext handle that
 * one stores and the other consumes. MoveNextState reports every transition to the publisher.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.AutoIP.Properties;

#endregion

namespace Omron.Alranor.Modules.AutoIP
{
    public class AutoIPAgentContext : AgentContextBase<IAutoIPAgentState>
    {
        #region Fields

        private IPAddress           mIPAddress;
        /// <summary>
        /// This address is the starting candidate for the next address request, and it is
        /// overwritten on every successful AddIPAddress.
        /// </summary>
        private IPAddress           mLastIPAddress;
        /// <summary>
        /// The handle from the OS add call is the only input DeleteIPAddress passes to the OS, and
        /// it is IntPtr.Zero whenever no address is held.
        /// </summary>
        private IntPtr              mNTEContext;
        private string              mId;
        private bool                mActive;
        private AutoIpPublishService mPublisher;
        private AddressRequest      mAddressRequest;
        private AddressAdvertise    mAddressAdvertise;
        private AutoIpError         mError;
        private bool                mDhcpEnabled;
        private string              mAdapterName;
        private string              mAdapterDescription;
        private PhysicalAddress     mPhysicalAddress;
        /// <summary>
        /// These entries are copied into every new AddressRequest; this class never fills the list
        /// itself, so callers add to it through RejectList.
        /// </summary>
        private List<string>        mRejectList;

        /// <summary>
        /// A return of 0 from this call is treated as success, and any other value as failure.
        /// </summary>
        [DllImport("iphlpapi.dll", EntryPoint = "DeleteIPAddress", SetLastError = true)]
        private static extern  uint DeleteIPAddress(IntPtr NTEContext);

        #endregion

        #region Constructors

        public AutoIPAgentContext()
        {
            this.mIPAddress = IPAddress.Parse("0.0.0.0");
            this.mLastIPAddress = IPAddress.Parse("0.0.0.0");
            this.mNTEContext = IntPtr.Zero;
            this.mPublisher = new AutoIpPublishService();
            this.mActive = false;
            this.mAdapterName = "";
            this.mAdapterDescription = "";
            this.mPhysicalAddress = null;
            this.mRejectList = new List<string>();
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// The states receive the context before it is fully set up. Callers such as
        /// AutoIPAgent.CreateInstance then fill in Id, LastIPAddress and the adapter details before
        /// any event is delivered.
        /// </summary>
        public static AutoIPAgentContext CreateInstance()
        {
            AutoIPAgentContext context = new AutoIPAgentContext();
            List<IAgentState> states = new List<IAgentState>();
            
            states.Add(new AutoIPDoingState(context));
            states.Add(new AutoIPDoneState(context));
            states.Add(new LinkDownState(context));
            states.Add(new SuspendedState(context));
            states.Add(new AdapterLostState(context));
            states.Add(new AutoIPMoratriumState(context));

            context.AddAgentState(states.ToArray());
            // A new agent always starts as LinkDown, so it requests an address only after a LinkUp
            // event arrives.
            context.SetInitialState(typeof(LinkDownState).FullName);
            // The handler names match the state methods, for example OnLinkUp, OnSuspend and
            // OnResume, which receive the arguments packed by the message classes.
            context.AddEventHandler((int)AutoIpEventType.LinkUp,"OnLinkUp");
            context.AddEventHandler((int)AutoIpEventType.LinkDown, "OnLinkDown");
            context.AddEventHandler((int)AutoIpEventType.AdapterDisabled, "OnAdapterDisabled");
            context.AddEventHandler((int)AutoIpEventType.AutoIPSuccess, "OnAutoIPSuccess");
            context.AddEventHandler((int)AutoIpEventType.AutoIPFailed, "OnAutoIPFailed");
            context.AddEventHandler((int)AutoIpEventType.Suspend, "OnSuspend");
            context.AddEventHandler((int)AutoIpEventType.Resume, "OnResume");
            context.AddEventHandler((int)AutoIpEventType.AddressChange, "OnAddressChange");
            return context;
        }

        /// <summary>
        /// The old State is read before the base transition and the new one after it, so the
        /// publisher receives the actual pair. The shown callers invoke this while holding
        /// SyncRoot.
        /// </summary>
        public override void MoveNextState(String stateName)
        {
            AutoIPState oldState = ((IAutoIPAgentState) base.CurrentState).State;
            base.MoveNextState(stateName);
            AutoIPState newState = ((IAutoIPAgentState) base.CurrentState).State;
            //State Change Event 為外部之Application 通知IP位址改變。
            this.mPublisher.OnMoveNextState(mId, oldState, newState);
            AutoIpLogger.AgentTrace.TraceInformation("Agent changed to " + newState + " from " + oldState + ". ID is " + mId);
        }

        /// <summary>
        /// The result is three lines (name, description and Id), which are appended to the
        /// event-log messages in this class and in the states.
        /// </summary>
        public string GetAdapterInfo()
        {
            return this.AdapterName + Environment.NewLine +
                    this.AdapterDescription + Environment.NewLine +
                    this.Id;
        }
        #endregion

        #region Public Properties

        public List<string> RejectList
        {
            get { return this.mRejectList; }
        }

        #endregion

        #region Public Properties

        public IPAddress IPAddress
        {
            get { return this.mIPAddress; }
            set { this.mIPAddress = value; }
        }
        public PhysicalAddress PhysicalAddress
        {
            get { return this.mPhysicalAddress; }
            set { this.mPhysicalAddress = value; }
        }
        public bool DhcpEnabled
        {
            get { return this.mDhcpEnabled; }
            set { this.mDhcpEnabled = value; }
        }

        public string AdapterName
        {
            get { return this.mAdapterName; }
            set { this.mAdapterName = value; }
        }

        public string AdapterDescription
        {
            get { return this.mAdapterDescription; }
            set { this.mAdapterDescription = value; }
        }

        public bool Active
        {
            get { return this.mActive; }
            set { this.mActive = value; }
        }
        public AutoIpError Error
        {
            get { return this.mError; }
            set { this.mError = value; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// A new AddressRequest is built on each call, seeded with the last used address. The
        /// caller should stop any previous request first, because the field is overwritten without
        /// stopping it.
        /// </summary>
        public void StartAddressRequest()
        {
            AutoIpLogger.AgentTrace.TraceInformation("Agent start Address Request. ID is " + mId);
            AddressRequest request = new AddressRequest(base.MessageQueue,
                this.mLastIPAddress,
                IPAddress.Parse("0.0.0.0"),
                this.Id,
                this.mPhysicalAddress);

            // Only when rejects exist are they handed over and SetNextIPAddress called; both steps
            // happen before Start, so the worker never runs with an incomplete list.
            if (this.RejectList.Count != 0)
            {
                request.RejectList.AddRange(this.RejectList);
                //前回使用していたIPAddressはあせて排除する。
                request.SetNextIPAddress();
            }

            request.Start();
            this.mAddressRequest = request;
        }

        public void StartAddressAdvertise()
        {
            AutoIpLogger.AgentTrace.TraceInformation("Agent start Address Advertise. ID is " + mId);
            AddressAdvertise advertise = new AddressAdvertise(base.MessageQueue, this.mIPAddress, this.mIPAddress, this.Id, this.mPhysicalAddress);
            advertise.Start();
            this.mAddressAdvertise = advertise;
        }

        /// <summary>
        /// Stop signals the worker, then waits up to 1000 ms. If the worker has not finished by
        /// then it is aborted. Clearing the field makes repeated calls, and calls made before any
        /// start, do nothing.
        /// </summary>
        public void StopAddressRequest()
        {
            AutoIpLogger.AgentTrace.TraceInformation("Agent stop Address Request. ID is " + mId);
            if(this.mAddressRequest != null)
            {
                this.mAddressRequest.Stop();
                if( ! this.mAddressRequest.Join(1000))
                {
                    this.mAddressRequest.Abort();
                    AutoIpLogger.AgentTrace.TraceInformation("Agent abort Address Request. ID is " + mId);
                }
                this.mAddressRequest = null;
            }
        }
        /// <summary>
        /// This follows the same stop, 1000 ms join, then abort sequence as StopAddressRequest,
        /// applied to the advertise worker.
        /// </summary>
        public void StopAddressAdvertise()
        {
            AutoIpLogger.AgentTrace.TraceInformation("Agent stop Address Advertise. ID is " + mId);
            if (this.mAddressAdvertise != null)
            {
                this.mAddressAdvertise.Stop();
                if (!this.mAddressAdvertise.Join(1000))
                {
                    this.mAddressAdvertise.Abort();
                    AutoIpLogger.AgentTrace.TraceInformation("Agent abort Address Advertise. ID is " + mId);
                }
                this.mAddressAdvertise = null;
            }
        }

        public IPAddress LastIPAddress
        {
            get { return mLastIPAddress; }
            set { mLastIPAddress = value; }
        }

        public IntPtr NTEContext
        {
            get { return mNTEContext; }
            set { mNTEContext = value; }
        }

        public string Id
        {
            get { return mId; }
            set{ mId = value; }
        }

        #endregion

        public void DeleteIPAddress()
        {
            this.DeleteIPAddress(false);
        }
        /// <summary>
        /// The OS delete uses only NTEContext. When the call fails, forced decides whether the
        /// failure is written as a warning to the event log or only traced. In every outcome the
        /// local address and handle are cleared, so the context never keeps a stale handle.
        /// </summary>
        public void DeleteIPAddress(bool forced)
        {
            AutoIpLogger.AgentTrace.TraceInformation("Agent delete IPAddress. ID is " + mId);
            // The address is captured before the fields are reset so that the log message names
            // the address that was removed.
            IPAddress address = this.IPAddress;
            uint ret = DeleteIPAddress(this.NTEContext);

            if (ret == 0) //成功
            {
                AutoIpLogger.AgentTrace.TraceInformation("Success: Delete IPAddress. ID is " + mId);
                AutoIpLogger.EventLogTrace.TraceInformation(
                    string.Format(Resources.IPHelperSuccessDeleteIPAddress, address.ToString()) + Environment.NewLine +
                    this.GetAdapterInfo());
            }
            else if (forced) //強制削除指定の場合、警告メッセージは出さない
            {
                AutoIpLogger.AgentTrace.TraceInformation("Fail: Delete IPAddress. ID is " + mId);
            }
            else //デフォルトでWarningイベントを出力
            {
                AutoIpLogger.AgentTrace.TraceWarning("Fail: Delete IPAddress. ID is " + mId);
                AutoIpLogger.EventLogTrace.TraceWarning(
                    string.Format(Resources.IPHelperFailDeleteIPAddress, address.ToString()) + Environment.NewLine +
                    this.GetAdapterInfo());
            }
            this.IPAddress = IPAddress.Parse("0.0.0.0");
            this.NTEContext = IntPtr.Zero;
        }

        public void AddIPAddress(IPAddress address)
        {
            // IPインターフェース情報を取得
            IP_INTERFACE_INFO interfaceInfo = Iphlpapi.GetInterfaceInfo();

            // ポート番号のアダプタ配列を取得
            IP_ADAPTER_INDEX_MAP[] adapters = interfaceInfo.Adapter;

            IntPtr nteContext = IntPtr.Zero;


            for (int i = 0; i < adapters.Length; i++)
            {
                // The match uses Contains rather than equality, so Id needs only to be a substring
                // of the adapter name the OS reports.
                if (adapters[i].Name.Contains(this.Id))
                {
                    AutoIpLogger.AgentTrace.TraceInformation("Agent add IP " + address.ToString() + " . ID is  " + mId);
                    Iphlpapi.AddIPAddress(address, IPAddress.Parse("255.255.0.0"), adapters[i].Index, out nteContext);
                    this.IPAddress = address;
                    this.LastIPAddress = address;
                    this.NTEContext = nteContext;
                    
                    //最後につかった IP を記録
                    if (ServiceInfo.AutoIPInterfaces.ContainsKey(this.Id))
                    {
                        // A failure to persist the last address is only traced, so the address
                        // stays installed and the in-memory fields stay updated.
                        try
                        {
                            ServiceInfo.AutoIPInterfaces[this.Id].SaveLastIPAddress(address);
                        }
                        catch
                        {
                            AutoIpLogger.AgentTrace.TraceWarning("Failed to save Last IPAddress");
                        }
                    }

                    break;
                }
            }

        }

        #region nested types

        /// <summary>
        /// This helper wraps the OS address calls, turning native return codes into exceptions and
        /// turning native interface data into managed structs.
        /// </summary>
        public class Iphlpapi
        {
            #region DllImport

            [DllImport("iphlpapi.dll", EntryPoint = "AddIPAddress", SetLastError = true)]
            private static extern uint IphlpAddIPAddress(uint Address,
                                                         uint IpMaskint,
                                                         int IfIndex,
                                                         out IntPtr NTEContext,
                                                         out IntPtr NTEInstance);


            [DllImport("Ws2_32.dll", EntryPoint = "inet_addr", ExactSpelling = true)]
            private static extern uint inet_addr([In] string cp);

            #endregion


            /// <summary>
            /// inet_addr converts each dotted string to the native 32-bit form. A nonzero return is
            /// shown as 8 hex digits; for example, 1221 becomes "000004C5". Codes 1221 and 5010
            /// raise IPDuplicateException so callers can tell them apart from other Win32 failures.
            /// </summary>
            public static void AddIPAddress(IPAddress address, IPAddress subnet, int index, out IntPtr ptrNteContext)
            { 
                IntPtr nteInstance = IntPtr.Zero;


                uint ret = IphlpAddIPAddress(inet_addr(address.ToString()), inet_addr(subnet.ToString()), index, out ptrNteContext, out nteInstance);
                if (ret == 0)
                {//AddIPAddress成功
                    AutoIpLogger.AgentTrace.TraceInformation("Sucess: Add IP " + address);
                }
                else
                {
                    string message = "Win32 Error AddIPAddress : " + ret.ToString("X8");
                    AutoIpLogger.AgentTrace.TraceInformation(message);
                    if (ret == 1221 || ret == 5010)
                    {// 重複IP(ERROR_INVALID_NETNAME) or 既に存在するIP(ERROR_OBJECT_ALREADY_EXISTS)
                        throw new IPDuplicateException(message, new Win32Exception((int)ret, message));
                    }
                    else
                    {//その他の場合
                        throw new Win32Exception((int)ret, message);
                    }
                }
            }

            /// <summary>
            /// The first call passes a null buffer only to learn the required size, and its
            /// return value is discarded. Only the second call's return is checked, and any nonzero
            /// value throws.
            /// </summary>
            public static IP_INTERFACE_INFO GetInterfaceInfo()
            {
                int size = 0;
                //数量取出
                int result = PInvokes.GetInterfaceInfo(null, ref size);
                byte[] buffer = new byte[size];
                //interfaceInfo取出
                result = PInvokes.GetInterfaceInfo(buffer, ref size);
                if (result != 0)
                {
                    AutoIpLogger.AgentTrace.TraceInformation("Win32 Error GetInterfaceInfo : " + result.ToString("X8"));
                    throw new Win32Exception(result, "GetInterfaceInfo returned an error.");
                }

                IP_INTERFACE_INFO interfaceInfo = IP_INTERFACE_INFO.FromByteArray(buffer);
                return interfaceInfo;
            }
        }

        internal class PInvokes
        {
            public const int ERROR_INSUFFICIENT_BUFFER  = 122; //The data area passed to a system call is too small
            public const int ERROR_SUCCESS              = 0;   //The function ended without any error
            public const int MAX_ADAPTER_NAME           = 128;

            #region DllImport

            #region iphlpapi.dll
            [DllImport("Iphlpapi.dll", CharSet = CharSet.Auto)]
            public static extern int GetInterfaceInfo([Out] byte[] PIfTableBuffer, ref int size);
            #endregion
            #endregion
        }

        /// <summary>
        /// The native layout is a 4-byte count followed by that many index maps packed inline. The
        /// array field cannot be marshalled directly, so FromByteArray decodes it by hand.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct IP_INTERFACE_INFO
        {
            public int NumAdapters;
            public IP_ADAPTER_INDEX_MAP[] Adapter;

            /// <summary>
            /// The count is read from bytes 0 to 3, and each entry is then copied from successive
            /// offsets of Marshal.SizeOf bytes. Under CharSet.Auto on Windows the 128-character
            /// name is Unicode, so each entry is 4 + 256 = 260 bytes. With 2 adapters, the entries
            /// start at offsets 4 and 264.
            /// </summary>
            public static unsafe IP_INTERFACE_INFO FromByteArray(byte[] buffer)
            {
                IP_INTERFACE_INFO info = new IP_INTERFACE_INFO();

                int adapterCount = 0;
                Marshal.Copy(buffer, 0, new IntPtr(&adapterCount), 4);
                info.NumAdapters = adapterCount;
                info.Adapter = new IP_ADAPTER_INDEX_MAP[adapterCount];


                int adapterOffset = 4;
                for (int i = 0; i < adapterCount; i++)
                {
                    IP_ADAPTER_INDEX_MAP indexMap = new IP_ADAPTER_INDEX_MAP();
                    IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(indexMap));
                    Marshal.StructureToPtr(indexMap, p, false);
                    // Each entry is staged through unmanaged memory, because PtrToStructure is
                    // what converts the fixed name field into a managed string.
                    Marshal.Copy(buffer, adapterOffset, p, Marshal.SizeOf(indexMap));

                    indexMap = (IP_ADAPTER_INDEX_MAP)Marshal.PtrToStructure(p, typeof(IP_ADAPTER_INDEX_MAP));
                    Marshal.FreeHGlobal(p);

                    info.Adapter[i] = indexMap;
                    adapterOffset += Marshal.SizeOf(indexMap);
                }

                return info;
            }

        }

        /// <summary>
        /// The Name field holds a fixed 128-character buffer. AddIPAddress searches it for the
        /// agent Id and uses Index as the interface number in the OS add call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct IP_ADAPTER_INDEX_MAP
        {
            public int Index;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = PInvokes.MAX_ADAPTER_NAME)]
            public string Name;
        }

        #endregion


    }
}
