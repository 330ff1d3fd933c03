/*
 * Client-side typed proxy for the duplex service. The InstanceContext passed in hosts the callback
 * object that receives server pushes, and each contract method forwards unchanged to the inner
 * Channel. The first call opens the channel implicitly, which is when ClientService sees its
 * Opened event.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace SOLLEVO.WCF.Network
{
    /// <summary>
    /// 通讯接口客户端代理类
    /// </summary>
    internal class DuplexServiceProxy : DuplexClientBase<IDuplexService>, IDuplexService
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="binding"></param>
        /// <param name="address"></param>
        public DuplexServiceProxy(InstanceContext instance, Binding binding, EndpointAddress address)
            : base(instance, binding, address)
        {
        }

        #region IDuplexService 成员
        /// <summary>
        /// Returns the server's status code, which is 406 for an empty id.
        /// </summary>
        public int Connect(string clientId)
        {
            return Channel.Connect(clientId);
        }

        public void Disconnect(string clientId)
        {
            Channel.Disconnect(clientId);
        }

        public void Notify(RequestMessage message)
        {
            Channel.Notify(message);
        }

        public void Broadcast(RequestMessage message)
        {
            Channel.Broadcast(message);
        }

        public ResponseMessage Request(RequestMessage message)
        {
            return Channel.Request(message);
        }
        #endregion
    }
}
