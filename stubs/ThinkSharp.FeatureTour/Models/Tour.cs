// Stand-in for ThinkSharp.FeatureTour: a named sequence of steps; Start hands it to the navigator.
namespace ThinkSharp.FeatureTouring.Models
{
    public class Tour
    {
        public string Name { get; set; }

        public bool ShowNextButtonDefault { get; set; }

        public bool EnableNextButtonAlways { get; set; }

        public Step[] Steps { get; set; }

        public void Start()
        {
            global::ThinkSharp.FeatureTouring.Navigation.FeatureTour.Navigator.Start(this);
        }
    }
}
