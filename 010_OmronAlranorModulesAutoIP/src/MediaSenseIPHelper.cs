using System.Net.NetworkInformation;
using System.ComponentModel;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.Tracing.CustomTrace;
using System.ServiceProcess;
using Omron.Alranor.Modules.AutoIP.Properties;


namespace Omron.Alranor.Modules.AutoIP
{
    public class MediaSenseIPHelper
    {
        public static byte[] GetAdapterInfos()
        {
            // Asks with a null buffer first so the call only reports the size it needs; 111 means
            // the buffer was too small, so both 0 and 111 go on to allocate.
            int error;
            int size = 0;

            /* Find the number of adapters available. */
            error = Iphlpapi.GetAdaptersInfo(null, ref size);
            switch (error)
            {
                case IPConfigConst.ERROR_SUCCESS:
                case IPConfigConst.ERROR_BUFFER_OVERFLOW:
                    // Size comes from the first call; if the adapter list grows between the calls,
                    // the second call fails with a code other than 233 and throws.
                    byte[] bytes = new byte[size];

                    /* Now get the adapter info for real. */
                    error = Iphlpapi.GetAdaptersInfo(bytes, ref size);
                    if (error != 0)
                    {
                        // 233 is taken as a normal outcome and yields null rather than an
                        // exception, so callers must handle a null result.
                        if (error == 233)
                        {
                            /* It can happen. Don't complain about it. */
                            return null;
                        }
                        throw new Win32Exception(error);
                    }
                    return bytes;
                case 233:
                    /* It can happen. Don't complain about it. */
                    return null;
                default:
                    // Any other code from the size query is raised as a Win32Exception carrying
                    // that code.
                    throw new Win32Exception(error);
            }
        }

    }
}
