namespace Omron.Alranor.Modules.Messaging
{
    /// --------------------------------------------------------------------
    /// <summary>
    /// NXR Connection Factory
    /// </summary>
    /// --------------------------------------------------------------------
    public class NxrConnectionFactory : IConnectionFactory
    {
        #region Methods
        /// --------------------------------------------------------------------
        /// <summary>
        /// Create Connectionkey instance
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="uri">URI</param>
        /// <returns>IConnection</returns>
        /// --------------------------------------------------------------------
        public IConnection CreateInstance(string uri)
        {
            if (NxrConnection.ValidateNxrUrl(uri) == false)
            {
                return null;
            }
            else
            {
                // The new connection validates the URI again and reads its protocol and group, but
                // does not open the port until Connect.
                return new NxrConnection(uri);
            }
        }
        #endregion
    }
}
