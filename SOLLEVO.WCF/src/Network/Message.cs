/*
 * Defines the request envelope that travels in both directions over the duplex contract: a header
 * naming the target, source, id and timeout, plus string content. DataContract and opt-in Json.NET
 * attributes choose the wire fields, so Type, ResponseId, ManualResetEvent and IsTimeout stay
 * local and are never serialized. Validation has two stages: CheckParametersIsOKWithoutSourceId
 * runs before the sender stamps its id, and CheckAllParametersIsOK runs once SourceId is present.
 * Clone builds a fresh header, so local-only fields are reset in the copy.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using System.Threading;

namespace SOLLEVO.WCF.Network
{
    /// <summary>
    /// 请求消息
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [DataContract]
    public sealed class RequestMessage
    {
        private RequestMessage() { }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="header"></param>
        public RequestMessage(RequestMessageHeader header)
            : this(header, string.Empty)
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="header"></param>
        /// <param name="content"></param>
        public RequestMessage(RequestMessageHeader header, string content)
        {
            // Null content becomes empty, but empty content still fails the checks below, so a
            // message built with the one-argument constructor cannot pass validation.
            if (content == null)
            {
                content = string.Empty;
            }
            Header = header ?? throw new ArgumentNullException(nameof(header));
            Content = content;
        }

        /// <summary>
        /// 消息头部
        /// </summary>
        [JsonProperty(PropertyName = "header")]
        [DataMember]
        public RequestMessageHeader Header { get; private set; }

        /// <summary>
        /// 消息内容(null为不合法值，发送消息时将被转换为string.empty)
        /// </summary>
        [JsonProperty(PropertyName = "content")]
        [DataMember]
        public string Content { get; private set; }

        /// <summary>
        /// 克隆消息
        /// </summary>
        /// <returns></returns>
        public RequestMessage Clone()
        {
            // The copy keeps Id, TargetId, Timeout, SourceId and Content, but gets a new
            // ResponseId and has no wait handle or timeout flag.
            return new RequestMessage(Header.Clone(), Content);
        }

        /// <summary>
        /// 转换成Json字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.ToJson();
        }

        /// <summary>
        /// 检查参数是否都存在，以检查Request的参数(SourceId最初的时候是没有的，所以不检查这个参数)
        /// </summary>
        internal void CheckParametersIsOKWithoutSourceId()
        {
            if (Header == null)
            {
                throw new ArgumentException("Header");
            }
            if (string.IsNullOrEmpty(Header.Id))
            {
                throw new ArgumentNullException("Id");
            }
            if (string.IsNullOrEmpty(Header.TargetId))
            {
                throw new ArgumentNullException("TargetId");
            }
            // Checks stop at the first failure and throw; the exception's parameter name says
            // which field was missing.
            if (string.IsNullOrEmpty(Content))
            {
                throw new ArgumentNullException("Content");
            }
        }

        /// <summary>
        /// 检查参数是否都存在
        /// </summary>
        internal void CheckAllParametersIsOK()
        {
            CheckParametersIsOKWithoutSourceId();
            // SourceId is internal, so only code in this assembly, such as ClientService before
            // sending, can satisfy this check.
            if (string.IsNullOrEmpty(Header.SourceId))
            {
                throw new ArgumentNullException("SourceId");
            }
        }

        /// <summary>
        /// 指示等待Response消息的事件(仅在Request请求的时候不为空，而在Notify请求状态的时候为空)
        /// </summary>
        internal ManualResetEvent ManualResetEvent { get; set; }

        /// <summary>
        /// Set only from within this assembly; a new or cloned message starts as false.
        /// </summary>
        public bool IsTimeout { get; internal set; }
    }

    /// <summary>
    /// 消息头部
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [DataContract]
    public sealed class RequestMessageHeader
    {
        private RequestMessageHeader() { }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="targetId">目标ID,不能为空</param>
        /// <param name="timeout">超时的时间(取值范围大于0)</param>
        /// <param name="id">消息的ID</param>
        public RequestMessageHeader(string targetId, int timeout = 5000, string id = null)
        {
            // Target and timeout are checked before any field is set; a timeout of 0 or less
            // throws, and the default is 5000 ms.
            if (string.IsNullOrEmpty(targetId))
            {
                throw new ArgumentNullException(nameof(targetId));
            }
            if (timeout <= 0)
            {
                throw new ArgumentNullException(nameof(timeout));
            }
            // A null or empty id keeps the generated 32-hex-digit Guid, so new
            // RequestMessageHeader("Server") gets a unique Id.
            if (string.IsNullOrEmpty(id) == false)
            {
                Id = id;
            }
            TargetId = targetId;
            Timeout = timeout;
        }

        /// <summary>
        /// 消息ID(不合法值为null)
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        [DataMember]
        public string Id { get; private set; } = Guid.NewGuid().ToString("N");

        /// <summary>
        /// 消息的目的地(不合法值为null)
        /// </summary>
        [JsonProperty(PropertyName = "targetid")]
        [DataMember]
        public string TargetId { get; private set; }

        /// <summary>
        /// 消息的源目标(不合法值为null)
        /// </summary>
        [JsonProperty(PropertyName = "sourceid")]
        [DataMember]
        internal string SourceId { get; set; }

        /// <summary>
        /// 消息超时的时间(单位ms,不合法值为0)
        /// </summary>
        [JsonProperty(PropertyName = "timeout")]
        [DataMember]
        public int Timeout { get; private set; } = 5000;
        /// <summary>
        /// 消息的类型
        /// </summary>
        internal MessageType Type { get; set; }

        /// <summary>
        /// Response消息的ID(仅在Request消息中才有用，如果是普通的Notify消息，该值将为空)
        /// </summary>
        internal string ResponseId { get; set; } = Guid.NewGuid().ToString("N");

        /// <summary>
        /// 克隆当前消息
        /// </summary>
        /// <returns></returns>
        public RequestMessageHeader Clone()
        {
            // Passing Id through keeps the same message identity; Type is left at its default and
            // ResponseId is regenerated.
            return new RequestMessageHeader(TargetId, Timeout, Id) { SourceId = SourceId };
        }

        /// <summary>
        /// 克隆当前消息
        /// </summary>
        /// <returns></returns>
        public RequestMessageHeader Clone(string targetId)
        {
            // Same copy with a different target and the original Id.
            return new RequestMessageHeader(targetId, Timeout, Id) { SourceId = SourceId };
        }

        /// <summary>
        /// 转换成Json字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.ToJson();
        }
    }
}
