// Stand-in for ThinkSharp.FeatureTour: the navigator contracts the tours are driven through.
using System;
using ThinkSharp.FeatureTouring.Models;

namespace ThinkSharp.FeatureTouring.Navigation
{
    public interface IFeatureTourNavigator
    {
        ITourExecution OnStepLeft(string elementID);

        ITourExecution OnClosed();

        ITourNavigation IfCurrentStepEquals(string elementID);
    }

    public interface ITourExecution
    {
        // Sets the action run at this hook; a later call replaces it.
        void Execute(Action<Step> action);
    }

    public interface ITourNavigation
    {
        bool GoNext();
    }
}
