using System.ServiceModel;

namespace KactusDiscovery
{
    // Opens a WCF client channel of contract T to the application server at net.tcp://{servidor}/{servicio},
    // servidor being the server's host:port and servicio the service's name.
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string servidor, string servicio)
        {
            ChannelFactory<T> lvFactory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + servidor + "/" + servicio));
            Channel = lvFactory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
