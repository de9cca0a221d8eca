using System;
using System.ServiceModel;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// Helper class to encapsulate channel to Serial service. 
    /// </summary>
    internal class ChannelHelper
    {
        /// <summary>
        /// A System.Object type shared locking.
        /// </summary>
        public static readonly object Locker = new object();

        /// <summary>
        /// Serial WCF setting.
        /// </summary>
        public static readonly SerialWcfSetting Setting = new SerialWcfSetting();

        /// <summary>
        /// Creates an endpoint address.
        /// </summary>
        /// <returns>The target endpoint address.</returns>
        public static EndpointAddress GetEndpointAddress()
        {
            return new EndpointAddress(Setting.GetAddress(Setting.EndPoint));
        }

        /// <summary>
        /// Creates a channel factory.
        /// </summary>
        /// <returns>The target channel factory.</returns>
        public static ChannelFactory<ISerialWcfHost> CreateChannelFactory()
        {
            return new ChannelFactory<ISerialWcfHost>(Setting.GetBinding());
        }

        /// <summary>
        /// Execute the specified command using a connection to the Serial service.
        /// </summary>
        /// <typeparam name="TResult">Return type.</typeparam>
        /// <param name="block">Command body.</param>
        /// <returns>Return value.</returns>
        public static TResult Execute<TResult>(Func<ISerialWcfHost, TResult> block)
        {
            // The check runs before the factory is made, so the service-not-running case creates
            // no WCF objects.
            if (!IsServiceRunning())
            {
                throw new SerialException(0, 2, Properties.Resources.IDS_E_ServiceNotRunning);
            }

            ISerialWcfHost proxy = null;

            ChannelFactory<ISerialWcfHost> factory = null;

            try
            {
                proxy = WcfSetting.Open(() => (factory = CreateChannelFactory()).CreateChannel(GetEndpointAddress()), Setting.OpenTimeout);

                // The proxy only lives for this call, so the block must not keep it or use it
                // after it returns.
                return block(proxy);
            }
            catch (FaultException<ErrorInformation> exception)
            {
                // Only typed service faults are converted, and other communication errors are
                // passed on unchanged.
                throw new SerialException(exception.Detail);
            }
            finally
            {
                if (proxy != null)
                {
                    ((ICommunicationObject)proxy).Abort();
                    ((ICommunicationObject)proxy).Close();
                }

                if (factory != null)
                {
                    factory.Close();
                }
            }
        }

        /// <summary>
        /// Check if Serial service is running.
        /// </summary>
        /// <returns>
        /// true if service is running; otherwise, false.
        /// </returns>
        public static bool IsServiceRunning()
        {
            System.ServiceProcess.ServiceController controller = null;

            try
            {
                controller = new System.ServiceProcess.ServiceController("OMRON_USC_Manager", ".");

                // Only the Running state counts, so a service that is starting or paused is
                // reported as not running.
                return controller.Status == System.ServiceProcess.ServiceControllerStatus.Running;
            }
            catch (InvalidOperationException exception)
            {
                // InvalidOperationException here means the service is not installed, which is
                // reported as code 1, separate from code 2 for a service that is not running.
                throw new SerialException(0, 1, Properties.Resources.IDS_E_ServiceNotFound, exception);
            }
            finally
            {
                if (controller != null)
                {
                    controller.Close();
                    controller.Dispose();
                }
            }
        }
    }
}
