using System.Collections.Generic;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.Device;

namespace Omron.Alranor.Modules.Ppp
{
	/// <summary>
	/// Ppp.AgentContext class
	/// </summary>
	public class PppUsbAgentContext
		: PppAgentContextBase
	{
		#region Constructor
		/// <summary>
		/// Initializes a new instance of the PPP.AgentContext class.
		/// </summary>
		/// <param name="group">Group name.</param>
		/// <param name="device">Device instance.</param>
		/// <param name="setting">PPP setting.</param>
		public PppUsbAgentContext(
			string group,
			IUsbDevice device,
			PppSettings setting)
			: base(group, device, setting)
		{
			// Every state is created once and shares this context; transitions look them up by
			// class name.
			PppLogger.AgentTrace.Trace("PppUsbAgentContext : Initilize.");

			//List of agent states.
			List<IPppAgentState> states = new List<IPppAgentState>();
			//Add all agent status.
			states.Add(new DisconnectedState(this));
			states.Add(new NegotiateState(this));
			states.Add(new ConnectedState(this));
			states.Add(new IdleState(this));
			states.Add(new RejectedState(this));
			states.Add(new UninstalledState(this));
			states.Add(new DisconnectingState(this));
			//Reigster agent status.
			this.AddAgentState(states.ToArray());

			//AddEventHandler.
			this.AddEventHandler((int)PppAgentEventType.Uninstalled, "OnUninstalled");
			// Each event number maps to a method name called on the current state, so a state
			// without that override falls back to the base behavior.
			this.AddEventHandler((int)PppAgentEventType.DeviceDisconnected, "OnDeviceDisconnected");
			this.AddEventHandler((int)PppAgentEventType.RasConnectionAccepted, "OnRasConnectionAccepted");
			this.AddEventHandler((int)PppAgentEventType.RasConnectionRejected, "OnRasConnectionRejected");
			this.AddEventHandler((int)PppAgentEventType.ApiRasConnect, "OnApiRasConnect");
			this.AddEventHandler((int)PppAgentEventType.ApiRasDisconnect, "OnApiRasDisconnect");
			this.AddEventHandler((int)PppAgentEventType.RasConnected, "OnRasConnected");
			this.AddEventHandler((int)PppAgentEventType.RasDisconnected, "OnRasDisconnected");
			this.AddEventHandler((int)PppAgentEventType.RasFailed, "OnRasFailed");

			//RAS connection settings.
			this.Ras = new PppUsbRasConnection(group, device.DisplayName);

			//Initial status
			this.SetInitialState(typeof(DisconnectedState).Name);

		}
		#endregion

	}
}
