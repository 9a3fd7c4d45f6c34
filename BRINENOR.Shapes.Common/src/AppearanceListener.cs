/*
 * Mirrors thirteen appearance properties of an IShape into dependency properties of its own, and
 * raises AppearanceChanged whenever one of them changes. The constructor stores the shape and
 * seeds each property with the shape's current value. It then binds each property to the
 * same-named property of the shape, so later changes on the shape reach the matching change
 * callback. Each callback builds an Appearance from Target, puts the property's previous value
 * into it and passes it with the shape to the event. Unbind clears every value and binding, after
 * which the shape's changes no longer arrive here.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using BRINENOR.Utils;

namespace BRINENOR.Shapes.Common
{
    /// <summary>
    /// Derives from FrameworkElement so that it can hold dependency properties and call SetBinding
    /// on them.
    /// </summary>
    public sealed class AppearanceListener : FrameworkElement
    {
        #region Fields and Dependency Property

        /// <summary>
        /// None of the thirteen registrations gives a default value, so WPF supplies one: null for
        /// the reference types (Brush, DoubleCollection, FontFamily, TextDecorationCollection) and
        /// default(T) for the value types. These defaults matter because Unbind drops every
        /// property back to them.
        /// </summary>
        public static readonly DependencyProperty OverrideBackgroundProperty = DependencyProperty.Register(
            "OverrideBackground",
            typeof(Brush),
            typeof(AppearanceListener),
            new PropertyMetadata(OnOverrideBackgroundChanged));

        public static readonly DependencyProperty OverrideBorderBrushProperty = DependencyProperty.Register(
            "OverrideBorderBrush",
            typeof(Brush),
            typeof(AppearanceListener),
            new PropertyMetadata(OnOverrideBorderBrushChanged));

        public static readonly DependencyProperty OverrideBorderDashArrayProperty = DependencyProperty.Register(
            "OverrideBorderDashArray",
            typeof(DoubleCollection),
            typeof(AppearanceListener),
            new PropertyMetadata(OnOverrideBorderDashArrayChanged));

        public static readonly DependencyProperty OverrideBorderThicknessProperty = DependencyProperty.Register(
            "OverrideBorderThickness",
            typeof(Thickness),
            typeof(AppearanceListener),
            new PropertyMetadata(OnOverrideBorderThicknessChanged));

        public static readonly DependencyProperty OverrideFontFamilyProperty = DependencyProperty.Register(
            "OverrideFontFamily",
            typeof(FontFamily),
            typeof(AppearanceListener),
            new PropertyMetadata(OnOverrideFontFamilyChanged));

        /// <summary>
        /// Registered as double, so its WPF default is 0.0 and its callback converts the old value
        /// with To&lt;double&gt;().
        /// </summary>
        public static readonly DependencyProperty OverrideFontSizeProperty = DependencyProperty.Register(
            "OverrideFontSize",
            typeof(double),
            typeof(AppearanceListener),
            new PropertyMetadata(OnOverrideFontSizeChanged));

        public static readonly DependencyProperty OverrideFontStretchProperty = DependencyProperty.Register(
            "OverrideFontStretch",
            typeof(FontStretch),
            typeof(AppearanceListener),
            new PropertyMetadata(OnOverrideFontStretchChanged));

        public static readonly DependencyProperty OverrideFontStyleProperty = DependencyProperty.Register(
            "OverrideFontStyle",
            typeof(FontStyle),
            typeof(AppearanceListener),
            new PropertyMetadata(OnOverrideFontStyleChanged));

        public static readonly DependencyProperty OverrideFontWeightProperty = DependencyProperty.Register(
            "OverrideFontWeight",
            typeof(FontWeight),
            typeof(AppearanceListener),
            new PropertyMetadata(OnOverrideFontWeightChanged));

        public static readonly DependencyProperty OverrideForegroundProperty = DependencyProperty.Register(
            "OverrideForeground",
            typeof(Brush),
            typeof(AppearanceListener),
            new PropertyMetadata(OnOverrideForegroundChanged));

        public static readonly DependencyProperty OverrideTextAlignmentProperty = DependencyProperty.Register(
            "OverrideTextAlignment",
            typeof(TextAlignment),
            typeof(AppearanceListener),
            new PropertyMetadata(OnOverrideTextAlignmentChanged));

        public static readonly DependencyProperty OverrideTextDecorationsProperty = DependencyProperty.Register(
            "OverrideTextDecorations",
            typeof(TextDecorationCollection),
            typeof(AppearanceListener),
            new PropertyMetadata(OnOverrideTextDecorationsChanged));

        public static readonly DependencyProperty OverrideTextWrappingProperty = DependencyProperty.Register(
            "OverrideTextWrapping",
            typeof(TextWrapping),
            typeof(AppearanceListener),
            new PropertyMetadata(OnOverrideTextWrappingChanged));

        /// <summary>
        /// Backing delegate for AppearanceChanged; the custom accessors replace it as a whole
        /// through Interlocked.CompareExchange, and the raiser copies it to a local before invoking
        /// it.
        /// </summary>
        private EventHandler<ValueChangedEventArgs<IShape, Appearance>> appearanceChanged;

        /// <summary>
        /// The shape passed to the constructor; it is the source of every binding and the subject
        /// of every raised event.
        /// </summary>
        private IShape target;

        #endregion /* Fields and Dependency Property */

        #region Events

        /// <summary>
        /// Hand-written accessors that update the delegate field without a lock. Delegates are
        /// immutable, so each add or remove builds a new delegate and swaps it in only if the field
        /// still holds the delegate it was built from.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<IShape, Appearance>> AppearanceChanged
        {
            add
            {
                EventHandler<ValueChangedEventArgs<IShape, Appearance>> handler = appearanceChanged;
                EventHandler<ValueChangedEventArgs<IShape, Appearance>> assumed;

                do
                {
                    assumed = handler;

                    EventHandler<ValueChangedEventArgs<IShape, Appearance>> evaluated =
                        (EventHandler<ValueChangedEventArgs<IShape, Appearance>>)Delegate.Combine(assumed, value);

                    // CompareExchange writes evaluated only when the field still equals assumed,
                    // and returns what the field held. If another thread changed the field after
                    // it was read, handler differs from assumed and the loop retries on the newer
                    // delegate, so no subscription is lost. Example: threads A and B both read
                    // null; A swaps in its handler; B's exchange fails and returns A's handler,
                    // and B combines onto it in the next pass.
                    handler = Interlocked.CompareExchange(ref appearanceChanged, evaluated, assumed);
                } while (handler != assumed);
            }

            // Same retry loop as add, using Delegate.Remove. Removing a handler that is not
            // subscribed leaves the delegate unchanged, so the exchange succeeds on the first pass
            // unless another thread intervenes.
            remove
            {
                EventHandler<ValueChangedEventArgs<IShape, Appearance>> handler = appearanceChanged;
                EventHandler<ValueChangedEventArgs<IShape, Appearance>> assumed;

                do
                {
                    assumed = handler;

                    EventHandler<ValueChangedEventArgs<IShape, Appearance>> evaluated =
                        (EventHandler<ValueChangedEventArgs<IShape, Appearance>>)Delegate.Remove(assumed, value);

                    handler = Interlocked.CompareExchange(ref appearanceChanged, evaluated, assumed);
                } while (handler != assumed);
            }
        }

        /// <summary>
        /// Raises AppearanceChanged with this listener as sender; it is called only from the static
        /// change callbacks.
        /// </summary>
        private void OnAppearanceChanged(ValueChangedEventArgs<IShape, Appearance> e)
        {
            // Reading the field once into a local means a remove on another thread, between the
            // null check and the call, cannot turn the invoked delegate into null.
            EventHandler<ValueChangedEventArgs<IShape, Appearance>> handler = appearanceChanged;

            if (handler != null)
                handler(this, e);
        }

        #endregion /* Events */

        #region Constructor

        public AppearanceListener(IShape shape)
        {
            // A null shape is rejected before anything else, since every binding uses it as source
            // and every callback passes it on.
            Contract.Requires<ArgumentNullException>(shape != null,
                "Shape cannot be null.");

            // Target must be set before the SetValue calls below, because each of them can run a
            // change callback, and the callbacks build their Appearance from listener.Target.
            Target = shape;

            // Initialize
            this.SetValue(OverrideBackgroundProperty, shape.Background);
            // A seed SetValue runs the matching change callback whenever the shape's value differs
            // from the WPF default. No handler can be subscribed while the constructor runs, so
            // these calls raise the event to no one.
            this.SetValue(OverrideBorderBrushProperty, shape.BorderBrush);
            this.SetValue(OverrideBorderDashArrayProperty, shape.BorderDashArray);
            this.SetValue(OverrideBorderThicknessProperty, shape.BorderThickness);
            this.SetValue(OverrideFontFamilyProperty, shape.FontFamily);
            this.SetValue(OverrideFontSizeProperty, shape.FontSize);
            this.SetValue(OverrideFontStretchProperty, shape.FontStretch);
            this.SetValue(OverrideFontStyleProperty, shape.FontStyle);
            this.SetValue(OverrideFontWeightProperty, shape.FontWeight);
            this.SetValue(OverrideForegroundProperty, shape.Foreground);
            this.SetValue(OverrideTextAlignmentProperty, shape.TextAlignment);
            this.SetValue(OverrideTextDecorationsProperty, shape.TextDecorations);
            this.SetValue(OverrideTextWrappingProperty, shape.TextWrapping);

            // Register
            this.SetBinding(OverrideBackgroundProperty, new Binding("Background")
            {
                Source = Target
            });

            // Like the Background binding above, each binding uses the default mode for a property
            // registered with plain PropertyMetadata, which is one-way from the shape to this
            // listener. The binding replaces the seeded local value, and from then on the callback
            // runs each time the bound value differs from the one currently held.
            this.SetBinding(OverrideBorderBrushProperty, new Binding("BorderBrush")
            {
                Source = Target
            });

            this.SetBinding(OverrideBorderDashArrayProperty, new Binding("BorderDashArray")
            {
                Source = Target
            });

            this.SetBinding(OverrideBorderThicknessProperty, new Binding("BorderThickness")
            {
                Source = Target
            });

            this.SetBinding(OverrideFontFamilyProperty, new Binding("FontFamily")
            {
                Source = Target
            });

            this.SetBinding(OverrideFontSizeProperty, new Binding("FontSize")
            {
                Source = Target
            });

            this.SetBinding(OverrideFontStretchProperty, new Binding("FontStretch")
            {
                Source = Target
            });

            this.SetBinding(OverrideFontStyleProperty, new Binding("FontStyle")
            {
                Source = Target
            });

            this.SetBinding(OverrideFontWeightProperty, new Binding("FontWeight")
            {
                Source = Target
            });

            this.SetBinding(OverrideForegroundProperty, new Binding("Foreground")
            {
                Source = Target
            });

            this.SetBinding(OverrideTextAlignmentProperty, new Binding("TextAlignment")
            {
                Source = Target
            });

            this.SetBinding(OverrideTextDecorationsProperty, new Binding("TextDecorations")
            {
                Source = Target
            });

            this.SetBinding(OverrideTextWrappingProperty, new Binding("TextWrapping")
            {
                Source = Target
            });
        }

        #endregion /* Constructor */

        #region Properties

        /// <summary>
        /// Set only in the constructor; the private setter keeps callers from pointing the listener
        /// at another shape while the bindings still use the first one as source.
        /// </summary>
        public IShape Target
        {
            get { return target; }
            private set { target = value; }
        }

        #endregion /* Properties */

        #region Methods

        /// <summary>
        /// Each of the thirteen callbacks follows this pattern: cast the sender, build an
        /// Appearance from Target, overwrite the one property that changed with e.OldValue, and
        /// raise AppearanceChanged. The new value is not placed in the event args; it is what this
        /// listener's property now holds.
        /// </summary>
        private static void OnOverrideBackgroundChanged(
            DependencyObject o,
            DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only for AppearanceListener, so the cast is expected to
            // succeed; the null check skips the work if it does not.
            AppearanceListener listener = o as AppearanceListener;

            if (listener != null)
            {
                Appearance oldAppearance = new Appearance(listener.Target);
                // Only Background is taken from OldValue, converted to the property's type by the
                // To<Brush>() extension.
                oldAppearance.Background = e.OldValue.To<Brush>();

                // A handler receives the shape together with the Appearance that holds the
                // previous value.
                listener.OnAppearanceChanged(new ValueChangedEventArgs<IShape, Appearance>(listener.Target, oldAppearance));
            }
        }

        private static void OnOverrideBorderBrushChanged(
            DependencyObject o,
            DependencyPropertyChangedEventArgs e)
        {
            AppearanceListener listener = o as AppearanceListener;

            if (listener != null)
            {

                Appearance oldAppearance = new Appearance(listener.Target);
                oldAppearance.BorderBrush = e.OldValue.To<Brush>();

                listener.OnAppearanceChanged(new ValueChangedEventArgs<IShape, Appearance>(listener.Target, oldAppearance)); 
            }
        }

        private static void OnOverrideBorderDashArrayChanged(
            DependencyObject o,
            DependencyPropertyChangedEventArgs e)
        {
            AppearanceListener listener = o as AppearanceListener;

            if (listener != null)
            {
                Appearance oldAppearance = new Appearance(listener.Target);
                oldAppearance.BorderDashArray = e.OldValue.To<DoubleCollection>();

                listener.OnAppearanceChanged(new ValueChangedEventArgs<IShape, Appearance>(listener.Target, oldAppearance));
            }
        }

        private static void OnOverrideBorderThicknessChanged(
            DependencyObject o,
            DependencyPropertyChangedEventArgs e)
        {
            AppearanceListener listener = o as AppearanceListener;

            if (listener != null)
            {
                Appearance oldAppearance = new Appearance(listener.Target);
                // Example: a BorderThickness of 1 on all sides replaced by 2 gives an Appearance
                // whose BorderThickness is the old Thickness of 1.
                oldAppearance.BorderThickness = e.OldValue.To<Thickness>();

                listener.OnAppearanceChanged(new ValueChangedEventArgs<IShape, Appearance>(listener.Target, oldAppearance));
            }
        }

        private static void OnOverrideFontFamilyChanged(
            DependencyObject o,
            DependencyPropertyChangedEventArgs e)
        {
            AppearanceListener listener = o as AppearanceListener;

            if (listener != null)
            {
                Appearance oldAppearance = new Appearance(listener.Target);
                oldAppearance.FontFamily = e.OldValue.To<FontFamily>();

                listener.OnAppearanceChanged(new ValueChangedEventArgs<IShape, Appearance>(listener.Target, oldAppearance));
            }
        }

        private static void OnOverrideFontSizeChanged(
            DependencyObject o,
            DependencyPropertyChangedEventArgs e)
        {
            AppearanceListener listener = o as AppearanceListener;

            if (listener != null)
            {
                Appearance oldAppearance = new Appearance(listener.Target);
                // Example: the shape's FontSize goes from 12 to 14; the binding pushes 14 here,
                // e.OldValue is 12, and the raised event's Appearance has FontSize 12.
                oldAppearance.FontSize = e.OldValue.To<double>();

                listener.OnAppearanceChanged(new ValueChangedEventArgs<IShape, Appearance>(listener.Target, oldAppearance));
            }
        }

        private static void OnOverrideFontStretchChanged(
            DependencyObject o,
            DependencyPropertyChangedEventArgs e)
        {
            AppearanceListener listener = o as AppearanceListener;

            if (listener != null)
            {
                Appearance oldAppearance = new Appearance(listener.Target);
                oldAppearance.FontStretch = e.OldValue.To<FontStretch>();

                listener.OnAppearanceChanged(new ValueChangedEventArgs<IShape, Appearance>(listener.Target, oldAppearance));
            }
        }

        private static void OnOverrideFontStyleChanged(
            DependencyObject o,
            DependencyPropertyChangedEventArgs e)
        {
            AppearanceListener listener = o as AppearanceListener;

            if (listener != null)
            {
                Appearance oldAppearance = new Appearance(listener.Target);
                oldAppearance.FontStyle = e.OldValue.To<FontStyle>();

                listener.OnAppearanceChanged(new ValueChangedEventArgs<IShape, Appearance>(listener.Target, oldAppearance));
            }
        }

        private static void OnOverrideFontWeightChanged(
            DependencyObject o,
            DependencyPropertyChangedEventArgs e)
        {
            AppearanceListener listener = o as AppearanceListener;

            if (listener != null)
            {
                Appearance oldAppearance = new Appearance(listener.Target);
                oldAppearance.FontWeight = e.OldValue.To<FontWeight>();

                listener.OnAppearanceChanged(new ValueChangedEventArgs<IShape, Appearance>(listener.Target, oldAppearance));
            }
        }

        private static void OnOverrideForegroundChanged(
            DependencyObject o,
            DependencyPropertyChangedEventArgs e)
        {
            AppearanceListener listener = o as AppearanceListener;

            if (listener != null)
            {
                Appearance oldAppearance = new Appearance(listener.Target);
                oldAppearance.Foreground = e.OldValue.To<Brush>();

                listener.OnAppearanceChanged(new ValueChangedEventArgs<IShape, Appearance>(listener.Target, oldAppearance));
            }
        }

        private static void OnOverrideTextAlignmentChanged(
            DependencyObject o,
            DependencyPropertyChangedEventArgs e)
        {
            AppearanceListener listener = o as AppearanceListener;

            if (listener != null)
            {
                Appearance oldAppearance = new Appearance(listener.Target);
                oldAppearance.TextAlignment = e.OldValue.To<TextAlignment>();

                listener.OnAppearanceChanged(new ValueChangedEventArgs<IShape, Appearance>(listener.Target, oldAppearance));
            }
        }

        private static void OnOverrideTextDecorationsChanged(
            DependencyObject o,
            DependencyPropertyChangedEventArgs e)
        {
            AppearanceListener listener = o as AppearanceListener;

            if (listener != null)
            {
                Appearance oldAppearance = new Appearance(listener.Target);
                // As with the brushes, the old value of this reference-typed property goes into
                // the Appearance as the object the property held before the change.
                oldAppearance.TextDecorations = e.OldValue.To<TextDecorationCollection>();

                listener.OnAppearanceChanged(new ValueChangedEventArgs<IShape, Appearance>(listener.Target, oldAppearance));
            }
        }

        private static void OnOverrideTextWrappingChanged(
            DependencyObject o,
            DependencyPropertyChangedEventArgs e)
        {
            AppearanceListener listener = o as AppearanceListener;

            if (listener != null)
            {
                Appearance oldAppearance = new Appearance(listener.Target);
                oldAppearance.TextWrapping = e.OldValue.To<TextWrapping>();

                listener.OnAppearanceChanged(new ValueChangedEventArgs<IShape, Appearance>(listener.Target, oldAppearance));
            }
        }

        /// <summary>
        /// Clears each property's local value, which also removes the binding set in the
        /// constructor. Every property then drops to its WPF default, so each one whose value
        /// differed from that default runs its callback and raises AppearanceChanged, with the
        /// shape's last value as the old value. One call can therefore raise up to thirteen events.
        /// Later changes on the shape are no longer reported.
        /// </summary>
        public void Unbind()
        {
            this.ClearValue(OverrideBackgroundProperty);
            this.ClearValue(OverrideBorderBrushProperty);
            this.ClearValue(OverrideBorderDashArrayProperty);
            this.ClearValue(OverrideBorderThicknessProperty);
            this.ClearValue(OverrideFontFamilyProperty);
            this.ClearValue(OverrideFontSizeProperty);
            this.ClearValue(OverrideFontStretchProperty);
            this.ClearValue(OverrideFontStyleProperty);
            this.ClearValue(OverrideFontWeightProperty);
            this.ClearValue(OverrideForegroundProperty);
            this.ClearValue(OverrideTextAlignmentProperty);
            this.ClearValue(OverrideTextDecorationsProperty);
            this.ClearValue(OverrideTextWrappingProperty);
        }

        #endregion /* Methods */
    }
}
