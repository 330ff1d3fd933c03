/*
 * Keeps one duplex callback per client ID in a dictionary guarded by a single lock, and raises an
 * event after each insert and after each removal that found its ID. Both events fire outside the
 * lock, so a handler can call back into this manager without deadlocking, though another thread
 * may already have changed the set by then.
 */
using SOLLEVO.WCF.Network;
using System;
using System.Collections.Generic;

namespace SOLLEVO.WCF.Framework
{
    /// <summary>
    /// 链接管理器(线程安全)
    /// </summary>
    internal class ChannelManager
    {
        /// <summary>
        /// An existing ID is overwritten by a later insert, so each ID maps to exactly one
        /// callback.
        /// </summary>
        private readonly Dictionary<string, IDuplexCallback> _channels = new Dictionary<string, IDuplexCallback>();

        /// <summary>
        /// 链接插入事件(参数为客户端ID)
        /// </summary>
        public event EventHandler<string> ChannelInserted;

        /// <summary>
        /// 链接移除事件(参数为客户端ID)
        /// </summary>
        public event EventHandler<string> ChannelRemoved;

        /// <summary>
        /// 所有客户端ID
        /// </summary>
        public List<string> ChannelIDs
        {
            get
            {
                lock (_channels)
                {
                    // The keys are copied while the lock is held, so callers can enumerate the
                    // copy while other threads add or remove clients.
                    return new List<string>(_channels.Keys);
                }
            }
        }

        /// <summary>
        /// 插入链接
        /// </summary>
        public void InsertChannel(string clientId, IDuplexCallback callback)
        {
            lock (_channels)
            {
                _channels[clientId] = callback;
            }
            // This also fires when the ID was already present and only its callback was replaced.
            ChannelInserted?.Invoke(this, clientId);
        }

        /// <summary>
        /// 移除链接
        /// </summary>
        public void RemoveChannel(string clientId)
        {
            lock (_channels)
            {
                if (!_channels.Remove(clientId))
                {
                    // An unknown ID returns quietly, so removing the same ID twice raises
                    // ChannelRemoved only once.
                    return;
                }
            }
            ChannelRemoved?.Invoke(this, clientId);
        }

        /// <summary>
        /// 获取链接(不存在时返回null)
        /// </summary>
        public IDuplexCallback GetChannel(string clientId)
        {
            lock (_channels)
            {
                return _channels.TryGetValue(clientId, out var callback) ? callback : null;
            }
        }
    }
}
