/*
 * Declares managed mirrors of the OS adapter index map and interface info structures. The name
 * buffer is a fixed 128 characters.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

using Omron.Alranor.Modules.ServiceFrameworks;

#endregion

namespace Omron.Alranor.Modules.AutoIP
{
    #region Structures

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct IPAdapterIndexMap
    {
        public int Index;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = IPConfigConst.MAX_ADAPTER_NAME)]
        public string Name;
    }

    /// <summary>
    /// Adapter is a single inline entry, so a marshal through this struct yields only the first
    /// adapter after the count.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct IPInterfaceInfo
    {
        public int NumAdapters;
        public IPAdapterIndexMap Adapter;
    }

    #endregion


}
