// Stand-in for ThinkSharp.FeatureTour: the attached ElementID that marks an element as a tour step target.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ThinkSharp.FeatureTouring
{
    public static class TourHelper
    {
        public static readonly DependencyProperty ElementIDProperty =
            DependencyProperty.RegisterAttached("ElementID", typeof(string), typeof(TourHelper),
                new PropertyMetadata(null, (d, e) => { if (d is FrameworkElement element) Elements.Add(new WeakReference<FrameworkElement>(element)); }));

        private static readonly List<WeakReference<FrameworkElement>> Elements = new List<WeakReference<FrameworkElement>>();

        public static string GetElementID(DependencyObject obj) => (string)obj.GetValue(ElementIDProperty);

        public static void SetElementID(DependencyObject obj, string value) => obj.SetValue(ElementIDProperty, value);

        // The loaded element carrying the ID (the last one registered wins when several are loaded).
        internal static FrameworkElement FindElement(string elementID)
        {
            Elements.RemoveAll(r => !r.TryGetTarget(out _));
            return Elements.Select(r => r.TryGetTarget(out var e) ? e : null)
                .LastOrDefault(e => e != null && e.IsLoaded && GetElementID(e) == elementID);
        }
    }
}
