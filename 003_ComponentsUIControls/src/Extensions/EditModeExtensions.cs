using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Components.UI.Controls.Extensions
{
    /// <summary>
    /// A single process-wide edit-mode flag shared by every control that opts in through
    /// SupportsEditMode. Each control's EditModeEnabled mirrors that flag.
    /// </summary>
    public sealed class EditModeExtensions
    {
        private static bool bIsInEditMode = false;

        ///<summary>
        /// Raised whenever edit mode is toggled for the appropriate elements
        ///</summary>
        public static readonly RoutedEvent EditModeChangedEvent;

        ///<summary>
        /// Attached dependency property for determining editing state
        ///</summary>
        public static readonly DependencyProperty EditModeEnabledProperty;

        ///<summary>
        /// Attached dependency property for listening for Edit Mode changes
        ///</summary>
        public static readonly DependencyProperty SupportsEditModeProperty;

        /// <summary>
        /// Each control appears once, held weakly so that a closed control can still be collected.
        /// </summary>
        private static List<WeakReference> RegisteredControls = new List<WeakReference>();

        static EditModeExtensions()
        {
            SupportsEditModeProperty = DependencyProperty.RegisterAttached("SupportsEditMode", typeof(bool), typeof(EditModeExtensions), new PropertyMetadata(false, OnSupportsEditModeChanged));
            EditModeEnabledProperty = DependencyProperty.RegisterAttached("EditModeEnabled", typeof(bool), typeof(EditModeExtensions), new PropertyMetadata(false, OnEditModeEnabledChanged));
            // Direct routing means the event is raised only on the control itself and never
            // travels up or down the tree.
            EditModeChangedEvent = EventManager.RegisterRoutedEvent("EditModeChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(EditModeExtensions));
        }

        /// <summary>
        /// Sets all of the default values
        /// </summary>
        public static bool Initialize()
        {
            return true;
        }

        /// <summary>
        /// This getter also writes: a control whose stored value differs from the shared flag is
        /// overwritten with it. It always returns the shared flag.
        /// </summary>
        [DebuggerStepThrough]
        public static bool GetEditModeEnabled(DependencyObject obj)
        {
            if (obj != null
                && (bool)obj?.GetValue(EditModeEnabledProperty) != bIsInEditMode)
                obj?.SetValue(EditModeEnabledProperty, bIsInEditMode);

            return bIsInEditMode;
        }

        [DebuggerStepThrough]
        public static bool GetSupportsEditMode(DependencyObject obj)
        {
            return obj != null ? (bool)obj.GetValue(SupportsEditModeProperty) : false;
        }

        /// <summary>
        /// A new value updates the flag and pushes it to every registered control, whatever obj is.
        /// An unchanged value is written only to obj.
        /// </summary>
        [DebuggerStepThrough]
        public static void SetEditModeEnabled(DependencyObject obj, bool value)
        {
            if (bIsInEditMode != value)
            {
                bIsInEditMode = value;

                foreach (var control in RegisteredControls)
                {
                    (control.Target as DependencyObject)?.SetValue(EditModeEnabledProperty, bIsInEditMode);
                }
            }
            else
            {
                if (obj != null)
                    obj?.SetValue(EditModeEnabledProperty, bIsInEditMode);
            }
        }

        /// <summary>
        /// Registration happens only for true and only for a Control, and setting false never
        /// unregisters.
        /// </summary>
        [DebuggerStepThrough]
        public static void SetSupportsEditMode(DependencyObject obj, bool value)
        {
            if (obj != null)
            {
                obj?.SetValue(SupportsEditModeProperty, value);
                if (value)
                    TryRegisterControl(obj as Control);
            }
        }

        /// <summary>
        /// Runs on every change, including to false. Only a first-time Control registration syncs
        /// the flag here.
        /// </summary>
        private static void OnSupportsEditModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // when SupportsEditMode gets set with true, we need to track it
            if (TryRegisterControl(sender as Control))
                sender.SetValue(EditModeEnabledProperty, bIsInEditMode);
        }

        /// <summary>
        /// Every change on a Control raises EditModeChanged on that control, and a change made
        /// through a binding, style or SetValue updates the shared flag as the static setter does.
        /// </summary>
        private static void OnEditModeEnabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender is Control)
            {
                Control theControl = sender as Control;

                SetEditModeEnabled(theControl, (bool)args.NewValue);

                theControl?.RaiseEvent(new RoutedEventArgs(EditModeChangedEvent));
            }
        }

        // Provides access to the routed event so child UIElements can easily register for changes
        private static void AddEditModeChangedEvent(DependencyObject sender, RoutedEventHandler handler)
        {
            if (sender is UIElement)
                (sender as UIElement)?.AddHandler(EditModeChangedEvent, handler);
        }

        private static void RemoveEditModeChangedEvent(DependencyObject sender, RoutedEventHandler handler)
        {
            if (sender is UIElement)
                (sender as UIElement)?.RemoveHandler(EditModeChangedEvent, handler);
        }

        /// <summary>
        /// Returns true only on the first registration. A new control immediately receives the
        /// current flag. Controls that have been collected are dropped here.
        /// </summary>
        private static bool TryRegisterControl(Control control)
        {
            var result = false;
            RegisteredControls.RemoveAll(registered => !registered.IsAlive);

            if (control != null && !RegisteredControls.Any(registered => registered.Target == control))
            {
                RegisteredControls.Add(new WeakReference(control));

                control?.SetValue(EditModeEnabledProperty, bIsInEditMode);
                result = true;
            }

            return result;
        }
    }
}
