/*
 * UI tests that load controls and XAML, then check the visual tree, template parts, resource
 * lookup, template bindings and visual states that result. A depth-first search helper finds the
 * first element of a type so that each test can reach parts built by a template without knowing
 * where they sit.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using BRINENOR.Utils.Windows;
using BRINENOR.Utils.Windows.Interactivity;
using Xunit;

namespace Libraries.Tests
{
    /// <summary>
    /// xUnit runs the tests in one collection one after another, so tests that share UI state do
    /// not run in parallel.
    /// </summary>
    [Collection("UI")]
    public class XamlTests
    {
        private sealed class MarkAdorner : Adorner<Canvas> { }

        /// <summary>
        /// Searches depth-first in pre-order and returns the first match, which may be the root
        /// itself. It returns null when nothing in the subtree matches, so a caller may get null
        /// back.
        /// </summary>
        private static T Find<T>(DependencyObject root) where T : DependencyObject
        {
            if (root is T) return (T)root;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                T found = Find<T>(VisualTreeHelper.GetChild(root, i));
                if (found != null) return found;
            }
            return null;
        }

        [Fact]
        public void ErrorWindow_shows_the_message_from_its_xaml_page_and_OK_closes_it()
        {
            ErrorWindow.Show("The server did not answer.");

            // Takes the most recently opened popup, so this relies on Show having opened one and
            // on no other popup opening after it.
            var window = (ErrorWindow)Popup.OpenPopups.Last().Child;
            window.Dispatcher.ProcessQueue();
            Assert.True(window.IsOpen);
            // The first TextBlock in the tree is taken to be the one that shows the message.
            Assert.Equal("The server did not answer.", Find<TextBlock>(window).Text);

            var ok = Find<Button>(window);
            Assert.Equal("OK", ok.Content);
            // Finds the button's centre in root coordinates, because TransformToVisual(null) maps
            // to the root. For example, an 80 by 24 button gives the local point (40, 12), which
            // is then moved by the button's offset.
            Point center = ok.TransformToVisual(null).Transform(new Point(ok.ActualWidth / 2, ok.ActualHeight / 2));
            // A press and release at the same point make a click on the button.
            InputManager.MouseLeftButtonDown(center);
            InputManager.MouseLeftButtonUp(center);

            // After the click, the test expects the window to be closed, the result to be true,
            // and the window's popup to be removed from the open list.
            Assert.False(window.IsOpen);
            Assert.True(window.DialogResult);
            Assert.DoesNotContain(Popup.OpenPopups, p => p.Child == window);
            Assert.Equal("OK", ErrorWindowResource.OK);
        }

        [Fact]
        public void CompositeAdorner_takes_its_theme_template_and_puts_its_adorners_in_the_Container_part()
        {
            var mark = new MarkAdorner();
            var composite = new CompositeAdorner<Canvas>(mark);

            // ApplyTemplate returns true only when it builds a new visual tree, so this checks
            // that a template was found.
            Assert.True(composite.ApplyTemplate());

            // The root of the template is expected to be the Grid named Container, with the
            // adorner as its only child.
            var container = (Grid)VisualTreeHelper.GetChild(composite, 0);
            Assert.Equal("Container", container.Name);
            Assert.Same(mark, container.Children.Single());
        }

        [Fact]
        public void A_style_from_the_resources_gives_a_template_whose_TemplateBinding_follows_the_templated_parent()
        {
            var page = (Grid)XamlReader.Load(
                @"<Grid xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
                    <Grid.Resources>
                      <SolidColorBrush x:Key=""Edge"" Color=""#FF102030"" />
                      <Style x:Key=""Framed"" TargetType=""ContentControl"">
                        <Setter Property=""Padding"" Value=""1,2"" />
                        <Setter Property=""Template"">
                          <Setter.Value>
                            <ControlTemplate TargetType=""ContentControl"">
                              <Border x:Name=""Frame"" BorderBrush=""{StaticResource Edge}"" Padding=""{TemplateBinding Padding}"">
                                <ContentPresenter />
                              </Border>
                            </ControlTemplate>
                          </Setter.Value>
                        </Setter>
                      </Style>
                    </Grid.Resources>
                    <ContentControl x:Name=""Box"" Style=""{StaticResource Framed}"" Content=""text"" Grid.Row=""0"" />
                  </Grid>");
            var box = (ContentControl)page.FindName("Box");

            box.ApplyTemplate();
            var frame = (Border)VisualTreeHelper.GetChild(box, 0);
            Assert.Equal("Frame", frame.Name);
            // Checks for the same brush instance, because StaticResource puts the dictionary
            // object itself into the template.
            Assert.Same(page.Resources["Edge"], frame.BorderBrush);
            // Padding "1,2" means 1 on the left and right and 2 on the top and bottom, which is
            // Thickness(1, 2, 1, 2).
            Assert.Equal(new Thickness(1, 2, 1, 2), frame.Padding);

            // TemplateBinding keeps following the templated parent, so a later change to Padding
            // reaches the Border.
            box.Padding = new Thickness(5);
            Assert.Equal(new Thickness(5), frame.Padding);
        }
            [Fact]
        public void GoToState_finds_the_states_that_the_template_root_declares()
        {
            var style = (Style)XamlReader.Load(
                @"<Style xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"" TargetType=""ContentControl"">
                    <Setter Property=""Template"">
                      <Setter.Value>
                        <ControlTemplate TargetType=""ContentControl"">
                          <Grid>
                            <VisualStateManager.VisualStateGroups>
                              <VisualStateGroup x:Name=""CommonStates"">
                                <VisualStateGroup.Transitions><VisualTransition GeneratedDuration=""0:0:0.2"" /></VisualStateGroup.Transitions>
                                <VisualState x:Name=""Normal"" />
                                <VisualState x:Name=""Connected""><Storyboard><DoubleAnimation To=""1"" /></Storyboard></VisualState>
                              </VisualStateGroup>
                            </VisualStateManager.VisualStateGroups>
                          </Grid>
                        </ControlTemplate>
                      </Setter.Value>
                    </Setter>
                  </Style>");
            var control = new ContentControl { Style = style };
            control.ApplyTemplate();

            // GoToState looks for state groups on the template root, so Connected is found and
            // Pressed is not.
            Assert.True(VisualStateManager.GoToState(control, "Connected", true));
            Assert.False(VisualStateManager.GoToState(control, "Pressed", true));
            // Index 0 is CommonStates, the only group. CurrentState is set even though a 0.2
            // second transition was asked for.
            var group = (VisualStateGroup)VisualStateManager.GetVisualStateGroups((FrameworkElement)VisualTreeHelper.GetChild(control, 0))[0];
            Assert.Equal("Connected", group.CurrentState.Name);
        }
    }
}
