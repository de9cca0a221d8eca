/*
 * Provides one named trace source per PPP component as static singletons, created when PppLogger's
 * static fields are first initialized. Each PppTrace loads its configuration from a path built
 * from a machine-level environment variable plus a fixed tracing suffix, and only the EventLog
 * source is created with the event-log flag set.
 */
using System;
using Omron.Alranor.Modules.Tracing;
using System.Diagnostics;

namespace Omron.Alranor.Modules.Ppp
{
	public class PppTrace : CustomTraceSource
	{
		public PppTrace( string name, bool isEventLog )
            : base( name, isEventLog )
		{
		    // If the machine variable is unset, GetEnvironmentVariable returns null and the
		    // concatenation yields the suffix alone.
		    string path = Environment.GetEnvironmentVariable( "HKLM_Software_Omron", EnvironmentVariableTarget.Machine ) + "Tracing\\PPP";
            base.LoadConfig( path );
        }
	}

    public class PppLogger
    {
        /// <summary>
        /// Static initializers create and configure every source before any accessor of this class
        /// returns one.
        /// </summary>
        static private PppTrace mPPP_Service = new PppTrace( "PPP_Service", false );
        static public PppTrace ServiceTrace
        {
            get { return mPPP_Service; }
        }

        static private PppTrace mPPP_AgentMan = new PppTrace( "PPP_AgentMan", false );
        static public PppTrace AgentManTrace
        {
            get { return mPPP_AgentMan; }
        }

        static private PppTrace mPPP_Settings = new PppTrace( "PPP_Settings", false );
        static public PppTrace SettingsTrace
        {
            get { return mPPP_Settings; }
        }

        static private PppTrace mPPP_DeviceNotify = new PppTrace( "PPP_DeviceNotify", false );
        static public PppTrace DeviceNotifyTrace
        {
            get { return mPPP_DeviceNotify; }
        }

        static private PppTrace mPPP_RasConnMan = new PppTrace( "PPP_RasConnMan", false );
        static public PppTrace RasConnMan
        {
            get { return mPPP_RasConnMan; }
        }

        static private PppTrace mPPP_Wcf = new PppTrace( "PPP_Wcf", false );
        static public PppTrace WcfTrace
        {
            get { return mPPP_Wcf; }
        }

        static private PppTrace mPPP_Agent = new PppTrace( "PPP_Agent", false );
        static public PppTrace AgentTrace
        {
            get { return mPPP_Agent; }
        }

        static private PppTrace mPPP_Ras = new PppTrace( "PPP_Ras", false );
        static public PppTrace RasTrace
        {
            get { return mPPP_Ras; }
        }

        static private PppTrace mPPP_IPRouting = new PppTrace( "PPP_IPRouting", false );
        static public PppTrace IPRouting
        {
            get { return mPPP_IPRouting; }
        }

        /// <summary>
        /// This event-log source is the one PppException writes its warnings to.
        /// </summary>
        static private PppTrace mPPP_EventLog = new PppTrace( "PPP_EventLog", true );
        static public PppTrace EventLog
        {
            get { return mPPP_EventLog; }
        }
    }
}
