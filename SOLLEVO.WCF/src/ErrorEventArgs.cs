using SOLLEVO.WCF.Network;
using System;

namespace SOLLEVO.WCF
{
    /// <summary>
    /// 错误消息参数
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        /// <summary>
        /// 错误类型
        /// </summary>
        public ErrorType Error { get; set; }

        /// <summary>
        /// 请求消息
        /// </summary>
        public RequestMessage RequestMessage { get; set; }

        /// <summary>
        /// 异常消息
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// 构造函数(不带请求消息参数和异常消息参数)
        /// </summary>
        /// <param name="error"></param>
        public ErrorEventArgs(ErrorType error)
            : this(error, null, null)
        {
        }

        /// <summary>
        /// 构造函数(不带带异常消息参数)
        /// </summary>
        /// <param name="error"></param>
        /// <param name="requestMessage"></param>
        public ErrorEventArgs(ErrorType error, RequestMessage requestMessage)
            : this(error, requestMessage, null)
        {
        }

        /// <summary>
        /// 构造函数(不带请求消息参数)
        /// </summary>
        /// <param name="error"></param>
        /// <param name="exception"></param>
        public ErrorEventArgs(ErrorType error, Exception exception)
            : this(error, null, exception)
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="error"></param>
        /// <param name="requestMessage"></param>
        /// <param name="exception"></param>
        public ErrorEventArgs(ErrorType error, RequestMessage requestMessage, Exception exception)
        {
            // Every shorter constructor chains here and passes null for the request message or
            // exception it leaves out. Handlers must expect either or both to be null. None of the
            // values are checked.
            Error = error;
            RequestMessage = requestMessage;
            Exception = exception;
        }
    }
}
