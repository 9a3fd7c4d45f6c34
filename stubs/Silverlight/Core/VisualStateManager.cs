// Stands in for the Silverlight 5 runtime (System.Windows.VisualStateManager): the visual states that
// a control's template declares. Going to a state records it per group; no animation is run.
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;

namespace System.Windows
{
    public sealed class VisualState : DependencyObject
    {
        public string Name { get; set; }
    }

    public sealed class VisualStateGroup : DependencyObject
    {
        private readonly Collection<VisualState> _states = new Collection<VisualState>();
        public string Name { get; set; }
        public IList States { get { return _states; } }
        public VisualState CurrentState { get; internal set; }
    }

    public class VisualStateManager : DependencyObject
    {
        public static readonly DependencyProperty VisualStateGroupsProperty = DependencyProperty.RegisterAttached("VisualStateGroups", typeof(IList), typeof(VisualStateManager), new PropertyMetadata(null));

        public static IList GetVisualStateGroups(FrameworkElement obj)
        {
            var groups = (IList)obj.GetValue(VisualStateGroupsProperty);
            if (groups == null) obj.SetValue(VisualStateGroupsProperty, groups = new Collection<VisualStateGroup>());
            return groups;
        }

        /// <summary>True when the control's template root declares the state, which becomes its group's current state.</summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            var root = control.VisualChildrenCount == 0 ? null : control.GetVisualChild(0) as FrameworkElement;
            if (root == null) return false;
            foreach (VisualStateGroup group in GetVisualStateGroups(root))
            {
                VisualState state = group.States.Cast<VisualState>().FirstOrDefault(s => s.Name == stateName);
                if (state != null) { group.CurrentState = state; return true; }
            }
            return false;
        }

        /// <summary>The name of the control's current state in a group, or null (for hosts and tests).</summary>
        internal static string CurrentState(Control control, string groupName)
        {
            var root = control.VisualChildrenCount == 0 ? null : control.GetVisualChild(0) as FrameworkElement;
            VisualStateGroup group = root == null ? null : GetVisualStateGroups(root).Cast<VisualStateGroup>().FirstOrDefault(g => g.Name == groupName);
            return group == null || group.CurrentState == null ? null : group.CurrentState.Name;
        }
    }
}
