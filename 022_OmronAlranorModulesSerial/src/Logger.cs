/*
 * Static trace sources, one per area of the serial module, exposed through read-only properties.
 * Only EventLog is created with isEventLog set to true.
 */
namespace Omron.Alranor.Modules.Serial
{
    public class Logger
    {
        /// <summary>
        /// These initializers run once, when Logger is first used. Each one builds a SerialTrace
        /// that reads the environment variable and loads the same configuration path again. If any
        /// of them throws, every later access to Logger throws TypeInitializationException.
        /// </summary>
        static readonly SerialTrace Service = new SerialTrace("Serial_Service", false);
        static readonly SerialTrace AgentMan = new SerialTrace("Serial_AgentMan", false);
        static readonly SerialTrace DeviceNotify = new SerialTrace("Serial_DeviceNotify", false);
        static readonly SerialTrace ConnMan = new SerialTrace("Serial_ConnMan", false);
        static readonly SerialTrace Settings = new SerialTrace("Serial_Settings", false);
        static readonly SerialTrace Wcf = new SerialTrace("Serial_Wcf", false);
        static readonly SerialTrace Agent = new SerialTrace("Serial_Agent", false);
        static readonly SerialTrace Connection = new SerialTrace("Serial_Connection", false);
        static readonly SerialTrace Protocol = new SerialTrace("Serial_Protocol", false);
        static readonly SerialTrace EventLog = new SerialTrace("Serial_EventLog", true);

        public static SerialTrace ServiceTrace
        {
            get { return Service; }
        }

        public static SerialTrace AgentManTrace
        {
            get { return AgentMan; }
        }

        public static SerialTrace SettingsTrace
        {
            get { return Settings; }
        }

        public static SerialTrace DeviceNotifyTrace
        {
            get { return DeviceNotify; }
        }

        public static SerialTrace ConnManTrace
        {
            get { return ConnMan; }
        }

        public static SerialTrace WcfTrace
        {
            get { return Wcf; }
        }

        public static SerialTrace AgentTrace
        {
            get { return Agent; }
        }

        public static SerialTrace ConnectionTrace
        {
            get { return Connection; }
        }

        public static SerialTrace ProtocolTrace
        {
            get { return Protocol; }
        }

        public static SerialTrace EventLogTrace
        {
            get { return EventLog; }
        }
    }
}
