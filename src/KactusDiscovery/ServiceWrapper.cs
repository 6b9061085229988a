namespace KactusDiscovery {
    using System.ServiceModel;
    
    
    /// <summary>
    /// Creates a channel of contract T over net.tcp, without security, to
    /// net.tcp://{valueA}/{valueB}: valueA is the server's host and port, valueB the service's path
    /// on it. The session that the contract requires comes with net.tcp.
    /// </summary>
    public class ServiceWrapper<T> {
        
        public ServiceWrapper(string valueA, string valueB) {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }
        
        public T Channel { get; private set; }
    }
}
