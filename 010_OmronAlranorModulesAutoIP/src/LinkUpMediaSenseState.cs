/*
 * Link-monitoring state while the link is up. A link-down posts a LinkDownMessage and moves to
 * either LinkDownMoratriumMediaSenseState or LinkDownMediaSenseState. An adapter-disabled event
 * posts an AdapterDisabledMessage and moves to the disabled state.
 */
namespace Omron.Alranor.Modules.AutoIP
{
    /// <summary>
    /// LinkUpMediaSenseState
    /// </summary>
    public class LinkUpMediaSenseState : MediaSenseStateBase
    {
        private bool mHaveMoratrium;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="context">親となるステートクラス</param>
        public LinkUpMediaSenseState(MediaSenseContext context)
            : base(context)
        {
            // Decided once per instance: the flag is set when LinkDownMoratrium is at least
            // Interval. For example, Interval 1000 with LinkDownMoratrium 3000 gives true, and
            // with 500 it stays false. Settings changed later do not affect this instance.
            if (ServiceInfo.Setting.LinkDownMoratrium >= ServiceInfo.Setting.Interval)
            {
                mHaveMoratrium = true;
            }
        }

        /// <summary>
        /// LinkDown検出時の処理
        /// </summary>
        public override void OnLinkDown()
        {
            base.OnLinkDown();
            TraceLinkDown();

            if (mHaveMoratrium)
            {
                // The flag in the message matches the state chosen next.
                PostMessage(new LinkDownMessage(true));
                Context.MoveNextState(typeof(LinkDownMoratriumMediaSenseState));
            }
            else
            {
                PostMessage(new LinkDownMessage(false));
                Context.MoveNextState(typeof(LinkDownMediaSenseState));
            }

        }

        /// <summary>
        /// アダプタ無効検出時の処理
        /// </summary>
        public override void OnDisabled()
        {
            base.OnDisabled();
            TraceAdapterDisabled();

            PostMessage(new AdapterDisabledMessage());

            Context.MoveNextState(typeof(DisabledMediaSenseState));
        }
    }
}
