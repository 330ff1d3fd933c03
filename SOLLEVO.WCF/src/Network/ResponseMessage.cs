/*
 * Reply envelope returned from a Request call: a validated header plus string content, serialized
 * through DataContract and opt-in Json.NET fields. Null content is stored as empty and a null
 * header throws. Clone copies the header together with its Id, so the copy is an equal message.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace SOLLEVO.WCF.Network
{
    /// <summary>
    /// 答复消息
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [DataContract]
    public sealed class ResponseMessage
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="header"></param>
        public ResponseMessage(ResponseMessageHeader header)
            : this(header, string.Empty)
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="header"></param>
        /// <param name="content"></param>
        public ResponseMessage(ResponseMessageHeader header, string content)
        {
            // Unlike a request, empty content is valid here; the error replies from DuplexService
            // and DuplexCallback carry only a header.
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
        public ResponseMessageHeader Header { get; private set; }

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
        public ResponseMessage Clone()
        {
            return new ResponseMessage(Header.Clone(), Content);
        }

        /// <summary>
        /// 转为Json字符串输出
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Delegates to Serializer.ToJson, which gives the lowercase JSON property names
            // declared above.
            return this.ToJson();
        }
    }
}
