namespace KactusDiscovery
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.ServiceModel.Description;

    /// <summary>
    /// Mono's formatter passes [ServiceKnownType] to the serializer only for async operations, so
    /// an object[] sent as object fails to serialize. This behaviour adds the operation's known
    /// types itself. Client and server put it in place of the default one on every operation.
    /// </summary>
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription operation;

        public KnownTypesBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, knownTypes.Union(this.operation.KnownTypes).ToList());
        }

        public static void Apply(ContractDescription contract)
        {
            foreach (var operation in contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesBehavior(operation));
            }
        }
    }
}
