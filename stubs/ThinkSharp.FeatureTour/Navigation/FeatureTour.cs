// Stand-in for ThinkSharp.FeatureTour: entry point to the single tour navigator.
namespace ThinkSharp.FeatureTouring.Navigation
{
    public static class FeatureTour
    {
        internal static readonly TourNavigator Navigator = new TourNavigator();

        public static IFeatureTourNavigator GetNavigator() => Navigator;
    }
}
