/*
 * Defines an attached boolean property, Enabled, for WPF elements. Setting it to true subscribes
 * the element to its IsKeyboardFocusWithinChanged event, and setting it to false unsubscribes it.
 * Once enabled, keyboard focus entering the element or any of its descendants marks the element as
 * selected through Selector.IsSelected, so an item inside a list-like Selector becomes selected
 * when one of its child controls gets focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LumitesterSC
{
    class AutoSelectWhenAnyChildGetsFocus
    {

        /// <summary>
        /// Defaults to false, and Enabled_Changed runs each time the value changes.
        /// </summary>
        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached(
                "Enabled",
                typeof(bool),
                typeof(AutoSelectWhenAnyChildGetsFocus),
                new UIPropertyMetadata(false, Enabled_Changed));

        public static bool GetEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnabledProperty);
        }

        public static void SetEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(EnabledProperty, value);
        }

        static void Enabled_Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            bool val = (bool)e.NewValue;
            // The sender must be a UIElement; any other DependencyObject fails this cast.
            UIElement uiElem = (UIElement)sender;

            if (val)
            {
                // WPF calls the change callback only when the value actually changes, so setting
                // true twice in a row does not attach the handler twice.
                uiElem.IsKeyboardFocusWithinChanged += TargetUiElement_IsKeyboardFocusWithinChanged;
            }
            else
            {
                uiElem.IsKeyboardFocusWithinChanged -= TargetUiElement_IsKeyboardFocusWithinChanged;
            }
        }

        static void TargetUiElement_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UIElement uiElem = (UIElement)sender;
            // Only gaining focus selects the element; losing focus leaves the selection as it is.
            if (uiElem.IsKeyboardFocusWithin)
            {
                Selector.SetIsSelected(uiElem, true);
            }
        }
    }
}
