/*
 * Reduces a WCF communication state to three service states. ConnectionLost and Reconnect are
 * aliases that share the values of Faulted and Closed.
 */
using SOLLEVO.WCF.Network;
using System.ServiceModel;

namespace SOLLEVO.WCF.Framework
{
    /// <summary>
    /// 服务状态
    /// </summary>
    public enum ServiceState
    {
        Opened,
        Closed,
        Faulted,

        /// <summary>
        /// 连接丢失(即Faulted)
        /// </summary>
        ConnectionLost = Faulted,

        /// <summary>
        /// 需要重连(即Closed)
        /// </summary>
        Reconnect = Closed,
    }

    /// <summary>
    /// 服务状态工具
    /// </summary>
    internal static class ServiceStateUtil
    {
        /// <summary>
        /// 由客户端代理的通讯状态得到服务状态(没有代理时为Closed)
        /// </summary>
        public static ServiceState GetServiceState(DuplexServiceProxy proxy)
        {
            switch (proxy?.State)
            {
                case CommunicationState.Opened:
                    return ServiceState.Opened;
                case CommunicationState.Faulted:
                    return ServiceState.Faulted;
                default:
                    // A null proxy, and the Created, Opening, Closing and Closed states, all end
                    // up here as Closed.
                    return ServiceState.Closed;
            }
        }
    }
}
