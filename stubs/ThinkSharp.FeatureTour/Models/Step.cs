// Stand-in for ThinkSharp.FeatureTour: one tour step, shown next to the element whose TourHelper.ElementID equals ID.
namespace ThinkSharp.FeatureTouring.Models
{
    public class Step
    {
        public Step(string elementID, object header, object content)
        {
            ID = elementID;
            Header = header;
            Content = content;
        }

        public string ID { get; }

        public object Header { get; }

        public object Content { get; }
    }
}
