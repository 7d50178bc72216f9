using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel to the service named service on server ("host:port").
    /// </summary>
    public class ServiceWrapper<T>
    {
        private T channel;

        public ServiceWrapper(string server, string service)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(), "net.tcp://" + server + "/" + service);
            channel = factory.CreateChannel();
        }

        /// <summary>
        /// The channel; it is also an IClientChannel.
        /// </summary>
        public T Channel
        {
            get { return channel; }
        }
    }
}
