// Stand-in for System.ServiceModel (WCF) off Windows: the contract and behaviour attributes that SOLLEVO.WCF names. See README.
using System;

namespace System.ServiceModel
{
    public enum SessionMode
    {
        Allowed,
        Required,
        NotAllowed,
    }

    public enum InstanceContextMode
    {
        PerSession,
        PerCall,
        Single,
    }

    public enum ConcurrencyMode
    {
        Single,
        Reentrant,
        Multiple,
    }

    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public sealed class ServiceContractAttribute : Attribute
    {
        public Type CallbackContract { get; set; }

        public SessionMode SessionMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class OperationContractAttribute : Attribute
    {
        public bool IsOneWay { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceBehaviorAttribute : Attribute
    {
        public InstanceContextMode InstanceContextMode { get; set; }

        public ConcurrencyMode ConcurrencyMode { get; set; }

        /// <summary>
        /// Defaults to false in this stub, unlike WCF, where it defaults to true.
        /// </summary>
        public bool UseSynchronizationContext { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CallbackBehaviorAttribute : Attribute
    {
        /// <summary>
        /// Defaults to false in this stub, unlike WCF, where it defaults to true.
        /// </summary>
        public bool UseSynchronizationContext { get; set; }
    }
}
