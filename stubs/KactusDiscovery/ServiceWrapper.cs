// Replaces the maker's KactusDiscovery library, which can't be had here: it opens the WCF channel
// to the application server. Only the members the component calls are written.
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        /// <summary>server is "host:port"; service is the endpoint name.</summary>
        public ServiceWrapper(string server, string service)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress($"net.tcp://{server}/{service}"));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; }
    }
}
