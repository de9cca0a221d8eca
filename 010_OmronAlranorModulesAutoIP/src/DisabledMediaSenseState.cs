/*
 * Link-monitoring state for a disabled adapter. A link-down posts a LinkDownMessage with
 * isMoratrium false and moves to the link-down state. A link-up posts a LinkUpMessage and moves to
 * the link-up state.
 */
namespace Omron.Alranor.Modules.AutoIP
{
    /// <summary>
    /// DisabledMediaSenseState
    /// </summary>
    class DisabledMediaSenseState : MediaSenseStateBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="context">親となるステートクラス</param>
        public DisabledMediaSenseState(MediaSenseContext context)
            : base(context)
        {
        }

        /// <summary>
        /// LinkDown検出時の処理
        /// </summary>
        public override void OnLinkDown()
        {
            base.OnLinkDown();
            TraceLinkDown();

            // The message is posted first and the state then moves. The next state is given by its
            // type.
            PostMessage(new LinkDownMessage(false));

            Context.MoveNextState(typeof(LinkDownMediaSenseState));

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

    }
}
