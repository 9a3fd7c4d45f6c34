/*
 * Draws a diagram connector that carries a text and a multiplicity for each of its two ends, a
 * tooltip text, and two GUIDs. The constructor attaches selection and movement behaviors and point
 * and segment adorners from the shape library. A double-click builds a server URL from EntityId
 * and MetadataId and opens it in a browser window through the HTML bridge. The string values are
 * dependency properties, so bindings and templates can read them. The GUIDs are plain properties
 * that the creator of the connection must set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ERDDiagram.ViewModel;
using MEFedMVVM.Common;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using System.Windows.Interactivity;
using System.Windows.Browser;
using BRINENOR.Shapes.Common.Connections;
using BRINENOR.Shapes.Common.Interactivity;
using BRINENOR.Utils.Windows.Interactivity;
using ERDDiagram.helpers;

namespace ERDDiagram
{
    public class MyConnection : Connection
    {
        public static readonly DependencyProperty SourceTextProperty = DependencyProperty.Register("SourceText", typeof(string), typeof(MyConnection), new PropertyMetadata(string.Empty));
        /// <summary>
        /// Both multiplicity properties start as "*" until they are set, while the three text
        /// properties start as empty strings.
        /// </summary>
        public static readonly DependencyProperty SourceMultiplicityProperty = DependencyProperty.Register("SourceMultiplicity", typeof(string), typeof(MyConnection), new PropertyMetadata("*"));
 
        public static readonly DependencyProperty SinkTextProperty = DependencyProperty.Register("SinkText", typeof(string), typeof(MyConnection), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty TooltipTextProperty = DependencyProperty.Register("TooltipText", typeof(string), typeof(MyConnection), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty SinkMultiplicityProperty = DependencyProperty.Register("SinkMultiplicity", typeof(string), typeof(MyConnection), new PropertyMetadata("*"));

        public string SourceText
        {
            get { return (string)GetValue(SourceTextProperty); }
            set { SetValue(SourceTextProperty, value); }
        }

        public string SourceMultiplicity
        {
            get { return (string)GetValue(SourceMultiplicityProperty); }
            set { SetValue(SourceMultiplicityProperty, value); }
        }

        public string SinkText
        {
            get { return (string)GetValue(SinkTextProperty); }
            set { SetValue(SinkTextProperty, value); }
        }
        public string TooltipText
        {
            get { return (string)GetValue(TooltipTextProperty); }
            set { SetValue(TooltipTextProperty, value); }
        }
        public string SinkMultiplicity
        {
            get { return (string)GetValue(SinkMultiplicityProperty); }
            set { SetValue(SinkMultiplicityProperty, value); }
        }
        /// <summary>
        /// The two GUIDs are ordinary properties, not dependency properties, so changing them
        /// raises no notification. OnDoubleClick reads whatever values they hold at click time.
        /// </summary>
        private Guid _metadataid;
        public Guid MetadataId
        {
            get
            {
                return _metadataid;
            }
            set
            {
                _metadataid = value;
            }
        }
        private Guid _entityid;
        public Guid EntityId
        {
            get
            {
                return _entityid;
            }
            set
            {
                _entityid = value;
            }
        }

        public MyConnection()
        {
            // Pointing DefaultStyleKey at this type makes the control use the style keyed to
            // MyConnection rather than the base Connection style.
            DefaultStyleKey = typeof(MyConnection);
            // Behaviors handle selection and dragging, while adorners add the point and segment
            // handles; each new instance gets its own set of these.
            Interactions.GetBehaviors(this).Add(new ShapeSelectionBehavior());
            Interactions.GetBehaviors(this).Add(new ConnectionMovementBehavior());

            Interactions.GetAdorners(this).Add(new ConnectionPointAdorner());
            Interactions.GetAdorners(this).Add(new ConnectionSegmentAdorner());

        }
        protected override void OnDoubleClick(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Each GUID is formatted with "D", which gives 32 hex digits in hyphenated groups with
            // no braces, and is wrapped in %7b and %7d, the URL-encoded braces. The query
            // therefore carries values shaped like {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}.
            Uri naviuri = new Uri(ClientScript.GetServerUrl() + "/tools/systemcustomization/relationships/manageRelationship.aspx?appSolutionId=%7bFD140AAF-4DF4-11DD-BD17-0019B9312238%7d&entityId=%7b" + EntityId.ToString("D") + "%7d&entityRelationshipId=%7b" + this.MetadataId.ToString("D") + "%7d");
            HtmlPage.Window.Navigate(naviuri, "_newWindow", "toolbar=1,menubar=1,resizable=1,scrollbars=1,width=900,height=600");
            // The base handler runs after navigation is requested, so the base class still gets
            // its own double-click handling.
            base.OnDoubleClick(e);
        }

    }
}
