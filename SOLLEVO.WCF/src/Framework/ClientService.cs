/*
 * Runs the client end of a duplex WCF link over named pipes. Start builds a DuplexServiceProxy
 * whose callback side feeds a ClientObserver, registers the client id with Connect, then records
 * the server id and turns on Managers.Dispatcher. Notify, Request, RequestAsync and Broadcast all
 * pass through CheckProxyStateIsOK, which requires an existing, Opened proxy before anything is
 * sent. The channel's Opened, Faulted and Closed events are re-raised as ServerStateChanged. Stop
 * detaches those handlers, can tell the server it is leaving, closes or aborts the proxy and
 * resets the shared state so Start can run again.
 */
using SOLLEVO.WCF.Network;
using System;
using System.ServiceModel;
using System.Threading.Tasks;

namespace SOLLEVO.WCF.Framework
{
    /// <summary>
    /// 客户端服务
    /// </summary>
    public class ClientService : ServiceBase
    {
        /// <summary>
        /// WCF消息接受者
        /// </summary>
        private IObserver Observer { get; set; }

        /// <summary>
        /// 通讯服务接口的客户端代理
        /// </summary>
        private DuplexServiceProxy _proxy;

        /// <summary>
        /// WCF消息接收者封装类
        /// </summary>
        private InstanceContext _instanceContext;

        /// <summary>
        /// 获取客户端服务状态
        /// </summary>
        public ServiceState State => ServiceStateUtil.GetServiceState(_proxy);

        /// <summary>
        /// Raised on a thread pool thread with Opened, Closed or Faulted as the channel changes
        /// state; each raise is posted separately, so their order is not guaranteed.
        /// </summary>
        public event EventHandler<ServiceState> ServerStateChanged;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="clientId">客户端ID</param>
        public ClientService(string clientId)
        {
            // An empty id is rejected too; the id goes into the shared ChannelInfo and is later
            // stamped as SourceId on outgoing requests and broadcasts.
            if (string.IsNullOrEmpty(clientId))
            {
                throw new ArgumentNullException(nameof(clientId));
            }
            //初始化通道信息
            Managers.ChannelInfo.Id = clientId;
        }

        /// <summary>
        /// 启动客户端
        /// </summary>
        /// <param name="serverName">服务端的名字</param>
        public void Start(string serverName)
        {
            if (string.IsNullOrEmpty(serverName))
            {
                throw new ArgumentNullException(nameof(serverName));
            }
            // A second Start while a proxy exists does nothing, even if serverName differs; call
            // Stop first to switch servers.
            if (_proxy != null)
            {
                //如果已经存在客户端代理，则直接返回
                return;
            }
            WCFLog.Poll($"[Start]开始构造 {serverName} _proxy 对象", null);
            Observer = new ClientObserver(Managers);
            // Server pushes arrive on DuplexCallback, which hands them to the ClientObserver built
            // over the same Managers.
            _instanceContext = new InstanceContext(new DuplexCallback(Observer));
            // Security is off, and ReceiveTimeout is TimeSpan.MaxValue so an idle link is not
            // dropped.
            var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
            {
                ReceiveTimeout = TimeSpan.MaxValue//一直连接
            };
            _proxy = new DuplexServiceProxy(_instanceContext, binding, new EndpointAddress($"net.pipe://localhost/{serverName}/{serverName}"));

            WCFLog.Poll($"[Start] {serverName} _proxy 对象构造完成，准备添加事件...", null);
            // Opened is hooked before Connect because that first call opens the channel
            // implicitly; hooking it later would miss the event.
            _proxy.InnerChannel.Opened += InnerChannel_Opened;
            WCFLog.Poll($"[Start] {serverName} _proxy 构造完成", null);
            try
            {
                var res = _proxy.Connect(Managers.ChannelInfo.Id);
                WCFLog.Poll($"[Start] {serverName} connect complete. status is {res}", null);
                // Faulted and Closed are hooked only after Connect returns, so a failed Connect
                // raises no ServerStateChanged for them.
                _proxy.InnerChannel.Faulted += Host_Faulted;
                _proxy.InnerChannel.Closed += InnerChannel_Closed;

                // The server refused a duplicate id. Stop(false) skips the Disconnect call and
                // clears _proxy, so the catch below sees null, does not stop again, and rethrows.
                if (res == ResponseInfo.SameClienIdError)
                {
                    Stop(false);
                    throw new CommunicationException($"错误码:{res}");
                }
            }
            catch (Exception ex)
            {
                WCFLog.Error($"[Start] {serverName} connect 出现异常。Exception:{ex}", null);
                // Any other failure during Connect tries a notifying Stop, which falls back to
                // Abort if Disconnect itself throws, and then rethrows to the caller.
                if (_proxy != null)
                {
                    Stop(true);
                }
                throw;
            }
            //保存链接的服务端的ID
            Managers.ChannelInfo.ServerId = serverName;
            //开始处理数据
            Managers.Dispatcher.IsWorking = true;
            WCFLog.Poll($"[start]{serverName} Done.", null);
        }

