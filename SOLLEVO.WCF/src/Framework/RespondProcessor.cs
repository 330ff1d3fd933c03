/*
 * Wraps a reply function into a Processor whose RespondOverride returns that function's result for
 * a client ID and content. Exceptions thrown by the function pass through unchanged.
 */
using System;

namespace SOLLEVO.WCF.Framework
{
    /// <summary>
    /// 请求答复处理器
    /// </summary>
    internal class RespondProcessor : Processor
    {
        private readonly Func<string, string, string> _func;

        /// <summary>
        /// 构造函数
        /// </summary>
        public RespondProcessor(Func<string, string, string> func)
        {
            _func = func ?? throw new ArgumentNullException(nameof(func));
        }

        protected override string RespondOverride(string clientId, string content)
        {
            return _func(clientId, content);
        }
    }
}
