/*
 * Describes a reply: who sends it, who receives it, which request it answers, a status code and an
 * optional message. The constructor rejects empty source, target and request ids, so every header
 * built through it points back to a request. ResponseInfo supplies codes such as 200 and 406. Each
 * property has a private setter and appears in both the DataContract and the Json.NET output, and
 * Clone rebuilds an identical header through the same checks.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace SOLLEVO.WCF.Network
{
    /// <summary>
    /// 答复消息头部
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [DataContract]
    public sealed class ResponseMessageHeader
    {
        private ResponseMessageHeader() { }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="sourceId">消息回调的源的ID(不能为空)</param>
        /// <param name="targetId">消息回调的目的地的ID(不能为空)</param>
        /// <param name="requestId">消息请求的消息的ID(不能为空)</param>
        /// <param name="status">消息答复的状态(默认值为1)</param>
        /// <param name="errorMsg">消息答复状态的描述(允许为空)</param>
        /// <param name="id">消息的ID</param>
        public ResponseMessageHeader(string sourceId, string targetId, string requestId, int status = 1, string errorMsg = null, string id = null)
        {
            // Checked in the order source, target, request id; the first empty one throws with its
            // own name.
            if (string.IsNullOrEmpty(sourceId))
            {
                throw new ArgumentNullException(nameof(sourceId));
            }
            if (string.IsNullOrEmpty(targetId))
            {
                throw new ArgumentNullException(nameof(targetId));
            }
            if (string.IsNullOrEmpty(requestId))
            {
                throw new ArgumentNullException(nameof(requestId));
            }
            // A null or empty id keeps the generated Guid; Clone passes the current Id, so the
            // copy keeps it.
            if (string.IsNullOrEmpty(id) == false)
            {
                Id = id;
            }
            SourceId = sourceId;
            TargetId = targetId;
            RequestId = requestId;
            // Status defaults to 1 and ErrorMsg to null, so new ResponseMessageHeader("A", "B",
            // "r1") yields status 1, no message and a fresh Id.
            Status = status;
            ErrorMsg = errorMsg;
        }

        /// <summary>
        /// 消息ID(不合法值为null)
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        [DataMember]
        public string Id { get; private set; } = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Response消息ID(不合法值为null)
        /// </summary>
        [JsonProperty(PropertyName = "requestid")]
        [DataMember]
        public string RequestId { get; private set; }

        /// <summary>
        /// 消息回调的源目标ID(不合法值为null)
        /// </summary>
        [JsonProperty(PropertyName = "sourceid")]
        [DataMember]
        public string SourceId { get; private set; }

        /// <summary>
        /// 消息回调的目的地ID(不合法值为null)
        /// </summary>
        [JsonProperty(PropertyName = "targetid")]
        [DataMember]
        public string TargetId { get; private set; }

        /// <summary>
        /// 消息答复的状态
        /// </summary>
        [JsonProperty(PropertyName = "status")]
        [DataMember]
        public int Status { get; private set; }

        /// <summary>
        /// 消息答复状态的描述(允许为空)
        /// </summary>
        [JsonProperty(PropertyName = "errorMsg")]
        [DataMember]
        public string ErrorMsg { get; private set; }

        /// <summary>
        /// 克隆消息
        /// </summary>
        /// <returns></returns>
        public ResponseMessageHeader Clone()
        {
            return new ResponseMessageHeader(SourceId, TargetId, RequestId, Status, ErrorMsg, Id);
        }

        /// <summary>
        /// 转换为JSON字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.ToJson();
        }
    }
}
