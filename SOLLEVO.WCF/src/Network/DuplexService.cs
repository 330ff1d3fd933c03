/*
 * Server-side endpoint of the duplex contract. Each client session gets its own instance, and
 * ConcurrencyMode.Multiple lets that session's calls overlap. Every operation validates its input
 * and forwards to the static Observers.Server, which must be assigned before any client calls in.
 * Connect passes along the caller's callback channel so the observer can push messages back later.
 * Notify, Broadcast and Request each stamp the message Type that the observer receives. One-way
 * calls silently drop invalid messages, while Request answers them with a 406 ParameterError
 * response.
 */
using System;
using System.ServiceModel;

namespace SOLLEVO.WCF.Network
{
    /// <summary>
    /// 服务端消息接收服务
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal class DuplexService : IDuplexService
    {
        #region IDuplexService 成员

        /// <summary>
        /// 客户端通知添加
        /// </summary>
        /// <param name="clientId">客户端ID</param>
        /// <returns></returns>
        public int Connect(string clientId)
        {
            // An empty id is refused with 406 before the session is touched; otherwise the
            // observer's status is returned, and ClientService treats 503 as a duplicate id.
            if (string.IsNullOrEmpty(clientId))
            {
                return ResponseInfo.ParameterError;
            }
            // The callback channel can only be reached from inside the operation, so it is
            // captured here and handed over together with the id.
            var clientChannel = OperationContext.Current.GetCallbackChannel<IDuplexCallback>();
            return Observers.Server.OnConnect(clientId, clientChannel);
        }

        /// <summary>
        /// 客户端通知移除
        /// </summary>
        /// <param name="clientId"></param>
        public void Disconnect(string clientId)
        {
            // An empty id is ignored without any reply.
            if (string.IsNullOrEmpty(clientId))
            {
                return;
            }
            Observers.Server.OnDisconnect(clientId);
        }

        public void Notify(RequestMessage requestMessage)
        {
            if (CheckParametersIsOK(requestMessage) == false)
            {
                return;
            }
            //设置为通知消息
            requestMessage.Header.Type = MessageType.Notify;
            Observers.Server.OnReceiveMessage(requestMessage);
        }

        public void Broadcast(RequestMessage requestMessage)
        {
            if (CheckParametersIsOK(requestMessage) == false)
            {
                return;
            }
            //设置为广播消息
            requestMessage.Header.Type = MessageType.Broadcast;
            // Same path as Notify except for the Type the observer receives.
            Observers.Server.OnReceiveMessage(requestMessage);
        }

        public ResponseMessage Request(RequestMessage requestMessage)
        {
            if (CheckParametersIsOK(requestMessage) == false)
            {
                ResponseMessageHeader responseMessageHeader;
                // Built like the fallback in DuplexCallback.Request: ids are swapped from the
                // request, with fixed defaults where they are missing.
                if (requestMessage == null || requestMessage.Header == null)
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
            //设置为请求消息
            requestMessage.Header.Type = MessageType.Request;
            return Observers.Server.OnResponseMessage(requestMessage);
        }
        #endregion

        #region private
        /// <summary>
        /// Logs the failure and returns false without throwing, so a malformed message becomes a
        /// drop or a 406 reply rather than an exception.
        /// </summary>
        private bool CheckParametersIsOK(RequestMessage requestMessage)
        {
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
    }
}
