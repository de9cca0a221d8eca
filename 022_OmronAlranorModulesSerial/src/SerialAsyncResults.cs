/*
 * Keeps pending serial requests keyed by an int ID until a response, a timeout or a bulk error
 * completes them. Every access to the dictionary except Count goes through one lock. Add stores
 * only requests that need a response. SetResponse fills in the buffer, CheckTimeout sets a timeout
 * error and Clear sets an error from the caller, and each of them calls OnCompleted and then
 * removes the entry. Whenever a removal leaves the dictionary empty, Notify is reset; this class
 * only ever resets Notify and never sets it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// SerialAsyncResultのリスト
    /// </summary>
    public class SerialAsyncResults
    {
        /// <summary>
        /// Asyncリストを同期化するためのロック単位
        /// </summary>
        private readonly object locker = new object();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SerialAsyncResults()
        {
            // Starts unsignaled.
            Notify = new ManualResetEvent(false);
        }

        /// <summary>
        /// 非同期要求結果オブジェクトリスト
        /// </summary>
        private volatile Dictionary<int, SerialAsyncResult> asyncs = new Dictionary<int, SerialAsyncResult>();

        public ManualResetEvent Notify
        {
            get;
            private set;
        }

        public int Count
        {
            // Reads the count without the lock, so a concurrent Add or removal can make the value
            // stale at once.
            get { return asyncs.Count; }
        }

        public void Add(int key, SerialAsyncResult value)
        {
            lock (locker)
            {
                // Requests that need no response are never stored, so no response, timeout or
                // Clear will ever complete them; a duplicate key makes Dictionary.Add throw
                // ArgumentException.
                if (value.Request.IsNeedResponse)
                {
                    asyncs.Add(key, value);
                }
            }
        }

        public void Remove(int key)
        {
            lock (locker)
            {
                if (asyncs.ContainsKey(key))
                {
                    // Disposes the entry without calling OnCompleted, so anyone waiting on it gets
                    // no completion from this path.
                    asyncs[key].Dispose();
                    asyncs.Remove(key);
                    // 要素がなくなったら、シグナルをリセットする。
                    if (asyncs.Count == 0)
                    {
                        Notify.Reset();
                    }
                }
            }
        }

        public void Clear(ErrorInformation error)
        {
            lock (locker)
            {
                if (asyncs.Count == 0)
                {
                    // An empty dictionary returns here without resetting Notify.
                    return;
                }

                foreach (var async in asyncs.Select(entry => entry.Value))
                {
                    async.Response.Error = error;
                    async.OnCompleted();
                    // The lock is held during each pause, so with 5 pending entries other callers
                    // wait about 500 ms.
                    Thread.Sleep(100);  //  非同期に処理するのでSleepを入れる。
                    async.Dispose();
                }
                asyncs.Clear();

                // 要素がなくなったら、シグナルをリセットする。
                Notify.Reset();
            }
        }


        public void CheckTimeout()
        {
            List<int> removeKeys;
            lock (locker)
            {
                // Keys are copied into a list first, because removing from a dictionary while
                // enumerating it throws; an entry expires once its Timeout is earlier than local
                // now.
                removeKeys = asyncs.Where(entry => entry.Value.Timeout < DateTime.Now).Select(entry => entry.Key).ToList();
                foreach (var removeKey in removeKeys)
                {
                    Logger.ConnectionTrace.Trace("[SerialAsyncResults] CheckTimeout() Timeout! SID=0x" + removeKey.ToString("X4", CultureInfo.InvariantCulture));
                    Logger.EventLogTrace.TraceWarning("A timeout occurred during a request.");
                    // Timed-out entries are completed and removed but not disposed, unlike in
                    // Remove and Clear.
                    asyncs[removeKey].Response.Error = new ErrorInformation(1u, 521u, "Request Timeout!");
                    asyncs[removeKey].OnCompleted();
                    asyncs.Remove(removeKey);
                    // 要素がなくなったら、シグナルをリセットする。
                    if (asyncs.Count == 0)
                    {
                        Notify.Reset();
                    }
                }
            }
        }

        public void SetResponse(int key, byte[] buffer)
        {
            lock (locker)
            {
                // An unknown key, for example one already removed by CheckTimeout, is ignored and
                // no error is raised.
                if (!asyncs.ContainsKey(key))
                {
                    return;
                }
                asyncs[key].Response.Buffer = buffer;
                asyncs[key].OnCompleted();
                asyncs.Remove(key);
                // 要素がなくなったら、シグナルをリセットする。
                if (asyncs.Count == 0)
                {
                    Notify.Reset();
                }
            }
        }
    }
}
