// Stand-in for System.ServiceModel (WCF) off Windows: states, errors, addresses, bindings and contexts that SOLLEVO.WCF names. See README.
using System;
using System.Runtime.Serialization;

namespace System.ServiceModel
{
    public enum CommunicationState
    {
        Created,
        Opening,
        Opened,
        Closing,
        Closed,
        Faulted,
    }

    [Serializable]
    public class CommunicationException : SystemException
    {
        public CommunicationException(string message)
            : base(message)
        {
        }

        public CommunicationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected CommunicationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class EndpointNotFoundException : CommunicationException
    {
        public EndpointNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected EndpointNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    public class EndpointAddress
    {
        public EndpointAddress(string uri)
        {
            Uri = new Uri(uri);
        }

        public Uri Uri { get; }
    }

    public enum NetNamedPipeSecurityMode
    {
        None,
        Transport,
    }

    public class NetNamedPipeBinding : Channels.Binding
    {
        /// <summary>
        /// The security mode is ignored in this stub, unlike WCF, where it sets the binding's
        /// security.
        /// </summary>
        public NetNamedPipeBinding(NetNamedPipeSecurityMode securityMode)
        {
        }
    }

    /// <summary>
    /// Holds the object that answers the other end's calls.
    /// </summary>
    public sealed class InstanceContext
    {
        public InstanceContext(object implementation)
        {
            Instance = implementation;
        }

        internal object Instance { get; }

        /// <summary>
        /// Does nothing in this stub, unlike WCF, where it closes the instance context.
        /// </summary>
        public void Close()
        {
        }
    }

    /// <summary>
    /// The context of the call being served on this thread.
    /// </summary>
    public sealed class OperationContext
    {
        [ThreadStatic]
        private static OperationContext _current;

        private readonly PipeChannel _channel;

        internal OperationContext(PipeChannel channel)
        {
            _channel = channel;
        }

        public static OperationContext Current
        {
            get => _current;
            internal set => _current = value;
        }

        public T GetCallbackChannel<T>()
        {
            return _channel.CreateProxy<T>();
        }
    }
}

namespace System.ServiceModel.Channels
{
    public abstract class Binding
    {
        public TimeSpan ReceiveTimeout { get; set; } = TimeSpan.FromMinutes(10);
    }
}
