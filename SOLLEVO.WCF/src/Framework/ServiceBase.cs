/*
 * Common base for the message services. It owns a private Managers set, validates and stamps
 * outgoing messages, and processes everything the dispatcher hands back. The constructor wires the
 * dispatcher's ProcessAction to ProcessMessage, so each queued message ends up there. It is
 * offered to PreviewMessageProcess and then routed by type to the notify, request, broadcast,
 * connect or disconnect step. String overloads deserialize with Serializer and call the object
 * overloads, which here only check the message and set SourceId; the actual sending is left to
 * subclasses.
 */
using SOLLEVO.WCF.Network;
using System;
using System.Threading.Tasks;

namespace SOLLEVO.WCF.Framework
{
    public abstract class ServiceBase : IDisposable
    {
        internal readonly Managers Managers;

        /// <summary>
        /// Raised before each queued message is processed. Exceptions thrown by handlers are
        /// swallowed and do not stop processing.
        /// </summary>
        public event EventHandler<RequestMessage> PreviewMessageProcess;

        protected ServiceBase()
        {
            Managers = new Managers();
            Managers.Dispatcher.ProcessAction = ProcessMessage;
        }

        #region Methods
        public virtual void Notify(string requestMessage)
        {
            if (string.IsNullOrEmpty(requestMessage))
            {
                throw new ArgumentNullException(nameof(requestMessage));
            }

            RequestMessage requestMessageObj = Serializer.ToObject<RequestMessage>(requestMessage);
            Notify(requestMessageObj);
        }

        public virtual void Notify(RequestMessage requestMessage)
        {
            CheckParametersIsOK(requestMessage);
            requestMessage.Header.SourceId = Managers.ChannelInfo.Id;
        }

        public virtual string Request(string requestMessage)
        {
            if (string.IsNullOrEmpty(requestMessage))
            {
                throw new ArgumentNullException(nameof(requestMessage));
            }

            RequestMessage requestMessageObj = Serializer.ToObject<RequestMessage>(requestMessage);
            ResponseMessage responseMessageObj = Request(requestMessageObj);
            // The response is serialized back to text with Serializer for string callers.
            return Serializer.ToJson(responseMessageObj);
        }

        public virtual ResponseMessage Request(RequestMessage requestMessage)
        {
            CheckParametersIsOK(requestMessage);
            requestMessage.Header.SourceId = Managers.ChannelInfo.Id;
            // The base returns no response. Subclasses call it for validation and then produce the
            // real response.
            return null;
        }

        public abstract Task<ResponseMessage> RequestAsync(RequestMessage requestMessage);

        public virtual void Broadcast(string requestMessage)
        {
            if (string.IsNullOrEmpty(requestMessage))
            {
                throw new ArgumentNullException(nameof(requestMessage));
            }

            RequestMessage requestMessageObj = Serializer.ToObject<RequestMessage>(requestMessage);
            Broadcast(requestMessageObj);
        }

        public virtual void Broadcast(RequestMessage requestMessage)
        {
            CheckParametersIsOK(requestMessage);
            requestMessage.Header.SourceId = Managers.ChannelInfo.Id;
        }

        protected void ProcessMessage(RequestMessage requestMessage)
        {
            WCFLog.Info("开始使用Processor处理Id为" + requestMessage.Header.Id + "的请求了");
            try
            {
                PreviewMessageProcess?.Invoke(this, requestMessage);
            }
            catch (Exception)
            {
            }

            // A request whose waiting caller has already given up is skipped, so its processors
            // never run.
            if (requestMessage.IsTimeout)
            {
                WCFLog.Error("Id为" + requestMessage.Header.Id + "的请求超时了，直接不处理，返回");
                return;
            }

            // Only these five types are handled; a message of any other type passes through with
            // no effect. The Content of Connect and Disconnect messages is the client Id.
            if (requestMessage.Header.Type == MessageType.Notify)
            {
                ProcessNotify(requestMessage);
            }

            if (requestMessage.Header.Type == MessageType.Request)
            {
                ProcessRequest(requestMessage);
            }

            if (requestMessage.Header.Type == MessageType.Broadcast)
            {
                ProcessBroadcast(requestMessage);
            }

            if (requestMessage.Header.Type == MessageType.Connect)
            {
                ProcessConnect(requestMessage.Content);
            }

            if (requestMessage.Header.Type == MessageType.Disconnect)
            {
                ProcessDisconnect(requestMessage.Content);
            }
        }

        protected virtual void ProcessNotify(RequestMessage requestMessage)
        {
            // Every registered notifier is called in registration order with the sender's Id and
            // the content.
            foreach (var processor in Managers.Processors.GetProcessors(ProcessorType.Notifier))
            {
                processor.Process(requestMessage.Header.SourceId, requestMessage.Content);
            }
        }

