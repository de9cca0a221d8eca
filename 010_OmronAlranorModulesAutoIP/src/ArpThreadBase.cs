/*
 * Base for ARP worker threads. It holds one thread that runs the virtual DoWork, the ARP socket
 * that DoWork opens and closes, a stop flag, and the message queue that results are posted to.
 * Callers construct it, Start it, then Stop and Join (or Abort) it. Stop, InitialPacket and
 * ReleasePacket all lock the instance, so the stop flag and the socket are changed under one lock.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.NetworkInformation;
using Omron.Alranor.Modules.ServiceFrameworks;
using PacketDotNet;

namespace Omron.Alranor.Modules.AutoIP
{
	/// <summary>
	/// ARPスレッドの基本機能を実装した基底クラス
	/// </summary>
	public abstract class ArpThreadBase
	{
		/// <summary>停止要求</summary>
		protected bool mStopRequested;

        /// <summary>
        /// The current socket. A subclass uses it between InitialPacket and ReleasePacket.
        /// </summary>
        protected ArpSocket packet;


        private IPAddress mSrcAddress;
        private Random mRandom;
        private string mId;
		/// <summary>メッセージキューオブジェクト</summary>
		private MessageQueue mMessageQueue;
        /// <summary>スレッドハンドル</summary>
        private Thread mThread;
        private PhysicalAddress mMac;

		/// <summary>コンストラクタ</summary>
        /// <param name="messages"></param>
        public ArpThreadBase(MessageQueue messages, IPAddress srcAddress, string id, PhysicalAddress mac)
		{
			//スレッドの作成
			mMessageQueue = messages;
			// The thread runs the virtual DoWork, so the subclass override is what executes after
			// Start.
			mThread = new Thread(new ThreadStart(DoWork));

			//状態初期化
			mStopRequested = false;
            mRandom = new Random();
            mId = id;
            mSrcAddress = srcAddress;
            mMac = mac;

		}

        public PhysicalAddress Mac
        {
            get { return mMac; }
        }

        public IPAddress SrcAddresss
        {
            get { return mSrcAddress; }
        }

        public void Start()
        {
            mThread.Start();
        }

		/// <summary>
		/// スレッドの停止要求
		/// </summary>
        public void Stop()
        {
            // Besides setting the flag, the open socket is told to stop, so a probe already in
            // progress is reached as well as later ones.
            lock (this)
            {
                mStopRequested = true;
                if (this.packet != null)
                {
                    packet.Stop();
                }
            }
        }

        public bool Join(int timeout)
        {
            return mThread.Join(timeout);
        }

        public void Abort()
        {
            mThread.Abort();
        }

        /// <summary>
        /// Must be called before each use of packet. It throws InvalidOperationException once Stop
        /// has been requested, closes any earlier socket, then opens a new one for the stored id,
        /// source address and MAC.
        /// </summary>
        protected void InitialPacket()
        {
            lock (this)
            {

                if (mStopRequested)
                {
                    throw new InvalidOperationException("It was called Stop()");
                }

                // Monitor locks are reentrant, so ReleasePacket's own lock on this succeeds while
                // this lock is held.
                ReleasePacket();

                try
                {
                    this.packet = new ArpSocket(mId, mSrcAddress.ToString(), mMac);
                    
                    this.packet.Open();

                }
                catch (Exception ex)
                {
                    AutoIpLogger.ArpTrace.TraceWarning("Can't initialize arp packet. " + ex.Message);
                    // A socket that failed to open is released before the exception passes on to
                    // DoWork.
                    ReleasePacket();
                    throw ex;
                }

            }
        }


        protected void ReleasePacket()
        {
            lock (this)
            {
                // Only an opened socket is closed and cleared. A close failure is logged, and the
                // field is still set to null in finally.
                if(this.packet != null && this.packet.IsOpened)
                {
                    try
                    {
                        this.packet.Close();
                    }
                    catch
                    {
                        AutoIpLogger.ArpTrace.TraceWarning("Can't release arp packet");
                    }
                    finally
                    {
                        this.packet = null;
                    }
                }
            }
        }

		/// <summary>
		/// 実処理
		/// </summary>
		public virtual void DoWork()
		{
		}

		/// <summary>
		/// MessageQueueにメッセージをポストする
		/// </summary>
		/// <param name="msg">MessageQueueにポストするメッセージ</param>
		public void PostMessage(IMessage msg)
		{
            AutoIpLogger.ArpTrace.Trace("PostMessage()");
			// If the queue refuses the message, it is disposed here because nothing else will
			// receive it.
			try
			{
				mMessageQueue.PostMessage(msg);
			}
			catch
			{
                AutoIpLogger.ArpTrace.Trace("Can't post message.");
				msg.Dispose(true);
			}
		}
	}
}
