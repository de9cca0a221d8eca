/*
 * Contract for a device agent bound to one USB device and its serial connection. Start, Stop and
 * Abort control the agent, PostMessage hands it work as IMessage objects, and Dispose releases it.
 * It exposes its status, last error, terminate event, ThreadState and the list of client GUIDs
 * using it.
 */
using Omron.Alranor.Modules.Device;
using Omron.Alranor.Modules.ServiceFrameworks;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Omron.Alranor.Modules.Serial
{
    public interface ISerialAgent
    {
        string AgentName { get; }

        IUsbDevice TargetDevice { get; }

        /// <summary>
        /// サービスがInstallされたケース＝IServiceAgent.Groupの情報を格納
        /// サービスがInstallされていないケース＝"Default"を格納
        /// </summary>
        string Group { get; }

        ISerialConnection Connection { get; }

        SerialException Error { get; set; }

        /// <summary>
        /// サービスの状態を取得する
        /// </summary>
        SerialAgentStatus Status { get; }

        ManualResetEvent TerminateEvent { get; }

        /// <summary>
        /// エージェントを利用しているアプリケーションのGUIDを保持する
        /// </summary>
        List<Guid> Users { get; }

        ThreadState ThreadState { get; }

        void Start();

        void Stop();

        void Abort();

        void PostMessage( IMessage message );

        void Dispose( bool disposing );

        void Dispose();
    }
}
