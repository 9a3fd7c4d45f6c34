/*
 * Reads and changes metadata and records through the organization service for an
 * entity-relationship diagram designer. It lists entities (all of them, or those in one solution)
 * and solutions, loads one entity with its attributes and relationships, reads and saves the text
 * of a diagram record, and deletes entities or attributes. Each public method stores its callback
 * in a field, builds a request on a new connection, starts an asynchronous call and returns at
 * once, often with a collection or placeholder that the completion handler fills in later. The
 * stored fields are shared per kind of request, so a second call started before the first
 * completes replaces the callback and target object the first call's handler will use.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ServiceModel;
using System.Collections.ObjectModel;
using System.Linq;
using ERDDiagram.ViewModel;
using ERDDiagram.helpers;
using ERDDiagram.CrmSdk;


namespace ERDDiagram.Model
{
    /// <summary>
    /// Works through asynchronous calls only, and keeps its results and callbacks in instance
    /// fields between a request and its completion handler.
    /// </summary>
    public class DataService : IDataService
    {
        /// <summary>
        /// Returned by GetEntities and GetEntitiesBySolution and filled by their handlers; both
        /// methods replace it with a new instance, so a caller holding an earlier collection
        /// receives no later results.
        /// </summary>
        private ObservableCollection<EntityClass> _entities;
        /// <summary>
        /// Created by GetSolutions and filled by RetrieveSolutions_Completed; null until
        /// GetSolutions is first called.
        /// </summary>
        private ObservableCollection<SolutionClass> _solutions;
        /// <summary>
        /// The entity that GetEntity and GetEntityById build; the entity-list, update and delete
        /// handlers also pass it to their callbacks, whatever it holds at that moment.
        /// </summary>
        private EntityClass _entity;
        /// <summary>
        /// Last text read by client_RetrieveCompleted; reset to empty at each completion, so
        /// nothing from an earlier read carries over.
        /// </summary>
        private string _diagramdata = "";
        /// <summary>
        /// Callback fields: one each for the entity list, the entity list by solution, solutions
        /// and diagram text; _callback is shared by GetEntity, GetEntityById, SaveDiagramData,
        /// DeleteEntity and DeleteField.
        /// </summary>
        private Action<EntityClass, Exception> _callbackEntities = null;
        private Action<EntityClass, Exception> _callbackEntitiesBySolution = null;
        private Action<EntityClass, Exception> _callback;
        private Action<SolutionClass, Exception> _callbacksolution = null;
        private Action<DataItem, Exception> _callbackDiagramData; 

        /// <summary>
        /// Runs synchronously and calls the callback at once with a fixed title item and no error.
        /// </summary>
        public void GetData(Action<DataItem, Exception> callback)
        {
            DataItem item = new DataItem("CRM 2011 ERD Designer");
            callback(item, null);
        }

        /// <summary>
        /// A failed request has no Result; its error goes to the callback. Returns whether the
        /// request failed.
        /// </summary>
        private static bool PassError<T>(Exception error, Action<T, Exception> callback, T item)
        {
            // The error is passed only when a callback exists, but the return value depends on the
            // error alone, so a failed request still stops its handler when no callback was given.
            if ((error != null) && (callback != null))
            {
                callback(item, error);
            }
            return error != null;
        }

        /// <summary>
        /// _entity starts as an empty placeholder with Guid.Empty, so handlers that pass _entity
        /// before any entity has been loaded hand over an object rather than null.
        /// </summary>
        public DataService()
        {
            _entities = new ObservableCollection<EntityClass>();
            _entity = new EntityClass("", "", false, Guid.Empty);
        }

        /// <summary>
        /// Returns an empty collection at once; ExecuteRetrieveEntities_ExecuteCompleted fills it
        /// later and then calls the callback, so observers of the collection see entries appear.
        /// </summary>
        public ObservableCollection<EntityClass> GetEntities(Action<EntityClass, Exception> callback)
        {
            try
            {
                // A new collection is made before the request starts because the handler adds to
                // whatever _entities refers to when it runs.
                _entities = new ObservableCollection<EntityClass>();
                Uri ServerUrl = new Uri(ClientScript.GetServerUrl());
                _callbackEntities = callback;
                ExecuteRetrieveEntities(ServerUrl);
                return _entities;
            }
            catch (FaultException<OrganizationServiceFault> ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// The entity is identified by SchemaName when that is non-empty, otherwise by LogicalName;
        /// ExecuteRetrieveEntity makes the same choice for the request parameter, and the
        /// placeholder returned here is filled in place when the response arrives.
        /// </summary>
        public EntityClass GetEntity(string LogicalName, bool IncludeRelationships, string SchemaName, Action<EntityClass, Exception> callback)
        {
            try
            {
                // Example: SchemaName "Account" with LogicalName "account" builds the placeholder
                // ("Account", "") and sends only SchemaName; with SchemaName empty it builds ("",
                // "account") and sends LogicalName.
                if (!String.IsNullOrEmpty(SchemaName))
                {
                    _entity = new EntityClass(SchemaName, "", false, Guid.Empty);
                }
                else
                {
                    _entity = new EntityClass("", LogicalName, false, Guid.Empty);
                }
                Uri ServerUrl = new Uri(ClientScript.GetServerUrl());
                _callback = callback;
                ExecuteRetrieveEntity(LogicalName, IncludeRelationships, ServerUrl, SchemaName);
                return _entity;
            }
            catch (FaultException<OrganizationServiceFault> ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Sends RetrieveAllEntities with EntityFilters.Entity, so the response carries
        /// entity-level metadata only, without attributes or relationships.
        /// </summary>
        private void ExecuteRetrieveEntities(Uri ServerUrl)
        {
            try
            {
                // Each request opens its own connection through WCFHelper, and the handler is
                // attached to that client alone.
                OrganizationServiceClient service = (OrganizationServiceClient)WCFHelper.GetConnection(ServerUrl);

                OrganizationRequest request = new OrganizationRequest();
                request.RequestName = "RetrieveAllEntities";
                request.Parameters = new ParameterCollection();
                request.Parameters.Add(new KeyValuePair<string, Object>("EntityFilters", EntityFilters.Entity));
                request.Parameters.Add(new KeyValuePair<string, Object>("RetrieveAsIfPublished", false));

                // The handler is subscribed before ExecuteAsync starts the call so that the
                // completion is delivered to it.
                service.ExecuteCompleted += new EventHandler<CrmSdk.ExecuteCompletedEventArgs>(ExecuteRetrieveEntities_ExecuteCompleted);
                service.ExecuteAsync(request);
            }
            catch (FaultException<OrganizationServiceFault> ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// On success the first result value holds the entity metadata; the callback then receives
        /// _entity, while the list itself is reached through the collection GetEntities returned.
        /// </summary>
        void ExecuteRetrieveEntities_ExecuteCompleted(object sender, CrmSdk.ExecuteCompletedEventArgs response)
        {
            try
            {
                if (PassError(response.Error, _callbackEntities, _entity))
                {
                    return;
                }
                ObservableCollection<EntityMetadata> entities = (ObservableCollection<EntityMetadata>)response.Result.Results[0].Value;
                // The "(New...)" row is added before the sorted entries, so it stays first; it has
                // logical name "new", the custom flag set and Guid.Empty as its id.
                _entities.Add(new EntityClass("(New...)", "new", true, Guid.Empty));
                // Entities without a localized display label are left out; the first label is used
                // both for sorting and as the SchemaName. Example: labels "Contact", "Account" and
                // one entity with no labels give (New...), Account, Contact.
                var labelledEntities = from a in entities where a.DisplayName.LocalizedLabels.Count > 0 orderby a.DisplayName.LocalizedLabels[0].Label select new { SchemaName = a.DisplayName.LocalizedLabels[0].Label, LogicalName = a.LogicalName, IsCustomEntity = a.IsCustomEntity,EntityId = a.MetadataId,IsManaged = a.IsManaged };
                foreach (var a in labelledEntities)
                {
                    // MetadataId is read through Value, so an entity without one throws here.
                    var net = new EntityClass(a.SchemaName, a.LogicalName, a.IsCustomEntity, a.EntityId.Value);
                    // A null IsManaged leaves the flag at whatever EntityClass sets by default.
                    if ((a.IsManaged != null))
                    {
                        net.IsManagedEntity = a.IsManaged.Value;
                    }
                    _entities.Add(net);
                }
                if (_callbackEntities != null)
                {
                    _callbackEntities(_entity, null);
                }
            }
            catch (FaultException<OrganizationServiceFault> ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Builds RetrieveEntity by name; relationships are asked for only when
        /// IncludeRelationships is true, and MetadataId is sent as Guid.Empty alongside the name.
        /// </summary>
        private void ExecuteRetrieveEntity(string EntityLogicalName, bool IncludeRelationships, Uri ServerUrl, string SchemaName)
        {
            try
            {
                OrganizationServiceClient service = (OrganizationServiceClient)WCFHelper.GetConnection(ServerUrl);

                OrganizationRequest request = new OrganizationRequest();
                request.RequestName = "RetrieveEntity";
                request.Parameters = new ParameterCollection();
                if (!String.IsNullOrEmpty(SchemaName))
                {
                    request.Parameters.Add(new KeyValuePair<string, Object>("SchemaName", SchemaName));
                }
                else
                {
                    request.Parameters.Add(new KeyValuePair<string, Object>("LogicalName", EntityLogicalName));
                }
                // The filters are flags, so OR-ing them asks for attributes and relationships in
                // one response.
                if (IncludeRelationships)
                    request.Parameters.Add(new KeyValuePair<string, Object>("EntityFilters", EntityFilters.Attributes | EntityFilters.Relationships));
                else
                    request.Parameters.Add(new KeyValuePair<string, Object>("EntityFilters", EntityFilters.Attributes));
                request.Parameters.Add(new KeyValuePair<string, Object>("MetadataId", Guid.Empty));
                request.Parameters.Add(new KeyValuePair<string, Object>("RetrieveAsIfPublished", false));

                service.ExecuteCompleted += new EventHandler<CrmSdk.ExecuteCompletedEventArgs>(ExecuteRetrieveEntity_ExecuteCompleted);
                service.ExecuteAsync(request);
            }
            catch (FaultException<OrganizationServiceFault> ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Shared by GetEntity and GetEntityById; ResultEntity is the same object as _entity, so
        /// the placeholder those methods returned is filled in place and the caller's reference
        /// sees the data.
        /// </summary>
        void ExecuteRetrieveEntity_ExecuteCompleted(object sender, CrmSdk.ExecuteCompletedEventArgs response)
        {
            try
            {
                EntityClass ResultEntity = _entity;
                // When the request fails, the callback below still runs and receives the entity as
                // it was before the call, with the response's error.
                if (response.Error == null)
                {
                    EntityMetadata entity = (EntityMetadata)response.Result.Results[0].Value;
                    ResultEntity.LogicalName = entity.LogicalName;
                    // The display name's first localized label becomes the name; a display name
                    // with no labels throws here, and the Value reads below throw when those
                    // fields are null.
                    ResultEntity.SchemaNameSet = entity.DisplayName.LocalizedLabels[0].Label;
                    ResultEntity.IsManagedEntity = entity.IsManaged.Value;
                    ResultEntity.IsCustomEntity = entity.IsCustomEntity.Value;
                    ResultEntity.EntityId = entity.MetadataId.Value;
                    // Only attributes whose AttributeOf is null are kept, sorted by schema name;
                    // the query runs when the loop enumerates it.
                    var topLevelAttributes = from a in entity.Attributes where a.AttributeOf == null orderby a.SchemaName select a;
                    if (entity.Attributes != null)
                    {
                        foreach (var a in topLevelAttributes)
                        {
                            // Each attribute is wrapped with the owning entity's MetadataId.
                            AttributeClass NetAttribute = (new AttributeClass(a,entity.MetadataId.Value));
                            // For lookups only the first target is recorded; example: targets
                            // ["account", "contact"] give TargetRecordType "account", and an empty
                            // target list leaves it unset.
                            if (NetAttribute.AttributeType.Value == AttributeTypeCode.Lookup)
                            {
                                LookupAttributeMetadata lookupAttribute = (LookupAttributeMetadata)(NetAttribute.Metadata);
                                if (lookupAttribute.Targets.Count > 0)
                                {
                                    NetAttribute.TargetRecordType = lookupAttribute.Targets[0];
                                }
                            }
                            ResultEntity.Attributes.Add(NetAttribute);
                        }
                    }

                    // Built only when OneToManyRelationships is not null (they are left out when
                    // relationships are not asked for). Only relationships valid for Advanced
                    // Find are kept, sorted by schema name. A null IsValidForAdvancedFind or
                    // MetadataId throws.
                    if (entity.OneToManyRelationships != null)
                    {
                        // For one-to-many, the related entity is the referencing entity and
                        // PrimaryEntity takes the referenced attribute's name.
                        var oneToMany = from a in entity.OneToManyRelationships where a.IsValidForAdvancedFind.Value.Equals(true) orderby a.SchemaName select new { SchemaName = a.SchemaName, EntityLogicalName = a.ReferencingEntity, EntityRelationshipId = a.MetadataId.Value, PrimaryEntity = a.ReferencedAttribute };
                        foreach (var a in oneToMany)
                        {
                            ResultEntity.Relationships_OneToMany.Add(new RelationshipClass(a.SchemaName, a.EntityLogicalName, a.EntityRelationshipId, a.PrimaryEntity));

                        }
                    }

                    if (entity.ManyToOneRelationships != null)
                    {
                        // For many-to-one, the related entity is the referenced entity, with the
                        // referenced attribute again as PrimaryEntity.
                        var manyToOne = from a in entity.ManyToOneRelationships where a.IsValidForAdvancedFind.Value.Equals(true) orderby a.SchemaName select new { SchemaName = a.SchemaName, EntityLogicalName = a.ReferencedEntity, EntityRelationshipId = a.MetadataId.Value, PrimaryEntity = a.ReferencedAttribute };
                        foreach (var a in manyToOne)
                        {
                            ResultEntity.Relationships_ManyToOne.Add(new RelationshipClass(a.SchemaName, a.EntityLogicalName, a.EntityRelationshipId, a.PrimaryEntity));

                        }
                    }

                    if (entity.ManyToManyRelationships != null)
                    {
                        // For many-to-many, Entity2LogicalName is used as the related entity and
                        // Entity1LogicalName as PrimaryEntity, whichever side the loaded entity is
                        // on.
                        var manyToMany = from a in entity.ManyToManyRelationships where a.IsValidForAdvancedFind.Value.Equals(true) orderby a.SchemaName select new { SchemaName = a.SchemaName, EntityLogicalName = a.Entity2LogicalName, EntityRelationshipId = a.MetadataId.Value, PrimaryEntity = a.Entity1LogicalName };
                        foreach (var a in manyToMany)
                        {
                            ResultEntity.Relationships_ManyToMany.Add(new RelationshipClass(a.SchemaName, a.EntityLogicalName, a.EntityRelationshipId, a.PrimaryEntity));

                        }
                    }

                }
                _entity = ResultEntity;

                // On success the error is null; on failure the callback still gets _entity as it
                // stood before the call.
                if (_callback != null)
                {
                    _callback(_entity, response.Error);
                }
            }
            catch (FaultException<OrganizationServiceFault> ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Returns an empty string at once; the diagram text arrives only through the callback.
        /// Only the ixbetia_data column of record DiagramID is read, and an invalid Guid string
        /// throws before any request is made.
        /// </summary>
        public string GetDiagramData(string DiagramID, Action<DataItem, Exception> callback)
        {
            Uri ServerUrl = new Uri(ClientScript.GetServerUrl());

            OrganizationServiceClient client = (OrganizationServiceClient)WCFHelper.GetConnection(ServerUrl);

            ColumnSet cols = new ColumnSet();
            cols.Columns = new ObservableCollection<string>();
            cols.Columns.Add("ixbetia_data");

            _callbackDiagramData = callback;
            client.RetrieveCompleted += new EventHandler<CrmSdk.RetrieveCompletedEventArgs>(client_RetrieveCompleted);

            client.RetrieveAsync("ixbetia_erddiagram", new Guid(DiagramID), cols);

            return "";
        }
        /// <summary>
        /// Does nothing when no callback was stored; otherwise the callback always receives null as
        /// its error, with the text or an empty string.
        /// </summary>
        private void client_RetrieveCompleted(object sender, CrmSdk.RetrieveCompletedEventArgs e)
        {
            if (_callbackDiagramData != null)
            {

                _diagramdata = "";
                // The text comes from the ixbetia_data attribute; when the result has none, the
                // callback receives an empty string.
                var data = e.Result == null ? null : e.Result.Attributes.FirstOrDefault(a => a.Key == "ixbetia_data");
                if ((data != null) && (data.Value != null))
                {
                    _diagramdata = data.Value.ToString();
                }
                // Example: a stored value "abc" gives DataItem("abc"); a record without the
                // attribute gives DataItem("").
                DataItem item = new DataItem(_diagramdata);
                _callbackDiagramData(item, null);
            }
        }
        /// <summary>
        /// Only ixbetia_data is sent, so other columns of the record are not written. DiagramID
        /// must be a valid Guid string, or the constructor throws before any request is made.
        /// </summary>
        public void SaveDiagramData(string DiagramID, string Data, Action<EntityClass, Exception> callback)
        {
            Uri ServerUrl = new Uri(ClientScript.GetServerUrl());

            OrganizationServiceClient client = (OrganizationServiceClient)WCFHelper.GetConnection(ServerUrl);

            Entity diagram = new Entity();
            // The callback goes into the shared _callback field, which client_UpdateCompleted
            // reads when the update finishes.
            _callback = callback;
            diagram.Id = new Guid(DiagramID);
            diagram.LogicalName = "ixbetia_erddiagram";
            diagram.Attributes = new AttributeCollection();

            diagram.Attributes.Add(new KeyValuePair<string, Object>("ixbetia_data", Data));
            client.UpdateCompleted += new EventHandler<System.ComponentModel.AsyncCompletedEventArgs>(client_UpdateCompleted);
            client.UpdateAsync(diagram);
        }
        /// <summary>
        /// The callback runs whether or not the update succeeded, and it receives the current
        /// _entity and the response's error.
        /// </summary>
        private void client_UpdateCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs response)
        {
            if (_callback != null)
            {
                _callback(_entity, response.Error);
            }
        }

        /// <summary>
        /// EntityID is sent as the request's LogicalName parameter, so the entity is chosen by
        /// logical name rather than by Guid.
        /// </summary>
        public void DeleteEntity(string EntityID, Action<EntityClass, Exception> callback)
        {
            Uri ServerUrl = new Uri(ClientScript.GetServerUrl());

            OrganizationServiceClient client = (OrganizationServiceClient)WCFHelper.GetConnection(ServerUrl);

            _callback = callback;


            OrganizationRequest request = new OrganizationRequest();
            request.RequestName = "DeleteEntity";
            request.Parameters = new ParameterCollection();
            request.Parameters.Add(new KeyValuePair<string, Object>("LogicalName", EntityID));

            // Shares its completion handler with DeleteField; the handler passes the response's error
            // on.
            client.ExecuteCompleted += new EventHandler<CrmSdk.ExecuteCompletedEventArgs>(client_ExecuteCompleted);
            client.ExecuteAsync(request);
        }
        /// <summary>
        /// Does not check the response further; success and failure both reach the callback, which
        /// receives the current _entity.
        /// </summary>
        void client_ExecuteCompleted(object sender, CrmSdk.ExecuteCompletedEventArgs response)
        {
            if (_callback != null)
            {
                _callback(_entity, response.Error);
            }
        }
        /// <summary>
        /// Sends DeleteAttribute with the entity's logical name and the attribute's logical name;
        /// completion goes through client_ExecuteCompleted.
        /// </summary>
        public void DeleteField(string entityName, string attribute, Action<EntityClass, Exception> callback)
        {
            Uri ServerUrl = new Uri(ClientScript.GetServerUrl());

            OrganizationServiceClient client = (OrganizationServiceClient)WCFHelper.GetConnection(ServerUrl);

            _callback = callback;

            OrganizationRequest request = new OrganizationRequest();
            request.RequestName = "DeleteAttribute";
            request.Parameters = new ParameterCollection();
            request.Parameters.Add(new KeyValuePair<string, Object>("EntityLogicalName", entityName));
            request.Parameters.Add(new KeyValuePair<string, Object>("LogicalName", attribute));

            client.ExecuteCompleted += new EventHandler<CrmSdk.ExecuteCompletedEventArgs>(client_ExecuteCompleted);
            client.ExecuteAsync(request);
        }


        /// <summary>
        /// Returns an empty collection at once; RetrieveSolutions_Completed fills it and calls the
        /// callback with (null, null) on success.
        /// </summary>
        public ObservableCollection<SolutionClass> GetSolutions(Action<SolutionClass, Exception> callback)
        {
            try
            {
                _solutions = new ObservableCollection<SolutionClass>();
                Uri ServerUrl = new Uri(ClientScript.GetServerUrl());
                _callbacksolution = callback;
                ExecuteRetrieveSolutions(ServerUrl);
                return _solutions;
            }
            catch (FaultException<OrganizationServiceFault> ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// The query has no criteria, so every solution record is requested, with only its id and
        /// friendly name.
        /// </summary>
        private void ExecuteRetrieveSolutions(Uri ServerUrl)
        {
            try
            {
                OrganizationServiceClient service = (OrganizationServiceClient)WCFHelper.GetConnection(ServerUrl);
                

                var request= new QueryExpression
                {
                    EntityName = "solution",
                    ColumnSet = new ColumnSet() {Columns = new ObservableCollection<string>() { "solutionid", "friendlyname" }}
                };

                service.RetrieveMultipleCompleted += new EventHandler<CrmSdk.RetrieveMultipleCompletedEventArgs>(RetrieveSolutions_Completed);
                service.RetrieveMultipleAsync(request);
            }
            catch (FaultException<OrganizationServiceFault> ex)
            {
                throw ex;
            }
        }

        void RetrieveSolutions_Completed(object sender, CrmSdk.RetrieveMultipleCompletedEventArgs response)
        {
            try
            {
                // On failure the callback receives a null item with the error, and nothing is
                // added to the collection.
                if (PassError(response.Error, _callbacksolution, null))
                {
                    return;
                }
                // A "(New...)" entry with Guid.Empty is placed first, before any retrieved
                // solution.
                _solutions.Add(new SolutionClass(Guid.Empty, "(New...)"));
                foreach (var sol in response.Result.Entities)
                {
                    // Records whose first attribute matches one of the four listed ids are left
                    // out. The id is read at index 0 and the name at index 1, so the code expects
                    // the attributes in that order, and a record lacking either throws.
                    if (sol.Attributes[0].Value.ToString() != "fd140aad-4df4-11dd-bd17-0019b9312238" &&
                        sol.Attributes[0].Value.ToString() != "fd140aaf-4df4-11dd-bd17-0019b9312238" &&
                        sol.Attributes[0].Value.ToString() != "fd140aae-4df4-11dd-bd17-0019b9312238" &&
                        sol.Attributes[0].Value.ToString() != "25a01723-9f63-4449-a3e0-046cc23a2902")
                    {
                        _solutions.Add(new SolutionClass(new Guid(sol.Attributes[0].Value.ToString()), sol.Attributes[1].Value.ToString()));
                    }
                }
                if (_callbacksolution != null)
                {
                    _callbacksolution(null, null);
                }
            }
            catch (FaultException<OrganizationServiceFault> ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Uses the same _entities field as GetEntities, so whichever of the two was called last
        /// receives the results.
        /// </summary>
        public ObservableCollection<EntityClass> GetEntitiesBySolution(Guid solutionID,Action<EntityClass, Exception> callback)
        {
            try
            {
                _entities = new ObservableCollection<EntityClass>();
                Uri ServerUrl = new Uri(ClientScript.GetServerUrl());
                _callbackEntitiesBySolution = callback;
                ExecuteRetrieveEntitiesBySolution(solutionID, ServerUrl);
                return _entities;
            }
            catch (FaultException<OrganizationServiceFault> ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Requests solution component rows whose solutionid equals the given id and whose
        /// componenttype equals 1; the conditions are ANDed.
        /// </summary>
        private void ExecuteRetrieveEntitiesBySolution(Guid solutionID, Uri ServerUrl)
        {
            try
            {
                OrganizationServiceClient service = (OrganizationServiceClient)WCFHelper.GetConnection(ServerUrl);


                var request = new QueryExpression
                {
                    EntityName = "solutioncomponent",
                    ColumnSet = new ColumnSet() { Columns = new ObservableCollection<string>() { "solutioncomponentid", "objectid" } },
                    Criteria = new FilterExpression()
                    {
                        FilterOperator = LogicalOperator.And,
                        Conditions = new ObservableCollection<ConditionExpression>()
                    {
                        new ConditionExpression()
                        {
                            AttributeName = "solutionid",
                            Operator = ConditionOperator.Equal,
                            Values = new ObservableCollection<Object>() { solutionID }
                        },
                        new ConditionExpression()
                        {
                            AttributeName = "componenttype",
                            Operator = ConditionOperator.Equal,
                            Values = new ObservableCollection<Object>() { 1 }
                        }
                    }
                    }
                };

                service.RetrieveMultipleCompleted += new EventHandler<CrmSdk.RetrieveMultipleCompletedEventArgs>(RetrieveEntitiesBySolution_Completed);
                service.RetrieveMultipleAsync(request);
            }
            catch (FaultException<OrganizationServiceFault> ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Each returned row becomes an EntityClass with only EntityId set, taken from the second
        /// attribute and cast to Guid; names stay at their defaults, and unlike GetEntities no
        /// "(New...)" row is added.
        /// </summary>
        void RetrieveEntitiesBySolution_Completed(object sender, CrmSdk.RetrieveMultipleCompletedEventArgs response)
        {
            try
            {
                if (PassError(response.Error, _callbackEntitiesBySolution, null))
                {
                    return;
                }
                foreach (var sol in response.Result.Entities)
                {
                    var ne = new EntityClass();
                    ne.EntityId =(Guid) sol.Attributes[1].Value;
                    _entities.Add(ne);
                }
                if (_callbackEntitiesBySolution != null)
                {
                    // Success is reported with a null item and null error; the entries are read
                    // from the returned collection.
                    _callbackEntitiesBySolution(null, null);
                }
            }
            catch (FaultException<OrganizationServiceFault> ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Starts from a new placeholder, as GetEntity does, so the response is not added to the
        /// entity of an earlier call.
        /// </summary>
        public EntityClass GetEntityById(Guid entityId, Action<EntityClass, Exception> callback)
        {
            try
            {
                _entity = new EntityClass("", "", false, Guid.Empty);
                Uri ServerUrl = new Uri(ClientScript.GetServerUrl());
                _callback = callback;
                ExecuteRetrieveEntityById(entityId, ServerUrl);
                return _entity;
            }
            catch (FaultException<OrganizationServiceFault> ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends RetrieveEntity by MetadataId with no name parameter, always asking for attributes
        /// and relationships; the response goes to the same handler GetEntity uses.
        /// </summary>
        private void ExecuteRetrieveEntityById(Guid entityId, Uri ServerUrl)
        {
            try
            {
                OrganizationServiceClient service = (OrganizationServiceClient)WCFHelper.GetConnection(ServerUrl);

                OrganizationRequest request = new OrganizationRequest();
                request.RequestName = "RetrieveEntity";
                request.Parameters = new ParameterCollection();
                     request.Parameters.Add(new KeyValuePair<string, Object>("EntityFilters", EntityFilters.Attributes | EntityFilters.Relationships));
                request.Parameters.Add(new KeyValuePair<string, Object>("MetadataId", entityId));
                request.Parameters.Add(new KeyValuePair<string, Object>("RetrieveAsIfPublished", false));

                service.ExecuteCompleted += new EventHandler<CrmSdk.ExecuteCompletedEventArgs>(ExecuteRetrieveEntity_ExecuteCompleted);
                service.ExecuteAsync(request);
            }
            catch (FaultException<OrganizationServiceFault> ex)
            {
                throw ex;
            }
        }


    }
}
