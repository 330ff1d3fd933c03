/*
 * Receives messages that the server pushes to this client over the duplex channel and passes valid
 * ones to an IObserver. Every call is checked with CheckAllParametersIsOK. Notify tags the message
 * as Notify and forwards it, and Request tags it as Request and returns the observer's answer. An
 * invalid request gets a ParameterError response rather than an exception.
 * UseSynchronizationContext = false keeps callbacks off any UI synchronization context.
 */
using System;
using System.ServiceModel;

namespace SOLLEVO.WCF.Network
{
    /// <summary>
    /// 客户端回调服务
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    internal class DuplexCallback : IDuplexCallback
    {
        /// <summary>
        /// 消息接受者
        /// </summary>
        private IObserver Observer { get; }

        public DuplexCallback(IObserver observer)
        {
            Observer = observer ?? throw new ArgumentNullException(nameof(observer));
        }

        #region  IDuplexCallback 成员
        public void Notify(RequestMessage requestMessage)
        {
            if (CheckParametersIsOK(requestMessage) == false)
            {
                return;
            }
            //设置为通知消息
            requestMessage.Header.Type = MessageType.Notify;
            Observer.OnReceiveMessage(requestMessage);
        }

        public ResponseMessage Request(RequestMessage requestMessage)
        {
            // Invalid input is answered rather than thrown, so the server's blocking call still
            // gets a reply.
            if (CheckParametersIsOK(requestMessage) == false)
            {
                ResponseMessageHeader responseMessageHeader;
                if (requestMessage?.Header == null)
                {
                    responseMessageHeader = new ResponseMessageHeader(
                        "Client",
                        "ServerStateChanged",
                        Guid.NewGuid().ToString("N"),
                        ResponseInfo.ParameterError,
                        ResponseInfo.ParameterErrorMsg);
                }
                else
                {
                    // Source and target are swapped from the request so the reply travels back.
                    // For example, TargetId "A" with an empty SourceId and Id "x" gives a header
                    // from "A" to "Server" for request "x" with status 406.
                    responseMessageHeader = new ResponseMessageHeader(
                        string.IsNullOrEmpty(requestMessage.Header.TargetId) ? "Client" : requestMessage.Header.TargetId,
                        string.IsNullOrEmpty(requestMessage.Header.SourceId) ? "Server" : requestMessage.Header.SourceId,
                        string.IsNullOrEmpty(requestMessage.Header.Id) ? Guid.NewGuid().ToString("N") : requestMessage.Header.Id,
                        ResponseInfo.ParameterError,
                        ResponseInfo.ParameterErrorMsg);
                }
                var responseMessage = new ResponseMessage(responseMessageHeader);
                return responseMessage;
            }
            //设置为请求答复消息
            requestMessage.Header.Type = MessageType.Request;
            return Observer.OnResponseMessage(requestMessage);
        }

        #region private
        /// <summary>
        /// 检查参数是否正确
        /// </summary>
        /// <param name="requestMessage"></param>
        /// <returns></returns>
        private bool CheckParametersIsOK(RequestMessage requestMessage)
        {
            // Any exception from the check is logged and turned into false.
            try
            {
                requestMessage.CheckAllParametersIsOK();
                return true;
            }
            catch (Exception ex)
            {
                WCFLog.Error("参数错误", ex);
            }
            return false;
        }
        #endregion
        #endregion
    }
}
