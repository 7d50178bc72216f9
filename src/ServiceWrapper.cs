using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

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
            OperationKnownTypes.Apply(factory.Endpoint.Contract);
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

    /// <summary>
    /// Hands an operation's ServiceKnownType types to the serializers of its messages. Mono's
    /// formatter drops them for synchronous operations, so an object parameter or result that
    /// holds an object[] could not be sent.
    /// </summary>
    public class OperationKnownTypes : DataContractSerializerOperationBehavior
    {
        private OperationDescription operation;

        public OperationKnownTypes(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, operation.KnownTypes);
        }

        public static void Apply(ContractDescription contract)
        {
            foreach (OperationDescription operation in contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new OperationKnownTypes(operation));
            }
        }
    }
}
