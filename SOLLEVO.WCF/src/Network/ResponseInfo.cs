namespace SOLLEVO.WCF.Network
{
    /// <summary>
    /// 答复消息状态
    /// </summary>
    public class ResponseInfo
    {
        /// <summary>
        /// 成功
        /// </summary>
        public static int Success { get; } = 200;

        /// <summary>
        /// 403
        /// </summary>
        public static int FrameworkNotSupport { get; } = 403;

        /// <summary>
        /// 403 框架不支持
        /// </summary>
        public static string FrameworkNotSupportMsg { get; } = "框架不支持";

        /// <summary>
        /// 406
        /// </summary>
        public static int ParameterError { get; } = 406;

        /// <summary>
        /// 406 数据异常
        /// </summary>
        public static string ParameterErrorMsg { get; } = "参数异常";

        /// <summary>
        /// 408
        /// </summary>
        public static int Timeout { get; } = 408;

        /// <summary>
        /// 408 处理超时
        /// </summary>
        public static string TimeoutMsg { get; } = "业务逻辑处理超时";

        /// <summary>
        /// 500
        /// </summary>
        public static int InternalServerError { get; } = 500;

        /// <summary>
        /// 500 服务器异常
        /// </summary>
        public static string InternalServerMsg { get; } = "服务处理器发生异常";

        /// <summary>
        /// 503
        /// </summary>
        public static int SameClienIdError { get; } = 503;

        /// <summary>
        /// 503 错误
        /// </summary>
        public static string SameClientIdMsg { get; } = "存在相同的客户端ID";

        /// <summary>
        /// 599
        /// </summary>
        public static int UnkonwnError { get; } = 599;

        /// <summary>
        /// 599 未知异常
        /// </summary>
        public static string UnkonwnErrorMsg { get; } = "未知异常";
    }
}
