/*
 * Pairs an opaque caller object with a RAS error code, both fixed at construction and readable
 * only.
 */
namespace Omron.Alranor.Modules.Ppp
{
	public class RasCallbackArgs
	{
		#region Constructors
		/// <summary>
		/// Both values are stored as given, without any check.
		/// </summary>
		public RasCallbackArgs (object userData, uint error)
		{
			this.userData = userData;
            this.rasError = error;
		}
		#endregion

		#region Public members
		public object UserData
		{
			get
			{
				return this.userData;
            }
        }

        public uint RasError
        {
            get
            {
                return this.rasError;
            }
        }

        #endregion

        #region Private members

        private object userData;
        private uint rasError;

        #endregion
    }
}
