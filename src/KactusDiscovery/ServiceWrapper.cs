namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Opens a session channel of T to the named service of the application server at
    /// net.tcp://hostPort/service.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string hostPort, string service)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + hostPort + "/" + service));
            KnownTypesBehavior.Apply(factory.Endpoint.Contract);
            this.Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
