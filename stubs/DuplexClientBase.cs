// Stand-in for System.ServiceModel (WCF) off Windows: the client end of a duplex session over a local named pipe. See README.
using System.Reflection;
using System.ServiceModel.Channels;

namespace System.ServiceModel
{
    public class DuplexClientBase<TChannel>
        where TChannel : class
    {
        protected DuplexClientBase(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
        {
            var callbackContract = typeof(TChannel).GetCustomAttribute<ServiceContractAttribute>().CallbackContract;
            InnerChannel = new PipeChannel(remoteAddress.Uri, callbackContract, callbackInstance.Instance);
            Channel = InnerChannel.CreateProxy<TChannel>();
        }

        protected TChannel Channel { get; }

        public PipeChannel InnerChannel { get; }

        public CommunicationState State => InnerChannel.State;

        public void Close()
        {
            InnerChannel.Close();
        }

        public void Abort()
        {
            InnerChannel.Close();
        }
    }
}
