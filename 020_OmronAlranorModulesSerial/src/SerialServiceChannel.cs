using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// Encapsulates a channel to Serial service.
    /// </summary>
    class SerialServiceChannel : ClientChannelBase<ISerialWcfHost, SerialWcfSetting>
    {
    }
}
