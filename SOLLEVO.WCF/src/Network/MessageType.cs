/*
 * Lists five kinds of message, one per duplex service operation.
 */
namespace SOLLEVO.WCF.Network
{
    /// <summary>
    /// 消息类型
    /// </summary>
    internal enum MessageType
    {
        Notify,
        Request,
        Broadcast,
        Connect,
        Disconnect,
    }
}
