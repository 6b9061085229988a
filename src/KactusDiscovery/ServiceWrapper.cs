namespace KactusDiscovery {
    using System.ServiceModel;
    
    
    /// <summary>
    /// Creates a channel of contract T over net.tcp, without security, to
    /// net.tcp://{server}/{servicePath}: server is the host and port, servicePath the service's path
    /// on it. The session that the contract requires comes with net.tcp.
    /// </summary>
    public class ServiceWrapper<T> {
        
        public ServiceWrapper(string server, string servicePath) {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + server + "/" + servicePath));
            Channel = factory.CreateChannel();
        }
        
        public T Channel { get; private set; }
    }
}
