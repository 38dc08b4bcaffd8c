using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KNmRcgraBD.KactusDiscovery
{
    /// <summary>
    /// Creates the channel to the application server at net.tcp://host:port/.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/"));
            KnownTypesSerializer.Apply(factory.Endpoint);
            Channel = factory.CreateChannel();
        }
    }

    /// <summary>
    /// Hands each operation's declared known types to its serializer, which Mono's WCF leaves
    /// out. Client and server both apply it to their endpoint.
    /// </summary>
    public class KnownTypesSerializer : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription operation;

        private KnownTypesSerializer(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, operation.KnownTypes);
        }

        public static void Apply(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesSerializer(operation));
            }
        }
    }
}
