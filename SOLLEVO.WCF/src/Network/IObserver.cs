namespace SOLLEVO.WCF.Network
{
    /// <summary>
    /// 消息接收者
    /// </summary>
    internal interface IObserver
    {
        /// <summary>
        /// 客户端连接
        /// </summary>
        int OnConnect(string clientID, IDuplexCallback callback);

        /// <summary>
        /// 客户端断开连接
        /// </summary>
        void OnDisconnect(string clientID);

        /// <summary>
        /// 收到消息(通知或广播)
        /// </summary>
        void OnReceiveMessage(RequestMessage message);

        /// <summary>
        /// 收到请求消息，返回答复消息
        /// </summary>
        ResponseMessage OnResponseMessage(RequestMessage requestMessage);
    }
}
