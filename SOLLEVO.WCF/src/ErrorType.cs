namespace SOLLEVO.WCF
{
    /// <summary>
    /// 错误类型
    /// </summary>
    public enum ErrorType
    {
    }
}