        protected virtual void ProcessRequest(RequestMessage requestMessage)
        {
            WCFLog.Info("开始执行Id为" + requestMessage.Header.Id + "的Request请求的处理器");
            try
            {
                // Each responder's result is stored under the ResponseId that
                // ObserverBase.ResponseMessage reads after the signal. If a responder throws, its
                // exception text is stored instead, with an internal server error status.
                foreach (var processor in Managers.Processors.GetProcessors(ProcessorType.Requestor))
                {
                    try
                    {
                        string tempMsg = processor.Respond(requestMessage.Header.SourceId, requestMessage.Content);
                        WCFLog.Info("Id为" + requestMessage.Header.Id + "的Request的处理器处理完毕，结果为" + tempMsg + ",放到字典中等待读取");
                        Managers.ResponseResults.InsertResult(requestMessage.Header.ResponseId, ((ResponseInfo.Success, null), tempMsg));
                    }
                    catch (Exception e)
                    {
                        WCFLog.Info($"Id为{requestMessage.Header.Id}的Request的处理器处理完毕，发生了异常，异常为{e}");
                        Managers.ResponseResults.InsertResult(requestMessage.Header.ResponseId, ((ResponseInfo.InternalServerError, e.ToString()), string.Empty));
                    }
                }
            }
            finally
            {
                WCFLog.Info("Id为" + requestMessage.Header.Id + "的Request的处理器处理完毕，将信号量设置通过");
                // Signalled in finally, so the waiting caller wakes even when no responder exists
                // or a responder throws, instead of waiting for the timeout.
                requestMessage.ManualResetEvent.Set();
                WCFLog.Info("结束Id为" + requestMessage.Header.Id + "的Request请求的处理器");
            }
        }

        /// <summary>
        /// Default broadcast, connect and disconnect handling does nothing; ServerService overrides
        /// these steps.
        /// </summary>
        protected virtual void ProcessBroadcast(RequestMessage requestMessage)
        {
        }

        protected virtual void ProcessConnect(string client)
        {
        }

        protected virtual void ProcessDisconnect(string client)
        {
        }

        public void RegisterNotifier(Action<string, string> action)
        {
            Managers.Processors.RegisterProcessor(ProcessorType.Notifier, new NotifyProcessor(action));
        }

        public void RegisterResponder(Func<string, string, string> func)
        {
            Managers.Processors.RegisterProcessor(ProcessorType.Requestor, new RespondProcessor(func));
        }

        private void CheckParametersIsOK(RequestMessage requestMessage)
        {
            if (requestMessage == null)
            {
                throw new ArgumentNullException(nameof(requestMessage));
            }
            // The message is checked without requiring a SourceId, because callers set it right
            // after this check.
            requestMessage.CheckParametersIsOKWithoutSourceId();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Releases the Managers set created in the constructor.
            Managers?.Dispose();
        }

        /// <summary>
        /// server端才有效
        /// 为某业务添加队列过滤，
        /// 增加新的队列
        /// </summary>
        /// <param name="serviceName">服务名称</param>
        /// <param name="filterFunc">过滤器</param>
        /// <exception cref="ArgumentNullException"></exception>
        public string AddQueueFilterWithCreateQueue(string serviceName, Func<RequestMessage, string> filterFunc)
        {
            if (filterFunc == null)
            {
                throw new ArgumentNullException(nameof(filterFunc));
            }

            // Returns the generated queue name. GetCacheRequestCountOfQueueByName accepts this
            // name, and later filters can return it to route messages to that queue.
            return Managers.Dispatcher.AddQueueFilterWithCreateQueue(serviceName, filterFunc);
        }

        /// <summary>
        /// server端才有效
        /// 根据队列名称查找该队列中缓存的请求个数
        /// </summary>
        public int GetCacheRequestCountOfQueueByName(string serviceName)
        {
            // Returns the queued-request count of the first matching named queue, or -2 when none
            // matches.
            return Managers.Dispatcher.GetCacheRequestCountOfQueueByName(serviceName);
        }

        /// <summary>
        /// server端才有效
        /// 为某业务添加队列过滤，
        /// 不增加新的队列
        /// </summary>
        /// <param name="filterFunc">过滤器</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void AddQueueFilterWithoutCreateQueue(Func<RequestMessage, string> filterFunc)
        {
            if (filterFunc == null)
            {
                throw new ArgumentNullException(nameof(filterFunc));
            }

            // The filter may return the name of a queue created earlier. If it returns no known
            // name, the message moves on to the next filter or to the default queue.
            Managers.Dispatcher.AddQueueFilterWithoutCreateQueue(filterFunc);
        }
        #endregion
    }
}
