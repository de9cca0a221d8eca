/*
 * Defines a DeviceUninstalled event message that carries no arguments, so its IMessage.Args
 * returns null rather than an empty array.
 */
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Ppp
{
    public class DeviceUninstalledMessage : MessageBase, IMessage
    {
        int IMessage.EventType
        {
            get { return (int)PppEventType.DeviceUninstalled; }
        }

        object[] IMessage.Args
        {
            get { return null; }
        }
    }
}
