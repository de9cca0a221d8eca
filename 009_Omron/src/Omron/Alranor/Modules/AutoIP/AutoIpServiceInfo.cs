/*
 * Wraps a Windows ServiceController for the Auto IP service to start it, stop it, wait for a
 * status and report a combined state. If the controller says the service is running, the state is
 * asked from the service itself over the WCF channel. Otherwise the controller status is converted
 * directly to AutoIpServiceState.
 */
using System;
using System.ServiceProcess;
using System.ServiceModel;
using Omron.Alranor.Modules.AutoIP;

using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.AutoIP
{
    /// <summary>
    /// Service の起動停止制御
    /// </summary>
    public class AutoIpServiceInfo {
        private ServiceController mController;

        public AutoIpServiceInfo() {
            // The service is looked up by this display or service name. CheckServiceState maps an
            // InvalidOperationException from reading State to NotInstalled.
            mController = new ServiceController("OMRON Ethernet Direct Connection Manager");
        }


        /// <summary>
        /// サービスを起動
        /// </summary>
        public void Start() {
            mController.Start();
        }
        /// <summary>
        /// サービスを停止
        /// </summary>
        public void Stop() {
            mController.Stop();
        }
        /// <summary>
        /// Wait for Status
        /// </summary>
        /// <param name="status"></param>
        public void WaitForStatus(ServiceControllerStatus status) {
            mController.WaitForStatus(status);
        }

        /// <summary>
        /// 状態取得
        /// </summary>
        public AutoIpServiceState State {
            get {
                // ServiceController caches its status, so without Refresh a stale value could be
                // returned.
                mController.Refresh();
                if (mController.Status == ServiceControllerStatus.Running) {
                    IAutoIpService proxy = AutoIpServiceChannel.GetChannel();
                    return proxy.GetState();
                } else {
                    // The numeric value of the controller status is carried over unchanged into
                    // AutoIpServiceState.
                    return (AutoIpServiceState)mController.Status;
                }
            }
        }

        /// <summary>
        /// Forwards to the service only while the combined state is Running. Otherwise it throws,
        /// reading State a second time for the message text.
        /// </summary>
        private void Activate(string id) {
            if (State == AutoIpServiceState.Running) {
                IAutoIpService proxy = AutoIpServiceChannel.GetChannel();
                proxy.Activate(id);
            } else {
                throw new InvalidOperationException("AutoIP doesn't work. " + State);
            }
        }

    }
}
