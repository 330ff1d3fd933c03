/*
 * Receives transport callbacks for a channel and turns them into work on the shared dispatcher.
 * Each public On method forwards to a protected virtual, so subclasses replace only the steps they
 * need. One-way messages are simply queued. Request messages are queued with a fresh response key
 * and a wait handle, and the calling thread blocks until the processing side signals the handle or
 * the timeout expires. The result is then read from the shared response store.
 */
using SOLLEVO.WCF.Network;
using System;
using System.Threading;

namespace SOLLEVO.WCF.Framework
{
    internal abstract class ObserverBase : IObserver
    {
        protected readonly Managers Managers;

        protected ObserverBase(Managers managers)
        {
            Managers = managers ?? throw new ArgumentNullException(nameof(managers));
        }

        public int OnConnect(string clientID, IDuplexCallback callback)
        {
            return Connect(clientID, callback);
        }

        public void OnDisconnect(string clientID)
        {
            Disconnect(clientID);
        }

        public void OnReceiveMessage(RequestMessage message)
        {
            ReceiveMessage(message);
        }

        public ResponseMessage OnResponseMessage(RequestMessage requestMessage)
        {
            return ResponseMessage(requestMessage);
        }

        /// <summary>
        /// By default every connection is accepted with a success code.
        /// </summary>
        protected virtual int Connect(string clientID, IDuplexCallback callback)
        {
            return ResponseInfo.Success;
        }

        protected virtual void Disconnect(string clientID)
        {
        }

        protected virtual void ReceiveMessage(RequestMessage message)
        {
            Managers.Dispatcher.PushMessage(message);
        }

        protected virtual ResponseMessage ResponseMessage(RequestMessage requestMessage)
        {
            // Only requests addressed to this channel's own Id are handled. Anything without a
            // TargetId, or aimed elsewhere, is answered at once with a not-supported status.
            if (string.IsNullOrEmpty(requestMessage?.Header?.TargetId) || !requestMessage.Header.TargetId.Equals(Managers.ChannelInfo.Id))
            {
                ResponseMessage errorResponseMessage = GetResponseMessage(requestMessage, ResponseInfo.FrameworkNotSupport, ResponseInfo.FrameworkNotSupportMsg);
                WCFLog.Error("Id为" + requestMessage?.Header?.Id + "的Request请求被过滤掉了，因为TargetId不是当前的接收端，返回异常消息，Id为" + errorResponseMessage.Header.Id);
                return errorResponseMessage;
            }

            try
            {
                WCFLog.Info($"0--开始处理Id为{requestMessage.Header.Id}的Request请求，内容:{requestMessage}");
                // The response key and wait handle are attached before queuing. The processing
                // side stores its result under ResponseId and signals this handle when it
                // finishes.
                requestMessage.Header.ResponseId = Guid.NewGuid().ToString("N");
                requestMessage.ManualResetEvent = new ManualResetEvent(false);
                Managers.Dispatcher.PushMessage(requestMessage);
                WCFLog.Info("收到Id为" + requestMessage.Header.Id + "的Request请求,添加ResponseId为" + requestMessage.Header.ResponseId + ",通过信号量堵塞等待结果");
                try
                {
                    // On expiry IsTimeout is set, so ProcessMessage skips the request if it has
                    // not started yet, and the caller gets a timeout status instead of a result.
                    if (!requestMessage.ManualResetEvent.WaitOne(requestMessage.Header.Timeout))
                    {
                        requestMessage.IsTimeout = true;
                        ResponseMessage timeOutMessage = GetResponseMessage(requestMessage, ResponseInfo.Timeout, ResponseInfo.TimeoutMsg);
                        WCFLog.Error("Id为" + requestMessage.Header.Id + "的Request请求处理已经超时，返回超时异常消息，Id为" + timeOutMessage.Header.Id);
                        return timeOutMessage;
                    }
                }
                catch (Exception e)
                {
                    ResponseMessage exceptionMessage = GetResponseMessage(requestMessage, ResponseInfo.InternalServerError, e.ToString());
                    WCFLog.Error("Id为" + requestMessage.Header.Id + "的Request请求的信号量发生异常，返回异常,Id为" + exceptionMessage.Header.Id);
                    return exceptionMessage;
                }
                WCFLog.Info("Id为" + requestMessage.Header.Id + "的Request请求已经得到处理,ResponseId为" + requestMessage.Header.ResponseId + "的信号量已设置通过,开始拿结果");

                ((int, string) status, string res) = Managers.ResponseResults.GetResultAndDelete(requestMessage.Header.ResponseId);
                ResponseMessage responseMessage = GetResponseMessage(requestMessage, status.Item1, status.Item2, res);
                WCFLog.Info($"Id为{requestMessage.Header.Id}的Request请求已经拿到结果,返回的Response的Id为{responseMessage.Header.Id}，status为{status.Item1},返回内容为{res}");

                return responseMessage;
            }
            finally
            {
                // The handle is released on every exit path, including the timeout and exception
                // returns above.
                requestMessage.ManualResetEvent?.Close();
                requestMessage.ManualResetEvent?.Dispose();
            }
        }

        private static ResponseMessage GetResponseMessage(RequestMessage requestMessage, int status, string errorMsg, string result = "")
        {
            // Builds a response from the request's TargetId, SourceId and Id plus the given status
            // and message. The result defaults to an empty string.
            return new ResponseMessage(new ResponseMessageHeader(requestMessage.Header.TargetId, requestMessage.Header.SourceId, requestMessage.Header.Id, status, errorMsg, null), result);
        }
    }
}
