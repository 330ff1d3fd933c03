using SOLLEVO.WCF.Network;

namespace SOLLEVO.WCF.Framework
{
    /// <summary>
    /// 默认的消息内容
    /// </summary>
    public static class BuildinMessageId
    {
        /// <summary>
        /// 链接时的消息
        /// </summary>
        public static string Connect { get; } = nameof(Connect);

        /// <summary>
        /// 断开链接时的消息
        /// </summary>
        public static string Disconnect { get; } = nameof(Disconnect);
    }
}
