/*
 * Runs one Windows RAS dial-up session for a single phonebook entry on a dedicated worker thread
 * and reports progress through four settable callbacks. Connect copies per-user Internet
 * connection settings, then starts ThreadMain, which dials, blocks until notifyStop (a local
 * Disconnect or a failure) or notifyDisconnected (the line dropped) is signalled, and hangs up.
 * OnDialFunc receives RasDial progress, records rasState and rasError, and on success arms
 * notifyDisconnected through RasConnectionNotification. The handle, state, error fields, receiver
 * and callbacks are shared between the caller, the worker thread and the dial callback, and most
 * updates to them happen under syncObject.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading;
using System.Diagnostics;
using Microsoft.Win32;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// 【クラス説明】
    /// RasConnectionクラス
    /// </summary>
    /// <remarks>
    /// 【注意事項】
    /// なし
    /// </remarks>
    public abstract class RasConnection : IRasConnection
    {
        // コールバック
        private RasAPI.RasDialFunc1 DialFuncDelegate;   // RAS接続イベントコールバック

        // メインスレッド
        private Thread mainThread;

        // 排他制御オブジェクト
        private Object syncObject = new Object();

        /// <summary>
        /// Signalled by Disconnect, by a failed entry setup or RasDial, and by an error reported to
        /// OnDialFunc; ThreadMain treats it as index 0 of its wait and then hangs up without
        /// raising the disconnected callback.
        /// </summary>
        private AutoResetEvent notifyStop = new AutoResetEvent(false);   // 切断要求イベント
        /// <summary>
        /// Registered with RasConnectionNotification once OnDialFunc sees RASCS_Connected, so the
        /// system signals it when the line drops; as index 1 of ThreadMain's wait it is the only
        /// path that raises rasDisconnectedCallback.
        /// </summary>
        private AutoResetEvent notifyDisconnected = new AutoResetEvent(false);   // 切断完了通知イベント

        /// <summary>
        /// Set from RasDial's return value, an entry-setup detail code or the dwError of each
        /// OnDialFunc call, reset to 0 by Connect, and carried in the callback arguments.
        /// </summary>
        private uint rasError;              // RASエラーコード
        /// <summary>
        /// IsDialed overwrites it with the handle of any live connection whose entry name matches,
        /// so it can point at a session this instance never dialed.
        /// </summary>
        private IntPtr hrasconn = IntPtr.Zero;  // RASハンドル：切断時に必要, IntPtr.Zero:未接続

        // OnDialFuncで変更されるため初期値をDisconnectedにしておく
        private RasAPI.RASCONNSTATE rasState = RasAPI.RASCONNSTATE.RASCS_Disconnected;

        // RAS設定
        private RasAPI.RASENTRY rasEntry;                   // RASエントリー
        private string phonebook;                           // 通信帳のフルパス
        /// <summary>
        /// Most recent failure recorded by any step; each new failure replaces the previous one,
        /// and Connect clears it.
        /// </summary>
        private PppException error;                         // エラー情報

        // コンストラクタ
        /// <summary>
        /// 【メソッド説明】
        /// コンストラクタ
        /// </summary>
        /// <remarks>
        /// 【注意事項】
        /// なし
        /// </remarks>
        /// <param name="rasEntry">RASエントリー情報</param>
        /// <param name="rasDialParams">RAS接続ダイアルパラメータ情報</param>
        public RasConnection(RasAPI.RASENTRY rasEntry, RasAPI.RASDIALPARAMS rasDialParams)
        {
            this.rasEntry = rasEntry;
            this.rasDialParams = rasDialParams;

            // Kept in a field so the same delegate object stays referenced while RasDial can still
            // call OnDialFunc through it.
            DialFuncDelegate = new RasAPI.RasDialFunc1(OnDialFunc);
            // Adopts the handle of an already connected session with the same entry name, so a
            // fresh instance then reports WaitingAccept instead of Unknown, and a Disconnect
            // without a worker can hang that session up.
            IsDialed();
        }

        // プロパティ
        // RAS設定
        private RasAPI.RASDIALPARAMS rasDialParams; // RASダイアルパラメータ
        /// <summary>
        /// Passed as the first argument of every RasCallbackArgs built in this class.
        /// </summary>
        protected object receiver;                  // レシーバ

        /// <summary>
        /// 【プロパティ説明】
        /// RASダイヤルパラメータ
        /// </summary>
        /// <remarks>
        /// 【注意事項】
        /// なし
        /// </remarks>
        public RasAPI.RASDIALPARAMS RasDialParams
        {
            get { return rasDialParams; }
        }

        /// <summary>
        /// 【プロパティ説明】
        /// RASネゴシエーションパラメータ
        /// </summary>
        /// <remarks>
        /// 【注意事項】
        /// なし
        /// </remarks>
        public RasAPI.RASPPPIP RasPppIP
        {
            get
            {
                // IsDialed also refreshes hrasconn, so the query uses the handle of the live
                // session for this entry; when none exists the handle becomes IntPtr.Zero and the
                // query is skipped.
                if (this.IsDialed())
                {
                    try
                    {
                        return RasAPI.RasGetProjectionInfo(hrasconn);
                    }
                    catch (PppException e)
                    {
                        // A failed query is kept in error and falls through to the placeholder
                        // below instead of propagating.
                        error = e;
                    }
                }

                RasAPI.RASPPPIP projectionInfo = new RasAPI.RASPPPIP();
                projectionInfo.szServerIpAddress = "0.0.0.0";
                projectionInfo.szIpAddress = "0.0.0.0";
                return projectionInfo;
            }
        }

        /// <summary>
        /// 【プロパティ説明】
        /// RAS接続状態
        /// </summary>
        /// <remarks>
        /// RASState
        ///   -> Unknown       : RasState == RASCONNSTATE.RASCS_Disconnected & RasHandle == IntPtr.Zero
        ///   -> WaitingAccept : RasState == RASCONNSTATE.RASCS_Disconnected & RasHandle != IntPtr.Zero
        ///   -> NegotiateAccept : RasState != RASCONNSTATE.RASCS_Disconnected & RasState != RASCONNSTATE.RASCS_Connected
        ///   -> Accepted      : RasState == RASCONNSTATE.RASCS_Connected
        /// </remarks>
        public RasConnectionStatus Status
        {
            get
            {
                // Read without taking syncObject. Example: after a dropped line Hangup sets
                // RASCS_Disconnected and clears hrasconn, giving Unknown; a session adopted by the
                // constructor gives WaitingAccept.
                if (rasState == RasAPI.RASCONNSTATE.RASCS_Connected)
                {
                    return RasConnectionStatus.Accepted;
                }
                else if (rasState == RasAPI.RASCONNSTATE.RASCS_Disconnected)
                {
                    if (hrasconn == IntPtr.Zero)
                    {
                        return RasConnectionStatus.Unknown;
                    }
                    else
                    {
                        return RasConnectionStatus.WaitingAccept;
                    }
                }
                else
                {
                    return RasConnectionStatus.NegotiateAccept;
                }
            }
        }

        /// <summary>
        /// 【プロパティ説明】
        /// 	速度
        /// </summary>
        /// <remarks>【注意事項】なし</remarks>
        public string Speed
        {
            // Passed to RasSetEntryProperties when Dial has to create the phonebook entry.
            get;
            set;
        }


        /// <summary>
        /// 【メソッド説明】
        /// 	ハンドル解放
        /// </summary>
        /// <remarks>【注意事項】なし</remarks>
        public void Dispose()
        {
            // Same path as Disconnect; the lock is not held for the wait, because the worker
            // thread takes this lock while it stops.
            Disconnect();
        }
        
        /// <summary>
        /// 【メソッド説明】
        /// RAS接続
        /// </summary>
        /// <remarks>
        /// 【注意事項】
        /// なし
        /// </remarks>
        public void Connect()
        {
            // A previous worker is stopped and joined before a new one is started.
            if (mainThread != null)
            {
                PppLogger.RasTrace.Trace("RasConnection : Thread alived.");
                Disconnect();
            }

            lock (syncObject)
            {
                PppLogger.RasTrace.Trace("RasConnection : AsyncConnecting.");
                error = null;

                // Both events are auto-reset and may still be signalled from the last session;
                // clearing them keeps the new ThreadMain from leaving its wait at once.
                notifyStop.Reset();
                notifyDisconnected.Reset();

                rasError = 0;
                // Preset so Status reports Accepted until OnDialFunc supplies the first real state
                // or Hangup sets RASCS_Disconnected.
                rasState = RasAPI.RASCONNSTATE.RASCS_Connected;

                SetInternetSetting();

                // Dial, the wait and Hangup all run on this thread, so Connect returns before the
                // connection exists; results arrive only through the callbacks.
                mainThread = new Thread(new ThreadStart(ThreadMain));
                mainThread.Priority = ThreadPriority.Highest;
                mainThread.Start();

                PppLogger.RasTrace.Trace("RasConnection : AsyncConnected.");
            }
        }
        
        /// <summary>
        /// 【メソッド説明】
        /// RAS切断
        /// </summary>
        /// <remarks>
        /// 【注意事項】
        /// なし
        /// </remarks>
        public void Disconnect()
        {
            PppLogger.RasTrace.Trace("RasConnection : Disconnect Starting.");
            
            // スレッド動作中の場合
            if (mainThread != null)
            {
                lock (syncObject)
                {
                    PppLogger.RasTrace.Trace("RasConnection : Disconnect() notifyStop event set.");
                    notifyStop.Set();
                }

                // スレッドの終了を待つ
                PppLogger.RasTrace.Trace("RasConnection : mainThread.join() start.");
                // Polls with a 250 ms join followed by a 250 ms sleep per round and waits as long
                // as ThreadMain takes, including Hangup's 3-second pause.
                while (!mainThread.Join(250))
                {
                    PppLogger.RasTrace.Trace("RasConnection : mainThread.join() waitting.");
                    Thread.Sleep(250);
                }
                PppLogger.RasTrace.Trace("RasConnection : mainThread.join() end.");
                mainThread = null;

            }
            else
            {
                PppLogger.RasTrace.Trace("RasConnection : Already Disconnected.");
                // Without a worker, Hangup still releases any handle adopted by IsDialed; with no
                // handle either, it only resets rasState.
                Hangup();
            }
            PppLogger.RasTrace.Trace("RasConnection : Disconnected.");
        }
        
        /// <summary>
        /// 【メソッド説明】
        /// RAS接続メインスレッド！
        /// </summary>
        /// <remarks>
        /// 【注意事項】
        /// なし
        /// </remarks>
        private void ThreadMain()
        {
            try
            {
                PppLogger.RasTrace.Trace("RasConnection : Thread Start.");

                // Dial signals notifyStop itself when entry setup or RasDial fails, so the wait
                // below then returns index 0 immediately and the thread goes straight to Hangup.
                Dial();
                int notifiedObjectIndex = WaitHandle.WaitAny(new WaitHandle[] { notifyStop, notifyDisconnected });
                if (notifiedObjectIndex == 0)
                {
                    PppLogger.RasTrace.Trace("RasConnection : Stop event notified.");
                }
                else
                {
                    PppLogger.RasTrace.Trace("RasConnection : Disconnected event notified.");
                }
                // Runs for either wake-up reason, so the handle and the phonebook entry are
                // released whether the stop was requested or the line dropped.
                Hangup();

                // 切断完了通知
                if (notifiedObjectIndex == 1)
                {
                    // Only a line drop is reported here; a requested stop returns quietly, and a
                    // failure has already gone through rasFailedCallback. rasDisconnectedCallback
                    // is invoked without a null check, so it has to be set first.
                    lock (syncObject)
                    {
                        rasDisconnectedCallback(new RasCallbackArgs(receiver, rasError));
                    }
                }

                PppLogger.RasTrace.Trace("RasConnection : Thread Stoped.");
            }
            catch (Exception ex)
            {
                // An exception ends the thread after a warning in the event log; it is not passed
                // to the caller or to any callback.
                PppLogger.EventLog.TraceWarning(ex.Message);
            }
        }

        /// <summary>
        /// 【メソッド説明】
        /// RAS接続状態取得
        /// </summary>
        /// <remarks>
        /// 【注意事項】
        /// なし
        /// </remarks>
        private bool IsDialed()
        {
            lock (syncObject)
            {
                // Cleared first, so afterwards hrasconn holds either the matching live
                // connection's handle or IntPtr.Zero.
                hrasconn = IntPtr.Zero;
                RasAPI.RASCONN[] rasConnections = RasAPI.RasEnumConnections();
                if (rasConnections != null)
                {
                    foreach (var rasConnection in rasConnections)
                    {
                        // Case-sensitive culture comparison of entry names; the first match wins.
                        if (String.Compare(rasDialParams.szEntryName, rasConnection.szEntryName) == 0)
                        {
                            hrasconn = rasConnection.hrasconn;
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        // RasDial
        /// <summary>
        /// 【メソッド説明】
        /// RAS接続
        /// </summary>
        /// <remarks>
        /// 【注意事項】
        /// なし
        /// </remarks>
        private void Dial()
        {
            // Holds syncObject for the whole dial, so an OnDialFunc call arriving on another
            // thread waits until Dial returns.
            lock (syncObject)
            {
                // エントリー作成
                PppLogger.RasTrace.Trace("RasConnection : RasEntry Creating.");
                // The entry is created only when missing; an existing entry of the same name is
                // used with its current properties.
                if (!RasAPI.IsExistEntry(phonebook, rasDialParams.szEntryName))
                {
                    try
                    {
                        RasAPI.RasSetEntryProperties(phonebook, rasDialParams.szEntryName, ref rasEntry, Speed);
                        RasAPI.RasSetEntryDialParams(phonebook, rasDialParams);
                    }
                    catch (PppException e)
                    {
                        error = e;
                        // The detail code becomes rasError, notifyStop ends ThreadMain's wait, the
                        // failure callback fires, and no dial is attempted.
                        rasError = e.ErrorInfo.DetailCode;

                        notifyStop.Set();
                        rasFailedCallback(new RasCallbackArgs(receiver, rasError));
                        return;
                    }

                }
                PppLogger.RasTrace.Trace("RasConnection : RasEntry Created.");

                // ダイアルアップ
                if (!IsDialed())
                {
                    PppLogger.RasTrace.Trace("RasConnection : Dialup.");
                    // hrasconn is passed by reference to receive the new session handle, and
                    // OnDialFunc gets the progress notifications.
                    rasError = RasAPI.RasDial(phonebook, rasDialParams, DialFuncDelegate, ref hrasconn);
                    // A nonzero return means the dial did not start; the error text combines the
                    // entry name with RasGetErrorString, and the thread is stopped as for a setup
                    // failure.
                    if (rasError != 0)
                    {
                        // エラー 通知
                        error = new PppException(0, rasError, "[" + rasDialParams.szEntryName + "]\nRasDial : " + RasAPI.RasGetErrorString(rasError));

                        notifyStop.Set();
                        rasFailedCallback(new RasCallbackArgs(receiver, rasError));
                    }
                }
                else
                {
                    PppLogger.RasTrace.Trace("RasConnection : Already Dialuped.");
                    // An existing session is reported as connected at once, with rasError as
                    // Connect left it.
                    rasConnectedCallback(new RasCallbackArgs(receiver, rasError));
                }
            }
        }

        // RasHangUp
        /// <summary>
        /// 【メソッド説明】
        /// RAS切断
        /// </summary>
        /// <remarks>
        /// 【注意事項】
        /// なし
        /// </remarks>
        private void Hangup()
        {
            lock (syncObject)
            {
                // Set whether or not a handle exists, so Status reads Unknown after any Hangup.
                rasState = RasAPI.RASCONNSTATE.RASCS_Disconnected;
                if (hrasconn != IntPtr.Zero)
                {
                    // 回線切断
                    PppLogger.RasTrace.Trace("RasConnection : HangUp.");
                    RasAPI.RasHangUp(hrasconn);
                    hrasconn = IntPtr.Zero;
                    Thread.Sleep(3000);

                    PppLogger.RasTrace.Trace("RasConnection : RasEntry Deleting.");
                    // Runs only when a handle was held: the entry Dial created is removed, so the
                    // next Dial builds it again with the current Speed; a delete failure is stored
                    // in error, not thrown.
                    if (RasAPI.IsExistEntry(phonebook, rasDialParams.szEntryName))
                    {
                        try
                        {
                            RasAPI.DeleteEntry(phonebook, rasDialParams.szEntryName);
                        }
                        catch (PppException e)
                        {
                            error = e;
                        }
                    }
                    PppLogger.RasTrace.Trace("RasConnection : RasEntry Deleted.");
                }
            }
        }

        /// <summary>
        /// 【メソッド説明】
        /// RAS接続イベントコールバック
        /// </summary>
        /// <remarks>
        /// 【注意事項】
        /// なし
        /// </remarks>
        /// <param name="rasconn">RASハンドル</param>
        /// <param name="unMsg">メッセージID</param>
        /// <param name="rascs">RAS接続状態</param>
        /// <param name="dwError">エラーコード</param>
        /// <param name="dwExtendedError">拡張エラーコード</param>
        private void OnDialFunc(IntPtr rasconn, UInt32 unMsg, RasAPI.RASCONNSTATE rascs, UInt32 dwError, UInt32 dwExtendedError)
        {

            RasCallbackArgs rasCallbackArgs;
            lock (syncObject)
            {
                // Each notification overwrites rasError and rasState, so Status follows the dial
                // through negotiation.
                rasError = dwError;
                rasState = rascs;
                
                // 状態通知
                rasCallbackArgs = new RasCallbackArgs(receiver, dwError);
                // The negotiate callback is optional and sees every notification, including the
                // final one; the failed and connected callbacks below are invoked without a null
                // check, so they have to be set before Connect.
                if (rasNegotiateCallback != null)
                {
                    rasNegotiateCallback(rasCallbackArgs);
                }
              
                if (dwError != 0)
                {
                    // イベント発生！
                    PppLogger.RasTrace.Trace("RasConnection : OnDialFunc() notifyStop event set.");
                    // Ends ThreadMain's wait with index 0, so the thread hangs up and the failure
                    // is reported here rather than as a disconnection.
                    notifyStop.Set();

                    rasFailedCallback(rasCallbackArgs);
                }
                else if (rasState == RasAPI.RASCONNSTATE.RASCS_Connected)
                {
                    // Registering notifyDisconnected lets ThreadMain notice a later line drop; if
                    // registration fails, the error is stored and the connection is still reported
                    // as connected.
                    try
                    {
                        // 接続完了後，回線切断通知を待つようにする。
                        RasAPI.RasConnectionNotification(hrasconn, notifyDisconnected.Handle);
                    }
                    catch (PppException e)
                    {
                        error = e;
                    }

                    rasConnectedCallback(rasCallbackArgs);
                }
            }

        }



        /// <summary>
        /// 【プロパティ説明】
        /// レシーバ
        /// </summary>
        /// <remarks>
        /// 【注意事項】
        /// なし
        /// </remarks>
        public Object Receiver
        {
            // Write-only; the value goes into each RasCallbackArgs created afterwards.
            set
            {
                lock (syncObject)
                {
                    receiver = value;
                }
            }
        }

        /// <summary>
        /// 【プロパティ説明】
        /// RASネゴシエーションイベントコールバックメソッド
        /// </summary>
        /// <remarks>
        /// 【注意事項】
        /// なし
        /// </remarks>
        public RasCallbackEevent RasNegotiateCallback
        {
            // Every callback setter takes syncObject, and every callback invocation in this class
            // also runs under syncObject, so a replacement never happens in the middle of a
            // notification.
            set
            {
                lock (syncObject)
                {
                    rasNegotiateCallback = value;
                }
            }
        }

        /// <summary>
        /// 【プロパティ説明】
        /// RAS接続完了イベントコールバックメソッド
        /// </summary>
        /// <remarks>
        /// 【注意事項】
        /// なし
        /// </remarks>
        public RasCallbackEevent RasConnectedCallback
        {
            set
            {
                lock (syncObject)
                {
                    rasConnectedCallback = value;
                }
            }
        }

        /// <summary>
        /// 【プロパティ説明】
        /// RAS切断通知イベントコールバックメソッド
        /// </summary>
        /// <remarks>
        /// 【注意事項】
        /// なし
        /// </remarks>
        public RasCallbackEevent RasDisconnectedCallback
        {
            set
            {
                lock (syncObject)
                {
                    rasDisconnectedCallback = value;
                }
            }
        }

        /// <summary>
        /// Fires for entry-setup failures, a nonzero RasDial return and any nonzero dwError seen by
        /// OnDialFunc.
        /// </summary>
        public RasCallbackEevent RasFailedCallback
        {
            set
            {
                lock (syncObject)
                {
                    rasFailedCallback = value;
                }
            }
        }

        /// <summary>
        /// 【プロパティ説明】
        /// RASネゴシエーション時のコールバックメソッド
        /// </summary>
        /// <remarks>
        /// 【注意事項】
        /// なし
        /// </remarks>
        protected RasCallbackEevent rasNegotiateCallback;   // RASネゴシエーションイベント

        /// <summary>
        /// 【プロパティ説明】
        /// RAS接続完了時のコールバックメソッド
        /// </summary>
        /// <remarks>
        /// 【注意事項】
        /// なし
        /// </remarks>
        protected RasCallbackEevent rasConnectedCallback;   // RAS接続完了イベント

        /// <summary>
        /// 【プロパティ説明】
        /// RAS切断完了時のコールバックメソッド
        /// </summary>
        /// <remarks>
        /// 【注意事項】
        /// なし
        /// </remarks>
        protected RasCallbackEevent rasDisconnectedCallback;// RAS切断イベント

        /// <summary>
        /// 【プロパティ説明】
        /// RAS接続失敗時のコールバックメソッド
        /// </summary>
        /// <remarks>
        /// 【注意事項】
        /// なし
        /// </remarks>
        protected RasCallbackEevent rasFailedCallback;      // RAS接続失敗イベント

        /// <summary>
        /// For each user hive under HKEY_USERS whose Internet Settings\Connections key holds
        /// DefaultConnectionSettings, stores a copy of that binary value under the RAS entry's
        /// name.
        /// </summary>
        private void SetInternetSetting()
        {
            lock (syncObject)
            {
                PppLogger.RasTrace.Trace("RasConnection : SetInternetConnectionSetting starting.");
                try
                {
                    string[] subKeyNames = Registry.Users.GetSubKeyNames();
                    if (subKeyNames != null)
                    {
                        foreach (var subKeyName in subKeyNames)
                        {
                            RegistryKey rkey = null;
                            try
                            {
                                // A hive without the key is skipped; an exception on one hive is
                                // kept in error and the loop moves on to the next.
                                rkey = Registry.Users.OpenSubKey(subKeyName + @"\Software\Microsoft\Windows\CurrentVersion\Internet Settings\Connections", true);
                                if (rkey != null)
                                {
                                    byte[] defaultConnectionSettings = (byte[])rkey.GetValue("DefaultConnectionSettings");
                                    if (defaultConnectionSettings == null)
                                    {
                                        rkey.Close();
                                        continue;
                                    }
                                    rkey.SetValue(rasDialParams.szEntryName, defaultConnectionSettings);
                                    rkey.Close();
                                }
                            }
                            catch (Exception ex)
                            {
                                error = new PppException(0, 257, rasDialParams.szEntryName, ex);
                            }
                            finally
                            {
                                // Closed here as well, so the key is released when GetValue or
                                // SetValue throws.
                                if (rkey != null) rkey.Close();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Covers failures of the hive enumeration itself; as with per-user failures,
                    // it only sets error, and Connect still starts the thread.
                    error = new PppException(0, 257, rasDialParams.szEntryName, ex);
                }
                PppLogger.RasTrace.Trace("RasConnection : SetInternetConnectionSetting End.");
            }
        }

    }
}
