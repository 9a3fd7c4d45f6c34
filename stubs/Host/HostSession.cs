// Stands in for the host page, the CRM form's script and the Silverlight plug-in. The page script is
// played by filling HtmlPage.Window (Xrm.Page.context.getServerUrl, parent.Xrm.Page.data.entity.save,
// OpenCRMwindow, confirm, open); the application starts as the plug-in starts it; one UI thread pumps
// the dispatcher; the user's input comes as command lines and each one prints what happened.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Printing;
using System.Windows.Threading;

namespace Host
{
    /// <summary>
    /// The command interpreter: call Start once, then Run for each line. Printing goes to the writer
    /// given (and each call also returns what it printed); confirm questions read from the reader.
    /// Silverlight's state is static: one session per process.
    /// </summary>
    public sealed class HostSession
    {
        public const string Commands =
            "click NAME | dblclick|rclick NAME [X Y] | select NAME TEXT | type NAME TEXT | down|move|up NAME X Y | ctrl on|off | key KEY | " +
            "script SaveDiagram true|false | script IsDirty | script RefreshNode NAME | size W H | dump | wait MS | quit";

        private static readonly TimeSpan QuietTime = TimeSpan.FromMilliseconds(300);
        private static readonly TimeSpan PumpLimit = TimeSpan.FromSeconds(5);

        private readonly TextReader _input;
        private readonly TextWriter _output;
        private readonly string _serverUrl;
        private TextWriter _out;
        private Dispatcher _dispatcher;
        private int _printedReported;

        public HostSession(TextReader input, TextWriter output, string serverUrl)
        {
            _input = input;
            _output = _out = output;
            _serverUrl = serverUrl;
            PlayPageScript();
        }

        public Application App { get; private set; }
        public bool HasQuit { get; private set; }

        /// <summary>The caller's own commands by name: each gets the line's words and returns the line it prints.</summary>
        public IDictionary<string, Func<string[], string>> MoreCommands { get; } = new Dictionary<string, Func<string[], string>>();

        /// <summary>Starts the application as the plug-in does, then runs the UI thread until it is quiet.</summary>
        public string Start(Func<Application> createApp, IDictionary<string, string> initParams)
        {
            return Capture(() =>
            {
                _out.WriteLine("start: server " + _serverUrl + (initParams.ContainsKey("id") ? ", id=" + initParams["id"] : ", no id"));
                // Any element gives the one dispatcher; pumping it makes this thread the UI thread,
                // with the SynchronizationContext that WCF replies come back through.
                _dispatcher = new TextBlock().Dispatcher;
                _dispatcher.ProcessQueue();
                try
                {
                    App = createApp();
                    App.Start(initParams);
                }
                catch (Exception ex)
                {
                    Unhandled(ex);
                }
                Pump(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(20));
                _out.WriteLine("ready; commands: " + Commands + string.Concat(MoreCommands.Keys.Select(k => " | " + k)));
            });
        }

        /// <summary>Runs one command line and returns what it printed.</summary>
        public string Run(string line)
        {
            return Capture(() =>
            {
                _out.WriteLine("> " + line);
                try
                {
                    Execute(line.Trim());
                }
                catch (CommandError e)
                {
                    _out.WriteLine("error: " + e.Message);
                }
                catch (Exception ex)
                {
                    Unhandled(ex);
                }
                // A real plug-in's UI thread keeps running its message loop between user actions.
                // Here the dispatcher runs only inside Start, Run and the wait command. So timer
                // ticks and WCF replies that arrive after a command's pump has stopped are handled
                // only during the next command.
                if (!HasQuit) Pump(QuietTime, PumpLimit);
                ReportPrinted();
            });
        }

        #region Page script

