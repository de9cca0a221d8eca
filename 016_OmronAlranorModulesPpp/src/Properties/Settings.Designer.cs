using System.Configuration;
using System.Net.Configuration;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Ppp.Properties
{
    //-------------------------------------------------------------------------
    /// <summary>
    /// Settingsクラス
    /// </summary>
    //-------------------------------------------------------------------------
    internal sealed class Settings
    {
        /// <summary>
        /// Settingsクラスコンストラクタ
        /// </summary>
        public Settings()
        {
        }
        
        /// <summary>
        /// SettingChangingEventHandler
        /// </summary>
        /// <param name="sender">指定なし</param>
        /// <param name="e">System.Configuration.SettingChangingEventArgsクラス</param>
        private void SettingChangingEventHandler(object sender, System.Configuration.SettingChangingEventArgs e)
        {
        }
        
        /// <summary>
        /// SettingsSavingEventHandler
        /// </summary>
        /// <param name="sender">指定なし</param>
        /// <param name="e">System.ComponentModel.CancelEventArgsクラス</param>
        private void SettingsSavingEventHandler(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}
