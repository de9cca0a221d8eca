namespace Omron.Alranor.Modules.Serial.Properties
{
    /// <summary>
    /// The USB serial agent's texts (AgentResources.resx).
    /// </summary>
    internal static class AgentResources
    {
        private static readonly global::System.Resources.ResourceManager resourceMan =
            new global::System.Resources.ResourceManager("Omron.Alranor.Modules.Serial.Properties.AgentResources", typeof(AgentResources).Assembly);

        internal static string IDS_Event_Agent_Uninstalled { get { return resourceMan.GetString("IDS_Event_Agent_Uninstalled"); } }
        internal static string IDS_Event_Agent_Disconnected { get { return resourceMan.GetString("IDS_Event_Agent_Disconnected"); } }
        internal static string IDS_Event_Agent_Accepted { get { return resourceMan.GetString("IDS_Event_Agent_Accepted"); } }
        internal static string IDS_Event_Agent_Rejected { get { return resourceMan.GetString("IDS_Event_Agent_Rejected"); } }
        internal static string IDS_Event_Agent_Opend { get { return resourceMan.GetString("IDS_Event_Agent_Opend"); } }
        internal static string IDS_Event_Agent_Closed { get { return resourceMan.GetString("IDS_Event_Agent_Closed"); } }
        internal static string IDS_Event_Agent_Write { get { return resourceMan.GetString("IDS_Event_Agent_Write"); } }
        internal static string IDS_E_Serial_PortOpeningError { get { return resourceMan.GetString("IDS_E_Serial_PortOpeningError"); } }
        internal static string IDS_E_Serial_PortNotOpened { get { return resourceMan.GetString("IDS_E_Serial_PortNotOpened"); } }
        internal static string IDS_E_Serial_AlreadyPortOpened { get { return resourceMan.GetString("IDS_E_Serial_AlreadyPortOpened"); } }
        internal static string IDS_E_Serial_UsedOtherProtocol { get { return resourceMan.GetString("IDS_E_Serial_UsedOtherProtocol"); } }
    }
}
