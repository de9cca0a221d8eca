/*
 * WCF settings, client channels and the publish/subscribe service of the management services.
 *
 * WcfSetting reads its limits and timeouts from HKLM\<key> (values MaxConcurrentCalls,
 * MaxConcurrentInstances, MaxConcurrentSessions; OpenTimeout, CloseTimeout, SendTimeout,
 * ReceiveTimeout in milliseconds; TcpPort) and decides the transport in one place: net.pipe on
 * Windows; under Mono, which has no duplex named-pipe channel, NetTcpBinding without security on
 * 127.0.0.1, at the port TcpPort (default per service, see DefaultPorts; the subscription endpoint
 * at TcpPort + 1), the endpoint keeping its path. GetBinding() and GetAddress(endPoint) give the
 * binding and address of that transport.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading;
using Microsoft.Win32;

namespace Omron.Alranor.Modules.ServiceFrameworks
{
    public interface IWcfSetting
    {
        int MaxConcurrentCalls { get; }
        int MaxConcurrentInstances { get; }
        int MaxConcurrentSessions { get; }
        TimeSpan OpenTimeout { get; }
        TimeSpan CloseTimeout { get; }
        TimeSpan SendTimeout { get; }
        TimeSpan ReceiveTimeout { get; }

        /// <summary>
        /// The service's endpoint as the code names it (net.pipe://localhost/...).
        /// </summary>
        string EndPoint { get; }
    }

    public class WcfSetting
    {
        /// <summary>
        /// TCP port used under Mono when the key has no TcpPort value, by the service name in the
        /// key path (...\Services\NAME\Properties); 50000 for any other key.
        /// </summary>
        private static readonly Dictionary<string, int> DefaultPorts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "OMRON_EDC_Manager", 50010 },   // AutoIP service (010)
            { "OMRON_UC_Manager", 50016 },    // PPP service (016)
            { "OMRON_USC_Manager", 50021 },   // Serial service (021)
        };

        /// <summary>
        /// True under Mono: the services and their clients then talk net.tcp on 127.0.0.1.
        /// </summary>
        public static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

        public WcfSetting(string registryKeyPath)
        {
            int port = DefaultPorts.Where(p => registryKeyPath.Split('\\').Contains(p.Key, StringComparer.OrdinalIgnoreCase))
                .Select(p => p.Value).FirstOrDefault();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKeyPath))
            {
                MaxConcurrentCalls = Read(key, "MaxConcurrentCalls", 16);
                MaxConcurrentInstances = Read(key, "MaxConcurrentInstances", 116);
                MaxConcurrentSessions = Read(key, "MaxConcurrentSessions", 100);
                OpenTimeout = TimeSpan.FromMilliseconds(Read(key, "OpenTimeout", 60000));
                CloseTimeout = TimeSpan.FromMilliseconds(Read(key, "CloseTimeout", 5000));
                SendTimeout = TimeSpan.FromMilliseconds(Read(key, "SendTimeout", 60000));
                ReceiveTimeout = TimeSpan.FromMilliseconds(Read(key, "ReceiveTimeout", 86400000));
                TcpPort = Read(key, "TcpPort", port == 0 ? 50000 : port);
            }
        }

        public int MaxConcurrentCalls { get; private set; }

        public int MaxConcurrentInstances { get; private set; }

        public int MaxConcurrentSessions { get; private set; }

        public TimeSpan OpenTimeout { get; private set; }

        public TimeSpan CloseTimeout { get; private set; }

        public TimeSpan SendTimeout { get; private set; }

        public TimeSpan ReceiveTimeout { get; private set; }

        /// <summary>
        /// Port of the net.tcp endpoints under Mono.
        /// </summary>
        public int TcpPort { get; private set; }

        /// <summary>
        /// The binding of the transport in force, with this setting's timeouts.
        /// </summary>
        public Binding GetBinding()
        {
            Binding binding;
            if (IsMono)
            {
                binding = new NetTcpBinding(SecurityMode.None);
            }
            else
            {
                binding = new NetNamedPipeBinding();
            }
            binding.OpenTimeout = OpenTimeout;
            binding.CloseTimeout = CloseTimeout;
            binding.SendTimeout = SendTimeout;
            binding.ReceiveTimeout = ReceiveTimeout;
            return binding;
        }

        /// <summary>
        /// Turns an endpoint address as the code writes it (net.pipe://localhost/path/) into the
        /// address of the transport in force: unchanged on Windows, net.tcp://127.0.0.1:port/path/
        /// under Mono. Mono's listeners cannot share a port, so the service's own EndPoint gets
        /// TcpPort and any other endpoint of the service (its subscription endpoint) TcpPort + 1.
        /// </summary>
        public string GetAddress(string endPoint)
        {
            if (!IsMono)
            {
                return endPoint;
            }
            IWcfSetting setting = this as IWcfSetting;
            int port = setting == null || setting.EndPoint == endPoint ? TcpPort : TcpPort + 1;
            return "net.tcp://127.0.0.1:" + port + new Uri(endPoint).AbsolutePath;
        }

        public ServiceThrottlingBehavior GetServiceThrottlingBehavior()
        {
            ServiceThrottlingBehavior throttle = new ServiceThrottlingBehavior();
            throttle.MaxConcurrentCalls = MaxConcurrentCalls;
            throttle.MaxConcurrentInstances = MaxConcurrentInstances;
            throttle.MaxConcurrentSessions = MaxConcurrentSessions;
            return throttle;
        }

        /// <summary>
        /// Opens the channel that create makes (each time with a factory of its own), within timeout.
        /// Under Mono a net.tcp channel's Open ignores its timeout while it waits for the service's
        /// answer, and the service's listener now and then loses a connection that it accepts while
        /// an earlier session is closing, so that wait never ends: an attempt that has no answer
        /// after one second (then two, four, ...) is aborted and made again on a new connection.
        /// </summary>
        public static TChannel Open<TChannel>(Func<TChannel> create, TimeSpan timeout)
        {
            DateTime end = timeout == TimeSpan.MaxValue ? DateTime.MaxValue : DateTime.UtcNow + timeout;
            for (TimeSpan wait = TimeSpan.FromSeconds(1); ; wait += wait)
            {
                TChannel channel = create();
                ICommunicationObject opening = (ICommunicationObject)channel;
                TimeSpan left = end - DateTime.UtcNow;
                bool last = left <= wait;
                int state = 0; // 1: Open ended first, 2: the timer aborted it first
                using (new Timer(_ => { if (Interlocked.CompareExchange(ref state, 2, 0) == 0) opening.Abort(); }, null,
                    !IsMono ? Timeout.InfiniteTimeSpan : last ? (left > TimeSpan.Zero ? left : TimeSpan.Zero) : wait, Timeout.InfiniteTimeSpan))
                {
                    try
                    {
                        opening.Open(timeout);
                    }
                    catch (Exception) when (Interlocked.CompareExchange(ref state, 1, 0) == 2)
                    {
                    }
                    if (Interlocked.CompareExchange(ref state, 1, 0) == 0)
                    {
                        return channel;
                    }
                }
                if (last)
                {
                    throw new TimeoutException("The channel was not opened within " + timeout + ".");
                }
            }
        }

        private static int Read(RegistryKey key, string name, int defaultValue)
        {
            object value = key == null ? null : key.GetValue(name);
            return value == null ? defaultValue : Convert.ToInt32(value);
        }
    }

    /// <summary>
    /// Hands out an open channel to the service of TSetting. The channel is kept and handed out
    /// again while it stays open; one that was closed or faulted is replaced by a new one.
    /// </summary>
    public abstract class ClientChannelBase<TChannel, TSetting>
        where TChannel : class
        where TSetting : WcfSetting, IWcfSetting, new()
    {
        private static readonly object sLock = new object();
        private static ChannelFactory<TChannel> sFactory;
        private static TChannel sChannel;

        public static TChannel GetChannel()
        {
            lock (sLock)
            {
                ICommunicationObject channel = sChannel as ICommunicationObject;
                if (channel != null && channel.State == CommunicationState.Opened)
                {
                    return sChannel;
                }
                if (channel != null)
                {
                    channel.Abort();
                }
                sChannel = null;
                TSetting setting = new TSetting();
                // A factory of its own for each attempt: aborting a channel aborts its factory.
                TChannel created = WcfSetting.Open(() =>
                {
                    if (sFactory != null)
                    {
                        sFactory.Abort();
                    }
                    sFactory = new ChannelFactory<TChannel>(setting.GetBinding(),
                        new EndpointAddress(setting.GetAddress(((IWcfSetting)setting).EndPoint)));
                    return sFactory.CreateChannel();
                }, setting.OpenTimeout);
                sChannel = created;
                return created;
            }
        }
    }

    [ServiceContract]
    public interface IKeepAliveService
    {
        [OperationContract(IsOneWay = true)]
        void KeepAlive();
    }

    [ServiceContract]
    public interface ISubscriptionService
    {
        [OperationContract]
        void Subscribe(string eventOperation);

        [OperationContract]
        void Unsubscribe(string eventOperation);
    }

    /// <summary>
    /// The subscription service (PerCall): keeps the caller's callback channel for the named
    /// operation of T, or for all of them when the name is "".
    /// </summary>
    public abstract class SubscriptionManager<T> where T : class
    {
        public void Subscribe(string eventOperation)
        {
            Subscribers<T>.Add(eventOperation ?? "", OperationContext.Current.GetCallbackChannel<T>());
        }

        public void Unsubscribe(string eventOperation)
        {
            Subscribers<T>.Remove(eventOperation ?? "", OperationContext.Current.GetCallbackChannel<T>());
        }
    }

    /// <summary>
    /// The publishing side, run in the service's process. FireEvent calls the operation of T named
    /// like the method that called it on every subscriber of that operation.
    /// </summary>
    public abstract class PublishService<T> where T : class
    {
        /// <summary>
        /// A subscriber that is no longer open, or whose call fails, is dropped; the others are
        /// still called, and nothing is thrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static void FireEvent(params object[] args)
        {
            string name = new StackFrame(1).GetMethod().Name;
            name = name.Substring(name.LastIndexOf('.') + 1);
            MethodInfo method = new[] { typeof(T) }.Concat(typeof(T).GetInterfaces())
                .Select(t => t.GetMethod(name)).FirstOrDefault(m => m != null);
            if (method == null)
            {
                return;
            }
            foreach (T subscriber in Subscribers<T>.Get(name))
            {
                try
                {
                    ICommunicationObject channel = subscriber as ICommunicationObject;
                    if (channel != null && channel.State != CommunicationState.Opened)
                    {
                        throw new CommunicationObjectFaultedException(channel.State.ToString());
                    }
                    method.Invoke(subscriber, args);
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("Subscriber dropped: {0}", ex.Message);
                    Subscribers<T>.Remove(null, subscriber);
                }
            }
        }
    }

    /// <summary>
    /// Base of the client-side subscribers.
    /// </summary>
    public abstract class SubscribeService
    {
        protected SubscribeService()
        {
        }
    }

    /// <summary>
    /// The subscribers of the operations of T, kept for the life of the process.
    /// </summary>
    internal static class Subscribers<T> where T : class
    {
        private static readonly Dictionary<string, List<T>> sByOperation = new Dictionary<string, List<T>>();

        internal static void Add(string operation, T subscriber)
        {
            lock (sByOperation)
            {
                List<T> list;
                if (!sByOperation.TryGetValue(operation, out list))
                {
                    sByOperation[operation] = list = new List<T>();
                }
                if (!list.Contains(subscriber))
                {
                    list.Add(subscriber);
                }
            }
        }

        /// <summary>
        /// Removes the subscriber from the operation, or from every operation when it is null.
        /// </summary>
        internal static void Remove(string operation, T subscriber)
        {
            lock (sByOperation)
            {
                foreach (KeyValuePair<string, List<T>> entry in sByOperation)
                {
                    if (operation == null || entry.Key == operation)
                    {
                        entry.Value.Remove(subscriber);
                    }
                }
            }
        }

        /// <summary>
        /// The subscribers of the operation and those of all operations ("").
        /// </summary>
        internal static T[] Get(string operation)
        {
            lock (sByOperation)
            {
                List<T> result = new List<T>();
                List<T> list;
                if (sByOperation.TryGetValue(operation, out list))
                {
                    result.AddRange(list);
                }
                if (sByOperation.TryGetValue("", out list))
                {
                    result.AddRange(list.Where(s => !result.Contains(s)));
                }
                return result.ToArray();
            }
        }
    }
}
