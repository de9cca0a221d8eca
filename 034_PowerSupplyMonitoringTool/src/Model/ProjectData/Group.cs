/*
 * Stores one group's display name and the IDs of up to six registered devices, with -1 marking an
 * empty slot.
 */
using System;

namespace Power_Supply_Monitoring_Tool.Model.ProjectData
{
    /// <summary>
    /// グループプロジェクトデータ
    /// </summary>
    [Serializable]
    class Group
    {
        /// <summary>
        /// グループの名前
        /// </summary>
        public string name;

        /// <summary>
        /// 登録済み機器IDリスト
        /// </summary>
        /// <remarks>
        /// グループ毎に最大6台の機器IDを保有する
        /// 
        /// -1が登録されている領域は未登録領域。
        /// </remarks>
        public int[] registeredDevice;

        public Group()
        {
            name = Properties.Resources.GroupDefaultName;
            // Project keeps registered IDs packed at the front, so its scans stop at the first -1.
            registeredDevice = new int[] { -1, -1, -1, -1, -1, -1 } ;
        }

        /// <summary>
        /// 削除機能用の再初期化処理
        /// </summary>
        public void InitializeGroupData()
        {
            name = Properties.Resources.GroupDefaultName;
            registeredDevice = new int[] { -1, -1, -1, -1, -1, -1 };
        }
    }
}
