using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the session channel to the application server, which answers at
    /// net.tcp://host:port/{contract name}. The contract requires a session, so the binding is
    /// net.tcp; there is no Windows authentication.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string host, string port)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress($"net.tcp://{host}:{port}/{typeof(T).Name}"));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; }
    }
}
