using System;
using System.Reflection;

namespace Omron.Alranor.Modules.Messaging
{
    /// <summary>
    /// Creates the connection for a URI by its scheme: http:// gives an HttpConnection,
    /// nxr:// what NxrConnectionFactory makes. The assemblies that hold them are loaded by name.
    /// </summary>
    public static class ConnectionFactory
    {
        private const string cHttpAssembly = "Omron.Alranor.Modules.Messaging.HttpNexMessaging";
        private const string cNxrAssembly = "Omron.Alranor.Modules.Messaging.NxrCouplerMessaging";

        /// <summary>
        /// Create the connection for the URI.
        /// </summary>
        /// <param name="uri">http://... or nxr://...</param>
        /// <returns>IConnection</returns>
        public static IConnection CreateInstance(string uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }
            try
            {
                if (uri.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                {
                    Type type = Assembly.Load(cHttpAssembly).GetType("Omron.Alranor.Modules.Messaging.HttpConnection", true);
                    return (IConnection)Activator.CreateInstance(type, uri);
                }
                if (uri.StartsWith("nxr://", StringComparison.OrdinalIgnoreCase))
                {
                    Type type = Assembly.Load(cNxrAssembly).GetType("Omron.Alranor.Modules.Messaging.NxrConnectionFactory", true);
                    return ((IConnectionFactory)Activator.CreateInstance(type)).CreateInstance(uri);
                }
            }
            catch (TargetInvocationException x)
            {
                throw x.InnerException;
            }
            throw new FormatException(uri);
        }
    }
}
