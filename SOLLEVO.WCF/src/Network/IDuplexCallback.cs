using System.ServiceModel;

namespace SOLLEVO.WCF.Network
{
    /// <summary>
    /// 客户端回调接口
    /// </summary>
    internal interface IDuplexCallback
    {
        /// <summary>
        /// 通知(单向)
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Notify(RequestMessage requestMessage);

        /// <summary>
        /// 请求(双向)
        /// </summary>
        [OperationContract]
        ResponseMessage Request(RequestMessage requestMessage);
    }
}
