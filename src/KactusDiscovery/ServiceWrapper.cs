using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Makes the WCF channel to a service of the app server. valueA is the server as host:port and
    /// valueB the service's name on it; the channel goes over net.tcp, which gives the session the
    /// contract requires.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
