using System.ServiceModel;

namespace SOLLEVO.WCF.Network
{
    /// <summary>
    /// 服务端通讯接口
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IDuplexCallback))]
    internal interface IDuplexService
    {
        /// <summary>
        /// 客户端连接
        /// </summary>
        [OperationContract]
        int Connect(string clientId);

        /// <summary>
        /// 客户端断开连接
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Disconnect(string clientId);

        /// <summary>
        /// 通知(单向)
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Notify(RequestMessage requestMessage);

        /// <summary>
        /// 广播(单向)
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Broadcast(RequestMessage requestMessage);

        /// <summary>
        /// 请求(双向)
        /// </summary>
        [OperationContract]
        ResponseMessage Request(RequestMessage requestMessage);
    }
}
