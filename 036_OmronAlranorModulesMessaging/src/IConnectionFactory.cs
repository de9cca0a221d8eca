namespace Omron.Alranor.Modules.Messaging
{
    /// <summary>
    /// Creates the connection for a URI.
    /// </summary>
    public interface IConnectionFactory
    {
        /// <summary>Returns a connection for the URI, or null when the URI is not one of this factory.</summary>
        IConnection CreateInstance(string uri);
    }
}