        private void PlayPageScript()
        {
            var context = new ScriptObject();
            // In CRM 2011, getServerUrl returns the organization's server URL as the form's page
            // works it out; here it always returns the URL given to the constructor and ignores
            // its arguments.
            context.SetProperty("getServerUrl", Function(args => _serverUrl));
            var entity = new ScriptObject();
            // In CRM 2011, Xrm.Page.data.entity.save saves the form's record. Here it only prints
            // the call with its first argument and returns null, so nothing is sent to the server
            // and no save events follow.
            entity.SetProperty("save", Function(args => Print("Xrm.Page.data.entity.save(" + Arg(args, 0) + ")")));
            var data = new ScriptObject();
            data.SetProperty("entity", entity);
            var page = new ScriptObject();
            page.SetProperty("context", context);
            page.SetProperty("data", data);
            var xrm = new ScriptObject();
            xrm.SetProperty("Page", page);
            var parent = new ScriptObject();
            parent.SetProperty("Xrm", xrm);

            HtmlWindow window = HtmlPage.Window;
            window.SetProperty("Xrm", xrm);
            window.SetProperty("parent", parent);
            window.SetProperty("OpenCRMwindow", Function(args => Print("OpenCRMwindow " + Arg(args, 0) + " " + Arg(args, 1))));
            // A browser's window.confirm shows a modal OK/Cancel dialog and returns true for OK.
            // Here the question is printed and the answer is read as one line from the session's
            // reader, which blocks the UI thread until that line arrives.
            window.SetProperty("confirm", Function(args => Confirm(Arg(args, 0))));
            // A browser's window.open opens a new window or tab and returns a reference to it.
            // Here only the first argument is printed and null is returned, so callers get no
            // window object back and further arguments such as the window name or features are
            // dropped.
            window.SetProperty("open", Function(args => Print("open " + Arg(args, 0))));
        }

        private static Func<object[], object> Function(Func<object[], object> body) { return body; }

        private static string Arg(object[] args, int index) { return args != null && index < args.Length ? Convert.ToString(args[index], CultureInfo.InvariantCulture) : ""; }

        private object Print(string text)
        {
            _out.WriteLine(text);
            return null;
        }

        private object Confirm(string question)
        {
            _out.Write("confirm: " + question + " [y/n] ");
            _out.Flush();
            string answer = _input.ReadLine();
            _out.WriteLine(answer ?? "");
            // The answer counts as OK only if it starts with y or Y after trimming. Any other
            // answer, or an ended input where ReadLine gives null, counts as Cancel.
            return answer != null && answer.Trim().StartsWith("y", StringComparison.OrdinalIgnoreCase);
        }

        #endregion
        #region Commands

        private sealed class CommandError : Exception
        {
            public CommandError(string message) : base(message) { }
        }

        private void Execute(string line)
        {
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            switch (words[0])
            {
                case "click":
                    Need(words, 2);
                    Click(Find(words[1]));
                    break;
                case "dblclick":
                case "rclick":
                    Need(words, 2);
                    FrameworkElement target = Find(words[1]);
                    Point at = words.Length >= 4 ? new Point(Number(words[2]), Number(words[3])) : new Point(target.ActualWidth / 2, target.ActualHeight / 2);
                    Click(target, at, words[0] == "rclick");
                    if (words[0] == "dblclick") Click(target, at);
                    break;
                case "select":
                    string[] parts = line.Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
                    Need(parts, 3);
                    Select(parts[1], parts[2].Trim());
                    break;
                case "type":
                    parts = line.Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
                    Need(parts, 3);
                    var textBox = Find(parts[1]) as TextBox;
                    if (textBox == null) throw new CommandError("'" + parts[1] + "' is not a text box");
                    textBox.Text = parts[2].Trim();
                    _out.WriteLine("typed '" + textBox.Text + "' in " + parts[1]);
                    break;
                case "down":
                case "move":
                case "up":
                    Need(words, 4);
                    Mouse(words[0], words[1], Number(words[2]), Number(words[3]));
                    break;
                case "ctrl":
                    Need(words, 2);
                    if (words[1] == "on") InputManager.Modifiers |= ModifierKeys.Control;
                    else if (words[1] == "off") InputManager.Modifiers &= ~ModifierKeys.Control;
                    else throw new CommandError("ctrl on|off");
                    _out.WriteLine("modifiers: " + InputManager.Modifiers);
                    break;
                case "key":
                    Need(words, 2);
                    Key key;
                    if (!Enum.TryParse(words[1], true, out key)) throw new CommandError("no key named '" + words[1] + "'");
                    InputManager.KeyDown(key);
                    InputManager.KeyUp(key);
                    _out.WriteLine("key " + key + " down and up");
                    break;
                case "script":
                    Need(words, 2);
                    Script(words[1], words.Skip(2).ToArray());
                    break;
                case "size":
                    Need(words, 3);
                    App.Resize(new Size(Number(words[1]), Number(words[2])));
                    _out.WriteLine("the page is now " + words[1] + "x" + words[2]);
                    break;
                case "dump":
                    Dump();
                    break;
                case "wait":
                    Need(words, 2);
                    double ms = Number(words[1]);
                    Pump(TimeSpan.FromMilliseconds(ms), TimeSpan.FromMilliseconds(ms));
                    break;
                case "quit":
                    HasQuit = true;
                    if (App != null) App.Shutdown();
                    _out.WriteLine("bye");
                    break;
                default:
                    Func<string[], string> more;
                    if (!MoreCommands.TryGetValue(words[0], out more)) throw new CommandError("unknown command '" + words[0] + "'; commands: " + Commands);
                    _out.WriteLine(more(words));
                    break;
            }
        }

