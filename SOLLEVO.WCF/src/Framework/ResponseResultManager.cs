/*
 * Holds replies keyed by response message ID in a concurrent dictionary, so one thread can store a
 * result and another can take it out once. Each result has the shape ((status, error text),
 * content).
 */
using SOLLEVO.WCF.Network;
using System.Collections.Concurrent;

namespace SOLLEVO.WCF.Framework
{
    /// <summary>
    /// 请求结果管理器(线程安全)
    /// </summary>
    internal class ResponseResultManager
    {
        private readonly ConcurrentDictionary<string, ((int, string), string)> _results = new ConcurrentDictionary<string, ((int, string), string)>();

        /// <summary>
        /// 插入结果
        /// </summary>
        /// <param name="responseId">Response消息的ID</param>
        /// <param name="result">((状态, 错误描述), 内容)</param>
        public void InsertResult(string responseId, ((int, string), string) result)
        {
            // A second insert under the same ID replaces the first.
            _results[responseId] = result;
        }

        /// <summary>
        /// 取出并删除结果(没有结果时返回未知异常)
        /// </summary>
        /// <param name="responseId">Response消息的ID</param>
        public ((int, string), string) GetResultAndDelete(string responseId)
        {
            if (_results.TryRemove(responseId, out var result))
            {
                return result;
            }
            // An ID that is missing or already taken yields the unknown-error status with empty
            // content, so a repeated call never returns the real result.
            return ((ResponseInfo.UnkonwnError, ResponseInfo.UnkonwnErrorMsg), string.Empty);
        }
    }
}
