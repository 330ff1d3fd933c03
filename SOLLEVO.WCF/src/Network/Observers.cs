/*
 * Holds the single server-side observer that every DuplexService instance forwards to.
 */
namespace SOLLEVO.WCF.Network
{
    internal static class Observers
    {
        public static IObserver Server { get; set; }
    }
}