        private void InnerChannel_Opened(object sender, EventArgs e)
        {
            // The handler runs on the thread pool so the channel's event does not wait on
            // subscribers.
            Task.Run(() =>
            {
                WCFLog.Info($"{Managers.ChannelInfo.Id}开始对外抛出Opened事件");
                ServerStateChanged?.Invoke(this, ServiceState.Opened);
            });
        }

        private void InnerChannel_Closed(object sender, EventArgs e)
        {
            Task.Run(() =>
            {
                WCFLog.Info($"{Managers.ChannelInfo.Id}开始对外抛出Closed事件");
                ServerStateChanged?.Invoke(this, ServiceState.Closed);
            });
        }

        /// <summary>
        /// 宿主发生异常事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Host_Faulted(object sender, EventArgs e)
        {
            Task.Run(() =>
            {
                WCFLog.Info("开始对外抛出Faulted事件");
                ServerStateChanged?.Invoke(this, ServiceState.Faulted);
            });
        }

        /// <summary>
        /// 停止客户端
        /// </summary>
        public void Stop(bool isNotifying = true)
        {
            if (_proxy == null)
            {
                return;
            }
            // Handlers are removed first so that closing the channel here raises no Closed or
            // Faulted to subscribers.
            try
            {
                //取消对客户端宿主状态的关注
                _proxy.InnerChannel.Opened -= InnerChannel_Opened;
                _proxy.InnerChannel.Faulted -= Host_Faulted;
                _proxy.InnerChannel.Closed -= InnerChannel_Closed;
                // isNotifying is false when the server should not be told, as after a refused
                // Connect.
                if (isNotifying)
                {
                    _proxy.Disconnect(Managers.ChannelInfo.Id);
                }
                _proxy.InnerChannel.Dispose();
                _proxy.Close();
                //关闭回调接口
                _instanceContext.Close();
            }
            catch (Exception)
            {
                // Abort tears the channel down without a graceful close when Disconnect, Dispose
                // or Close threw.
                _proxy.Abort();
            }
            finally
            {
                // Runs on success or failure, leaving the client in the not-started state that
                // Start expects.
                _proxy = null;
                //停止处理数据
                Managers.Dispatcher.IsWorking = false;
                //移除保存的服务端的ID
                Managers.ChannelInfo.ServerId = null;
            }
        }

        /// <summary>
        /// 通知(单向，不等待服务端返回)
        /// </summary>
        /// <param name="requestMessage">发送消息</param>
        public override void Notify(RequestMessage requestMessage)
        {
            base.Notify(requestMessage);
            CheckProxyStateIsOK();
            // SourceId is not stamped here, so it must already be set: DuplexService.Notify
            // discards messages without one.
            _proxy.Notify(requestMessage);
            WCFLog.Info($"结束发送Id为{requestMessage.Header.Id}的Notify消息");
        }

        /// <summary>
        /// 请求(双向，同步发送消息并且等待接收服务器回调，当没有收到消息时会停止线程，直至超时)
        /// </summary>
        /// <param name="requestMessage">发送消息</param>
        /// <returns>响应消息</returns>
        public override ResponseMessage Request(RequestMessage requestMessage)
        {
            base.Request(requestMessage);
            CheckProxyStateIsOK();
            var responseMessage = RequestForResponse(requestMessage);
            return responseMessage;
        }

        public override async Task<ResponseMessage> RequestAsync(RequestMessage requestMessage)
        {
            // Runs the blocking Request on a thread pool thread; validation and communication
            // exceptions surface when the task is awaited.
            var result = await Task.Run(() => Request(requestMessage));
            return result;
        }

        private ResponseMessage RequestForResponse(RequestMessage requestMessage)
        {
            // Stamps this client's id as SourceId, because the receiving side rejects requests
            // without one.
            requestMessage.Header.SourceId = Managers.ChannelInfo.Id;
            // Blocks until the server returns a ResponseMessage or the call fails.
            var responseMessage = _proxy.Request(requestMessage);
            WCFLog.Info($"请求Id_{requestMessage.Header.Id},请求内容:{requestMessage.Content};结束请求，返回Id_{responseMessage.Header.Id},返回内容:{responseMessage.Content}");
            return responseMessage;
        }

        /// <summary>
        /// 发布
        /// </summary>
        /// <param name="requestMessage">消息</param>
        public override void Broadcast(RequestMessage requestMessage)
        {
            base.Broadcast(requestMessage);
            CheckProxyStateIsOK();
            requestMessage.Header.SourceId = Managers.ChannelInfo.Id;
            _proxy.Broadcast(requestMessage);
            WCFLog.Info($"结束发送Id为{requestMessage.Header.Id}的Broadcast消息");
        }

        #region private
        /// <summary>
        /// 检查链接是否正常
        /// </summary>
        private void CheckProxyStateIsOK()
        {
            // Before Start or after Stop, _proxy is null and any send throws
            // CommunicationException; a proxy that exists but is Faulted or Closed throws
            // InvalidOperationException instead.
            if (_proxy == null)
            {
                throw new CommunicationException("can not chat before Connect");
            }
            if (_proxy.State != CommunicationState.Opened)
            {
                throw new InvalidOperationException($"State != CommunicationState.Opened. State is {_proxy.State}");
            }
        }
        #endregion

        public void DisposeClient()
        {
            // Delegates to the Dispose inherited from the base class.
            this.Dispose();
        }
    }
}