        private static void Need(string[] words, int count)
        {
            if (words.Length < count) throw new CommandError("'" + words[0] + "' needs " + (count - 1) + " argument(s); commands: " + Commands);
        }

        private static double Number(string text)
        {
            double value;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) throw new CommandError("not a number: " + text);
            return value;
        }

        private void Click(FrameworkElement element)
        {
            Click(element, new Point(element.ActualWidth / 2, element.ActualHeight / 2));
        }

        private void Click(FrameworkElement element, Point at, bool right = false)
        {
            Point p = HostPoint(element, at.X, at.Y);
            _out.WriteLine((right ? "rclick " : "click ") + Describe(element) + " at " + Format(p) + " on " + Describe(InputManager.ElementAt(p)));
            if (right)
            {
                InputManager.MouseRightButtonDown(p);
                InputManager.MouseRightButtonUp(p);
                return;
            }
            InputManager.MouseLeftButtonDown(p);
            InputManager.MouseLeftButtonUp(p);
        }

        private void Mouse(string action, string name, double x, double y)
        {
            FrameworkElement element = Find(name);
            Point p = HostPoint(element, x, y);
            _out.WriteLine(action + " at " + Format(p) + " on " + Describe(InputManager.ElementAt(p)));
            if (action == "down") InputManager.MouseLeftButtonDown(p);
            else if (action == "move") InputManager.MouseMove(p);
            else InputManager.MouseLeftButtonUp(p);
        }

        private static Point HostPoint(FrameworkElement element, double x, double y)
        {
            element.UpdateLayout();
            return element.TransformToVisual(null).Transform(new Point(x, y));
        }

        private void Select(string name, string text)
        {
            var list = Find(name) as ItemsControl;
            PropertyInfo selected = list == null ? null : list.GetType().GetProperty("SelectedItem");
            if (selected == null) throw new CommandError("'" + name + "' is not a list with a selected item");
            foreach (object item in list.Items)
            {
                if (DisplayText(list, item) != text) continue;
                selected.SetValue(list, item);
                _out.WriteLine("selected '" + text + "' in " + name);
                return;
            }
            throw new CommandError("no item '" + text + "' in " + name + "; items: " + string.Join(" | ", list.Items.Cast<object>().Select(i => DisplayText(list, i))));
        }

        /// <summary>The text a list shows for an item: its DisplayMemberPath value, else its content or ToString().</summary>
        private static string DisplayText(ItemsControl list, object item)
        {
            if (item == null) return "";
            string path = list.DisplayMemberPath;
            if (!string.IsNullOrEmpty(path))
            {
                object value = item;
                foreach (string step in path.Split('.'))
                {
                    PropertyInfo property = value == null ? null : value.GetType().GetProperty(step);
                    value = property == null ? null : property.GetValue(value);
                }
                return Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
            }
            var container = item as ContentControl;
            if (container != null) return Convert.ToString(container.Content, CultureInfo.InvariantCulture) ?? "";
            return item.ToString();
        }

