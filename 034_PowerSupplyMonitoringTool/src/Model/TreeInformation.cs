using System;
using System.Windows.Controls;

namespace Power_Supply_Monitoring_Tool.Model
{
    /// <summary>
    /// Serializable, so renaming or removing fields can break reading saved data.
    /// </summary>
    [Serializable]
    public class TreeInformation
    {
        /// <summary>
        /// vrue:トップ階層、false:子階層
        /// </summary>
        public bool isParent { get; set; }

        /// <summary>
        /// -設定データのみ登録—
        /// フォルダ名（ProductsName）/製造/保守/設置業者/ユーザー情報
        /// シリアルNo（SerialNumber）
        /// IPアドレス（IPAddress）
        /// ロギング対象機器名（LoggingDeviceName）
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// -システム関連登録項目
        /// ロギング対象機器の切断、接続不可、等
        /// </summary>
        public bool isError { get; set; }

        /// <summary>
        /// ロギング対象機器の通信状態遷移
        /// ロギング対象機器切替え実施時に設定を行うと色変更（未実施）
        /// </summary>
        public CommunicationState state { get; set; }

        public TreeInformation()
        {
        }

        
    }
}
