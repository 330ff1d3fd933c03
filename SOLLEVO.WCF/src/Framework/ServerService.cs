/*
 * Hosts the server end of a named-pipe duplex service and sends, forwards and handles messages for
 * connected clients. The constructor fixes the server's Id and installs a ServerObserver. Start
 * opens the host and starts the dispatcher, and every outgoing call checks that the host is open.
 * When a client sends to another client or broadcasts, the message arrives through the dispatcher
 * and is passed on through the target's callback, keeping the original sender as SourceId.
 * Messages aimed at the server itself go to the locally registered processors.
 */
using SOLLEVO.WCF.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;

namespace SOLLEVO.WCF.Framework
{
    public class ServerService : ServiceBase
    {
        public List<string> ClientIDs => Managers.Channels.ChannelIDs;

        /// <summary>
        /// Static, so one host exists per process. After any instance has started, Start on another
        /// instance returns without doing anything, and Stop on any instance closes the host.
        /// </summary>
        private static ServiceHost _host;

        public ServerService(string serverName)
        {
            if (string.IsNullOrEmpty(serverName))
            { 
                throw new ArgumentNullException(nameof(serverName));
            }
            Managers.ChannelInfo.Id = serverName;
            Observers.Server = new ServerObserver(Managers);
        }

        /// <summary>
        /// Server开始工作
        /// </summary>
        public void Start()
        {
            if (_host != null)
            {
                return;
            }
            _host = new ServiceHost(typeof(DuplexService), new Uri("net.pipe://localhost/" + Managers.ChannelInfo.Id));
            NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
            {
                ReceiveTimeout = TimeSpan.MaxValue,
            };
            _host.AddServiceEndpoint(typeof(IDuplexService), binding, Managers.ChannelInfo.Id ?? "");
            _host.Open();
            // ServerId is set only after the host opens. ServerObserver uses it in the Connect and
            // Disconnect messages it builds.
            Managers.ChannelInfo.ServerId = Managers.ChannelInfo.Id;
            Managers.Dispatcher.IsWorking = true;
        }

        /// <summary>
        /// Server停止工作
        /// </summary>
        public void Stop()
        {
            if (_host == null)
            {
                return;
            }
            // Abort tears the host down without waiting for pending calls.
            _host.Abort();
            _host.Close();
            _host = null;
            Managers.Dispatcher.IsWorking = false;
        }

        public override void Notify(RequestMessage requestMessage)
        {
            NotifyInner(requestMessage, Managers.ChannelInfo.Id);
        }

        private void NotifyInner(RequestMessage requestMessage, string sourceId)
        {
            // base.Notify validates the message. The SourceId it sets is then overwritten with
            // sourceId, which is the original sender when a message is being forwarded.
            base.Notify(requestMessage);
            CheckHostChannelIsOK();
            IDuplexCallback callback = Managers.Channels.GetChannel(requestMessage.Header.TargetId);
            if (callback == null)
            {
                throw new InvalidOperationException("Id为" + requestMessage.Header.TargetId + "的Channel已找不到");
            }
            requestMessage.Header.SourceId = sourceId;
            callback.Notify(requestMessage);
            WCFLog.Info("结束发送ClientId为:" + requestMessage.Header.TargetId + "--Id为" + requestMessage.Header.Id + "的Notify消息");
        }

        public override ResponseMessage Request(RequestMessage requestMessage)
        {
            base.Request(requestMessage);
            CheckHostChannelIsOK();
            return RequestForResponse(requestMessage);
        }

        public override async Task<ResponseMessage> RequestAsync(RequestMessage requestMessage)
        {
            // Runs the blocking Request on a thread-pool thread.
            return await Task.Run(() => Request(requestMessage));
        }

        private ResponseMessage RequestForResponse(RequestMessage requestMessage)
        {
            IDuplexCallback callback = Managers.Channels.GetChannel(requestMessage.Header.TargetId);
            if (callback == null)
            {
                throw new InvalidOperationException("Id为" + requestMessage.Header.TargetId + "的Channel已找不到");
            }

            requestMessage.Header.SourceId = Managers.ChannelInfo.Id;

            // Blocks until the client's callback returns its response.
            ResponseMessage responseMessage = callback.Request(requestMessage);
            WCFLog.Info("请求Id_" + requestMessage.Header.Id + ":结束请求，返回Id_" + responseMessage.Header.Id);
            return responseMessage;
        }

