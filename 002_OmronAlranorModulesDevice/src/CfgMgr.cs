///////////////////////////////////////////////////////////////////////////////
//
//	CfgMgr.cs
//
///////////////////////////////////////////////////////////////////////////////

using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Omron.Alranor.Modules.Device
{
	/// <summary>
	/// Configuration Manager API 定義
	/// </summary>
	public static class CfgMgr
	{
		/// <summary>
		/// デバイスID戻り値成功
		/// </summary>
		public const int CR_SUCCESS = 0x00;

		/// <summary>
		/// ユニークなインスタンスパスの取得
		/// </summary>
		/// <param name="devInst">デバイスインスタンス</param>
		/// <param name="buf">受け取るバッファ</param>
		/// <param name="bufLen">バッファの大きさ</param>
		/// <param name="Flag">制御コード。使用予定なしによって、０を指定</param>
		/// <returns>CR_SUCCESSが返された場合、関数は成功</returns>
		[DllImport("Cfgmgr32.dll", CharSet = CharSet.Unicode)]
		public static extern int CM_Get_Device_ID(uint devInst, StringBuilder buf, int bufLen, int Flag);

		#region CM_Locate_DevNode_Ex
		/// <summary>
		/// CM_Locate_DevNode_Ex を使用すると、デバイスノードのデバイスインスタンスハンドルを取得します。
		/// </summary>
		/// <param name="devInst">デバイスのデバイスインスタンス</param>
		/// <param name="DeviceID">デバイスの位置を特定する必要があるデバイスインスタンス識別子へのポインタ</param>
		/// <param name="Flags">さまざまな操作を制御するために呼び出し元によって使用されるフラグ</param>
		/// <param name="Machine">ゼロまたはリモートコンピューター上のデバイスノード構造へのハンドル</param>
		/// <returns>CR_SUCCESSが返された場合、関数は成功</returns>
		[DllImport("Cfgmgr32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern uint CM_Locate_DevNode_Ex(ref uint devInst, IntPtr DeviceID, uint Flags, IntPtr Machine);
		#endregion

		#region CM_Reenumerate_DevNode_Ex
		/// <summary>
		/// CM_Reenumerate_DevNode_Ex 関数（cfgmgr32.h）は、ルートデバイス ノードから始めて、デバイスのすべての子ノードを再びスキャンし、ドライバーを見つけて、デバイス INF ファイルのサービス エントリに基づいてデバイス インスタンスを構成することでインストールし、構成マネージャー データベースを更新します。
		/// </summary>
		/// <param name="devInst">0（ルートデバイスノード）以外のデバイスノードにデバイスを再インストールする場合、この値は再インストールされるデバイスノードを識別する</param>
		/// <param name="Flags">フラグ</param>
		/// <param name="Machine">ゼロまたはリモートコンピューク上のデバイスノード構造へのハンドル</param>
		/// <returns>戻り値は成功を示すCR_SUCCESSです。</returns>
		[DllImport("Cfgmgr32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern uint CM_Reenumerate_DevNode_Ex(uint devInst, uint Flags, IntPtr Machine);
		#endregion

		/// <summary>
		/// 対象のデバイスインスタンスのシステム・デバイスの再スキャン
		/// </summary>
		/// <param name="DeviceInstance">デバイスインスタンス</param>
		public static void Rescan(uint DeviceInstance)
		{
			// A zero machine handle makes both calls act on the local computer.
			IntPtr m_hMachine = IntPtr.Zero;
			// DeviceInstance is passed by ref, so the located node overwrites the argument, and
			// that node is the one reenumerated next. With a null device ID, CM_Locate_DevNode_Ex
			// locates the root device node. Zero is the CR_SUCCESS result.
			if (CM_Locate_DevNode_Ex(ref DeviceInstance, IntPtr.Zero, 0, m_hMachine) == 0)
			{
				// The result is not checked, and the method returns nothing either way. When
				// locating fails, no rescan takes place and no error is reported.
				CM_Reenumerate_DevNode_Ex(DeviceInstance, 0x00000001, m_hMachine);
			}
		}
	}
}
