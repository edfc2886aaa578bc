/*
 * Wires the settings view into the feature tour. Leaving the second-to-last step marks the tour
 * complete, and closing the tour marks it dismissed. Leaving certain steps selects the next
 * settings tab.
 */
using System.Reflection;
using MahApps.Metro.Controls;
using NoteBuilder.Tour;
using ThinkSharp.FeatureTouring.Navigation;
using ThinkSharp.FeatureTouring.Touring;

namespace NoteBuilder.Views
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : MetroContentControl
    {
        public SettingsView()
        {
            InitializeComponent();

            var nav = FeatureTour.GetNavigator();

            var fields = typeof(ElementID_Settings).GetFields();
            // With N public fields, index N-2 is the second-to-last one; fewer than two fields
            // makes this index out of range.
            FieldInfo lastStep = fields[fields.Length - 2]; // skip the last step for here, so that we dont finish by clicking on the last step
            nav.OnStepLeft(lastStep.Name).Execute(s => TourStarter.SetTourComplete("AdminSettingsTour"));

            // Leaving BasicTab selects Advanced, leaving AdvancedTab selects Templates, and
            // leaving SwxButton selects License.
            nav.OnStepLeft(ElementID_Settings.BasicTab).Execute(s => ActivateAdvancedTab());
            nav.OnStepLeft(ElementID_Settings.AdvancedTab).Execute(s => ActivateTemplatesTab());
            nav.OnStepLeft(ElementID_Settings.SwxButton).Execute(s => ActivateLicenseTab());

            nav.OnClosed().Execute(s => TourStarter.SetTourDismissed("AdminSettingsTour"));
        }

        private void ActivateAdvancedTab()
        {
            this.AdvancedTab.IsSelected = true;
        }
        private void ActivateTemplatesTab()
        {
            this.TemplatesTab.IsSelected = true;
        }
        private void ActivateLicenseTab()
        {
            this.LicenseTab.IsSelected = true;
        }

    }
}
