using System.ServiceModel;

namespace KactusDiscovery
{
    // Opens a WCF client channel of contract T to the application server at net.tcp://{valueA}/{valueB},
    // valueA being the server's host:port and valueB the service's name.
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> lvFactory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = lvFactory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
