using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds a session channel of type T to the application server at the given host and port,
    /// over net.tcp.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public const string ServicePath = "AppServer";

        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            EndpointAddress address = new EndpointAddress("net.tcp://" + host + ":" + port + "/" + ServicePath);
            Channel = new ChannelFactory<T>(new NetTcpBinding(), address).CreateChannel();
        }
    }
}
