/*
 * Extension that starts an IPC response matching a request. ParseResponse checks the request and
 * its SharedName, creates a new T, copies SharedName across and leaves every other field of the
 * response at its default.
 */
using SOLLEVO.WCF.IPC;
using System;

namespace SOLLEVO.WCF
{
    /// <summary>
    /// 数据解析类型
    /// </summary>
    public static class Parser
    {
        /// <summary>
        /// 将数据解析成IPCResponse
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ipcRequest"></param>
        /// <returns></returns>
        public static T ParseResponse<T>(this IPCRequest ipcRequest) where T : IPCResponse, new()
        {
            if (ipcRequest == null)
            {
                throw new ArgumentNullException(nameof(ipcRequest));
            }
            if (string.IsNullOrEmpty(ipcRequest.SharedName))
            {
                // The exception's message is the text "SharedName".
                throw new ArgumentException(nameof(ipcRequest.SharedName));
            }
            T ipcResponse = new T();
            ipcResponse.SharedName = ipcRequest.SharedName;
            return ipcResponse;
        }
    }
}
