/*
 * Holds the view-model data behind the diagram. It has entities with attribute and relationship
 * collections, attributes that turn SDK metadata into display strings and visibility flags,
 * relationships that point back to an entity, and a serializable layout of nodes and connections.
 * EntityClass creates its five collections in both constructors and then hooks a change handler
 * onto the attribute collection. AttributeClass works out every display value from its Metadata
 * each time the value is read. Its IsSelected setter raises one of three events, so a listener can
 * keep a "(Select All)" row in step with the other rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using MEFedMVVM.Common;
using GalaSoft.MvvmLight.Messaging;
using ERDDiagram.CrmSdk;
using ERDDiagram.helpers;
using System.Windows.Browser;

namespace ERDDiagram.ViewModel
{
    public class EntityTypeClass
    {
         public string TypeName { get; set; }
    }
    public class EntityClass : NotifyPropertyChangedBase
    {
        public EntityClass()
        {
            Attributes = new ObservableCollection<AttributeClass>();
            RemovedAttributes = new ObservableCollection<AttributeClass>();
            Relationships_OneToMany = new ObservableCollection<RelationshipClass>();
            Relationships_ManyToOne = new ObservableCollection<RelationshipClass>();
            Relationships_ManyToMany = new ObservableCollection<RelationshipClass>();
            InitialiseEvents(); 
        }
        /// <summary>
        /// When null is passed for IsCustomEntity, the property keeps its default of false;
        /// IsManagedEntity is not set by either constructor.
        /// </summary>
        public EntityClass(string SchemaNameSet, string LogicalName, bool? IsCustomEntity, Guid entityid)
        {
            EntityId = entityid;
            this.SchemaNameSet = SchemaNameSet;
            this.LogicalName = LogicalName;

            if (IsCustomEntity != null)
                this.IsCustomEntity = (bool)IsCustomEntity;

            Attributes = new ObservableCollection<AttributeClass>();
            RemovedAttributes = new ObservableCollection<AttributeClass>();
            Relationships_OneToMany = new ObservableCollection<RelationshipClass>();
            Relationships_ManyToOne = new ObservableCollection<RelationshipClass>();
            Relationships_ManyToMany = new ObservableCollection<RelationshipClass>();
            InitialiseEvents(); 
        }

        private ObservableCollection<AttributeClass> _attributes;
        private ObservableCollection<AttributeClass> _removedattributes;
        private ObservableCollection<RelationshipClass> _relationships_OneToMany;
        private ObservableCollection<RelationshipClass> _relationships_ManyToOne;
        private ObservableCollection<RelationshipClass> _relationships_ManyToMany;

        public string SchemaNameSet { get; set; }
        public string LogicalName { get; set; }
        public Guid EntityId { get; set; }
        public bool IsCustomEntity { get; set; }
        public bool IsManagedEntity { get; set; }

        /// <summary>
        /// The handler is attached to the backing field, so both constructors must assign
        /// Attributes before calling this method. If Attributes is replaced later, the handler
        /// stays on the old collection and the new one has none.
        /// </summary>
        private void InitialiseEvents()
        {
            _attributes.CollectionChanged += delegate(object o, NotifyCollectionChangedEventArgs a)
            {
                switch (a.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        AttributeClass newAttribute = (AttributeClass)a.NewItems[0];
                        break;
                    default:
                        break;
                }
            };

        }

        /// <summary>
        /// Like the other collection properties, the setter raises PropertyChanged only when a
        /// different collection instance is assigned. Adding or removing items is reported by the
        /// collection's own CollectionChanged event instead.
        /// </summary>
        public ObservableCollection<AttributeClass> Attributes 
        {
            get { return _attributes; }
            set
            {
                if (_attributes != value)
                {
                    _attributes = value;
                    OnPropertyChanged(() => Attributes);
                }
            }
        }
        public ObservableCollection<AttributeClass> RemovedAttributes
        {
            get { return _removedattributes; }
            set
            {
                if (_removedattributes != value)
                {
                    _removedattributes = value;
                    OnPropertyChanged(() => RemovedAttributes);
                }
            }
        }
        public ObservableCollection<RelationshipClass> Relationships_OneToMany
        {
            get { return _relationships_OneToMany; }
            set
            {
                if (_relationships_OneToMany != value)
                {
                    _relationships_OneToMany = value;
                    OnPropertyChanged(() => Relationships_OneToMany);
                }
            }
        }
        public ObservableCollection<RelationshipClass> Relationships_ManyToOne
        {
            get { return _relationships_ManyToOne; }
            set
            {
                if (_relationships_ManyToOne != value)
                {
                    _relationships_ManyToOne = value;
                    OnPropertyChanged(() => Relationships_ManyToOne);
                }
            }
        }
        public ObservableCollection<RelationshipClass> Relationships_ManyToMany
        {
            get { return _relationships_ManyToMany; }
            set
            {
                if (_relationships_ManyToMany != value)
                {
                    _relationships_ManyToMany = value;
                    OnPropertyChanged(() => Relationships_ManyToMany);
                }
            }
        }
    }

    public class AttributeClass : NotifyPropertyChangedBase
    {
        public AttributeClass(AttributeMetadata Attribute, Guid entityId)
        {
            Metadata = Attribute;
            EntityId = entityId;
        }

        /// <summary>
        /// Returns Visible only when Metadata is a LookupAttributeMetadata instance; any other
        /// metadata type gives Collapsed.
        /// </summary>
        public Visibility LookupAttrVisible
        {
            get
            {
                if ((this.Metadata as LookupAttributeMetadata) != null)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public Visibility PrimaryKey
        {
            get
            {
                // IsPrimaryId is nullable, and both null and false give Collapsed.
                if (Metadata.IsPrimaryId != null && (bool)Metadata.IsPrimaryId)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public Guid EntityId {get; set;}
        public AttributeMetadata Metadata { get; set; }

        public string SchemaName
        {
            get
            {
                return Metadata.SchemaName;
            }
        }

        public string TargetRecordType { get; set; }

        public string DisplayName
        {
            get
            {
                // Takes the first entry in LocalizedLabels rather than one chosen by language, and
                // an empty list gives an empty string.
                if ( Metadata.DisplayName.LocalizedLabels.Count>0) return Metadata.DisplayName.LocalizedLabels[0].Label;
                else return "";
            }
        }

        public AttributeTypeCode? AttributeType
        { 
            get
            {
                return Metadata.AttributeType;
            }
        }

        public string EntityLogicalName
        {
            get
            {
                return Metadata.EntityLogicalName;
            }
        }
        /// <summary>
        /// These events are raised only from the IsSelected setter. UpdateSelected changes the same
        /// flag without raising any of them.
        /// </summary>
        public event EventHandler IsAnyUnSelectedEvent;
        public event EventHandler IsSelectAllEvent;
        public event EventHandler IsUnSelectAllEvent;

        public string Type
        {
            get
            {
                // Returns the name of the enum member, so AttributeTypeCode.String gives "String".
                return this.AttributeType.Value.ToString();
            }
        }

        public string Size
        {
            get
            {
                string size = "";
                // Only String attributes report a size. Metadata is cast to
                // StringAttributeMetadata and its MaxLength is printed, so a maximum length of 100
                // gives "100". Every other type gives an empty string.
                if (AttributeType.Value == AttributeTypeCode.String)
                    size = ((StringAttributeMetadata)Metadata).MaxLength.Value.ToString();

                return size;
            }
        }

        public string UserLocalizedLabel
        {
            get
            {
                string udl = "";
                // Falls back to SchemaName when there is no DisplayName or no user-localized
                // label, so a readable label is used whenever one exists.
                if (Metadata.DisplayName!=null)
                {
                    udl =(this.Metadata.DisplayName.UserLocalizedLabel != null) ? this.Metadata.DisplayName.UserLocalizedLabel.Label:this.Metadata.SchemaName;
                }
                else
                {
                    udl = Metadata.SchemaName;
                }
                return udl;
            }
        }
        private bool _isSelected;
        /// <summary>
        /// Writes the same field as IsSelected and notifies under the IsSelected name, but raises
        /// none of the three selection events. This lets code set the flag without starting the
        /// select-all handling.
        /// </summary>
        public bool UpdateSelected
        {
            get
            { 
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                OnPropertyChanged(() => IsSelected);
            }
        }
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                OnPropertyChanged(() => IsSelected);

                // Unselecting the row whose SchemaName is "(Select All)" raises
                // IsUnSelectAllEvent, and unselecting any other row raises IsAnyUnSelectedEvent.
                // Selecting the "(Select All)" row raises IsSelectAllEvent, while selecting an
                // ordinary row raises nothing.
                if (!_isSelected)
                {
                    if (SchemaName == "(Select All)")
                    {
                        IsUnSelectAllEvent(this, null);
                    }
                    else
                    {
                        IsAnyUnSelectedEvent(this, null);
                    }
                 }
                else
                {
                    if (SchemaName == "(Select All)")
                    {
                        IsSelectAllEvent(this, null);
                    }
                }
            }
        }

    }

    public class RelationshipClass : NotifyPropertyChangedBase
    {

        /// <summary>
        /// Backing field for Entity; the constructor leaves it null until the Entity property is
        /// assigned.
        /// </summary>
        private EntityClass _entity;

        public RelationshipClass(string SchemaName, string EntityLogicalName, Guid EntityRelationshipId, string primaryEntity)
        {
            this.SchemaName = SchemaName;
            this.EntityLogicalName = EntityLogicalName;
            this.EntityRelationshipId = EntityRelationshipId;
            PrimaryEntity = primaryEntity;
        }
        public Guid EntityRelationshipId { get; set; }
        public string SchemaName { get; set; }
        public string PrimaryEntity { get; set; }
        public string EntityLogicalName { get; set; }
        public EntityClass Entity
        {
            get
            {
                return _entity;
            }
            set
            {
                // Unlike the collection setters, this setter notifies on every assignment, even
                // when the same entity is assigned again.
                _entity = value;
                OnPropertyChanged(() => Entity);
            }
        }
    }

    /// <summary>
    /// Holds the canvas size together with the node and connection lists as public fields rather
    /// than properties.
    /// </summary>
    [Serializable]
    public class ERDDiagramFile
    {
        public double Width;
        public double Height;
        public ObservableCollection<SimpleNodes> Nodes; 
        public ObservableCollection<SimpleConnection> Connections;
    }
    [Serializable]
    public class SimpleNodes
    {
        public string EntityName { get; set; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public List<string> RemovedAttributes {get;set;}
    }
    [Serializable]
    public class SimpleConnection
    {
        /// <summary>
        /// Refers to its two ends by integer indexes plus a GUID instead of by object references,
        /// so an instance holds only plain values.
        /// </summary>
        public int IndexSource { get; set; }
        public int indexSink { get; set; }
        public Guid MetadataId { get; set; }
    }

}
