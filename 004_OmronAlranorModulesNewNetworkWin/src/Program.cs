/*
 * Ensures a NewNetworkWindowOff key exists under HKEY_LOCAL_MACHINE and reports the outcome as the
 * exit code: 1 once the key is created or opened, 0 when the OS is skipped or no key comes back.
 */
using System;
using Microsoft.Win32;

namespace Omron.Alranor.Modules.NewNetworkWindowOff
{
    class Program
    {
        private static int Main(string[] args)
        {
            /* 最初に通知バーが表示されないよう設定 */
            OperatingSystem os = Environment.OSVersion;
            if (os.Version.Major < 6)
            {
                /* XP以下は設定対象外。強制終了コード0を返し終了 */
                return 0;
            }

            /* キー:HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Network に "NewNetworkWindowOff" を作成(ディフォルト設定可否は問わない)*/
            String regTarget = @"SYSTEM\CurrentControlSet\Control\Network\NewNetworkWindowOff";
            // CreateSubKey also opens the key if it already exists, so repeated runs still return
            // 1.
            RegistryKey rKey = Registry.LocalMachine.CreateSubKey(regTarget);
            if (rKey == null)
            {
                /* キー未検出。強制終了コード0を返し終了 */
                return 0;
            }

            /* 強制終了コード1を返し終了 */
            return 1;
        }
    }
}
