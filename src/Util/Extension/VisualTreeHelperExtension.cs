/*
 * Visual-tree search helpers. FindAncestor walks up the parents from an element, and
 * GetDescendantByType searches down through the children depth-first, applying templates along the
 * way so that templated parts exist before they are searched.
 */
using System.Windows;
using System.Windows.Media;

namespace RenvaRen.Util.Extension {
    static class VisualTreeHelperExtension
    {
        /// <summary>
        /// 親を遡り指定したTypeの親要素（コントロール）を取得する
        /// </summary>
        public static T FindAncestor<T>(this DependencyObject current)
            where T : DependencyObject
        {
            do
            {
                // The starting element is tested first, so it is returned when it already matches,
                // and derived types of T also match.
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }
        /// <summary>
        /// 指定したTypeの子要素（コントロール）を木構造検索して取得する
        /// </summary>
        public static T GetDescendantByType<T>(this Visual element) where T : class
        {
            if (element == null) return null;
            // This compares the exact type, so unlike FindAncestor, a subclass of T is not found.
            if (element.GetType() == typeof(T)) return element as T;
            T foundElement = null;
            var fe = element as FrameworkElement;
            // Applying the template builds the element's visual children if they do not exist yet,
            // so controls that have not been shown can still be searched.
            if (fe != null) fe.ApplyTemplate();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                foundElement = GetDescendantByType<T>(VisualTreeHelper.GetChild(element, i) as Visual);
                if (foundElement != null) break;
            }
            return foundElement;
        }
    }
}
