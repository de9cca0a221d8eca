/*
 * Binds the IPppWcfHost contract to PppWcfSetting through ClientChannelBase, adding no members.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Ppp
{
    internal class PppServiceChannel : ClientChannelBase<IPppWcfHost, PppWcfSetting>
    {
    }
}
