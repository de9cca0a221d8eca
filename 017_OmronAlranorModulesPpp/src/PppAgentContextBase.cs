/*
 * Holds the per-agent context that PPP agent states share. Fixed at construction are the group,
 * the USB device, the settings and an IPRouting built from them; the states read and replace the
 * RAS connection, the pending connect result and the last error. State changes go through
 * MoveNextState, which logs the transition, lets the base class switch state and then publishes
 * the new status under the RAS entry name. Ras must be set before the first MoveNextState call,
 * because both the log text and the published name are read from it.
 */
using System;
using System.Text.RegularExpressions;
using Omron.Alranor.Modules.Ppp.Properties;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.Device;
using static Omron.Alranor.Modules.Ppp.RasAPI;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// エージェントの実装と、エージェントマネージャーの一部実装を担う機能を提供します。
    /// </summary>
    public abstract class PppAgentContextBase : AgentContextBase<IPppAgentState>
    {
        private PppException error;
        private string group;
        private IUsbDevice targetDevice;
        private PppSettings setting;
        private IRasConnection rasConn;
        private MessageAsyncResult connectAsyncResult;
        private IPRouting iprouting;
        private Publisher publisher = new Publisher();

        /// <summary>
        /// PPP内の状態通知にのみ利用されます。
        /// </summary>
        /// <param name="group"></param>
        /// <param name="device"></param>
        /// <param name="setting"></param>
        public PppAgentContextBase(string group, IUsbDevice device, PppSettings setting)
        {
            PppLogger.AgentTrace.Trace("PppAgentContextBase : Initilizing.");
            // An empty group string is rejected with the same ArgumentNullException as a null one.
            if (group == null || group == "")
            {
                throw new ArgumentNullException("group");
            }
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }
            if (setting == null)
            {
                throw new ArgumentNullException("setting");
            }
            this.group = group;
            this.targetDevice = device;
            this.setting = setting;
            // GetProduct is called on the device during construction, and the IPRouting built here
            // is the instance the IPRouting property returns from then on.
            this.iprouting = new IPRouting(this.setting, this.targetDevice.GetProduct().Name);
            PppLogger.AgentTrace.Trace("PppAgentContextBase : Initilized.");
            return;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <value></value>
        public PppException Error
        {
            get
            {
                return this.error;
            }
            set
            {
                this.error = value;
            }
        }

        /// <summary>
        /// <see cref="Omron.Alranor.Modules.Ppp.IPppAgent"/> のエージェント名を取得します。
        /// </summary>
        public string AgentName
        {
            get
            {
                // The name is recomputed on each read from Group and the device's HardwareKey
                // rather than stored.
                return PppAgentNameGenerator.GenerateAgentName(this.Group, this.targetDevice.HardwareKey);
            }
        }

        /// <summary>
        /// <see cref="Omron.Alranor.Modules.Ppp.IPppAgent"/> のグループ名を取得します。
        /// </summary>
        public string Group
        {
            get
            {
                return this.group;
            }
        }

        /// <summary>
        /// <see cref="Omron.Alranor.Modules.Ppp.IPppAgent"/> 実装クラスに割り当てられた<see cref="Omron.Alranor.Modules.Device.IUsbDevice"/> を取得します。
        /// </summary>
        public IUsbDevice TargetDevice
        {
            get
            {
                return this.targetDevice;
            }
        }

        /// <summary>
        /// <see cref="Omron.Alranor.Modules.Ppp.IRasConnection"/> を取得、設定します。
        /// </summary>
        public IRasConnection Ras
        {
            get
            {
                return this.rasConn;
            }
            set
            {
                this.rasConn = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public MessageAsyncResult ConnectAsyncResult
        {
            get
            {

                return this.connectAsyncResult;

            }

            set
            {
                // Only one connect result may be held at a time. Assigning a non-null value while
                // another is held throws PppException with AgentError.CommandExecuting, but
                // assigning null always clears it. The holder must therefore reset it to null
                // before the next connect result can be stored.
                if (this.connectAsyncResult != null && value != null)
                {
                    throw new PppException((uint)SubCode.Agent, (uint)AgentError.CommandExecuting, Resources.IDS_E_CommandAlreadyExecuted);
                }
                this.connectAsyncResult = value;
            }
        }

        /// <summary>
        /// IPRoutingを取得します。
        /// </summary>
        public IPRouting IPRouting
        {
            get
            {
                return iprouting;
            }
        }

        /// <summary>
        /// 次の状態への移行を実行します。
        /// 遷移はログに出力され、状態の変更が通知されます。
        /// </summary>
        /// <param name="stateName">移行先の状態名</param>
        /// <exception cref="PppException"><see cref="System.Exception"/>をラップした<see cref="PppException"/>を送出します。</exception>
        /// <remarks>
        /// このメソッドからの返却は、異常系を含む遷移を完了したことを保証しません。
        /// メッセージキューイング、および状態の遷移が行われているスレッドを監視してください。
        /// </remarks>
        public override void MoveNextState(string stateName)
        {
            // Built before the try from the entry name and the current state's name, so it names
            // the state being left, e.g. "[name] : A -> B". It is reused as the message of the
            // wrapping exception.
            string logText = "[" + this.Ras.RasDialParams.szEntryName + "] : " + ((PppAgentStateBase)this.CurrentState).StateName + " -> " + stateName;
            try
            {
                PppLogger.AgentTrace.Trace(logText);
                base.MoveNextState(stateName);

                // Read after base.MoveNextState, so CurrentState is already the new state and its
                // State value is what subscribers receive.
                PppEventArgs args = new PppEventArgs(this.rasConn.RasDialParams.szEntryName, ((PppAgentStateBase)this.CurrentState).State);
                this.publisher.OnStatusChange(args);
            }
            catch (System.Exception e)
            {
                // Any failure, whether in the transition or in publishing, is rethrown as
                // PppException with AgentError.MoveNextState and the original as the inner
                // exception.
                throw new PppException((uint)SubCode.Agent, (uint)AgentError.MoveNextState, logText, e);
            }
        }
    }
}
