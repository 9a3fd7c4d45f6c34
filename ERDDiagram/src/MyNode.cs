/*
 * Diagram node for an entity. On construction it takes its own default style and attaches
 * selection and movement behaviours plus a scaling adorner. It carries the entity flags, a
 * background brush, the attribute list shown in the node and a separate list of removed
 * attributes. Each property setter stores a new value only when it differs from the current
 * reference.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ERDDiagram
{
    public class MyNode : BRINENOR.Shapes.Common.NodeBase, INotifyPropertyChanged
    {
        public MyNode()
            : base()
        {
            // Setting DefaultStyleKey makes the control use the default template keyed to MyNode
            // rather than the base type's template.
            this.DefaultStyleKey = typeof(MyNode);
            BRINENOR.Utils.Windows.Interactivity.Interactions.GetBehaviors(this).Add(new BRINENOR.Shapes.Common.Interactivity.ShapeSelectionBehavior());
            BRINENOR.Utils.Windows.Interactivity.Interactions.GetBehaviors(this).Add(new BRINENOR.Shapes.Common.Interactivity.ShapeBaseMovementBehavior());

            BRINENOR.Utils.Windows.Interactivity.Interactions.GetAdorners(this).Add(new BRINENOR.Shapes.Common.Interactivity.NodeBaseScalingAdorner());
        }

        public bool IsCustomEntity { get; set; }

        public bool IsManagedEntity { get; set; }
        /// <summary>
        /// Each node gets its own opaque brush, so changing one node's brush object never affects
        /// another node.
        /// </summary>
        private Brush _CustomBackground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 12));
        public Brush CustomBackground
        {
            get
            {
                return _CustomBackground;
            }
            set
            {
                if (_CustomBackground != value)
                {
                    _CustomBackground = value;
                }
            }
        }

        /// <summary>
        /// The default collection is an ObservableCollection, so bindings see attributes being
        /// added or removed from it.
        /// </summary>
        private IList<ERDDiagram.ViewModel.AttributeClass> _Items = new System.Collections.ObjectModel.ObservableCollection<ERDDiagram.ViewModel.AttributeClass>();
        public IList<ERDDiagram.ViewModel.AttributeClass> Items
        {
            get
            {
                return _Items;
            }
            set
            {
                if (_Items != value)
                {
                    _Items = value;
                }
            }
        }

        /// <summary>
        /// RemovedItems is a plain List kept apart from Items, and nothing in this class moves
        /// entries between the two lists.
        /// </summary>
        private IList<ERDDiagram.ViewModel.AttributeClass> _RemovedItems = new List<ERDDiagram.ViewModel.AttributeClass>();
        public IList<ERDDiagram.ViewModel.AttributeClass> RemovedItems
        {
            get
            {
                return _RemovedItems;
            }
            set
            {
                if (_RemovedItems != value)
                {
                    _RemovedItems = value;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
