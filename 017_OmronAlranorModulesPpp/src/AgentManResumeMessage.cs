/*
 * Wraps one device string as the only argument of an AgentManResume event message, exposing its
 * event code and argument array through explicit IMessage members.
 */
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Ppp
{
    public class AgentManResumeMessage : MessageBase, IMessage
    {
        private object[] args;

        public AgentManResumeMessage( string device )
            : base( null )
        {
            this.args = new object[] { device };
        }

        int IMessage.EventType
        {
            get { return (int)PppEventType.AgentManResume; }
        }

        object[] IMessage.Args
        {
            get { return this.args; }
        }
    }
}
