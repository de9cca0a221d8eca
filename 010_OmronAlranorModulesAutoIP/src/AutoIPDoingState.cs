/*
 * Handles agent events while an address request is running. A link-down, an adapter loss or a
 * suspend stops the request, then moves to the link-down, adapter-lost or suspended state. A
 * success message installs the address. If that works, the agent moves to the done state and
 * starts advertising. On an IPDuplicateException the address is rejected and a new request starts
 * in this same state, and on any other error the agent suspends with FailedToAddIPAddress. A
 * failure message suspends with the reported error.
 */
using System;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.AutoIP
{
	/// <summary>
	/// AutoIP実行中状態を表現するステートクラス
	/// </summary>
	internal class AutoIPDoingState : AutoIpAgentStateBase
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="context">親となるステートクラス</param>
		public AutoIPDoingState(AutoIPAgentContext context)
			:base(context)
		{
		}

		/// <summary>
		/// LinkDown通知を受けた場合の処理
		/// </summary>
		/// <param name="isMoratrium">バーチャルアドアプタの場合あつtrue、物理アドアプタの場合はfalse</param>
		public override void OnLinkDown(bool isMoratrium)
		{
			base.OnLinkDown(isMoratrium);

			//Eventログ
			AutoIpLogger.EventLogTrace.TraceInformation(
				Properties.Resources.AutoIPStop + Environment.NewLine +
				mContext.GetAdapterInfo());

			//アドレスリクエスト処理を中止する
			mContext.StopAddressRequest();

			//次のステートに移行
			lock (mContext.SyncRoot)
			{
				mContext.MoveNextState(typeof(LinkDownState).FullName);
			}
		}

		/// <summary>
		/// アダプタ破棄検出時の処理
		/// </summary>
		public override void OnAdapterDisabled()
		{
			base.OnAdapterDisabled();

			//Eventログ
			AutoIpLogger.EventLogTrace.TraceInformation(
				Properties.Resources.AutoIPStop + Environment.NewLine +
				mContext.GetAdapterInfo());

			//アドレスリクエスト処理を中止する
			mContext.StopAddressRequest();

			//次のステートに移行
			lock (mContext.SyncRoot)
			{
				mContext.MoveNextState(typeof(AdapterLostState).FullName);
			}
		}

		/// <summary>
		/// ArpThread（アドレスリクエスト）からApipアドレス取得成功通知を受けた場合の処理
		/// </summary>
		/// <param name="address">IP Address</param>
		public override void OnAutoIPSuccess(System.Net.IPAddress address)
		{
			base.OnAutoIPSuccess(address);

			//Eventログ
			AutoIpLogger.EventLogTrace.TraceInformation(
				String.Format(Properties.Resources.AutoIPSuccess, address.ToString()) + Environment.NewLine +
				mContext.GetAdapterInfo());

			//アドレスをIPヘルパーに追加
			lock (mContext.SyncRoot)
			{
				try
				{
					// All three outcomes run under SyncRoot, so they do not interleave with other
					// handlers that take that lock.
					mContext.AddIPAddress(address);
                    AutoIpLogger.AgentTrace.TraceInformation("Success AddIPAddress() : " + address);
                    AutoIpLogger.EventLogTrace.TraceInformation(
                        String.Format(Properties.Resources.IPHelperSuccessAddIPAddress, address.ToString()) +
					    Environment.NewLine + mContext.GetAdapterInfo());

					//次のステートに移行
					mContext.MoveNextState(typeof(AutoIPDoneState).FullName);

					// Advertising starts only after the move to the done state, and only when the
					// address was added.
					mContext.StartAddressAdvertise();
				}
				catch (IPDuplicateException ex)
				{
					AutoIpLogger.AgentTrace.TraceError("Failed to AddIPAddress() [IP_DUPLICATION] : " + ex.Message);
                    AutoIpLogger.AgentTrace.TraceInformation("Retry AddressRequest. Detect IP Duplication when call Win32API." + address.ToString());
                    // The state does not change here. The address is rejected so the new request
                    // draws a different one, and its result comes back to this state.
                    mContext.RejectList.Add(address.ToString());
                    mContext.StartAddressRequest();
				}
				catch (Exception ex)
				{
					AutoIpLogger.AgentTrace.TraceError("Failed to AddIPAddress() : " + ex.Message);
                    AutoIpLogger.EventLogTrace.TraceWarning(
						String.Format(Properties.Resources.IPHelperFailAddIPAddress, address.ToString()) +
						Environment.NewLine + mContext.GetAdapterInfo());

					// Error is set before the move, so the suspended state carries the reason.
					mContext.Error = AutoIpError.FailedToAddIPAddress;
					mContext.MoveNextState(typeof(SuspendedState).FullName);
				}
			}
		}

		/// <summary>
		/// ArpThread（アドレスリクエスト）からApipアドレス取得失敗通知を受けた場合の処理
		/// </summary>
		/// <param name="err">エラー情報</param>
		public override void OnAutoIPFailed(AutoIpError err)
		{
			base.OnAutoIPFailed(err);

			// The error reported by the thread becomes the context's error.
			mContext.Error = err;

			//Eventログ
			AutoIpLogger.EventLogTrace.TraceInformation(
				Properties.Resources.AutoIPFailed + ": " + err + Environment.NewLine +
				mContext.GetAdapterInfo());

			//サスペンドステートに移行
			//次のステートに移行
			lock (mContext.SyncRoot)
			{
				mContext.MoveNextState(typeof(SuspendedState).FullName);
			}
		}

		/// <summary>
		/// AutoIpの停止通知を受けた場合の処理
		/// </summary>
		/// <param name="async">MessageAsyncResult</param>
		/// <param name="err">例外が発生したことを示すAutoIpError</param>
		public override void OnSuspend(MessageAsyncResult async, AutoIpError err)
		{
			base.OnSuspend(async, err);

			//Eventログ
			AutoIpLogger.EventLogTrace.TraceInformation(
				Properties.Resources.AutoIPSuspend + Environment.NewLine +
				mContext.GetAdapterInfo());

			//アドレスリクエスト処理を中止
			mContext.StopAddressRequest();

			//次のステートに移行
			lock (mContext.SyncRoot)
			{
				// Unlike a link-down, a suspend records the caller's error. The caller is released
				// only after the move.
				mContext.Error = err;
				mContext.MoveNextState(typeof(SuspendedState).FullName);
			}

			//取得が完了したことを通知
			async.OnCompleted();
		}

		/// <summary>
		/// AutoIpの再開通知を受けた場合の処理
		/// </summary>
		/// <param name="async">MessageAsyncResult</param>
		public override void OnResume(MessageAsyncResult async)
		{
			// A resume while acquisition is already running has nothing to do, so it completes at
			// once.
			base.OnResume(async);

			//取得が完了したことを通知
			async.OnCompleted();
		}

		/// <summary>
		/// Stateプロパティ
		/// </summary>
		public override AutoIPState State
		{
			get
			{
				return AutoIPState.Doing;
			}
		}

		/// <summary>
		/// 破棄処理
		/// </summary>
		public override void Dispose()
		{
			// Leaving this state by disposal also stops the running request.
			base.Dispose();
			mContext.StopAddressRequest();
		}
	}
}
