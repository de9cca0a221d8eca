/*
 * Wraps one device string as the only argument of an AgentManUninstalled event message, exposing
 * its event code and argument array through explicit IMessage members.
 */
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Ppp
{
    public class AgentManUninstalledMessage : MessageBase, IMessage
    {
        private object[] args;

        public AgentManUninstalledMessage( string device )
            : base( null )
        {
            this.args = new object[] { device };
        }

        int IMessage.EventType
        {
            get { return (int)PppEventType.AgentManUninstalled; }
        }

        object[] IMessage.Args
        {
            get { return this.args; }
        }
    }
}
