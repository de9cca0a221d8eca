/*
 * Handles agent events while the adapter is gone. A link-up either starts address acquisition and
 * moves to the doing state, or, when the context is inactive, records ServiceInactive and moves to
 * the suspended state. A link-down moves to the link-down state. Suspend and resume requests are
 * only acknowledged, because no address request runs in this state.
 */
using System;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.AutoIP
{
	/// <summary>
	/// AdapterLost状態を表現するステートクラス
	/// </summary>
	internal class AdapterLostState : AutoIpAgentStateBase
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="context">親となるステートクラス</param>
		public AdapterLostState(AutoIPAgentContext context)
			:base(context)
		{
		}

		/// <summary>
		/// LinkUp検出時の処理
		/// </summary>
		public override void OnLinkUp()
		{
			base.OnLinkUp();

			// Active decides whether acquisition may start at all. When it may, the request is
			// started before the state changes, so it is already running when the doing state
			// takes over.
			if (mContext.Active)
			{
				//Eventログ
				AutoIpLogger.EventLogTrace.TraceInformation(
					Properties.Resources.AutoIPStart + Environment.NewLine +
					mContext.GetAdapterInfo());

				//アドレスリクエスト処理を開始
				mContext.StartAddressRequest();

				//次のステートに移行
				lock (mContext.SyncRoot)
				{
					mContext.MoveNextState(typeof(AutoIPDoingState).FullName);
				}
			}
			else
			{
				//次のステートに移行
				lock (mContext.SyncRoot)
				{
					// The error is set under the same lock as the state move, so readers holding
					// SyncRoot see the suspended state and its reason together.
					mContext.Error = AutoIpError.ServiceInactive;
					mContext.MoveNextState(typeof(SuspendedState).FullName);
				}
			}
		}

		/// <summary>
		/// LinkDown検出時の処理
		/// </summary>
		/// <param name="isMoratrium">バーチャルアドアプタの場合あつtrue、物理アドアプタの場合はfalse</param>
		public override void OnLinkDown(bool isMoratrium)
		{
			base.OnLinkDown(isMoratrium);

			//次のステートに移行
			lock (mContext.SyncRoot)
			{
				mContext.MoveNextState(typeof(LinkDownState).FullName);
			}
		}

		/// <summary>
		/// AutoIpの停止通知を受けた場合の処理
		/// </summary>
		/// <param name="async">MessageAsyncResult</param>
		/// <param name="err">エラーコード</param>
		public override void OnSuspend(MessageAsyncResult async, AutoIpError err)
		{
			// There is nothing to stop in this state, so the caller's request is completed at once
			// and the state does not change.
			base.OnSuspend(async, err);

			//取得が完了したことを通知
			async.OnCompleted();
		}

		/// <summary>
		/// AutoIpの再開通知を受けた場合の処理
		/// </summary>
		/// <param name="async">MessageAsyncResult</param>
		public override void OnResume(MessageAsyncResult async)
		{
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
				return AutoIPState.AdapterLost;
			}
		}

	}
}
