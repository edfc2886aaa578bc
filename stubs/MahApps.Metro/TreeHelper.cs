// Stand-in for MahApps.Metro: visual/logical tree search helpers.
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace MahApps.Metro.Controls
{
    public static class TreeHelper
    {
        public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            var parent = GetParentObject(child);
            while (parent != null && !(parent is T))
            {
                parent = GetParentObject(parent);
            }
            return parent as T;
        }

        public static T FindChild<T>(this DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            var count = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T match && (string.IsNullOrEmpty(childName) || (child as FrameworkElement)?.Name == childName))
                {
                    return match;
                }

                var found = FindChild<T>(child, childName);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        // Visual parent first; inside a popup (or off the visual tree) the logical or templated parent.
        private static DependencyObject GetParentObject(DependencyObject child)
        {
            if (child == null)
            {
                return null;
            }

            if (child is ContentElement contentElement)
            {
                return ContentOperations.GetParent(contentElement) ?? (contentElement as FrameworkContentElement)?.Parent;
            }

            var parent = child is Visual || child is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(child) : null;
            if (parent == null || parent.GetType().Name == "PopupRoot")
            {
                var element = child as FrameworkElement;
                parent = LogicalTreeHelper.GetParent(child) ?? element?.TemplatedParent;
                if (parent is Popup popup && popup.PlacementTarget != null && LogicalTreeHelper.GetParent(popup) == null)
                {
                    parent = popup.PlacementTarget;
                }
            }
            return parent;
        }
    }
}
