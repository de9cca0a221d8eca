using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceProcess;
using System.Net;

namespace Omron.Alranor.Modules.AutoIP {
    /// <summary>
    /// Agent ID 毎の Auto IP 情報クラス。
    /// このインスタンスを取得する事で、Agent ID 情報の取得ができる。
    /// </summary>
    public class AutoIpInfo {

        #region Variables

        private string mAgentId;
        private string mAdapterName;
        private string mAdapterDescription;
        private string mAdapterId;
        private AutoIpError mErrorCode;
        private IPAddress mIPAddress;

        private AutoIPState mState;
        private bool mActive;

        #endregion

        #region Constructor
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="id">targer Auto IP ID</param>
        public AutoIpInfo(string id) {
            mAgentId = id;
            Refresh();
        }

        #endregion

        #region Static methods

        /// <summary>
        /// 全て情報の取得
        /// </summary>
        /// <returns>配列情報</returns>
        public static AutoIpInfo[] GetAllInfo() {
            AutoIpServiceChannel.CheckServiceState();

            IAutoIpService proxy = AutoIpServiceChannel.GetChannel();
            List<AutoIpInfo> infos = new List<AutoIpInfo>();
            foreach (string id in proxy.GetAutoIpAgentIDs()) {
                infos.Add(new AutoIpInfo(id));
            }
            return infos.ToArray();
        }

        #endregion

        #region Interfaces
        /// <summary>
        /// リソースの解放
        /// </summary>
        public void Suspend() {
            AutoIpServiceChannel.CheckServiceState();

            IAutoIpService proxy = AutoIpServiceChannel.GetChannel();
            try {
                proxy.Suspend(mAgentId);
            } catch (FaultException<AutoIpOperationAbort> e) {
                throw ConvertException(e.Detail);
            }
        }
        /// <summary>
        /// リソースの取得
        /// </summary>
        public void Resume() {
            AutoIpServiceChannel.CheckServiceState();

            IAutoIpService proxy = AutoIpServiceChannel.GetChannel();
            try {
                proxy.Resume(mAgentId);
            } catch (FaultException<AutoIpOperationAbort> e) {
                throw ConvertException(e.Detail);
            }
        }
        /// <summary>
        /// Info 情報を更新
        /// </summary>
        public void Refresh() {
            AutoIpServiceChannel.CheckServiceState();

            IAutoIpService proxy = AutoIpServiceChannel.GetChannel();
            try {
                AutoIpAgentInfo wcfInfo = proxy.GetAutoIpAgentInfo(mAgentId);
                mAdapterName = wcfInfo.AdapterName;
                mAdapterDescription = wcfInfo.AdapterDescription;
                mAdapterId = wcfInfo.AdapterId;
                mErrorCode = wcfInfo.ErrorCode;
                mIPAddress = wcfInfo.IPAddress;
                mState = wcfInfo.State;
                mActive = wcfInfo.Active;
            } catch (FaultException<AutoIpOperationAbort> e) {
                throw ConvertException(e.Detail);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Agent ID の Adapter 名
        /// </summary>
        public string AdapterName { get { return mAdapterName; } }

        /// <summary>
        /// Agent ID の Adapter の説明文章
        /// </summary>
        public string AdapterDescription { get { return mAdapterDescription; } }

        /// <summary>
        /// Agent ID の Adapter ID
        /// </summary>
        public string AdapterId { get { return mAdapterId; } }
        
        /// <summary>
        /// AutoIP Agent Error Info
        /// </summary>
        public AutoIpError ErrorCode { get { return mErrorCode; } }

        /// <summary>
        /// IP Address
        /// </summary>
        public IPAddress IPAddress {
            get {
                return mIPAddress;
            }
        }
        /// <summary>
        /// Subnet mask
        /// </summary>
        public IPAddress SubnetMask {
            get {
                if (State == AutoIPState.ApipaConfigDone || State == AutoIPState.ApipaEnabled) {
                    return IPAddress.Parse("255.255.0.0");
                } else {
                    return IPAddress.Parse("0.0.0.0");
                }
            }
        }

        /// <summary>
        /// AutoIP 状態
        /// </summary>
        public AutoIPState State { get { return mState; } }

        /// <summary>
        /// Agent が、Config を実行したフラグ
        /// </summary>
        public bool Active { get { return mActive; } }

        #endregion

        #region Operations

        /// <summary>
        /// Auto IP を有効にする
        /// </summary>
        public void Activate() {
            AutoIpServiceChannel.CheckServiceState();

            IAutoIpService proxy = AutoIpServiceChannel.GetChannel();
            try {
                proxy.Activate(mAgentId);
            } catch (FaultException<AutoIpOperationAbort> e) {
                throw ConvertException(e.Detail);
            }
            Refresh();
        }

        /// <summary>
        /// Auto IP を無効にする
        /// </summary>
        public void Inactivate() {
            AutoIpServiceChannel.CheckServiceState();

            IAutoIpService proxy = AutoIpServiceChannel.GetChannel();
            try {
                proxy.Inactivate(mAgentId);
            } catch (FaultException<AutoIpOperationAbort> e) {
                throw ConvertException(e.Detail);
            }
            Refresh();
        }

        #endregion

        /// <summary>
        /// Convert exception
        /// </summary>
        /// <param name="abort"></param>
        /// <returns></returns>
        public static Exception ConvertException(AutoIpOperationAbort abort)
        {
            switch (abort.Error)
            {
                case (int)AutoIpError.NotFound:
                    return new AutoIpNetworkException(NetworkErrorStatus.NotFound, abort.Message, null);
                case (int)AutoIpError.Inteface:
                    return new AutoIpNetworkException(NetworkErrorStatus.Inactive, abort.Message, null);
                default:
                    return new AutoIpAgentException(abort.Error, abort.Message, null);
            }
        }

    }
    /// <summary>
    /// Service Error の状態
    /// </summary>
    public enum ServiceErrorStatus {
        /// <summary>
        /// Not installed
        /// </summary>
        NotInstalled = 1,
        /// <summary>
        /// Not running
        /// </summary>
        NotRunning = 2,
        /// <summary>
        /// Safe mode
        /// </summary>
        ApipaEnabled = 3,
        /// <summary>
        /// Commucation error
        /// </summary>
        CommunicationError = 769,
    }

    /// <summary>
    /// Network Interface Error の状態
    /// </summary>
    public enum NetworkErrorStatus {
        /// <summary>
        /// NotFound network interface
        /// </summary>
        NotFound = 257,
        /// <summary>
        /// Network interface inactive
        /// </summary>
        Inactive = 258
    }
}
