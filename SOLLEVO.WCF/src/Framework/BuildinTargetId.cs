using SOLLEVO.WCF.Network;

namespace SOLLEVO.WCF.Framework
{
    /// <summary>
    /// 默认的消息类型
    /// </summary>
    public static class BuildinTargetId
    {
        /// <summary>
        /// 服务端ID
        /// </summary>
        public static string Server { get; } = nameof(Server);

        /// <summary>
        /// 所有用户ID
        /// </summary>
        public static string AllUser { get; } = nameof(AllUser);
    }
}
