/*
 * Bundles the parts a service instance shares: channel identity, response results, the channel
 * registry, processors and the message dispatcher. ClientService fills ChannelInfo and switches
 * Dispatcher.IsWorking through this object. Dispose releases only the Dispatcher; the other
 * members are not disposed here.
 */
using SOLLEVO.WCF.Network;
using System;

namespace SOLLEVO.WCF.Framework
{
    /// <summary>
    /// 管理器顶层类
    /// </summary>
    internal class Managers : IDisposable
    {
        /// <summary>
        /// 通道信息
        /// </summary>
        public ChannelInfo ChannelInfo { get; }

        /// <summary>
        /// 结果管理器
        /// </summary>
        public ResponseResultManager ResponseResults { get; }

        /// <summary>
        /// 链接管理器
        /// </summary>
        public ChannelManager Channels { get; }

        /// <summary>
        /// 消息派发器
        /// </summary>
        public MessageDispatcher Dispatcher { get; }

        /// <summary>
        /// 处理器管理器
        /// </summary>
        public ProcessorManager Processors { get; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public Managers()
        {
            ResponseResults = new ResponseResultManager();
            Channels = new ChannelManager();
            Processors = new ProcessorManager();
            Dispatcher = new MessageDispatcher();
            ChannelInfo = new ChannelInfo();
        }

        public void Dispose()
        {
            Dispatcher?.Dispose();
        }
    }
}
