/*
 * Gives client code a checked route to a background service's WCF host: it reads the configured
 * connection groups, confirms that the local Windows service is running and has no pending
 * server-side error, and then asks the host for agent names or for its last error. Every channel
 * comes from GetChannel, which turns connection and timeout failures into PppException. Each call
 * opens its own channel and closes it after one request, so no channel is shared between calls.
 * Group names are read from settings without any service check.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using Omron.Alranor.Modules.Ppp.Properties;
using Omron.Alranor.Modules.ServiceFrameworks;
using System.ServiceModel;


namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// PPPサービスクラス
    /// </summary>
	public class PppService
    {
        #region コンストラクタ/デストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PppService()
        {
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~PppService()
        {
            Dispose();
        }
        #endregion

        #region 破棄
        /// <summary>
        /// インスタンス破棄
        /// </summary>
        public void Dispose()
        {
            // Nothing to release: each call opens and closes its own channel. (Reading the
            // settings here made the finalizer throw, ending the process, when they are absent.)
        }
        #endregion

        #region メソッド
        /// <summary>
        /// グループ名リスト取得
        /// </summary>
        /// <returns>グループ名のリスト</returns>
        public String[] GetGroups()
        {
            // A new settings object is built on each call, so the list reflects the configuration
            // at call time and nothing is cached between calls.
            PppSettings settings = new PppSettings();
            return settings.Connections.GetGroupNames();
        }


        /// <summary>
        /// エージェントインスタンスへの参照リスト取得
        /// </summary>
        /// <param name="group">グループ名</param>
        /// <param name="all">TCPとUDPの通信形式を問わないかどうかのオプション</param>
        /// <returns>エージェントクラスへの参照のリスト</returns>
        /// <remarks>
        /// グループ名を指定し、取得できたグループにひもづく全エージェントのリストを返す
        /// all=trueの場合,TCPとUDPの通信形式を問わない。
        /// </remarks>
        public PppAgent[] GetAgents(String group, bool all)
        {
            // サービスチェック
            CheckServiceState();

            // エラーチェック
            if (group == null)
            {
                // The service check runs before argument validation, so an unavailable service is
                // reported even when the group is null.
                throw new ArgumentNullException();
            }
            // An unknown group name is rejected here, before any channel is opened.
            if (IsExistGroup(group) == false)
            {
                throw new ArgumentException();
            }

            // チャンネルの取得
            IPppWcfHost channel = GetChannel();

            //  エージェント名取得
            String[] agentNames = null;
            // Only a fault carrying ErrorInformation is wrapped into PppException with the
            // server's detail; any other exception from the call passes through as it is.
            try
            {
                agentNames = channel.GetAgentNames(group, all);
                ((IClientChannel)channel).Close();
            }
            catch (FaultException<ErrorInformation> ex)
            {
                // 想定するエラー
                throw new PppException(ex.Detail);
            }
            catch
            {
                ((IClientChannel)channel).Abort();
                throw;
            }

            // エージェントインスタンスへの参照リスト作成
            List<PppAgent> agents = new List<PppAgent>();
            // One agent object is made per returned name, in the host's order; an empty name array
            // gives an empty result.
            foreach (String agentName in agentNames)
            {
                agents.Add(new PppAgent(agentName));
            }

            // エージェントインスタンスへの参照リストを返す
            return agents.ToArray();
        }


        /// <summary>
        /// 直近サーバ側で発生したエラーの情報を取得する.
        /// </summary>
        /// <returns>直近サーバ側で発生したエラーの情報</returns>
        public ErrorInformation GetError()
        {
            // サービスの稼動状態チェック
            ServiceController controller = null;
            // This repeats the status check from CheckServiceState but leaves out the server-error
            // query, because that query's result is what this method returns.
            try
            {
                // サービスの稼動状態チェック
                controller = new ServiceController("OMRON_UC_Manager", ".");
                if (controller.Status != ServiceControllerStatus.Running)
                {
                    throw new PppException((uint)SubCode.Service,
                        (uint)ServiceError.ServiceNotRunning,
                        Resources.IDS_E_ServiceNotRunning);
                }
            }
            catch (InvalidOperationException ex)
            {
                // Reading Status on a service that is not installed throws
                // InvalidOperationException, which is reported as code pair 1/1 with the inner
                // exception kept.
                throw new PppException((uint)SubCode.Service,
                    (uint)ServiceError.ServiceNotFound,
                    Resources.IDS_E_ServiceNotFound, ex);
            }
            finally
            {
                // The controller handle is released whether the check passed or threw.
                if (controller != null)
                {
                    controller.Close();
                }
            }
            // チャンネルの取得
            IPppWcfHost channel = GetChannel();

            // 直近サーバ側で発生したエラーの情報を取得
            ErrorInformation errorInfo;
            try
            {
                errorInfo = channel.GetError();
                ((IClientChannel)channel).Close();
            }
            catch
            {
                ((IClientChannel)channel).Abort();
                throw;
            }
            // The value is whatever the host returned; CheckServiceState treats a non-null value
            // as a server-side error.
            return errorInfo;
        }

        /// <summary>
        /// サービスの稼動状態チェック
        /// </summary>
        /// <remarks>
        /// サービスの稼働チェック及びサービス側の動作チェックを行う.
        /// </remarks>
        private void CheckServiceState()
        {
            // The check has two stages: the Windows service must exist and be Running, and then
            // the host must report no error.
            ServiceController controller = null;
            try
            {
                // サービスの稼動状態チェック
                controller = new ServiceController("OMRON_UC_Manager", ".");
                if (controller.Status != ServiceControllerStatus.Running)
                {
                    throw new PppException((uint)SubCode.Service,
                        (uint)ServiceError.ServiceNotRunning,
                        Resources.IDS_E_ServiceNotRunning);
                }
            }
            catch (InvalidOperationException ex)
            {
                throw new PppException((uint)SubCode.Service,
                    (uint)ServiceError.ServiceNotFound,
                    Resources.IDS_E_ServiceNotFound, ex);
            }
            finally
            {
                if (controller != null)
                {
                    controller.Close();
                }
            }

            // チャンネルの取得
            IPppWcfHost channel = GetChannel();

            // サービス側でエラーが発生していないかチェック
            ErrorInformation serverError;
            try
            {
                serverError = channel.GetError();
            }
            catch
            {
                ((IClientChannel)channel).Abort();
                throw;
            }
            if (serverError != null)
            {
                ((IClientChannel)channel).Close();
                // The channel is closed before throwing, so a failed check leaves no open channel
                // behind.
                throw new PppException((uint)SubCode.Service,
                    (uint)ServiceError.ServiceNotWorking,
                    Resources.IDS_E_ServiceNotWorking);
            }
            ((IClientChannel)channel).Close();
        }

        /// <summary>
        /// WCFのチャンネルを取得
        /// </summary>
        /// <returns>WCFのチャンネル</returns>
        private IPppWcfHost GetChannel()
        {
            // CommunicationException and TimeoutException both map to the same code pair, 1/769,
            // and keep the cause as the inner exception.
            try
            {
                return ClientChannelBase<IPppWcfHost, PppWcfSetting>.GetChannel();
            }
            catch (CommunicationException ex)
            {
                //通信エラーが発生
                throw new PppException((uint)SubCode.Service,
                    (uint)ServiceError.WcfOpen,
                    Resources.IDS_E_WcfOpenError, ex);
            }
            catch (System.TimeoutException ex)
            {
                // タイムアウトエラーが発生
                throw new PppException((uint)SubCode.Service,
                    (uint)ServiceError.WcfOpen,
                    Resources.IDS_E_WcfOpenError, ex);
            }
        }

        /// <summary>
        /// 指定グループの存在チェック
        /// </summary>
        /// <param name="group">チェック対象のグループ名</param>
        private Boolean IsExistGroup(String group)
        {
            // This reloads the settings through GetGroups, so the check sees the current group
            // list.
            String[] groups = GetGroups();
            foreach (String g in groups)
            {
                // Matching is exact and case-sensitive; the first match returns, so duplicate
                // group names are harmless.
                if (g == group)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
