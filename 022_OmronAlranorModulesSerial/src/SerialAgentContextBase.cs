/*
 * Base context for a serial device agent. It holds the agent's group, device, settings, generated
 * name, user list and the serial connections needed by its product's protocols, and it drives
 * state transitions. The constructor loads one connection per configured protocol by reflection
 * and points each at the device's COM port. Connection then resolves the active one through
 * ConnectionName. Each state change is traced and then published to status subscribers.
 */
using Omron.Alranor.Modules.Device;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.Serial.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Omron.Alranor.Modules.Serial
{
    public abstract class SerialAgentContextBase : AgentContextBase<ISerialAgentState>
    {
        #region コンストラクタ

        /// <summary>
        /// group must be non-empty, and device and setting must be non-null. The agent name is
        /// generated from the group and the device's hardware key.
        /// </summary>
        protected SerialAgentContextBase( String group, IUsbDevice device, ServiceSettings setting )
        {
            if( String.IsNullOrEmpty( group ) )
            {
                throw new ArgumentNullException( "group" );
            }
            if( device == null )
            {
                throw new ArgumentNullException( "device" );
            }
            if( setting == null )
            {
                throw new ArgumentNullException( "setting" );
            }
            this.Setting            = setting;
            this.Group              = group;
            this.TargetDevice       = device;
            this.AgentName          = AgentNameGenerator.GenerateAgentName( this.Group, this.TargetDevice.HardwareKey );
            this.Users = new List<Guid>();

            Users.Clear();

            // A product with no settings entry gets no connections and leaves ConnectionName
            // unset, so Connection cannot be read for it.
            ProductSetting p = setting.Devices.GetProduct( device.GetProduct().Name );

            if( p == null )
            {
                return;
            }
         
            foreach( ProtocolSetting pro in p.Protocols )
            {
                // The first protocol listed becomes the default active connection.
                if( String.IsNullOrEmpty( ConnectionName ) )
                {
                    ConnectionName = pro.Name;
                }
                // Every connection is created and given the device's COM port here, before any
                // Open. A repeated protocol name makes Dictionary.Add throw, which ends
                // construction.
                ISerialConnection con = GetProtocol( pro );
                con.PortName = device.ComPort;
                this.connections.Add( pro.Name, con );
            }
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// 機器が最後に送信したエラーメッセージを保持する
        /// </summary>
        public SerialException Error
        {
            get;
            set;
        }

        public ServiceSettings Setting
        {
            get;
            private set;
        }
        
        public String AgentName
        {
            get;
            private set;
        }

        public String Group
        {
            get;
            private set;
        }

        public IUsbDevice TargetDevice
        {
            get;
            private set;
        }

        /// <summary>
        /// Looks up the active connection by ConnectionName. Setting ConnectionName to a name not
        /// in SupportConnections makes this throw KeyNotFoundException.
        /// </summary>
        public ISerialConnection Connection
        {
            get { return connections[ConnectionName]; }
        }

        public String ConnectionName
        {
            get;
            set;
        }

        /// <summary>
        /// エージェントを利用しているアプリケーションのGUIDを保持する
        /// </summary>
        public List<Guid> Users
        {
            get;
            private set;
        }

        /// <summary>
        /// この機器エージェントが使用する通信接続を取得する
        /// </summary>
        public List<string> SupportConnections
        {
            // Returns a new list copied from the keys, so callers can change it without touching
            // the connections.
            get
            {
                List<string> strs = new List<string>();
                strs.AddRange( connections.Keys );
                return strs;
            }
        }

        #endregion

        #region メソッド

        /// <summary>
        /// The log text is built before the transition, so it names the old state. After
        /// base.MoveNextState, CurrentState is the new state, and its status is published.
        /// </summary>
        public override void MoveNextState( string stateName )
        {
            // Both the current and the new state must derive from SerialAgentStateBase, or these
            // casts throw.
            string message = "[" + TargetDevice.DisplayName + "] : " + ((SerialAgentStateBase)CurrentState).StateName + " -> " + stateName;
            try
            {
                Logger.AgentTrace.Trace( message );
                base.MoveNextState( stateName );
                SerialEventArgs args = new SerialEventArgs( TargetDevice.DisplayName, ((SerialAgentStateBase)CurrentState).State );
                publisher.OnStatusChange( args );
            }
            catch( Exception ex )
            {
                // Any failure, including one from publishing after the state has already changed,
                // is rethrown as a FailedStateTransition SerialException carrying the old -> new
                // text.
                throw new SerialException( Facility.Agent, ( uint )AgentError.FailedStateTransition, message, ex );
            }
        }

        /// <summary>
        /// Resolves protocol.Assembly relative to the entry executable's directory and loads it. It
        /// then calls the public static parameterless CreateInstance of protocol.Class and casts
        /// the result to ISerialConnection.
        /// </summary>
        private static ISerialConnection GetProtocol( ProtocolSetting protocol )
        {
            string liblary = Path.Combine( Path.GetDirectoryName( Assembly.GetEntryAssembly().Location ), protocol.Assembly );
            // A missing file raises ServiceError.NotFound. A missing type or method instead
            // surfaces as a runtime exception from the lines below.
            if( !File.Exists( liblary ) )
            {
                throw new SerialException( Facility.Service, ( uint )ServiceError.NotFound, "Liblary not found. (" + protocol.Assembly + ")" );
            }
            Assembly assembly = Assembly.LoadFrom( liblary );
            Type type = assembly.GetType( protocol.Class );
            MethodInfo method = type.GetMethod( "CreateInstance", BindingFlags.Static|BindingFlags.Public );
            return (ISerialConnection)method.Invoke( null, null );
        }

        #endregion

        #region フィールド

        /// <summary>
        /// Sends status changes to subscribers; in this class only MoveNextState uses it.
        /// </summary>
        private readonly Publisher publisher = new Publisher();

        /// <summary>
        /// Connections keyed by protocol name, filled only in the constructor.
        /// </summary>
        private readonly Dictionary<string, ISerialConnection> connections = new Dictionary<string, ISerialConnection>();

        #endregion フィールド
    }
}
