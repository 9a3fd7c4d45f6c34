// Part of the service reference to the CRM 2011 Organization service (Organization.svc/web): the
// data contracts of requests, responses, records and queries, under the service's contract names and
// namespaces. Only the members that the project's code uses.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace ERDDiagram.CrmSdk
{
    /// <summary>
    /// XML namespaces the contracts declare; they must match the service's own, or the service
    /// cannot read requests and replies cannot fill these types.
    /// </summary>
    internal static class Namespaces
    {
        public const string Contracts = "http://schemas.microsoft.com/xrm/2011/Contracts";
        public const string Metadata = "http://schemas.microsoft.com/xrm/2011/Contracts/Metadata";
        public const string Services = "http://schemas.microsoft.com/xrm/2011/Contracts/Services";
        public const string Generic = "http://schemas.datacontract.org/2004/07/System.Collections.Generic";
    }

    /// <summary>
    /// The {0} and {1} take the contract names of the type arguments, so KeyValuePair&lt;string,
    /// object&gt; becomes KeyValuePairOfstringanyType, the item name both collections below
    /// declare.
    /// </summary>
    [DataContract(Name = "KeyValuePairOf{0}{1}", Namespace = Namespaces.Generic)]
    public class KeyValuePair<TKey, TValue>
    {
        public KeyValuePair(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        [DataMember(Name = "key")]
        public TKey Key { get; set; }

        [DataMember(Name = "value")]
        public TValue Value { get; set; }
    }

    /// <summary>
    /// Each entry goes out as an item with key and value elements; because the value is typed
    /// object, its runtime type is written with it and must be one the serializer knows.
    /// </summary>
    [CollectionDataContract(Name = "ParameterCollection", Namespace = Namespaces.Contracts, ItemName = "KeyValuePairOfstringanyType")]
    public class ParameterCollection : List<KeyValuePair<string, object>>
    {
    }

    /// <summary>
    /// Same wire shape as ParameterCollection under another contract name, so the two types are not
    /// interchangeable.
    /// </summary>
    [CollectionDataContract(Name = "AttributeCollection", Namespace = Namespaces.Contracts, ItemName = "KeyValuePairOfstringanyType")]
    public class AttributeCollection : List<KeyValuePair<string, object>>
    {
    }

    [DataContract(Name = "OrganizationRequest", Namespace = Namespaces.Contracts)]
    public class OrganizationRequest
    {
        /// <summary>
        /// Members without an Order serialize alphabetically, so Parameters precedes RequestName on
        /// the wire.
        /// </summary>
        [DataMember]
        public ParameterCollection Parameters { get; set; }

        [DataMember]
        public string RequestName { get; set; }
    }

    [DataContract(Name = "OrganizationResponse", Namespace = Namespaces.Contracts)]
    public class OrganizationResponse
    {
        [DataMember]
        public ParameterCollection Results { get; set; }
    }

    /// <summary>
    /// Declares no members; it only gives fault replies a type, so their details are not mapped.
    /// </summary>
    [DataContract(Name = "OrganizationServiceFault", Namespace = Namespaces.Contracts)]
    public class OrganizationServiceFault
    {
    }

    [DataContract(Name = "Entity", Namespace = Namespaces.Contracts)]
    public class Entity
    {
        [DataMember]
        public AttributeCollection Attributes { get; set; }

        /// <summary>
        /// A reply without this element leaves Guid.Empty, since the member is neither nullable nor
        /// required.
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string LogicalName { get; set; }
    }

    [DataContract(Name = "EntityCollection", Namespace = Namespaces.Contracts)]
    public class EntityCollection
    {
        [DataMember]
        public ObservableCollection<Entity> Entities { get; set; }
    }

    /// <summary>
    /// The known type lets a QueryExpression travel where a QueryBase is declared, as in
    /// RetrieveMultiple; without it the serializer rejects the derived instance.
    /// </summary>
    [DataContract(Name = "QueryBase", Namespace = Namespaces.Contracts)]
    [KnownType(typeof(QueryExpression))]
    public class QueryBase
    {
    }

    [DataContract(Name = "QueryExpression", Namespace = Namespaces.Contracts)]
    public class QueryExpression : QueryBase
    {
        [DataMember]
        public ColumnSet ColumnSet { get; set; }

        [DataMember]
        public FilterExpression Criteria { get; set; }

        [DataMember]
        public string EntityName { get; set; }
    }

    [DataContract(Name = "ColumnSet", Namespace = Namespaces.Contracts)]
    public class ColumnSet
    {
        [DataMember]
        public ObservableCollection<string> Columns { get; set; }
    }

    [DataContract(Name = "FilterExpression", Namespace = Namespaces.Contracts)]
    public class FilterExpression
    {
        [DataMember]
        public ObservableCollection<ConditionExpression> Conditions { get; set; }

        [DataMember]
        public LogicalOperator FilterOperator { get; set; }
    }

    [DataContract(Name = "ConditionExpression", Namespace = Namespaces.Contracts)]
    public class ConditionExpression
    {
        [DataMember]
        public string AttributeName { get; set; }

        [DataMember]
        public ConditionOperator Operator { get; set; }

        /// <summary>
        /// Values are typed object, so each is written with its runtime type, as in
        /// ParameterCollection.
        /// </summary>
        [DataMember]
        public ObservableCollection<object> Values { get; set; }
    }

    /// <summary>
    /// Enum members serialize by name, so the wire carries And or Or rather than 0 or 1.
    /// </summary>
    [DataContract(Name = "LogicalOperator", Namespace = Namespaces.Contracts)]
    public enum LogicalOperator
    {
        [EnumMember] And = 0,
        [EnumMember] Or = 1,
    }

    [DataContract(Name = "ConditionOperator", Namespace = Namespaces.Contracts)]
    public enum ConditionOperator
    {
        /// <summary>
        /// A reply naming any operator other than Equal cannot be deserialized into this enum.
        /// </summary>
        [EnumMember] Equal = 0,
    }

    [DataContract(Name = "Label", Namespace = Namespaces.Contracts)]
    public class Label
    {
        [DataMember]
        public ObservableCollection<LocalizedLabel> LocalizedLabels { get; set; }

        [DataMember]
        public LocalizedLabel UserLocalizedLabel { get; set; }
    }

    [DataContract(Name = "LocalizedLabel", Namespace = Namespaces.Contracts)]
    public class LocalizedLabel
    {
        [DataMember]
        public string Label { get; set; }
    }
}
