/*
 * Tests DataService by running each asynchronous call against an OrganizationService that listens
 * on a free loopback port and loads its records from crmdata.xml beside the test binaries. The
 * constructor puts that service's URL behind a window-level Xrm.Page.context.getServerUrl script
 * object, and Dispose stops the service and restores the window's previous Xrm value. Run blocks
 * until a job's callback signals, and Entity, Diagram and ErrorOf are built on it. The
 * Collection("Page") attribute keeps these tests from running alongside others in that collection,
 * since every test replaces the same window property.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Browser;
using System.Xml.Serialization;
using CrmService;
using ERDDiagram.Model;
using ERDDiagram.ViewModel;
using Xunit;

namespace ERDDiagram.Tests
{
    /// <summary>
    /// DataService's jobs against the CRM stand-in: each test gets a fresh store, and the page's
    /// Xrm.Page.context.getServerUrl() gives the stand-in's address.
    /// </summary>
    [Collection("Page")]
    public class DataServiceTests : IDisposable
    {
        const string DiagramId = "{C933E430-88AC-E111-A9F1-00155DFE7909}";
        static readonly Guid ProjectId = new Guid("f57cea11-bff7-4a16-ae7f-20f352cf6d1e");
        static readonly Guid AccountId = new Guid("2a1f4b64-e882-4cf8-919e-9aed0e44bd20");

        readonly OrganizationService _crm;
        readonly DataService _data = new DataService();

        public DataServiceTests()
        {
            // Binding to port 0 lets the system pick a free port; the listener is stopped at once
            // so OrganizationService can bind that port itself.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _crm = new OrganizationService(port, Path.Combine(AppContext.BaseDirectory, "crmdata.xml"));
            var context = new ScriptObject();
            // The delegate reads _crm.Url each time the page calls getServerUrl and ignores the
            // script arguments.
            context.SetProperty("getServerUrl", (Func<object[], object>)(args => _crm.Url));
            var page = new ScriptObject();
            page.SetProperty("context", context);
            var xrm = new ScriptObject();
            xrm.SetProperty("Page", page);
            // The window's current Xrm value must be read before the next line replaces it, or
            // Dispose would have nothing to restore.
            _pageXrm = HtmlPage.Window.GetProperty("Xrm");
            HtmlPage.Window.SetProperty("Xrm", xrm);
        }

        readonly object _pageXrm;

        public void Dispose() { _crm.Dispose(); HtmlPage.Window.SetProperty("Xrm", _pageXrm); }

        /// <summary>Starts a job and waits for its callback.</summary>
        static T Run<T>(Func<Action, T> start)
        {
            var called = new ManualResetEventSlim();
            // The job gets called.Set as its done action and returns its result object at once;
            // tests read that object only after the callback has fired.
            T result = start(called.Set);
            // A job whose callback never fires fails the test after 30 seconds instead of hanging
            // the run.
            Assert.True(called.Wait(TimeSpan.FromSeconds(30)), "no callback");
            return result;
        }

        EntityClass Entity(string logicalName)
        {
            // Relationships are requested, and the callback's exception is dropped, so a failed
            // lookup surfaces as the placeholder entity checked in
            // UnknownEntityLeavesThePlaceholder.
            return Run(done => _data.GetEntity(logicalName, true, "", (e, x) => done()));
        }

        string Diagram()
        {
            string xml = null;
            // The stored diagram XML arrives in the item's Title, and xml is assigned before
            // done() so it is set once Run returns.
            Run(done => _data.GetDiagramData(DiagramId, (item, x) => { xml = item.Title; done(); }));
            return xml;
        }

        [Fact]
        public void EntityListIsSortedByLabelWithNewFirst()
        {
            var list = Run(done => _data.GetEntities((e, x) => done()));
            // The "(New...)" entry comes first and the real entities follow in label order.
            Assert.Equal(new[] { "(New...)", "Account", "Contact", "ERD Diagram", "Project", "User" }, list.Select(e => e.SchemaNameSet));
            Assert.True(list.Single(e => e.LogicalName == "ixbetia_erddiagram").IsManagedEntity);
            Assert.True(list.Single(e => e.LogicalName == "new_project").IsCustomEntity);
        }

        [Fact]
        public void EntityComesWithFieldsAndRelationships()
        {
            EntityClass contact = Entity("contact");
            Assert.Equal("Contact", contact.SchemaNameSet);
            Assert.Equal(new[] { "BirthDate", "ContactId", "FullName", "MasterId", "ParentCustomerId", "StatusCode" }, contact.Attributes.Select(a => a.SchemaName));
            Assert.Equal("160", contact.Attributes.Single(a => a.SchemaName == "FullName").Size);
            Assert.Equal("contact", contact.Attributes.Single(a => a.SchemaName == "MasterId").TargetRecordType);
            Assert.Equal("account", contact.Relationships_OneToMany.Single().EntityLogicalName);
            Assert.Equal("account", contact.Relationships_ManyToOne.Single().EntityLogicalName);
            Assert.Equal("new_project", contact.Relationships_ManyToMany.Single().PrimaryEntity);
        }

        [Fact]
        public void EntityWithoutRelationshipsComesWithItsFields()
        {
            EntityClass contact = Run(done => _data.GetEntity("contact", false, "", (e, x) => done()));
            // Without relationships the same six fields as in
            // EntityComesWithFieldsAndRelationships still load, and the relationship lists stay
            // empty.
            Assert.Equal(6, contact.Attributes.Count);
            Assert.Empty(contact.Relationships_OneToMany);
        }

        [Fact]
        public void EntityByMetadataId()
        {
            Entity("systemuser");
            EntityClass project = Run(done => _data.GetEntityById(ProjectId, (e, x) => done()));
            Assert.Equal("new_project", project.LogicalName);
            Assert.Equal(6, project.Attributes.Count);
            Assert.Equal("new_account_new_project", project.Relationships_ManyToOne.Single().SchemaName);
        }

        [Fact]
        public void SolutionsLeaveOutTheSystemOnes()
        {
            var solutions = Run(done => _data.GetSolutions((s, x) => done()));
            Assert.Equal(new[] { "(New...)", "Projects", "ERD Designer" }, solutions.Select(s => s.FriendlyName));
        }

        [Fact]
        public void EntitiesOfASolution()
        {
            var entities = Run(done => _data.GetEntitiesBySolution(new Guid("1cc3f4ac-1377-4812-9e27-39bef6671e0c"), (e, x) => done()));
            Assert.Equal(new[] { ProjectId, AccountId }, entities.Select(e => e.EntityId));
        }

        [Fact]
        public void SavedDiagramReads()
        {
            var file = (ERDDiagramFile)new XmlSerializer(typeof(ERDDiagramFile)).Deserialize(new StringReader(Diagram()));
            Assert.Equal(new[] { "account", "contact" }, file.Nodes.Select(n => n.EntityName));
            Assert.Equal(new Guid("88eaab65-b12d-4b0a-8cd0-836a574bd77d"), file.Connections.Single().MetadataId);
        }

        [Fact]
        public void SaveThenReadReturnsTheDiagram()
        {
            string xml = "<ERDDiagramFile><Width>700</Width><Height>500</Height></ERDDiagramFile>";
            // SaveDiagramData returns nothing, so the lambda returns 0 to fit Run's Func<Action,
            // T>.
            Run(done => { _data.SaveDiagramData(DiagramId, xml, (e, x) => done()); return 0; });
            Assert.Equal(xml, Diagram());
        }

        [Fact]
        public void DeletedEntityIsGone()
        {
            Run(done => { _data.DeleteEntity("new_project", (e, x) => done()); return 0; });
            // Reading a deleted entity gives a placeholder with Guid.Empty rather than failing,
            // and the relationships of account drop it too.
            Assert.Equal(Guid.Empty, Entity("new_project").EntityId);
            Assert.DoesNotContain(Entity("account").Relationships_OneToMany, r => r.EntityLogicalName == "new_project");
        }

        [Fact]
        public void DeletedFieldIsGone()
        {
            Run(done => { _data.DeleteField("account", "new_rating", (e, x) => done()); return 0; });
            // The deletion is asked for by logical name "new_rating", but the check looks for the
            // schema name "new_Rating".
            Assert.DoesNotContain(Entity("account").Attributes, a => a.SchemaName == "new_Rating");
        }

        /// <summary>Starts a job and returns the exception its callback got.</summary>
        static Exception ErrorOf(Action<Action<EntityClass, Exception>> start)
        {
            Exception error = null;
            // x is null when the job succeeds, so a null result means no error was reported.
            Run(done => { start((e, x) => { error = x; done(); }); return 0; });
            return error;
        }

        [Fact]
        public void FailedRequestsGiveTheirErrorToTheCallback()
        {
            Assert.NotNull(ErrorOf(callback => _data.GetEntity("new_nosuchentity", true, "", callback)));
            Assert.NotNull(ErrorOf(callback => _data.DeleteEntity("new_nosuchentity", callback)));
            Assert.NotNull(ErrorOf(callback => _data.DeleteField("account", "new_nosuchfield", callback)));
            // A freshly generated diagram id matches no record, so the save must fail.
            Assert.NotNull(ErrorOf(callback => _data.SaveDiagramData(Guid.NewGuid().ToString(), "<ERDDiagramFile />", callback)));
        }

        [Fact]
        public void ListsFromAStoppedServerGiveTheErrorToTheCallback()
        {
            // After the service stops, every list request has to report its connection error
            // through the callback.
            _crm.Dispose();
            Assert.NotNull(ErrorOf(callback => _data.GetEntities(callback)));
            Assert.NotNull(ErrorOf(callback => _data.GetEntitiesBySolution(Guid.Empty, callback)));
            Exception error = null;
            // GetSolutions' callback takes a different item type, so it cannot go through ErrorOf
            // and captures the error by hand.
            Run(done => _data.GetSolutions((s, x) => { error = x; done(); }));
            Assert.NotNull(error);
        }

        [Fact]
        public void UnknownEntityLeavesThePlaceholder()
        {
            // An unknown entity keeps the requested logical name, with an empty SchemaNameSet and
            // no attributes.
            EntityClass entity = Entity("new_nosuchentity");
            Assert.Equal("new_nosuchentity", entity.LogicalName);
            Assert.Equal("", entity.SchemaNameSet);
            Assert.Empty(entity.Attributes);
        }
    }
}
