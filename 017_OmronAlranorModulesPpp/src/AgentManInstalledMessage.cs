/*
 * Wraps one device string as the only argument of an AgentManInstalled event message, exposing its
 * event code and argument array through explicit IMessage members.
 */
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Ppp
{
    public class AgentManInstalledMessage : MessageBase, IMessage
    {
        private object[] args;

        public AgentManInstalledMessage( string device )
            : base( null )
        {
            this.args = new object[] { device };
        }

        int IMessage.EventType
        {
            get { return (int)PppEventType.AgentManInstalled; }
        }

        object[] IMessage.Args
        {
            get { return this.args; }
        }
    }
}