        public override void Broadcast(RequestMessage requestMessage)
        {
            base.Broadcast(requestMessage);
            CheckHostChannelIsOK();

            WCFLog.Info($"发送Id为{requestMessage.Header.Id}的Broadcast消息，总共有{Managers.Channels.ChannelIDs.Count}个客户端");

            // Each client gets its own copy with a header cloned for that client. A failure for
            // one client is logged, and the loop goes on to the next.
            foreach (string client in Managers.Channels.ChannelIDs)
            {
                try
                {
                    RequestMessage newRequestMessage = new RequestMessage(requestMessage.Header.Clone(client), requestMessage.Content);
                    NotifyInner(newRequestMessage, Managers.ChannelInfo.Id);
                }
                catch (Exception e)
                {
                    WCFLog.Error("广播时，发送给" + client + "客户端失败", e);
                }
            }
        }

        protected override void ProcessBroadcast(RequestMessage requestMessage)
        {
            // Forwards a broadcast received from a client to every connected client and to this
            // server, skipping the original sender. Union also drops a duplicate if the server Id
            // is in the client list. Example: with clients A, B and C and a broadcast from A, B
            // and C get forwarded notifies with SourceId A, the server's own notifiers run, and A
            // gets nothing.
            List<string> clientList = Managers.Channels.ChannelIDs;
            List<string> temp = new List<string> { Managers.ChannelInfo.Id };
            foreach (var client in clientList.Union(temp))
            {
                if (!string.IsNullOrEmpty(client) && client.Equals(requestMessage.Header.SourceId))
                {
                    continue;
                }

                try
                {
                    RequestMessage newRequestMessage = new RequestMessage(requestMessage.Header.Clone(client), requestMessage.Content);
                    ProcessNotify(newRequestMessage);
                }
                catch (Exception e)
                {
                    WCFLog.Error("转发广播时，发送给" + client + "客户端失败", e);
                }
            }
            WCFLog.Info("结束发送Id为" + requestMessage.Header.Id + "的Broadcast消息");
        }

        protected override void ProcessNotify(RequestMessage requestMessage)
        {
            // A notify with no target is dropped. One for another client is forwarded with its
            // original SourceId, and only one for this server reaches the local notifiers.
            if (string.IsNullOrEmpty(requestMessage.Header?.TargetId))
            {
                return;
            }

            if (!requestMessage.Header.TargetId.Equals(Managers.ChannelInfo.Id))
            {
                WCFLog.Info("开始转发Id为" + requestMessage.Header.Id + "的Notify消息");
                NotifyInner(requestMessage, requestMessage.Header.SourceId);

                return;
            }
            base.ProcessNotify(requestMessage);
        }

        public void RegisterConnector(Action<string> action)
        {
            // Connector and disconnector handlers receive only the client Id.
            Managers.Processors.RegisterProcessor(ProcessorType.Connector, new NotifyProcessor(action));
        }

        public void RegisterDisconnector(Action<string> action)
        {
            Managers.Processors.RegisterProcessor(ProcessorType.Disconnector, new NotifyProcessor(action));
        }

        protected override void ProcessConnect(string client)
        {
            foreach (var processor in Managers.Processors.GetProcessors(ProcessorType.Connector))
            {
                processor.Process(client);
            }
            WCFLog.Info("结束执行" + client + "连接上的处理器");
        }

        protected override void ProcessDisconnect(string client)
        {
            foreach (var processor in Managers.Processors.GetProcessors(ProcessorType.Disconnector))
            {
                processor.Process(client);
            }
            WCFLog.Info("结束执行" + client + "断开连接的处理器");
        }

        private void CheckHostChannelIsOK()
        {
            // Outgoing calls fail fast unless Start has run and the host is in the Opened state.
            if (_host == null)
            {
                throw new InvalidOperationException("must Start first before SendMessage.");
            }

            if (_host.State != CommunicationState.Opened)
            {
                throw new InvalidOperationException($"channel state is {_host.State}");
            }
        }
    }
}
