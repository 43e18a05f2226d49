/*
 * Attached property that, when set to true on an element, marks that element selected through
 * Selector.IsSelected whenever keyboard focus moves into it or any of its descendants. Setting the
 * property subscribes a static handler to the element's IsKeyboardFocusWithinChanged event, and
 * clearing it unsubscribes, so no per-element state is stored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RenvaRen.Util.AttachedProperty
{
    public class AutoSelectWhenAnyChildGetsFocus
    {
        public static readonly DependencyProperty EnabledProperty = DependencyProperty.RegisterAttached
        (
            // プロパティ名
            "Enabled", 
            // プロパティの型
            typeof(bool), 
            // AttachedPropertyを設定する型（呼出し主の型）
            typeof(AutoSelectWhenAnyChildGetsFocus),
            // デフォルト設定
            new UIPropertyMetadata(false, Enabled_Changed)
        );
        // Attached Getter
        public static bool GetEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnabledProperty);
        }
        // Attached Setter
        public static void SetEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(EnabledProperty, value);
        }

        private static void Enabled_Changed( DependencyObject sender, DependencyPropertyChangedEventArgs e )
        {
            var newValue = (bool)e.NewValue;
            // The cast throws if the property is attached to something that is not a UIElement.
            var targetUiElement = (UIElement)sender;

            // The callback runs only when the value actually changes, so setting true twice does
            // not attach the handler twice.
            if( newValue )
                targetUiElement.IsKeyboardFocusWithinChanged += TargetUiElement_IsKeyboardFocusWithinChanged;
            else
                targetUiElement.IsKeyboardFocusWithinChanged -= TargetUiElement_IsKeyboardFocusWithinChanged;
        }

        private static void TargetUiElement_IsKeyboardFocusWithinChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            var targetElement = (UIElement)sender;
            // Only gaining focus selects the element; losing focus leaves the selection unchanged.
            if( targetElement.IsKeyboardFocusWithin )
                Selector.SetIsSelected( targetElement, true );
        }
    }
}
