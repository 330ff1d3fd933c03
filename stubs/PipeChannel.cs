// Stand-in for System.ServiceModel (WCF) off Windows: one session of the named-pipe duplex transport, the same at both ends.
// Calls go both ways at once; arguments and results cross as DataContractSerializer data. See README.
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using System.Threading;

namespace System.ServiceModel
{
    /// <summary>
    /// A session over one pipe connection: it sends calls of one contract and serves the other end's calls of another.
    /// </summary>
    public sealed class PipeChannel : IDisposable
    {
        private const byte CallFrame = 0, ResultFrame = 1, FaultFrame = 2;

        private readonly object _lock = new object();
        private readonly Dictionary<int, PendingCall> _pending = new Dictionary<int, PendingCall>();
        private readonly Type _servedContract;
        private readonly object _servant;
        private readonly Uri _address;
        private Stream _stream;
        private int _lastId;

        public event EventHandler Opened;
        public event EventHandler Closed;
        public event EventHandler Faulted;

        public CommunicationState State { get; private set; } = CommunicationState.Created;

        /// <summary>
        /// Client end: connects to the address on its first call.
        /// </summary>
        internal PipeChannel(Uri address, Type servedContract, object servant)
        {
            _address = address;
            _servedContract = servedContract;
            _servant = servant;
        }

        /// <summary>
        /// Server end: a connection the host has accepted.
        /// </summary>
        internal PipeChannel(Stream stream, Type servedContract, object servant)
        {
            _servedContract = servedContract;
            _servant = servant;
            Start(stream);
        }

        internal static string PipeName(Uri address)
        {
            return "wcfstub" + address.AbsolutePath.TrimEnd('/').Replace('/', '.');
        }

        internal T CreateProxy<T>()
        {
            return (T)new ChannelProxy(typeof(T), this).GetTransparentProxy();
        }

        private void Start(Stream stream)
        {
            _stream = stream;
            State = CommunicationState.Opened;
            new Thread(ReadLoop) { IsBackground = true }.Start();
        }

