namespace SOLLEVO.WCF.IPC
{
    /// <summary>
    /// IPC答复
    /// </summary>
    public class IPCResponse
    {
        /// <summary>
        /// 共享名称
        /// </summary>
        public string SharedName { get; set; }
    }
}
