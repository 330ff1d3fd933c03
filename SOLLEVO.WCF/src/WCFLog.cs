using System;
using System.Diagnostics;

namespace SOLLEVO.WCF
{
    /// <summary>
    /// 日志(通过System.Diagnostics.Trace输出)
    /// </summary>
    public static class WCFLog
    {
        /// <summary>
        /// 信息日志
        /// </summary>
        /// <param name="message">日志内容</param>
        public static void Info(string message)
        {
            Write("INFO", message, null);
        }

        /// <summary>
        /// 错误日志
        /// </summary>
        /// <param name="message">日志内容</param>
        /// <param name="exception">异常</param>
        public static void Error(string message, Exception exception = null)
        {
            Write("ERROR", message, exception);
        }

        /// <summary>
        /// 轮询日志
        /// </summary>
        /// <param name="message">日志内容</param>
        /// <param name="exception">异常</param>
        public static void Poll(string message, Exception exception)
        {
            // Same format as Error with the POLL tag, for example "[POLL] message" followed by the
            // exception when one is given.
            Write("POLL", message, exception);
        }

        private static void Write(string level, string message, Exception exception)
        {
            // Writes one entry per call. For example, Info("x") writes "[INFO] x", and Error adds
            // the exception's ToString after the message.
            Trace.WriteLine(exception == null ? $"[{level}] {message}" : $"[{level}] {message} {exception}");
        }
    }
}
