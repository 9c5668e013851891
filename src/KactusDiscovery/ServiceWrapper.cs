using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /* Canal WCF de T al servidor de aplicaciones Kactus: servidor es el host, puerto el puerto TCP. */
    public class ServiceWrapper<T> {

        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string puerto) {
            // The path and the unsecured binding must match the server's endpoint.
            EndpointAddress direccion = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/KNmJedesWCF");
            ChannelFactory<T> fabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), direccion);
            // The behaviors are swapped before CreateChannel, since the factory opens then and
            // later changes to its description are not used.
            TiposConocidos.Aplicar(fabrica.Endpoint);
            Channel = fabrica.CreateChannel();
        }
    }

    /* Mono no entrega los ServiceKnownType de una operacion sincrona a su serializador (un object[]
       devuelto como object no se serializa); este comportamiento se los entrega, como .NET Framework. */
    public class TiposConocidos : DataContractSerializerOperationBehavior {

        private OperationDescription operacion;

        public TiposConocidos(OperationDescription operacion) : base(operacion) {
            this.operacion = operacion;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes) {
            // Union adds the operation's known types without repeating ones already given.
            return base.CreateSerializer(type, name, ns, knownTypes.Union(operacion.KnownTypes).ToList());
        }

        public static void Aplicar(ServiceEndpoint endpoint) {
            foreach (OperationDescription operacion in endpoint.Contract.Operations) {
                // The default behavior is taken out so only this one builds the operation's
                // serializers.
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new TiposConocidos(operacion));
            }
        }
    }
}
