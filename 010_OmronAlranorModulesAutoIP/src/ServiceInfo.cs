/*
 * Holds service-wide static values shared across agents: the service state, the current settings
 * with the lock object that guards them, and the per-adapter interfaces keyed by adapter Id.
 * AutoIPAgentContext.AddIPAddress looks up AutoIPInterfaces by the agent Id to save the last used
 * address.
 */
using System.Collections.Generic;

namespace Omron.Alranor.Modules.AutoIP
{
    public class ServiceInfo
    {
        private static AutoIpServiceState mState;
        public static AutoIpServiceState State
        {
            get
            {
                return mState;
            }
            set
            {
                mState = value;
            }
        }

        /// <summary>
        /// This object is meant to be locked around access to Setting. Because it has a setter,
        /// code that replaces it while another thread holds the old object loses mutual exclusion.
        /// </summary>
        private static object mSettingSync = new object();
        public static object SettingSync
        {
            get
            {
                return mSettingSync;
            }
            set
            {
                mSettingSync = value;
            }
        }

        private static AutoIpSetting mSetting;
        public static AutoIpSetting Setting
        {
            get
            {
                return mSetting;
            }
            set
            {
                mSetting = value;
            }
        }
        private static Dictionary<string, AutoIpInterface> mAutoIPInterfaces;
        public static Dictionary<string, AutoIpInterface> AutoIPInterfaces
        {
            get
            {
                return mAutoIPInterfaces;
            }
            set
            {
                mAutoIPInterfaces = value;
            }
        }

        
    }
}
