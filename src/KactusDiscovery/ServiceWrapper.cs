using System.ServiceModel;
namespace KactusDiscovery
{
    /// <summary>
    /// Builds the client channel to the application server: a net.tcp session to
    /// net.tcp://{servidor}:{puerto}/{contract name}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string puerto)
        {
            var binding = new NetTcpBinding(SecurityMode.None);
            var address = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
