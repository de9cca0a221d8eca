/*
 * Carries one request packet and the reply that the send routines store back into it. Both arrays
 * start at one byte, the length the communication code treats as failure.
 */
namespace Power_Supply_Monitoring_Tool.Model.Communication
{
    /// <summary>
    /// 各種コマンド送信時の格納クラス
    /// </summary>
    public class SendRecvCommand
    {
        /// <summary>
        /// 送信コマンド
        /// </summary>
        public byte[] senddata { get; set; }
        /// <summary>
        /// 受信コマンド
        /// </summary>
        public byte[] recvdata { get; set; }

        public SendRecvCommand()
        {
            senddata = new byte[1];
            recvdata = new byte[1];
        }
    }
}
