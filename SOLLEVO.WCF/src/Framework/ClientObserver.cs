/*
 * Client-side observer that keeps all the behaviour inherited from ObserverBase.
 */
using SOLLEVO.WCF.Network;

namespace SOLLEVO.WCF.Framework
{
    internal class ClientObserver : ObserverBase
    {
        public ClientObserver(Managers managers)
            : base(managers)
        {
        }
    }
}
