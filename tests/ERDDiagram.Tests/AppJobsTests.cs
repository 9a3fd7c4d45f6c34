using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using CrmService;
using ERDDiagram.Model;
using ERDDiagram.ViewModel;
using Host;
using Xunit;

namespace ERDDiagram.Tests
{
    /// <summary>
    /// xUnit never runs test classes marked with the Page collection in parallel with each other,
    /// which matters because they drive one app.
    /// </summary>
    [CollectionDefinition("Page")]
    public class PageCollection { }

    /// <summary>The program as its user runs it: the CRM stand-in and the app in the host stand-in, started once.</summary>
    public sealed class AppFixture : IDisposable
    {
        /// <summary>
        /// The record id handed to the app as its "id" start parameter. The CRM data file is
        /// expected to hold the saved diagram under it.
        /// </summary>
        public const string DiagramId = "c933e430-88ac-e111-a9f1-00155dfe7909";
        static readonly string Data = Path.Combine(AppContext.BaseDirectory, "crmdata.xml");
        /// <summary>
        /// Lines the app reads as console answers, such as "y" to a confirm. When the queue is
        /// empty, the reader returns null.
        /// </summary>
        public readonly Queue<string> Answers = new Queue<string>();
        public readonly HostSession Host;
        public readonly string StartDump;
        /// <summary>
        /// Kept so Fresh can start the replacement CRM on the same port, where the host's server
        /// URL still points.
        /// </summary>
        readonly int _port;
        public OrganizationService Crm;

        public AppFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Crm = new OrganizationService(_port, Data);
            // The host reads prompts from Answers, throws its own console output away, and talks
            // to the CRM at Crm.Url.
            Host = new HostSession(new AnswerReader(Answers), TextWriter.Null, Crm.Url);
            Host.Start(() => new App(), new Dictionary<string, string> { { "id", DiagramId } });
            // Captured before any test runs, so the start-up checks see the screen exactly as
            // loaded.
            StartDump = Host.Run("dump");
            // Each node becomes "name at position WxH hides fields", and each line becomes
            // "source[connector]-sink[connector]", joined with "; ". A node with nothing removed
            // ends in "hides " with an empty list.
            StartDrawing = string.Join("; ", Vm.MyEntityList.Select(s => s is MyNode
                ? ((MyNode)s).Name + " at " + ((MyNode)s).Position + " " + ((MyNode)s).Width + "x" + ((MyNode)s).Height + " hides " + string.Join(",", ((MyNode)s).RemovedItems.Select(a => a.SchemaName))
                : ((MyConnection)s).Source.ConnectedNode.Name + "[" + ((MyConnection)s).Source.ConnectorIndex + "]-" + ((MyConnection)s).Sink.ConnectedNode.Name + "[" + ((MyConnection)s).Sink.ConnectorIndex + "]"));
        }

        /// <summary>
        /// Read on every access from the root visual's DataContext, so it follows whatever view
        /// model the app currently shows.
        /// </summary>
        public MainViewModel Vm { get { return (MainViewModel)((FrameworkElement)Host.App.RootVisual).DataContext; } }

        /// <summary>The shapes drawn at the start: nodes with place, size and hidden fields; lines with their connectors.</summary>
        public readonly string StartDrawing;

        /// <summary>A new CRM store from the data file, and a cleared diagram whose pick lists are loaded again.</summary>
        public void Fresh()
        {
            // Replacing the store throws away CRM changes made by earlier tests, such as deleted
            // entities or fields.
            Crm.Dispose();
            Crm = new OrganizationService(_port, Data);
            // Closes any child window left open, such as an error window, which could otherwise
            // stay over the page. It iterates a copy of the open popups.
            foreach (var popup in Popup.OpenPopups.ToList()) (popup.Child as ChildWindow)?.Close();
            Host.Run("click ClearButton");
            // Waits in 100 ms steps, at most 50 times (5 s), until the pick list has been
            // reloaded. A test that reads EntityList at once would otherwise see it empty.
            for (int i = 0; i < 50 && Vm.EntityList.Count == 0; i++) Host.Run("wait 100");
        }

