/*
 * Extension that walks up the visual tree and returns the nearest ancestor of type T, or null if
 * there is none. The starting object itself is never returned.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace drarenix.Tools
{
    public static class UIElementExtensions
    {
        public static T? GetParent<T>(this DependencyObject dependencyObject)
          where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(dependencyObject);
            if (parent is null) return null;
            if (parent is T parentAsT) return parentAsT;
            return GetParent<T>(parent);
        }
    }
}
