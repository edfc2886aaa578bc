using MahApps.Metro.Controls;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using NoteBuilder.Tour;
using ThinkSharp.FeatureTouring.Navigation;
using ThinkSharp.FeatureTouring.Touring;


namespace NoteBuilder.Views
{
    /// <summary>
    /// Interaction logic for ImportView.xaml
    /// </summary>
    public partial class ImportView : MetroContentControl
    {
        public ImportView()
        {
            InitializeComponent();

            var nav = FeatureTour.GetNavigator();

            var fields = typeof(ElementID_Import).GetFields();
            // Needs at least two public fields on ElementID_Import. Completion fires on leaving
            // the next-to-last step, so the tour counts as complete before the final step.
            FieldInfo lastStep = fields[fields.Length - 2]; // skip the last step for here, so that we dont finish by clicking on the last step
            nav.OnStepLeft(lastStep.Name).Execute(s => TourStarter.SetTourComplete("AdminImportTour"));
            // Closing the tour marks it dismissed, separately from completion.
            nav.OnClosed().Execute(s =>TourStarter.SetTourDismissed("AdminImportTour"));
        }

        /// <summary>
        /// Refreshing re-reads the items so the list shows the changed selection state.
        /// </summary>
        private void SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            ImportList.Items.Refresh();
        }

        private void SelectNoneButton_Click(object sender, RoutedEventArgs e)
        {
            ImportList.Items.Refresh();
        }
    }
}
