// Stands in for the CRM 2011 Organization service (/XRMServices/2011/Organization.svc/web): SOAP 1.1
// over HTTP on 127.0.0.1, as a BasicHttpBinding WCF client sends it. The store is the data file's XML
// held in memory; every answer is computed from it: Execute (RetrieveAllEntities, RetrieveEntity by
// LogicalName or MetadataId with its EntityFilters, DeleteEntity, DeleteAttribute), Retrieve,
// RetrieveMultiple of a QueryExpression (conditions evaluated) and Update. A name or id that does not
// exist gets a SOAP fault with an OrganizationServiceFault detail. Requests are served one at a time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace CrmService
{
    public sealed class OrganizationService : IDisposable
    {
        public const string ServicePath = "/XRMServices/2011/Organization.svc/web";

        static readonly XNamespace S = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Svc = "http://schemas.microsoft.com/xrm/2011/Contracts/Services";
        static readonly XNamespace A = "http://schemas.microsoft.com/xrm/2011/Contracts";
        static readonly XNamespace M = "http://schemas.microsoft.com/xrm/2011/Contracts/Metadata";
        static readonly XNamespace G = "http://schemas.datacontract.org/2004/07/System.Collections.Generic";
        static readonly XNamespace I = "http://www.w3.org/2001/XMLSchema-instance";
        static readonly XNamespace X = "http://www.w3.org/2001/XMLSchema";
        static readonly XNamespace Ser = "http://schemas.microsoft.com/2003/10/Serialization/";
        static readonly XNamespace Arr = "http://schemas.microsoft.com/2003/10/Serialization/Arrays";

        readonly HttpListener _listener = new HttpListener();
        readonly XElement _store;

        /// <summary>The server address, as Xrm.Page.context.getServerUrl() gives it.</summary>
        public string Url { get; }

        public OrganizationService(int port, string dataFile)
        {
            _store = XDocument.Load(dataFile).Root;
            Url = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; } // closed
                try { Answer(context); }
                catch (Exception) { } // the client went away
            }
        }

        void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            // No credentials are checked, so any POST to this path is answered; the real service
            // authenticates each caller.
            if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath != ServicePath)
            {
                response.StatusCode = 404;
                response.Close();
                return;
            }
            XElement body;
            try
            {
                XElement operation = XDocument.Load(context.Request.InputStream).Root.Element(S + "Body").Elements().First();
                body = new XElement(Svc + (operation.Name.LocalName + "Response"), Operation(operation));
            }
            catch (Exception e)
            {
                response.StatusCode = 500;
                body = Fault(e is CrmFault ? e.Message : e.GetType().Name + ": " + e.Message);
            }
            var envelope = new XElement(S + "Envelope",
                new XAttribute(XNamespace.Xmlns + "s", S), new XAttribute(XNamespace.Xmlns + "a", A),
                new XAttribute(XNamespace.Xmlns + "b", G), new XAttribute(XNamespace.Xmlns + "c", M),
                new XAttribute(XNamespace.Xmlns + "d", X), new XAttribute(XNamespace.Xmlns + "e", Ser),
                new XAttribute(XNamespace.Xmlns + "f", Arr), new XAttribute(XNamespace.Xmlns + "i", I),
                new XElement(S + "Body", body));
            response.ContentType = "text/xml; charset=utf-8";
            using (var writer = XmlWriter.Create(response.OutputStream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                envelope.Save(writer);
            response.Close();
        }

        static XElement Fault(string message)
        {
            return new XElement(S + "Fault",
                new XElement("faultcode", "s:Client"),
                new XElement("faultstring", new XAttribute(XNamespace.Xml + "lang", "en-US"), message),
                new XElement("detail", new XElement(A + "OrganizationServiceFault", new XElement(A + "Message", message))));
        }

        object Operation(XElement operation)
        {
            switch (operation.Name.LocalName)
            {
                case "Execute":
                    return new XElement(Svc + "ExecuteResult", Execute(operation.Element(Svc + "request")));
                case "Retrieve":
                    string name = operation.Element(Svc + "entityName").Value;
                    Guid id = Guid.Parse(operation.Element(Svc + "id").Value);
                    XElement record = Records(name).FirstOrDefault(r => Guid.Parse(r.Element(name + "id").Value) == id);
                    if (record == null)
                        throw new CrmFault(name + " With Id = " + id + " Does Not Exist");
                    return new XElement(Svc + "RetrieveResult", Entity(record, name, Columns(operation.Element(Svc + "columnSet"))));
                case "RetrieveMultiple":
                    return new XElement(Svc + "RetrieveMultipleResult", RetrieveMultiple(operation.Element(Svc + "query")));
                case "Update":
                    Update(operation.Element(Svc + "entity"));
                    return null;
            }
            // Create, Delete, Associate and Disassociate, which the real service also serves, end
            // in this fault here.
            throw new CrmFault("The operation " + operation.Name.LocalName + " is not served.");
        }

        // ---- Execute ----

        object[] Execute(XElement request)
        {
            string requestName = request.Element(A + "RequestName").Value;
            var parameters = request.Element(A + "Parameters").Elements().ToDictionary(p => p.Element(G + "key").Value, p => p.Element(G + "value").Value);
            object result = null;
            switch (requestName)
            {
                case "RetrieveAllEntities":
                    string[] filters = parameters["EntityFilters"].Split(' ');
                    result = Pair("EntityMetadata", "c:ArrayOfEntityMetadata",
                        _store.Elements("entity").Select(e => new XElement(M + "EntityMetadata", EntityMetadata(e, filters))).ToList());
                    break;
                case "RetrieveEntity":
                    string metadataId;
                    XElement entity = parameters.TryGetValue("MetadataId", out metadataId) && Guid.Parse(metadataId) != Guid.Empty
                        ? EntityById(Guid.Parse(metadataId))
                        : EntityByName(parameters["LogicalName"]);
                    result = Pair("EntityMetadata", "c:EntityMetadata", EntityMetadata(entity, parameters["EntityFilters"].Split(' ')));
                    break;
                case "DeleteEntity":
                    // Any entity is removed here, system and managed ones included; the real
                    // service deletes only custom entities.
                    DeleteEntity(EntityByName(parameters["LogicalName"]));
                    break;
                case "DeleteAttribute":
                    XElement owner = EntityByName(parameters["EntityLogicalName"]);
                    XElement attribute = owner.Elements("attribute").FirstOrDefault(a => Logical(a) == parameters["LogicalName"]);
                    if (attribute == null)
                        throw new CrmFault("Could not find an attribute with the logical name '" + parameters["LogicalName"] + "' on entity '" + Logical(owner) + "'.");
                    // Any attribute is removed, system and primary-id ones included; the real
                    // service deletes only custom attributes.
                    attribute.Remove();
                    break;
                default:
                    // Only these four requests are served; every other Execute message, which the
                    // real service handles, gets this fault.
                    throw new CrmFault("The request " + requestName + " is not served.");
            }
            return new object[] { new XElement(A + "ResponseName", requestName), new XElement(A + "Results", result) };
        }

        XElement EntityByName(string logicalName)
        {
            XElement entity = _store.Elements("entity").FirstOrDefault(e => Logical(e) == logicalName);
            if (entity == null)
                throw new CrmFault("Could not find an entity with the logical name '" + logicalName + "'.");
            return entity;
        }

        XElement EntityById(Guid metadataId)
        {
            XElement entity = _store.Elements("entity").FirstOrDefault(e => (Guid)e.Attribute("id") == metadataId);
            if (entity == null)
                throw new CrmFault("Could not find an entity with the MetadataId '" + metadataId + "'.");
            return entity;
        }

        /// <summary>Removes the entity, its relationships (with the lookups they need on other
        /// entities) and its solution components.</summary>
        void DeleteEntity(XElement entity)
        {
            string name = Logical(entity);
            foreach (XElement relationship in Relationships().Where(r => new[] { "referenced", "referencing", "entity1", "entity2" }.Any(end => (string)r.Attribute(end) == name)).ToList())
            {
                string referencing = (string)relationship.Attribute("referencing");
                if (referencing != null && referencing != name)
                    EntityByName(referencing).Elements("attribute").Where(a => Logical(a) == (string)relationship.Attribute("referencingattribute")).Remove();
                relationship.Remove();
            }
            Records("solutioncomponent").Where(r => Guid.Parse(r.Element("objectid").Value) == (Guid)entity.Attribute("id")).Remove();
            entity.Remove();
        }

        // ---- Metadata, written as the data contracts go over the wire: base class members first,
        // each class's members in ordinal order ----

        IEnumerable<XElement> Relationships() { return _store.Elements("relationship"); }

        object[] EntityMetadata(XElement entity, string[] filters)
        {
            string name = Logical(entity);
            // Only the Attributes, Relationships and All filters are honored. Privileges is never
            // written, unlike in the real service.
            bool attributes = filters.Contains("Attributes") || filters.Contains("All");
            bool relationships = filters.Contains("Relationships") || filters.Contains("All");
            return new object[]
            {
                new XElement(M + "MetadataId", (Guid)entity.Attribute("id")),
                new XElement(M + "Attributes", attributes ? entity.Elements("attribute").Select(a => AttributeMetadata(a, entity)).ToList() : (object)Nil()),
                new XElement(M + "DisplayName", Label((string)entity.Attribute("label"))),
                new XElement(M + "IsCustomEntity", (string)entity.Attribute("custom")),
                new XElement(M + "IsManaged", (string)entity.Attribute("managed")),
                new XElement(M + "LogicalName", name),
                RelationshipsMetadata("ManyToManyRelationships", "ManyToManyRelationshipMetadata", relationships,
                    r => (string)r.Attribute("entity1") == name || (string)r.Attribute("entity2") == name),
                RelationshipsMetadata("ManyToOneRelationships", "OneToManyRelationshipMetadata", relationships, r => (string)r.Attribute("referencing") == name),
                RelationshipsMetadata("OneToManyRelationships", "OneToManyRelationshipMetadata", relationships, r => (string)r.Attribute("referenced") == name),
                new XElement(M + "SchemaName", (string)entity.Attribute("schema")),
            };
        }

        XElement AttributeMetadata(XElement attribute, XElement entity)
        {
            string type = (string)attribute.Attribute("type");
            string kind = type == "Customer" || type == "Owner" ? "Lookup" : type == "Uniqueidentifier" ? "UniqueIdentifier" : type;
            string attributeOf = (string)attribute.Attribute("attributeof");
            // Only these members and the type-specific ones below are written; the real service
            // sends every member of the metadata class.
            var metadata = new XElement(M + "AttributeMetadata", new XAttribute(I + "type", "c:" + kind + "AttributeMetadata"),
                new XElement(M + "MetadataId", NameGuid(Logical(entity) + "." + Logical(attribute))),
                new XElement(M + "AttributeOf", attributeOf ?? (object)Nil()),
                new XElement(M + "AttributeType", type),
                new XElement(M + "DisplayName", Label((string)attribute.Attribute("label"))),
                new XElement(M + "EntityLogicalName", Logical(entity)),
                new XElement(M + "IsCustomAttribute", (string)attribute.Attribute("custom") ?? (string)entity.Attribute("custom")),
                new XElement(M + "IsManaged", (string)entity.Attribute("managed")),
                new XElement(M + "IsPrimaryId", (string)attribute.Attribute("primaryid") ?? "false"),
                new XElement(M + "LogicalName", Logical(attribute)),
                new XElement(M + "SchemaName", (string)attribute.Attribute("schema")));
            var options = attribute.Elements("option").Select(o => new object[]
            {
                new XElement(M + "Label", Label((string)o.Attribute("label"))),
                new XElement(M + "Value", (int)o.Attribute("value")),
            }).ToList();
            switch (kind)
            {
                case "String":
                    metadata.Add(new XElement(M + "MaxLength", (int)attribute.Attribute("maxlength")));
                    break;
                case "Lookup":
                    metadata.Add(new XElement(M + "Targets", ((string)attribute.Attribute("targets")).Split(' ').Select(t => new XElement(Arr + "string", t))));
                    break;
                case "Boolean":
                    metadata.Add(new XElement(M + "OptionSet", new XElement(M + "FalseOption", options[0]), new XElement(M + "TrueOption", options[1])));
                    break;
                case "Picklist":
                case "State":
                case "Status":
                    metadata.Add(new XElement(M + "OptionSet", new XElement(M + "Options", options.Select(o => new XElement(M + "OptionMetadata", o)))));
                    break;
            }
            return metadata;
        }

        XElement RelationshipsMetadata(string member, string item, bool wanted, Func<XElement, bool> belongs)
        {
            if (!wanted)
                return new XElement(M + member, Nil());
            return new XElement(M + member, Relationships().Where(belongs).Select(r => new XElement(M + item,
                new XElement(M + "MetadataId", (Guid)r.Attribute("id")),
                new XElement(M + "IsValidForAdvancedFind", (string)r.Attribute("advancedfind") ?? "true"),
                new XElement(M + "SchemaName", (string)r.Attribute("schema")),
                r.Attribute("entity1") != null
                    ? new[] { Text("Entity1LogicalName", r, "entity1"), Text("Entity2LogicalName", r, "entity2"), Text("IntersectEntityName", r, "intersect") }
                    : new[] { Text("ReferencedAttribute", r, "referencedattribute"), Text("ReferencedEntity", r, "referenced"),
                              Text("ReferencingAttribute", r, "referencingattribute"), Text("ReferencingEntity", r, "referencing") })).ToList());
        }

        static XElement Text(string member, XElement source, string attribute)
        {
            return new XElement(M + member, (string)source.Attribute(attribute));
        }

        /// <summary>A Label's members: the one localized label (1033), or none when text is null.</summary>
        static object[] Label(string text)
        {
            if (text == null)
                return new object[] { new XElement(A + "LocalizedLabels"), new XElement(A + "UserLocalizedLabel", Nil()) };
            // Every label is given as 1033 only. The real service lists one localized label per
            // provisioned language and picks UserLocalizedLabel by the user's language.
            var label = new object[] { new XElement(A + "Label", text), new XElement(A + "LanguageCode", 1033) };
            return new object[] { new XElement(A + "LocalizedLabels", new XElement(A + "LocalizedLabel", label)), new XElement(A + "UserLocalizedLabel", label) };
        }

        static XAttribute Nil() { return new XAttribute(I + "nil", "true"); }

        static string Logical(XElement named) { return ((string)named.Attribute("schema")).ToLowerInvariant(); }

        /// <summary>A stable MetadataId for metadata that the data file gives no id.</summary>
        static Guid NameGuid(string name) { return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(name))); }

        static XElement Pair(string key, string type, object value)
        {
            return new XElement(A + "KeyValuePairOfstringanyType", new XElement(G + "key", key),
                new XElement(G + "value", new XAttribute(I + "type", type), value));
        }

        // ---- Records ----

        IEnumerable<XElement> Records(string entityName)
        {
            return _store.Elements("record").Where(r => (string)r.Attribute("entity") == entityName);
        }

        static IEnumerable<string> Columns(XElement columnSet)
        {
            // Only the listed Columns are read, so a ColumnSet with AllColumns true is not honored
            // and returns just the primary id. The real service returns every attribute that has a
            // value.
            return columnSet.Element(A + "Columns").Elements().Select(c => c.Value);
        }

        /// <summary>An Entity's members: the asked columns that have a value, in the asked order, then
        /// the primary id if not asked.</summary>
        static object[] Entity(XElement record, string entityName, IEnumerable<string> columns)
        {
            string primary = entityName + "id";
            var fields = columns.Concat(new[] { primary }).Distinct().Select(c => record.Element(c)).Where(f => f != null);
            return new object[]
            {
                new XElement(A + "Attributes", fields.Select(f => Pair(f.Name.LocalName, FieldType(f), Value(f))).ToList()),
                new XElement(A + "Id", Guid.Parse(record.Element(primary).Value)),
                new XElement(A + "LogicalName", entityName),
            };
        }

        static string FieldType(XElement field)
        {
            string t = (string)field.Attribute("t") ?? "string";
            return (t == "guid" ? "e:" : "d:") + t;
        }

        static object Value(XElement field)
        {
            return (string)field.Attribute("t") == "guid" ? Guid.Parse(field.Value).ToString() : field.Value;
        }

        object[] RetrieveMultiple(XElement query)
        {
            string entityName = query.Element(A + "EntityName").Value;
            XElement criteria = query.Element(A + "Criteria");
            // Orders, TopCount, PageInfo and LinkEntities of the query are ignored, and
            // MoreRecords is always false, so every match comes back in one page; the real service
            // pages large results.
            var rows = Records(entityName).Where(r => Matches(r, criteria));
            var columns = Columns(query.Element(A + "ColumnSet")).ToList();
            return new object[]
            {
                new XElement(A + "Entities", rows.Select(r => new XElement(A + "Entity", Entity(r, entityName, columns))).ToList()),
                new XElement(A + "EntityName", entityName),
                new XElement(A + "MoreRecords", false),
            };
        }

        /// <summary>Evaluates a FilterExpression's conditions with its And or Or.</summary>
        static bool Matches(XElement record, XElement criteria)
        {
            if (criteria == null || criteria.Attribute(I + "nil") != null)
                return true;
            // Only the top-level Conditions are read; nested Filters, which the real service also
            // applies, are ignored.
            var results = criteria.Element(A + "Conditions").Elements(A + "ConditionExpression").Select(c => Condition(record, c));
            return criteria.Element(A + "FilterOperator").Value == "Or" ? results.Any(r => r) : results.All(r => r);
        }

        static bool Condition(XElement record, XElement condition)
        {
            XElement field = record.Element(condition.Element(A + "AttributeName").Value);
            var values = condition.Element(A + "Values").Elements().Select(v => v.Value).ToList();
            switch (condition.Element(A + "Operator").Value)
            {
                case "Equal":
                    return field != null && Same(field, values[0]);
                case "NotEqual":
                    return field == null || !Same(field, values[0]);
            }
            // Only Equal and NotEqual are evaluated; every other condition operator that the real
            // service knows gets this fault.
            throw new CrmFault("The condition operator " + condition.Element(A + "Operator").Value + " is not served.");
        }

        static bool Same(XElement field, string value)
        {
            switch ((string)field.Attribute("t"))
            {
                case "guid": return Guid.Parse(field.Value) == Guid.Parse(value);
                case "int": return int.Parse(field.Value) == int.Parse(value);
            }
            return string.Equals(field.Value, value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Stores the sent attributes in the record; a nil value clears the field.</summary>
        void Update(XElement entity)
        {
            string entityName = entity.Element(A + "LogicalName").Value;
            Guid id = Guid.Parse(entity.Element(A + "Id").Value);
            XElement record = Records(entityName).FirstOrDefault(r => Guid.Parse(r.Element(entityName + "id").Value) == id);
            if (record == null)
                throw new CrmFault(entityName + " With Id = " + id + " Does Not Exist");
            foreach (XElement pair in entity.Element(A + "Attributes").Elements())
            {
                string key = pair.Element(G + "key").Value;
                XElement value = pair.Element(G + "value");
                // Any key is stored, whether or not the entity has such an attribute; the real
                // service answers an unknown attribute with a fault.
                record.Elements(key).Remove();
                if (value.Attribute(I + "nil") != null)
                    continue;
                string type = ((string)value.Attribute(I + "type") ?? "string").Split(':').Last();
                record.Add(new XElement(key, type == "string" ? null : new XAttribute("t", type), value.Value));
            }
        }
    }

    /// <summary>An error the service answers with an OrganizationServiceFault.</summary>
    public class CrmFault : Exception
    {
        public CrmFault(string message) : base(message) { }
    }
}
