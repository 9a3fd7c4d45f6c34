// Stands in for the Silverlight 5 runtime: the layout pass. It measures and arranges each shown tree
// (the root visual and open popups) and then raises Loaded, SizeChanged and LayoutUpdated.
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    internal sealed class LayoutManager
    {
        public static readonly LayoutManager Instance = new LayoutManager();
        private readonly List<FrameworkElement> _pendingLoaded = new List<FrameworkElement>();
        private readonly List<UIElement> _roots = new List<UIElement>();
        private readonly Dictionary<UIElement, Func<Point>> _popupOffsets = new Dictionary<UIElement, Func<Point>>();
        private bool _queued, _running;

        /// <summary>The size the host gives the root visual.</summary>
        public Size HostSize = new Size(1024, 768);

        public IEnumerable<UIElement> Roots { get { var roots = new List<UIElement>(_roots); roots.Reverse(); return roots; } }

        /// <summary>Shows a tree: the root visual fills the host; a popup's child sits at its offset with its own size.</summary>
        public void AddRoot(UIElement root, Func<Point> popupOffset = null)
        {
            if (!_roots.Contains(root)) _roots.Add(root);
            if (popupOffset != null) _popupOffsets[root] = popupOffset;
            root.SetLive(true);
        }

        public void RemoveRoot(UIElement root) { _roots.Remove(root); _popupOffsets.Remove(root); root.SetLive(false); }

        public void Joined(UIElement element)
        {
            var fe = element as FrameworkElement;
            if (fe != null) _pendingLoaded.Add(fe);
        }

        public void Invalidate(UIElement element)
        {
            if (_queued || !element.IsLive) return;
            _queued = true;
            Dispatcher.Current.BeginInvoke(new Action(UpdateLayout));
        }

        public void UpdateLayout()
        {
            if (_running) return;
            _running = true;
            try
            {
                _queued = false;
                for (int pass = 0; pass < 10; pass++)
                {
                    foreach (var root in _roots.ToArray())
                    {
                        Func<Point> offset;
                        if (_popupOffsets.TryGetValue(root, out offset))
                        {
                            root.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                            root.Arrange(new Rect(offset(), root.DesiredSize));
                        }
                        else
                        {
                            // The root visual always gets the fixed HostSize, 1024 by 768 unless
                            // the host sets it, while Silverlight sizes the root visual to the
                            // plug-in's content area.
                            root.Measure(HostSize);
                            root.Arrange(new Rect(new Point(), HostSize));
                        }
                    }
                    if (_pendingLoaded.Count == 0) break;
                    var loaded = _pendingLoaded.ToArray();
                    _pendingLoaded.Clear();
                    foreach (var element in loaded) if (element.IsLive) element.RaiseLoaded();
                }
                var all = new List<FrameworkElement>();
                foreach (var root in _roots.ToArray()) Collect(root, all);
                foreach (var element in all) element.RaiseSizeChangedIfNeeded();
                foreach (var element in all) element.RaiseLayoutUpdated();
            }
            finally
            {
                _running = false;
            }
        }

        private static void Collect(UIElement element, List<FrameworkElement> all)
        {
            var fe = element as FrameworkElement;
            if (fe != null) all.Add(fe);
            foreach (var child in element.VisualChildren) Collect(child, all);
        }
    }
}
