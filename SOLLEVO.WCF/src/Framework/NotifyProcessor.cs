/*
 * Turns a notification delegate into a Processor. Which of the two delegate fields is set depends
 * on the constructor that ran. Each ProcessOverride overload invokes only its own delegate, so the
 * overload that does not match the constructor does nothing.
 */
using System;

namespace SOLLEVO.WCF.Framework
{
    /// <summary>
    /// 通知处理器
    /// </summary>
    internal class NotifyProcessor : Processor
    {
        private readonly Action<string, string> _clientAction;

        private readonly Action<string> _action;

        /// <summary>
        /// 构造函数(处理客户端ID和消息内容)
        /// </summary>
        public NotifyProcessor(Action<string, string> action)
        {
            _clientAction = action ?? throw new ArgumentNullException(nameof(action));
        }

        /// <summary>
        /// 构造函数(只处理消息内容)
        /// </summary>
        public NotifyProcessor(Action<string> action)
        {
            _action = action ?? throw new ArgumentNullException(nameof(action));
        }

        /// <summary>
        /// With the content-only constructor, _clientAction is null and this call does nothing.
        /// </summary>
        protected override void ProcessOverride(string clientId, string content)
        {
            _clientAction?.Invoke(clientId, content);
        }

        protected override void ProcessOverride(string content)
        {
            _action?.Invoke(content);
        }
    }
}
