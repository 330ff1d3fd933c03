// Stand-in for System.ServiceModel (WCF) off Windows: a host that listens on a local named pipe and opens a session,
// with its own service instance, for each connection. See README.
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.ServiceModel.Channels;
using System.Threading;

namespace System.ServiceModel
{
    public class ServiceHost
    {
        private readonly Type _serviceType;
        private readonly Uri _baseAddress;
        private readonly List<PipeChannel> _sessions = new List<PipeChannel>();
        private Type _contract;
        private string _pipeName;
        private NamedPipeServerStream _listener;

        public ServiceHost(Type serviceType, params Uri[] baseAddresses)
        {
            _serviceType = serviceType;
            // Only the first base address is used, unlike WCF, which keeps them all, one per
            // scheme.
            _baseAddress = baseAddresses[0];
        }

        public CommunicationState State { get; private set; } = CommunicationState.Created;

        public void AddServiceEndpoint(Type implementedContract, Binding binding, string address)
        {
            // Each call replaces the previous endpoint and ignores the binding, unlike WCF, which
            // keeps every endpoint added.
            _contract = implementedContract;
            _pipeName = PipeChannel.PipeName(new Uri(_baseAddress.AbsoluteUri.TrimEnd('/') + "/" + address));
        }

        public void Open()
        {
            _listener = NewListener();
            State = CommunicationState.Opened;
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        private NamedPipeServerStream NewListener()
        {
            return new NamedPipeServerStream(_pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    _listener.WaitForConnection();
                    // Every connection gets a new service instance, whatever InstanceContextMode
                    // its ServiceBehavior names. This is unlike WCF, which shares one instance
                    // under Single and makes one per call under PerCall.
                    var session = new PipeChannel(_listener, _contract, Activator.CreateInstance(_serviceType, true));
                    session.Faulted += (sender, e) => { lock (_sessions) { _sessions.Remove(session); } };
                    lock (_sessions)
                    {
                        if (State != CommunicationState.Opened)
                        {
                            session.Close();
                            return;
                        }
                        _sessions.Add(session);
                        _listener = NewListener();
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || State == CommunicationState.Closed)
            {
                // Close disposes the listener under a waiting WaitForConnection
            }
        }

        /// <summary>
        /// Stops listening and ends every session.
        /// </summary>
        public void Close()
        {
            List<PipeChannel> sessions;
            lock (_sessions)
            {
                if (State == CommunicationState.Closed)
                {
                    return;
                }
                State = CommunicationState.Closed;
                _listener?.Dispose();
                sessions = new List<PipeChannel>(_sessions);
                _sessions.Clear();
            }
            sessions.ForEach(s => s.Close());
        }

        public void Abort()
        {
            Close();
        }
    }
}