        public void Dispose() { Crm.Dispose(); }

        sealed class AnswerReader : TextReader
        {
            readonly Queue<string> _answers;
            public AnswerReader(Queue<string> answers) { _answers = answers; }
            public override string ReadLine() { return _answers.Count > 0 ? _answers.Dequeue() : null; }
        }
    }

    [Collection("Page")]
    public class AppJobsTests : IClassFixture<AppFixture>
    {
        readonly AppFixture _app;

        public AppJobsTests(AppFixture app) { _app = app; }

        /// <summary>
        /// Returns the host's output for the command, which several tests search, for example for
        /// opened URLs or "returned true".
        /// </summary>
        string Run(string line) { return _app.Host.Run(line); }
        MainViewModel Vm { get { return _app.Vm; } }
        /// <summary>
        /// Matches on the node's Name, the entity's logical name such as "account", not its label.
        /// Returns null when no such node is drawn.
        /// </summary>
        MyNode Node(string name) { return Vm.MyEntityList.OfType<MyNode>().FirstOrDefault(n => n.Name == name); }
        IEnumerable<MyConnection> Lines { get { return Vm.MyEntityList.OfType<MyConnection>(); } }

        void Add(params string[] labels)
        {
            // Each label must match an item of the EntityList pick list, such as "Account". The
            // item is selected, then added with the toolbar button.
            foreach (var label in labels) { Run("select EntityList " + label); Run("click AddEntityButton"); }
        }

        /// <summary>Adds Account, drags it to the right, then adds the other entity where Account was.</summary>
        void AddAccountAnd(string label)
        {
            Add("Account");
            // The down, move and up coordinates are inside the node. Pressing at (100,10) and
            // releasing at (350,10) drags the node 250 to the right.
            Run("down account 100 10");
            Run("move account 350 10");
            Run("up account 350 10");
            Add(label);
        }

        /// <summary>Presses the mouse on a field's row in an entity's node.</summary>
        void PressField(string node, string schemaName)
        {
            // Takes the first ListBox inside the node, the one holding its field rows.
            var list = Descendants(Node(node)).OfType<ListBox>().First();
            var row = (UIElement)list.ItemContainerGenerator.ContainerFromItem(Node(node).Items.First(a => a.SchemaName == schemaName));
            // Maps the point (5,5) inside the row to root coordinates, because InputManager takes
            // page positions.
            Point p = row.TransformToVisual(null).Transform(new Point(5, 5));
            InputManager.MouseLeftButtonDown(p);
            InputManager.MouseLeftButtonUp(p);
            // Gives the app time to handle the press before the next command runs.
            Run("wait 50");
        }

        /// <summary>Exports, answering the save dialog's question on the console with a path.</summary>
        void Export(string path)
        {
            var console = Console.In;
            // The save dialog reads its path from Console.In. The finally puts the real reader
            // back even when the click throws.
            Console.SetIn(new StringReader(path));
            try { Run("click ExportButton"); } finally { Console.SetIn(console); }
        }

        /// <summary>
        /// Walks the visual tree depth first, yielding each child before that child's own
        /// descendants.
        /// </summary>
        static IEnumerable<DependencyObject> Descendants(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                yield return child;
                foreach (var grandChild in Descendants(child)) yield return grandChild;
            }
        }

        [Fact]
        public void Start_draws_the_saved_diagram_and_fills_the_pick_lists()
        {
            // Checks the exact start-up layout from the data file. The account node hides
            // CreatedOn; the contact node hides nothing; account's connector 2 is joined to
            // contact's connector 5.
            Assert.Equal("account at 40,40 220x300 hides CreatedOn; contact at 420,60 220x260 hides ; account[2]-contact[5]", _app.StartDrawing);
            Assert.Contains("MyNode account", _app.StartDump);
            Assert.Contains("MyConnection", _app.StartDump);
            Assert.Contains("\"CRM 2011 ERD Designer\"", _app.StartDump);
            Assert.DoesNotContain("ErrorWindow", _app.StartDump);
        }

        [Fact]
        public void Pick_lists_are_sorted_and_filtered_by_type()
        {
            _app.Fresh();
            // The first check expects "(New...)" first, then the entities by name.
            Assert.Equal(new[] { "(New...)", "Account", "Contact", "ERD Diagram", "Project", "User" }, Vm.EntityList.Select(e => e.SchemaNameSet));
            Assert.Equal(new[] { "(New...)", "Projects", "ERD Designer" }, Vm.SolutionList.Select(s => s.FriendlyName));
            // With Custom, only the custom entities remain, still after "(New...)". With System,
            // "(New...)" is gone as well.
            Run("select EntityTypeList Custom");
            Assert.Equal(new[] { "(New...)", "ERD Diagram", "Project" }, Vm.EntityList.Select(e => e.SchemaNameSet));
            Run("select EntityTypeList System");
            Assert.Equal(new[] { "Account", "Contact", "User" }, Vm.EntityList.Select(e => e.SchemaNameSet));
            // Puts the filter back to All, since later tests add Account and Contact from this
            // shared list.
            Run("select EntityTypeList All");
        }

        [Fact]
        public void An_added_entity_is_drawn_joined_to_the_drawn_ones_and_leaves_the_pick_list()
        {
            _app.Fresh();
            // The account node is moved aside first, so the project node is drawn where it does
            // not overlap it.
            AddAccountAnd("Project");

            Assert.Equal(Color.FromArgb(255, 55, 55, 192), ((SolidColorBrush)Node("new_project").CustomBackground).Color);
            // The relationship line is found by its tooltip. Its sink must be the account node.
            var line = Lines.Single(l => l.TooltipText == "new_account_new_project");
            Assert.Same(Node("account"), line.Sink.ConnectedNode);
            var points = line.Path.Points;
            // The line must bend at least once (more than two points), and each segment must be
            // horizontal or vertical.
            Assert.True(points.Count > 2 && Enumerable.Range(1, points.Count - 1).All(i => points[i].X == points[i - 1].X || points[i].Y == points[i - 1].Y));
            Assert.DoesNotContain(Vm.EntityList, e => e.SchemaNameSet == "Project");
        }

        [Fact]
        public void A_lookup_fields_target_is_added_beside_its_entity()
        {
            _app.Fresh();
            Add("Project");
            // Selects the lookup field that points at Account, so AddLookupEntityButton knows
            // which entity to add.
            PressField("new_project", "new_AccountId");
            Run("click AddLookupEntityButton");

            // The target must be placed 300 to the right of its entity. For example, project at
            // X=40 puts account at X=340.
            Assert.Equal(Node("new_project").Position.X + 200 + 100, Node("account").Position.X);
        }

        [Fact]
        public void A_solution_generates_its_entities()
        {
            _app.Fresh();
            Run("select SolutionList Projects");
            Run("click GenerateButton");
            // Each entity of the solution is read in turn; a slow reply can outlast the host's quiet time.
            for (int i = 0; i < 50 && Vm.MyEntityList.OfType<MyNode>().Count() < 2; i++) Run("wait 100");

            Assert.Equal(new[] { "account", "new_project" }, Vm.MyEntityList.OfType<MyNode>().Select(n => n.Name).OrderBy(n => n));
            // The canvas width is expected to be the 600 base plus 300 for each of the two
            // generated nodes.
            Assert.Equal(600 + 2 * 300, Vm.LayoutrootWidth);
        }

        [Fact]
        public void Fields_system_fields_lines_and_entities_are_removed_from_the_diagram()
        {
            _app.Fresh();
            AddAccountAnd("Contact");
            // Removing a field only hides it on the diagram: it moves to RemovedItems, and the
            // dump no longer shows its label.
            PressField("account", "Name");
            Run("click RemoveFieldButton");
            Assert.Contains(Node("account").RemovedItems, a => a.SchemaName == "Name");
            Assert.DoesNotContain("\"Account Name\"", Run("dump"));

            // A press and release inside the node selects it, which RemoveSystemFieldsButton acts
            // on.
            Run("down account 100 10");
            Run("up account 100 10");
            Run("click RemoveSystemFieldsButton");
            // Afterwards every field still shown must be custom or the primary id.
            Assert.All(Node("account").Items, a => Assert.True(a.Metadata.IsCustomAttribute == true || a.Metadata.IsPrimaryId == true));

            MyConnection line = Lines.First();
            string onLine = OnLine(line);
            // Clicking the middle of the line's first segment selects the line, as the next assert
            // checks.
            Run("down " + onLine);
            Run("up " + onLine);
            Assert.Same(line, Vm.SelectedDiagramItem);
            Run("click RemoveRelationshipButton");
            Assert.DoesNotContain(line, Lines);

            Run("down contact 100 10");
            Run("up contact 100 10");
            // Removing the entity also takes away every line joined to it, and puts the entity
            // back in the pick list.
            Run("click RemoveEntityButton");
            Assert.Null(Node("contact"));
            Assert.Empty(Lines);
            Assert.Contains(Vm.EntityList, e => e.SchemaNameSet == "Contact");
        }

        [Fact]
        public void An_entity_and_a_field_are_deleted_in_CRM_after_a_confirm()
        {
            _app.Fresh();
            Add("Account", "Project");
            PressField("new_project", "new_AccountId");
            // Each "y" is queued before its click, because the confirm prompt reads it from the
            // fixture's Answers queue.
            _app.Answers.Enqueue("y");
            Run("click DeleteFieldButton");
            Assert.DoesNotContain(Node("new_project").Items, a => a.SchemaName == "new_AccountId");

            Run("down new_project 100 10");
            Run("up new_project 100 10");
            _app.Answers.Enqueue("y");
            Run("click DeleteEntityButton");
            Assert.Null(Node("new_project"));
            Assert.DoesNotContain(Vm.EntityList, e => e.LogicalName == "new_project");
            // Reads the entities again straight from CRM with a do-nothing callback. The returned
            // list is checked only after the host has waited 500 ms.
            var entities = new DataService().GetEntities((e, x) => { });
            Run("wait 500");
            Assert.DoesNotContain(entities, e => e.LogicalName == "new_project");
        }

        [Fact]
        public void The_diagram_is_saved_closed_and_read_back()
        {
            _app.Fresh();
            Add("Account", "Contact");
            // The second line of the script output holds the IsDirty result.
            Assert.Equal("mySLapp.IsDirty returned true", Run("script IsDirty").Split('\n')[1].Trim());
            // The true argument asks for a save and close. A successful save is seen in the page
            // call it makes and in the diagram then being clean.
            string saved = Run("script SaveDiagram true");
            Assert.Contains("Xrm.Page.data.entity.save(saveandclose)", saved);
            Assert.Contains("returned false", Run("script IsDirty"));

            // A new view model loads the saved diagram from CRM. The wait gives that load time
            // before its nodes and lines are compared with the ones drawn.
            var reloaded = new MainViewModel(new DataService());
            Run("wait 1000");
            Assert.Equal(new[] { "account", "contact" }, reloaded.MyEntityList.OfType<MyNode>().Select(n => n.Name));
            Assert.Equal(Lines.Count(), reloaded.MyEntityList.OfType<MyConnection>().Count());
        }

        [Fact]
        public void A_failed_save_leaves_the_diagram_dirty_and_the_form_open()
        {
            _app.Fresh();
            Add("Account");
            _app.Crm.Dispose();
            try
            {
                Assert.DoesNotContain("saveandclose", Run("script SaveDiagram true"));
                Assert.Contains("returned true", Run("script IsDirty"));
                Assert.Contains("ErrorWindow", Run("dump"));
            }
            finally { _app.Fresh(); }
        }

        [Fact]
        public void RefreshNode_rebuilds_a_drawn_node_in_place_or_returns_the_entity_to_the_pick_list()
        {
            _app.Fresh();
            Add("Account", "Contact");
            MyNode old = Node("contact");
            // Rebuilding gives a new node object at the old position. Every line that touched the
            // old node must now touch the new one.
            Run("script RefreshNode contact");
            Assert.NotSame(old, Node("contact"));
            Assert.Equal(old.Position, Node("contact").Position);
            Assert.Contains(Lines, l => l.Source.ConnectedNode == Node("contact") || l.Sink.ConnectedNode == Node("contact"));
            Assert.DoesNotContain(Lines, l => l.Source.ConnectedNode == old || l.Sink.ConnectedNode == old);

            // systemuser is not drawn, so its entity goes to the pick list, where it is expected
            // twice.
            Run("script RefreshNode systemuser");
            Assert.Equal(2, Vm.EntityList.Count(e => e.LogicalName == "systemuser"));

            // After a load, which clears the picked entity, a node with a line is rebuilt too.
            var reloaded = new MainViewModel(new DataService());
            Run("wait 1000");
            reloaded.RefreshNode("contact");
            Run("wait 500");
            Assert.Contains(reloaded.MyEntityList.OfType<MyNode>(), n => n.Name == "contact");
            // IsBusy must be cleared again once the refresh is done.
            Assert.False(reloaded.IsBusy);
        }

        [Fact]
        public void CRM_editors_open_through_the_page()
        {
            _app.Fresh();
            AddAccountAnd("Project");
            // The host prints "OpenCRMwindow" and the URL for each editor the page asks to open.
            string tools = "OpenCRMwindow " + _app.Crm.Url + "/tools/";
            Assert.Contains(tools + "systemcustomization/entities/manageentity.aspx?appSolutionId={", Run("click NewEntityButton"));
            Assert.Contains(tools + "solution/edit.aspx", Run("select SolutionList (New...)"));
            Assert.Contains(tools + "systemcustomization/entities/manageentity.aspx?appSolutionId={", Run("select EntityList (New...)"));
            Assert.Contains(tools + "systemcustomization/entities/manageentity.aspx?appSolutionId={FD140AAF-4DF4-11DD-BD17-0019B9312238}&id={f57cea11-bff7-4a16-ae7f-20f352cf6d1e} new_project", Run("click EditEntityButton"));
            PressField("new_project", "new_AccountId");
            Assert.Contains("&attributeId={", Run("click EditFieldButton"));
            Assert.Contains(tools + "systemcustomization/attributes/manageAttribute.aspx?appSolutionId={", Run("click NewFieldButton"));
            // A double click on the field's row (the only node's list) opens its editor too.
            var list = Descendants(Node("new_project")).OfType<ListBox>().First();
            // Takes the first row's (5,5) point in the ListBox's own coordinates, because the
            // dblclick command gives a position inside a named element.
            Point row = ((UIElement)list.ItemContainerGenerator.ContainerFromIndex(0)).TransformToVisual(list).Transform(new Point(5, 5));
            // The invariant culture keeps a dot as the decimal mark whatever the test machine's
            // culture, so the host can read the numbers back.
            string press = string.Format(System.Globalization.CultureInfo.InvariantCulture, "Fields {0} {1}", row.X, row.Y);
            Assert.Contains("&attributeId={", Run("dblclick " + press));

            // A relationship's editor opens from the toolbar for the selected line, and on a double click.
            string onLine = OnLine(Lines.Single(l => l.TooltipText == "new_account_new_project"));
            Run("down " + onLine);
            Run("up " + onLine);
            Assert.Contains(tools + "systemcustomization/relationships/manageRelationship.aspx?appSolutionId={", Run("click EditRelationshipButton"));
            // With a line selected, a new field goes to the selected field's entity.
            Assert.Contains(tools + "systemcustomization/attributes/manageAttribute.aspx?appSolutionId={", Run("click NewFieldButton"));
            // Double-clicking the line makes the host print an "open" line with the relationship
            // editor's URL.
            Assert.Contains("open " + _app.Crm.Url + "/tools/systemcustomization/relationships/manageRelationship.aspx", Run("dblclick " + onLine));
        }

        /// <summary>The middle of a line's first segment, as "Diagram X Y".</summary>
        static string OnLine(MyConnection line)
        {
            Point a = line.Path.Points[0], b = line.Path.Points[1];
            // For example, points (100,50) and (300,50) give "Diagram 200 50". The invariant
            // culture keeps the dot decimal mark.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "Diagram {0} {1}", (a.X + b.X) / 2, (a.Y + b.Y) / 2);
        }

        [Fact]
        public void Nodes_are_moved_inside_the_canvas_which_grows_and_ctrl_click_selects_more()
        {
            _app.Fresh();
            Add("Account");
            Run("down account 100 10");
            // A drag by (30,40) is expected to leave the node at (130,140).
            Run("move account 130 50");
            Run("up account 130 50");
            Assert.Equal(new Point(130, 140), Node("account").Position);

            double width = Vm.LayoutrootWidth;
            Run("down account 100 10");
            // Dragging far to the left is expected to clamp the node's X to 10 and widen the
            // canvas by 300.
            Run("move account -200 10");
            Run("up account -200 10");
            Assert.Equal(10, Node("account").Position.X);
            Assert.Equal(width + 300, Vm.LayoutrootWidth);

            Add("Contact");
            // With Ctrl held, a click on account adds it to the selection, keeping contact
            // selected.
            Run("ctrl on");
            Run("down account 20 10");
            Run("up account 20 10");
            Run("ctrl off");
            Assert.True(Node("account").IsSelected && Node("contact").IsSelected);
        }

        [Fact]
        public void Zoom_follows_with_scroll_bars_and_the_toolbar_opens_and_closes()
        {
            _app.Fresh();
            Add("Account");
            var area = (UIElement)((FrameworkElement)_app.Host.App.RootVisual).FindName("LayoutRoot2");
            // Gives the node's offset from LayoutRoot2 in root coordinates, running a dump before
            // reading the transforms.
            Func<Point> place = () => { Run("dump"); Point o = area.TransformToVisual(null).Transform(new Point()), p = Node("account").TransformToVisual(null).Transform(new Point()); return new Point(p.X - o.X, p.Y - o.Y); };
            Point before = place();
            Run("click ZoomInButton");
            // One zoom-in is expected to give scale 1.2, scaling the node's offset by 1.2 too. For
            // example, (40,40) becomes (48,48).
            Assert.Equal(1.2, Vm.ZoomScaleX, 6);
            Point after = place();
            Assert.Equal(before.X * 1.2, after.X, 6);
            Assert.Equal(before.Y * 1.2, after.Y, 6);
            Assert.Equal(ScrollBarVisibility.Visible, Vm.HorizontalScrollBarVisibility);
            Run("click ZoomOutButton");
            Run("click ZoomOutButton");
            Assert.Equal(0.8, Vm.ZoomScaleX, 6);
            Assert.Equal(ScrollBarVisibility.Hidden, Vm.HorizontalScrollBarVisibility);
            // Two zoom-outs leave 0.8, so one more zoom-in brings back 1.0 for later tests.
            Run("click ZoomInButton");

            // The expander is clicked twice: the first click hides the toolbar (AddEntityButton
            // leaves the dump), the second shows it again.
            Run("click ExpanderButton");
            Assert.DoesNotContain("AddEntityButton", Run("dump"));
            Run("click ExpanderButton");
            Assert.Contains("AddEntityButton", Run("dump"));
        }

        [Fact]
        public void The_layout_root_follows_the_page_when_the_host_resizes_it()
        {
            var layoutRoot = (FrameworkElement)((FrameworkElement)_app.Host.App.RootVisual).FindName("LayoutRoot");
            try
            {
                Run("size 800 600");
                Assert.Equal(new Size(800, 600), new Size(layoutRoot.ActualWidth, layoutRoot.ActualHeight));
            }
            finally { Run("size 1024 768"); }
        }

        [Fact]
        public void A_form_whose_record_is_not_saved_gets_the_warning_instead_of_the_diagram()
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            // Starts a separate host process with an empty --id, which stands for a form whose
            // record has no id yet.
            foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "Host.dll"), "--id", "", "--server", _app.Crm.Url }) start.ArgumentList.Add(arg);
            using (var host = Process.Start(start))
            {
                // The commands are written to the process's standard input. ReadToEnd returns once
                // quit ends the process and closes its output.
                host.StandardInput.Write("dump\nquit\n");
                string screen = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                Assert.Contains("TextBlock WarningText", screen);
                Assert.DoesNotContain("DiagramScrollViewer", screen);
            }
        }

        [Fact]
        public void The_diagram_area_is_printed_and_exported_as_a_png()
        {
            _app.Fresh();
            Add("Account");
            // The host reports the printed document's name and the visual it printed.
            Assert.Contains("printed 'CRM 2011 ERD Designer': Grid LayoutRoot2", Run("click PrintButton"));

            string file = Path.Combine(Path.GetTempPath(), "erd-" + Guid.NewGuid().ToString("N") + ".png");
            Export(file);
            byte[] png = File.ReadAllBytes(file);
            File.Delete(file);
            // 0x89 is the first byte of the PNG signature.
            Assert.Equal(0x89, png[0]);
            // In a PNG the 8-byte signature is followed by the IHDR chunk's 4-byte length and
            // 4-byte type, so bytes 16 to 19 are the image width, big-endian. For example, a width
            // of 600 is stored as 00 00 02 58.
            Assert.Equal((int)Vm.LayoutrootWidth, (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19]);
        }

        [Fact]
        public void An_unhandled_error_shows_the_error_window_until_OK()
        {
            _app.Fresh();
            // A path with no extension makes the export fail, which is expected to raise the error
            // window. The window also shows the CRM server's address.
            Export(Path.Combine(Path.GetTempPath(), "no-extension"));
            string dump = Run("dump");
            Assert.Contains("ErrorWindow", dump);
            Assert.Contains("Server Address - " + _app.Crm.Url, dump);
            Run("click OKButton");
            Assert.DoesNotContain("ErrorWindow", Run("dump"));
        }

        [Fact]
        public void About_opens_and_closes()
        {
            _app.Fresh();
            Run("click AboutButton");
            Assert.Contains("About", Run("dump"));
            Run("click AboutOKButton");
            Assert.DoesNotContain("AboutText", Run("dump"));
        }

        [Fact]
        public void Clear_empties_the_canvas_and_reloads_the_pick_lists()
        {
            _app.Fresh();
            Add("Account");
            Run("click ZoomInButton");
            // The width is set straight on the view model, so the check below shows that Clear
            // brings it back to 600.
            Vm.LayoutrootWidth = 1200;
            Run("click ClearButton");
            Assert.Empty(Vm.MyEntityList);
            Assert.Equal(600, Vm.LayoutrootWidth);
            Assert.Equal(600, Vm.LayoutrootHeight);
            Assert.Contains(Vm.EntityList, e => e.SchemaNameSet == "Account");
            // This zoom-out matches the zoom-in above.
            Run("click ZoomOutButton");
        }
    }
}
