/*
 * Handles agent events after acquisition has stopped, either on an error or on request. A
 * link-down or an adapter loss clears the error and moves to the link-down or adapter-lost state.
 * A further suspend is only acknowledged. A resume restarts the address request and moves to the
 * doing state when the context is active, and otherwise aborts the caller's request.
 */
using System;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.AutoIP
{
	/// <summary>
	/// Suspend状態を表現するステートクラス
	/// </summary>
	internal class SuspendedState : AutoIpAgentStateBase
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="context">親となるステートクラス</param>
		public SuspendedState(AutoIPAgentContext context)
			:base(context)
		{
		}

		/// <summary>
		/// LinkDown検出時の処理
		/// </summary>
		/// <param name="isMoratrium">バーチャルアドアプタの場合あつtrue、物理アドアプタの場合はfalse</param>
		public override void OnLinkDown(bool isMoratrium)
		{
			base.OnLinkDown(isMoratrium);

			// The error is cleared together with the move, so the next state starts without the
			// old reason.
			lock (mContext.SyncRoot)
			{
				//エラーの消去
				mContext.Error = AutoIpError.NoError;

				//次のステートに移行
				mContext.MoveNextState(typeof(LinkDownState).FullName);
			}
		}

		/// <summary>
		/// アダプタ破棄検出時の処理
		/// </summary>
		public override void OnAdapterDisabled()
		{
			base.OnAdapterDisabled();

			lock (mContext.SyncRoot)
			{
				//エラーの消去
				mContext.Error = AutoIpError.NoError;

				//次のステートに移行
				mContext.MoveNextState(typeof(AdapterLostState).FullName);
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

			// In this state, resume restarts acquisition. The request starts first, then the error
			// is cleared and the state moves under SyncRoot, and the caller is completed last.
			if (mContext.Active)
			{
				//Eventログ
				AutoIpLogger.EventLogTrace.TraceInformation(Properties.Resources.AutoIPStart + Environment.NewLine + mContext.GetAdapterInfo());

				//アドレスリクエスト処理を開始
				mContext.StartAddressRequest();

				//次のステートに移行
				lock (mContext.SyncRoot)
				{
					//エラーの消去
					mContext.Error = AutoIpError.NoError;

					mContext.MoveNextState(typeof(AutoIPDoingState).FullName);
				}

				//成功の通知
				async.OnCompleted();
			}
			else
			{
				// When inactive, the request is aborted with code 4 and the resource message, and
				// the state stays suspended.
				const int error = 4;
				string msg = Properties.Resources.AgentResumeErrorInactive;

				async.OnAborted(msg, error);

			}
		}

		/// <summary>
		/// Stateプロパティ
		/// </summary>
		public override AutoIPState State
		{
			get
			{
				return AutoIPState.Suspend;
			}
		}

	}
}
