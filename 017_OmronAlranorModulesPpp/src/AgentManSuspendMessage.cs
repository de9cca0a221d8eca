/*
 * Wraps one device string as the only argument of an AgentManSuspend event message, exposing its
 * event code and argument array through explicit IMessage members.
 */
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Ppp
{
    public class AgentManSuspendMessage : MessageBase, IMessage
    {
        private object[] args;

        public AgentManSuspendMessage( string device )
            : base( null )
        {
            this.args = new object[] { device };
        }

        int IMessage.EventType
        {
            get { return (int)PppEventType.AgentManSuspend; }
        }

        object[] IMessage.Args
        {
            get { return this.args; }
        }
    }
}
