using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the session channel to the application server: valueA is its host name and valueB
    /// its TCP port, and the service answers at net.tcp://host:port/{contract name}. The contract
    /// requires a session, so the binding is net.tcp; there is no Windows authentication.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress($"net.tcp://{valueA}:{valueB}/{typeof(T).Name}"));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; }
    }
}
