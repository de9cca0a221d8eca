/*
 * Holds the group and hardware key that identify a subscriber on top of SubscribeService; both are
 * checked once in the constructor and then exposed read-only.
 */
using System;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Ppp
{
    #region Subscriber

    public abstract partial class Subscriber : SubscribeService
    {
        private string group;
        private string hardwareKey;

        public Subscriber( string group, string hardwareKey )
        :base()
        {
            // Null checks come before empty checks, so a null value raises ArgumentNullException
            // and an empty string raises ArgumentException.
            if ( group == null ) { throw new ArgumentNullException( "group" ); }

            if ( hardwareKey == null ) { throw new ArgumentNullException( "hardwareKey" ); }

            if ( group == "" ) { throw new ArgumentException( "groupがからっぽです。" ); }

            if ( hardwareKey == "" ) { throw new ArgumentException( "hardwareKeyがからっぽです。" ); }

            this.group = group;
            this.hardwareKey = hardwareKey;
        }

        public string Group
        {
            get { return this.group; }
        }

        public string HardwareKey
        {
            get { return this.hardwareKey; }
        }
    }

    #endregion
}
