/*
 * Separates registered processors into four kinds by their role.
 */
namespace SOLLEVO.WCF.Framework
{
    /// <summary>
    /// 处理器类型
    /// </summary>
    internal enum ProcessorType
    {
        Notifier,
        Requestor,
        Connector,
        Disconnector,
    }
}