        private void Open()
        {
            lock (_lock)
            {
                if (State != CommunicationState.Created)
                {
                    return;
                }
                var pipe = new NamedPipeClientStream(".", PipeName(_address), PipeDirection.InOut, PipeOptions.Asynchronous);
                try
                {
                    // Gives up after one second, unlike WCF, where opening waits up to the
                    // binding's OpenTimeout, one minute by default.
                    pipe.Connect(1000);
                }
                catch (Exception ex) when (ex is TimeoutException || ex is IOException)
                {
                    pipe.Dispose();
                    State = CommunicationState.Faulted;
                    throw new EndpointNotFoundException($"There was no endpoint listening at {_address}.", ex);
                }
                Start(pipe);
            }
            Opened?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sends a call; a two-way call waits for its result.
        /// </summary>
        internal object Call(MethodInfo method, object[] args)
        {
            Open();
            bool oneWay = method.GetCustomAttribute<OperationContractAttribute>()?.IsOneWay == true;
            var parameters = method.GetParameters();
            var parts = parameters.Select((p, i) => ToBytes(p.ParameterType, args[i])).ToArray();
            PendingCall pending = oneWay ? null : new PendingCall();
            int id = 0;
            lock (_lock)
            {
                if (State != CommunicationState.Opened)
                {
                    throw new CommunicationException($"The channel is {State}.");
                }
                if (pending != null)
                {
                    id = ++_lastId;
                    _pending[id] = pending;
                }
            }
            Send(CallFrame, id, method.Name, parts);
            if (pending == null)
            {
                return null;
            }
            // Waits with no time limit, unlike WCF, where a two-way call throws TimeoutException
            // after the binding's SendTimeout, one minute by default.
            pending.Done.WaitOne();
            if (pending.Error != null)
            {
                throw new CommunicationException(pending.Error);
            }
            return method.ReturnType == typeof(void) ? null : FromBytes(method.ReturnType, pending.Parts[0]);
        }

        private void Send(byte kind, int id, string name, byte[][] parts)
        {
            var buffer = new MemoryStream();
            var writer = new BinaryWriter(buffer);
            writer.Write(kind);
            writer.Write(id);
            writer.Write(name);
            writer.Write(parts.Length);
            foreach (var part in parts)
            {
                writer.Write(part.Length);
                writer.Write(part);
            }
            try
            {
                lock (_stream)
                {
                    _stream.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
                    _stream.Flush();
                }
            }
            catch (Exception ex) when (ex is IOException || State != CommunicationState.Opened)
            {
                Break();
                throw new CommunicationException("The connection was lost.", ex);
            }
        }

        private void ReadLoop()
        {
            try
            {
                var reader = new BinaryReader(_stream);
                while (true)
                {
                    byte kind = reader.ReadByte();
                    int id = reader.ReadInt32();
                    string name = reader.ReadString();
                    var parts = new byte[reader.ReadInt32()][];
                    for (int i = 0; i < parts.Length; i++)
                    {
                        parts[i] = reader.ReadBytes(reader.ReadInt32());
                    }
                    if (kind == CallFrame)
                    {
                        // Each incoming call runs on its own thread, so calls on one servant can
                        // overlap. This is unlike WCF, whose default ConcurrencyMode.Single
                        // handles one call at a time per instance.
                        new Thread(() => Serve(id, name, parts)) { IsBackground = true }.Start();
                        continue;
                    }
                    PendingCall pending;
                    lock (_lock)
                    {
                        if (_pending.TryGetValue(id, out pending))
                        {
                            _pending.Remove(id);
                        }
                    }
                    pending?.Finish(kind == FaultFrame ? name : null, parts);
                }
            }
            catch (Exception ex) when (ex is IOException || State != CommunicationState.Opened)
            {
                // the other end has gone, or Close disposed the stream under a waiting read
            }
            Break();
        }

        /// <summary>
        /// Serves one call of the other end on the servant; a two-way call is answered with its result or its error.
        /// </summary>
        private void Serve(int id, string name, byte[][] parts)
        {
            var method = _servedContract.GetMethod(name);
            byte kind = ResultFrame;
            string error = string.Empty;
            byte[][] result = new byte[0][];
            try
            {
                var args = method.GetParameters().Select((p, i) => FromBytes(p.ParameterType, parts[i])).ToArray();
                OperationContext.Current = new OperationContext(this);
                object value = method.Invoke(_servant, args);
                if (method.ReturnType != typeof(void))
                {
                    result = new[] { ToBytes(method.ReturnType, value) };
                }
            }
            catch (Exception ex)
            {
                kind = FaultFrame;
                // The servant's exception message is sent back and rethrown at the caller as a
                // CommunicationException. This is unlike WCF, which by default hides exception
                // details and throws a FaultException.
                error = (ex as TargetInvocationException)?.InnerException?.Message ?? ex.Message;
            }
            finally
            {
                OperationContext.Current = null;
            }
            if (id != 0)
            {
                try
                {
                    Send(kind, id, error, result);
                }
                catch (CommunicationException)
                {
                }
            }
        }

        /// <summary>
        /// The connection broke: an open channel turns Faulted and its waiting calls fail.
        /// </summary>
        private void Break()
        {
            if (End(CommunicationState.Faulted, "The connection was lost."))
            {
                Faulted?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Close()
        {
            if (End(CommunicationState.Closed, "The channel was closed."))
            {
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            Close();
        }

        private bool End(CommunicationState state, string reason)
        {
            List<PendingCall> pending;
            lock (_lock)
            {
                if (State == CommunicationState.Closed || (State == CommunicationState.Faulted && state == CommunicationState.Faulted))
                {
                    return false;
                }
                State = state;
                pending = _pending.Values.ToList();
                _pending.Clear();
                _stream?.Dispose();
            }
            pending.ForEach(p => p.Finish(reason, null));
            return true;
        }

        private static byte[] ToBytes(Type type, object value)
        {
            var buffer = new MemoryStream();
            new DataContractSerializer(type).WriteObject(buffer, value);
            return buffer.ToArray();
        }

        private static object FromBytes(Type type, byte[] data)
        {
            return new DataContractSerializer(type).ReadObject(new MemoryStream(data));
        }

        private sealed class PendingCall
        {
            public ManualResetEvent Done { get; } = new ManualResetEvent(false);

            public string Error { get; private set; }

            public byte[][] Parts { get; private set; }

            public void Finish(string error, byte[][] parts)
            {
                Error = error;
                Parts = parts;
                Done.Set();
            }
        }

        /// <summary>
        /// The typed face of a channel: each call of the contract is sent over it.
        /// </summary>
        private sealed class ChannelProxy : RealProxy
        {
            private readonly PipeChannel _channel;

            public ChannelProxy(Type contract, PipeChannel channel)
                : base(contract)
            {
                _channel = channel;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                try
                {
                    return new ReturnMessage(_channel.Call((MethodInfo)call.MethodBase, call.Args), null, 0, call.LogicalCallContext, call);
                }
                catch (Exception ex)
                {
                    return new ReturnMessage(ex, call);
                }
            }
        }
    }
}