        /// <summary>Calls a scriptable member of the object registered as "mySLapp", as page script does.</summary>
        private void Script(string member, string[] args)
        {
            object target = HtmlPage.Plugin.GetProperty("mySLapp");
            if (target == null) throw new CommandError("nothing is registered as mySLapp");
            MethodInfo method = target.GetType().GetMethods().FirstOrDefault(m => m.Name == member && m.IsDefined(typeof(ScriptableMemberAttribute), true));
            if (method == null) throw new CommandError("mySLapp has no scriptable member " + member);
            ParameterInfo[] parameters = method.GetParameters();
            if (parameters.Length != args.Length) throw new CommandError(member + " takes " + parameters.Length + " argument(s)");
            var values = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                try { values[i] = Convert.ChangeType(args[i], parameters[i].ParameterType, CultureInfo.InvariantCulture); }
                catch (FormatException) { throw new CommandError("not a " + parameters[i].ParameterType.Name + ": " + args[i]); }
            }
            object result = method.Invoke(target, values);
            if (method.ReturnType == typeof(void)) _out.WriteLine("mySLapp." + member + " done");
            else _out.WriteLine("mySLapp." + member + " returned " + (result is bool ? ((bool)result ? "true" : "false") : Convert.ToString(result, CultureInfo.InvariantCulture)));
        }

        /// <summary>The printer stand-in's new pages: document name, page visual and its size.</summary>
        private void ReportPrinted()
        {
            lock (PrintDocument.Printed)
            {
                for (; _printedReported < PrintDocument.Printed.Count; _printedReported++)
                {
                    KeyValuePair<string, UIElement> page = PrintDocument.Printed[_printedReported];
                    _out.WriteLine("printed '" + page.Key + "': " + (page.Value == null ? "no page visual" : Describe(page.Value) + string.Format(CultureInfo.InvariantCulture, " {0:0.#}x{1:0.#}", page.Value.RenderSize.Width, page.Value.RenderSize.Height)));
                }
            }
        }

        #endregion
        #region The shown trees

        /// <summary>The shown trees, topmost first: the open popups (newest first), then the root visual.</summary>
        private IEnumerable<UIElement> Roots()
        {
            for (int i = Popup.OpenPopups.Count - 1; i >= 0; i--)
            {
                if (Popup.OpenPopups[i].Child != null) yield return Popup.OpenPopups[i].Child;
            }
            if (App != null && App.RootVisual != null) yield return App.RootVisual;
        }

        private FrameworkElement Find(string name)
        {
            foreach (UIElement root in Roots())
            {
                FrameworkElement found = FindIn(root, name);
                if (found != null) return found;
            }
            throw new CommandError("no element named '" + name + "' is shown");
        }

        private static FrameworkElement FindIn(DependencyObject node, string name)
        {
            var element = node as UIElement;
            if (element == null || element.Visibility == Visibility.Collapsed) return null;
            var framework = node as FrameworkElement;
            if (framework != null && framework.Name == name) return framework;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++)
            {
                FrameworkElement found = FindIn(VisualTreeHelper.GetChild(node, i), name);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>The screen: each shown tree, one line per element indented by depth.</summary>
        private void Dump()
        {
            if (App != null && App.RootVisual != null)
            {
                App.RootVisual.UpdateLayout();
                _out.WriteLine("[page]");
                DumpTree(App.RootVisual, 1);
            }
            for (int i = 0; i < Popup.OpenPopups.Count; i++)
            {
                if (Popup.OpenPopups[i].Child == null) continue;
                _out.WriteLine("[popup " + (i + 1) + "]");
                DumpTree(Popup.OpenPopups[i].Child, 1);
            }
        }

        private void DumpTree(DependencyObject node, int depth)
        {
            var element = node as UIElement;
            if (element == null || element.Visibility == Visibility.Collapsed) return;
            var line = new StringBuilder(new string(' ', depth * 2));
            line.Append(Describe(element));
            Point p = element.TransformToVisual(null).Transform(new Point());
            line.Append(" ").Append(Format(p)).Append(string.Format(CultureInfo.InvariantCulture, " {0:0.#}x{1:0.#}", element.RenderSize.Width, element.RenderSize.Height));
            string text = TextOf(element);
            if (text != null) line.Append(" \"").Append(text.Replace("\r", "").Replace("\n", "\\n")).Append('"');
            _out.WriteLine(line);
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++) DumpTree(VisualTreeHelper.GetChild(node, i), depth + 1);
        }

        private static string TextOf(UIElement element)
        {
            var textBlock = element as TextBlock;
            if (textBlock != null) return textBlock.Text;
            var textBox = element as TextBox;
            if (textBox != null) return textBox.Text;
            var content = element as ContentControl;
            if (content != null && content.Content is string) return (string)content.Content;
            var list = element as ItemsControl;
            PropertyInfo selected = list == null ? null : list.GetType().GetProperty("SelectedItem");
            if (selected != null)
            {
                object item = selected.GetValue(list);
                return item == null ? null : DisplayText(list, item);
            }
            return null;
        }

        private static string Describe(UIElement element)
        {
            if (element == null) return "nothing";
            var framework = element as FrameworkElement;
            string name = framework == null || string.IsNullOrEmpty(framework.Name) ? "" : " " + framework.Name;
            return element.GetType().Name + name;
        }

        private static string Format(Point p)
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.#},{1:0.#})", p.X, p.Y);
        }

        #endregion
        #region UI thread

        /// <summary>Runs the dispatcher queue until it has been quiet for a while, or the limit passes.</summary>
        private void Pump(TimeSpan quiet, TimeSpan limit)
        {
            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan lastWork = TimeSpan.Zero;
            // The loop ends either when the limit has passed or when nothing ran for the quiet
            // span. For example, with the quiet span of 300 ms and the limit of 5 s, work at 0.1 s
            // and 0.4 s keeps the loop going until about 0.7 s. With Start's 1 s and 20 s, the
            // first second of silence ends it. For wait, both spans equal the time given, so it
            // pumps for that long whatever runs.
            while (clock.Elapsed < limit && clock.Elapsed - lastWork < quiet)
            {
                bool worked;
                try
                {
                    worked = _dispatcher.WaitAndProcess(TimeSpan.FromMilliseconds(20));
                    // Due timer ticks are queued as the queue is run; they do not count as work.
                    if (!worked) _dispatcher.ProcessQueue();
                }
                catch (Exception ex)
                {
                    Unhandled(ex);
                    worked = true;
                }
                if (worked) lastWork = clock.Elapsed;
            }
        }

        /// <summary>What the plug-in does with an exception that no code caught: the application's UnhandledException.</summary>
        private void Unhandled(Exception ex)
        {
            while (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
            _out.WriteLine("exception: " + ex.GetType().FullName + ": " + ex.Message);
            string where = (ex.StackTrace ?? "").Split('\n').FirstOrDefault(l => l.Trim().StartsWith("at ")) ?? "";
            if (where.Length > 0) _out.WriteLine("  " + where.Trim());
            bool handled = false;
            try
            {
                // The real plug-in raises Application.UnhandledException on its own. Here the
                // exception is only printed and then passed to the application, and whether it
                // counts as handled is printed too. The session keeps running either way.
                handled = App != null && App.RaiseUnhandledException(ex);
            }
            catch (Exception inner)
            {
                while (inner is TargetInvocationException && inner.InnerException != null) inner = inner.InnerException;
                _out.WriteLine("exception in the UnhandledException handler: " + inner);
            }
            _out.WriteLine(handled ? "(handled by the application)" : "unhandled: " + ex);
        }

        #endregion

        /// <summary>Prints to the session's writer and keeps a copy as the call's result.</summary>
        private string Capture(Action action)
        {
            var copy = new StringWriter();
            TextWriter previous = _out;
            _out = new TeeWriter(_output, copy);
            try
            {
                action();
            }
            finally
            {
                _out.Flush();
                _out = previous;
            }
            return copy.ToString();
        }

        private sealed class TeeWriter : TextWriter
        {
            private readonly TextWriter _first, _second;
            public TeeWriter(TextWriter first, TextWriter second) { _first = first; _second = second; }
            public override Encoding Encoding { get { return _first.Encoding; } }
            public override void Write(char value) { _first.Write(value); _second.Write(value); }
            public override void Write(string value) { _first.Write(value); _second.Write(value); }
            public override void Flush() { _first.Flush(); _second.Flush(); }
        }
    }
}
