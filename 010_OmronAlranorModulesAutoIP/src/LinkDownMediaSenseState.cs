/*
 * Link-monitoring state while the link is down. A link-up posts a LinkUpMessage and moves to the
 * link-up state. An adapter-disabled event posts an AdapterDisabledMessage and moves to the
 * disabled state.
 */
namespace Omron.Alranor.Modules.AutoIP
{
    /// <summary>
    /// LinkDownMediaSenseState
    /// </summary>
    class LinkDownMediaSenseState : MediaSenseStateBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="context"></param>
        public LinkDownMediaSenseState(MediaSenseContext context)
            : base(context)
        {
        }

        /// <summary>
        /// LinkUp検出時の処理
        /// </summary>
        public override void OnLinkUp()
        {
            base.OnLinkUp();
            TraceLinkUp();

            PostMessage(new LinkUpMessage());

            Context.MoveNextState(typeof(LinkUpMediaSenseState));
        }

        /// <summary>
        /// アダプタ無効検出時の処理
        /// </summary>
        public override void OnDisabled()
        {
            base.OnDisabled();
            TraceAdapterDisabled();

            // As with the link-up case, the event is posted before the move to the next state,
            // which is named by type.
            PostMessage(new AdapterDisabledMessage());

            Context.MoveNextState(typeof(DisabledMediaSenseState));
        }
    }
}
