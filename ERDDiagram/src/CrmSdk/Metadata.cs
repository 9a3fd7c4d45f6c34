// Part of the service reference to the CRM 2011 Organization service (Organization.svc/web): the
// metadata data contracts, under the service's contract names and namespace. Only the members that
// the project's code uses; the attribute types without members of their own are here so that the
// service's answers deserialize.
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace ERDDiagram.CrmSdk
{
    /// <summary>
    /// A flags enum: values combine bitwise, and the serializer writes a combination as
    /// space-separated member names, so Entity | Attributes | Relationships (1 + 2 + 8 = 11) goes
    /// out as "Entity Attributes Relationships"; a bit with no member, such as 4, cannot be
    /// serialized.
    /// </summary>
    [DataContract(Name = "EntityFilters", Namespace = Namespaces.Metadata)]
    [Flags]
    public enum EntityFilters
    {
        [EnumMember] Entity = 1,
        [EnumMember] Attributes = 2,
        [EnumMember] Relationships = 8,
    }

    /// <summary>
    /// Members go over the wire by name, so their implicit numbers (0 to 20 in this order) matter
    /// only in code; a reply carrying a type name not listed here fails to deserialize.
    /// </summary>
    [DataContract(Name = "AttributeTypeCode", Namespace = Namespaces.Metadata)]
    public enum AttributeTypeCode
    {
        [EnumMember] Boolean,
        [EnumMember] Customer,
        [EnumMember] DateTime,
        [EnumMember] Decimal,
        [EnumMember] Double,
        [EnumMember] Integer,
        [EnumMember] Lookup,
        [EnumMember] Memo,
        [EnumMember] Money,
        [EnumMember] Owner,
        [EnumMember] PartyList,
        [EnumMember] Picklist,
        [EnumMember] State,
        [EnumMember] Status,
        [EnumMember] String,
        [EnumMember] Uniqueidentifier,
        [EnumMember] CalendarRules,
        [EnumMember] Virtual,
        [EnumMember] BigInt,
        [EnumMember] ManagedProperty,
        [EnumMember] EntityName,
    }

    [DataContract(Name = "MetadataBase", Namespace = Namespaces.Metadata)]
    public class MetadataBase
    {
        /// <summary>
        /// Nullable like most members here, so an element absent from a reply reads as null rather
        /// than as a default value.
        /// </summary>
        [DataMember]
        public Guid? MetadataId { get; set; }
    }

    [DataContract(Name = "EntityMetadata", Namespace = Namespaces.Metadata)]
    public class EntityMetadata : MetadataBase
    {
        /// <summary>
        /// This list, ManyToManyRelationships and both one-to-many lists stay null when the reply
        /// omits them, so guard before enumerating.
        /// </summary>
        [DataMember]
        public ObservableCollection<AttributeMetadata> Attributes { get; set; }

        [DataMember]
        public Label DisplayName { get; set; }

        /// <summary>
        /// Null means the reply did not say; compare with == true, since reading .Value on null
        /// throws InvalidOperationException.
        /// </summary>
        [DataMember]
        public bool? IsCustomEntity { get; set; }

        [DataMember]
        public bool? IsManaged { get; set; }

        [DataMember]
        public string LogicalName { get; set; }

        [DataMember]
        public ObservableCollection<ManyToManyRelationshipMetadata> ManyToManyRelationships { get; set; }

        /// <summary>
        /// Items use the one-to-many contract as well; which entity sits on which side is told by
        /// their ReferencedEntity and ReferencingEntity, not by the list holding them.
        /// </summary>
        [DataMember]
        public ObservableCollection<OneToManyRelationshipMetadata> ManyToOneRelationships { get; set; }

        [DataMember]
        public ObservableCollection<OneToManyRelationshipMetadata> OneToManyRelationships { get; set; }
    }

    /// <summary>
    /// The eleven known types let the serializer build the derived class that a reply names with
    /// xsi:type inside a list declared as AttributeMetadata; an attribute of an unlisted derived
    /// type fails deserialization.
    /// </summary>
    [DataContract(Name = "AttributeMetadata", Namespace = Namespaces.Metadata)]
    [KnownType(typeof(LookupAttributeMetadata))]
    [KnownType(typeof(StringAttributeMetadata))]
    [KnownType(typeof(BooleanAttributeMetadata))]
    [KnownType(typeof(PicklistAttributeMetadata))]
    [KnownType(typeof(StateAttributeMetadata))]
    [KnownType(typeof(StatusAttributeMetadata))]
    [KnownType(typeof(UniqueIdentifierAttributeMetadata))]
    [KnownType(typeof(MoneyAttributeMetadata))]
    [KnownType(typeof(DateTimeAttributeMetadata))]
    [KnownType(typeof(IntegerAttributeMetadata))]
    [KnownType(typeof(MemoAttributeMetadata))]
    public class AttributeMetadata : MetadataBase
    {
        [DataMember]
        public string AttributeOf { get; set; }

        [DataMember]
        public AttributeTypeCode? AttributeType { get; set; }

        [DataMember]
        public Label DisplayName { get; set; }

        [DataMember]
        public string EntityLogicalName { get; set; }

        [DataMember]
        public bool? IsCustomAttribute { get; set; }

        [DataMember]
        public bool? IsManaged { get; set; }

        [DataMember]
        public bool? IsPrimaryId { get; set; }

        [DataMember]
        public string LogicalName { get; set; }

        [DataMember]
        public string SchemaName { get; set; }
    }

    [DataContract(Name = "LookupAttributeMetadata", Namespace = Namespaces.Metadata)]
    public class LookupAttributeMetadata : AttributeMetadata
    {
        /// <summary>
        /// Plain strings; null when the reply omits the element.
        /// </summary>
        [DataMember]
        public ObservableCollection<string> Targets { get; set; }
    }

    [DataContract(Name = "StringAttributeMetadata", Namespace = Namespaces.Metadata)]
    public class StringAttributeMetadata : AttributeMetadata
    {
        [DataMember]
        public int? MaxLength { get; set; }
    }

    [DataContract(Name = "BooleanAttributeMetadata", Namespace = Namespaces.Metadata)]
    public class BooleanAttributeMetadata : AttributeMetadata
    {
        /// <summary>
        /// Unlike the enum attributes' list of options, a boolean attribute's set has exactly two,
        /// FalseOption and TrueOption.
        /// </summary>
        [DataMember]
        public BooleanOptionSetMetadata OptionSet { get; set; }
    }

    /// <summary>
    /// Common base of the picklist, state and status contracts; reading OptionSet through it covers
    /// all three.
    /// </summary>
    [DataContract(Name = "EnumAttributeMetadata", Namespace = Namespaces.Metadata)]
    public class EnumAttributeMetadata : AttributeMetadata
    {
        [DataMember]
        public OptionSetMetadata OptionSet { get; set; }
    }

    [DataContract(Name = "PicklistAttributeMetadata", Namespace = Namespaces.Metadata)]
    public class PicklistAttributeMetadata : EnumAttributeMetadata { }

    [DataContract(Name = "StateAttributeMetadata", Namespace = Namespaces.Metadata)]
    public class StateAttributeMetadata : EnumAttributeMetadata { }

    [DataContract(Name = "StatusAttributeMetadata", Namespace = Namespaces.Metadata)]
    public class StatusAttributeMetadata : EnumAttributeMetadata { }

    [DataContract(Name = "UniqueIdentifierAttributeMetadata", Namespace = Namespaces.Metadata)]
    public class UniqueIdentifierAttributeMetadata : AttributeMetadata { }

    [DataContract(Name = "MoneyAttributeMetadata", Namespace = Namespaces.Metadata)]
    public class MoneyAttributeMetadata : AttributeMetadata { }

    [DataContract(Name = "DateTimeAttributeMetadata", Namespace = Namespaces.Metadata)]
    public class DateTimeAttributeMetadata : AttributeMetadata { }

    [DataContract(Name = "IntegerAttributeMetadata", Namespace = Namespaces.Metadata)]
    public class IntegerAttributeMetadata : AttributeMetadata { }

    [DataContract(Name = "MemoAttributeMetadata", Namespace = Namespaces.Metadata)]
    public class MemoAttributeMetadata : AttributeMetadata { }

    [DataContract(Name = "OptionSetMetadata", Namespace = Namespaces.Metadata)]
    public class OptionSetMetadata
    {
        [DataMember]
        public ObservableCollection<OptionMetadata> Options { get; set; }
    }

    [DataContract(Name = "BooleanOptionSetMetadata", Namespace = Namespaces.Metadata)]
    public class BooleanOptionSetMetadata
    {
        [DataMember]
        public OptionMetadata FalseOption { get; set; }

        [DataMember]
        public OptionMetadata TrueOption { get; set; }
    }

    [DataContract(Name = "OptionMetadata", Namespace = Namespaces.Metadata)]
    public class OptionMetadata
    {
        [DataMember]
        public Label Label { get; set; }

        /// <summary>
        /// The option's number in the reply, or null when it was not sent.
        /// </summary>
        [DataMember]
        public int? Value { get; set; }
    }

    /// <summary>
    /// Base of both relationship contracts, so SchemaName and IsValidForAdvancedFind are read the
    /// same way on one-to-many and many-to-many items.
    /// </summary>
    [DataContract(Name = "RelationshipMetadataBase", Namespace = Namespaces.Metadata)]
    public class RelationshipMetadataBase : MetadataBase
    {
        [DataMember]
        public bool? IsValidForAdvancedFind { get; set; }

        [DataMember]
        public string SchemaName { get; set; }
    }

    [DataContract(Name = "OneToManyRelationshipMetadata", Namespace = Namespaces.Metadata)]
    public class OneToManyRelationshipMetadata : RelationshipMetadataBase
    {
        [DataMember]
        public string ReferencedAttribute { get; set; }

        [DataMember]
        public string ReferencedEntity { get; set; }

        [DataMember]
        public string ReferencingEntity { get; set; }
    }

    [DataContract(Name = "ManyToManyRelationshipMetadata", Namespace = Namespaces.Metadata)]
    public class ManyToManyRelationshipMetadata : RelationshipMetadataBase
    {
        [DataMember]
        public string Entity1LogicalName { get; set; }

        [DataMember]
        public string Entity2LogicalName { get; set; }
    }
}
