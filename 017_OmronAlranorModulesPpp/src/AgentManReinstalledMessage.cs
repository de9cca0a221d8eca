/*
 * Carries an AgentManReinstalled event message whose argument array holds the old device string at
 * index 0 and the new one at index 1, exposed through explicit IMessage members.
 */
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Ppp
{
    public class AgentManReinstalledMessage : MessageBase, IMessage
    {
        private object[] args;

        public AgentManReinstalledMessage( string oldDevice, string newDevice )
            : base( null )
        {
            this.args = new object[] { oldDevice, newDevice };
        }

        int IMessage.EventType
        {
            get { return (int)PppEventType.AgentManReinstalled; }
        }

        object[] IMessage.Args
        {
            get { return this.args; }
        }
    }
}
