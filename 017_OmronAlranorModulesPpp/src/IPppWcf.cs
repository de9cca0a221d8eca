using System.ServiceModel;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// Pppサービスの購読の公開インスタンスのWCFホストを構成します。
    /// </summary>
    [ServiceContract(Namespace = "net.pipe://OMRON_UC_Manager.Subscription")]
    public interface IPppEvents
    {
        /// <summary>
        /// 状態の通知を行います。
        /// </summary>
        /// <param name="args">イベント引数。呼出し時に内容が渡されます。</param>
        [OperationContract(IsOneWay = true)]
        void OnStatusChange(PppEventArgs args);
    }

    /// <summary>
    /// Pppサービスの公開のインスタンスのWCFホストを構成します。
    /// </summary>
    [ServiceContract(Namespace = "net.pipe://Omron.Alranor.Modules.Ppp.PppService")]
    public interface IPppWcfHost : IKeepAliveService
    {
        /// <summary>
        /// PPPエージェントの名前が存在するかどうかを確認します。
        /// </summary>
        /// <param name="agentName">PPPエージェント名</param>
        /// <returns>PPPエージェント名が存在した場合にはtrue</returns>
        [OperationContract(IsInitiating = true)]
        [FaultContract(typeof(ErrorInformation))]
        bool IsExistAgent(string agentName);

        /// <summary>
        /// PPPエージェント名配列を返します。
        /// </summary>
        /// <param name="group">呼出し側のグループを指定します。</param>
        /// <param name="all">true:すべてのエージェント名を取得する。　false:指定されたグループのエージェント名のみを返す。</param>
        /// <returns>エージェント名の配列を返します。エージェントが一つもいない場合は null が返ります。</returns>
        [OperationContract(IsInitiating = true)]
        [FaultContract(typeof(ErrorInformation))]
        string[] GetAgentNames(string group, bool all);


        /// <summary>
        /// PPPサービスが返す最後のエラー情報を返します。
        /// </summary>
        /// <returns>最後のエラー</returns>
        [OperationContract(IsInitiating = true)]
        [FaultContract(typeof(ErrorInformation))]
        ErrorInformation GetError();

        /// <summary>
        /// エージェントの状態を取得します。
        /// </summary>
        /// <param name="agentName">PPPエージェント名</param>
        /// <returns>エージェントの状態</returns>
        [OperationContract(IsInitiating = true)]
        [FaultContract(typeof(ErrorInformation))]
        PppAgentInformation GetAgentInformation(string agentName);

        /// <summary>
        /// 指定したエージェントに対してConnectを発行します。
        /// </summary>
        /// <param name="agentName">PPPエージェント名</param>
        [OperationContract(IsInitiating = true)]
        [FaultContract(typeof(ErrorInformation))]
        void Connect(string agentName);

        /// <summary>
        /// 指定したエージェントに対してDisconnectを発行します。
        /// </summary>
        /// <param name="agentName">PPPエージェント名</param>
        [OperationContract(IsInitiating = true)]
        [FaultContract(typeof(ErrorInformation))]
        void Disonnect(string agentName);
    }
}
