namespace SOLLEVO.WCF.IPC
{
    /// <summary>
    /// IPC请求
    /// </summary>
    public class IPCRequest
    {
        /// <summary>
        /// 共享名称
        /// </summary>
        public string SharedName { get; set; }
    }
}
