using SOLLEVO.WCF.Network;

namespace SOLLEVO.WCF.Framework
{
    /// <summary>
    /// 通道信息
    /// </summary>
    public class ChannelInfo
    {
        /// <summary>
        /// 客户端ID
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 服务端ID
        /// </summary>
        public string ServerId { get; set; }
    }
}
