/*
 * Publishes PPP status changes to IPppEvents subscribers: OnStatusChange hands its arguments to
 * FireEvent, while KeepAlive does nothing.
 */
using Omron.Alranor.Modules.ServiceFrameworks;
using System.Runtime.CompilerServices;

namespace Omron.Alranor.Modules.Ppp
{
    public class Publisher : PublishService<IPppEvents>, IPppEvents
    {
        #region IPppEvents ÉÅÉìÉoÇÃé¿ëï
        public void KeepAlive()
        {
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public void OnStatusChange( PppEventArgs args )
        {
            FireEvent( args );
        }
        #endregion
    }
}
