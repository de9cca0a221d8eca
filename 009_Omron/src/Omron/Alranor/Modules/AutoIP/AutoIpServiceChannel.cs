/*
 * Checks that the local Auto IP service exists and is running before any call goes through this
 * channel, and turns each failing case into an AutoIpServiceException with a matching
 * ServiceErrorStatus. The service info object is created once and cached, but its state is read
 * again on every check.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.AutoIP.Properties;

namespace Omron.Alranor.Modules.AutoIP 
{
    /// <summary>
	/// Auto IP Agent List へのコネクションを生成する
	/// </summary>
	public class AutoIpServiceChannel : ClientChannelBase<IAutoIpService, AutoIpWcfSetting> {

        /// <summary>
        /// Shared by all callers; created on the first CheckServiceState call and reused
        /// afterwards.
        /// </summary>
        static AutoIpServiceInfo mService;

        /// <summary>
        /// Service を確認する
        /// </summary>
        public static void CheckServiceState() {
            if (mService == null) {
                try {
                    mService = new AutoIpServiceInfo();
                } catch (Exception e) {
                    throw new AutoIpServiceException(ServiceErrorStatus.NotInstalled, Resources.ErrorNotInstalled, e);
                }
            }
            AutoIpServiceState state;
            try {
                // When the controller reports Running, reading State also calls the service over
                // the channel. An InvalidOperationException from reading it is reported as
                // NotInstalled.
                state = mService.State;
            } catch (InvalidOperationException e) {
                throw new AutoIpServiceException(ServiceErrorStatus.NotInstalled, Resources.ErrorNotInstalled, e);
            }
            // ApipaEnabled is tested first so it gets its own status. Any other state except
            // Running, e.g. Stopped, becomes NotRunning with the state name in the message.
            if (state == AutoIpServiceState.ApipaEnabled) {
                throw new AutoIpServiceException(ServiceErrorStatus.ApipaEnabled, Resources.ErrorSafeMode, null);
            } else if (state != AutoIpServiceState.Running) {
                throw new AutoIpServiceException(ServiceErrorStatus.NotRunning, string.Format(Resources.ErrorServiceNotRunning, state.ToString()), null);
            }
        }
	}
}
