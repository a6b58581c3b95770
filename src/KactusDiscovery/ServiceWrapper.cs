using System.ServiceModel;
namespace KactusDiscovery
{
    /// <summary>
    /// Builds the client channel to the application server: a net.tcp session to
    /// net.tcp://{valueA}:{valueB}/{contract name}, valueA being the host and valueB the port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var binding = new NetTcpBinding(SecurityMode.None);
            var address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
