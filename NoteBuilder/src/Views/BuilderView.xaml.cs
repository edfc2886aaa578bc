/*
 * Code-behind for the main builder window: it applies the saved theme, runs the view model's load
 * command once the window has loaded, and wires a chain of feature tours. NotesTourRunner
 * registers step-left handlers that open and close the field editor dialog and mark tours
 * complete. It also chooses which single pending tour is marked dismissed if the user closes the
 * tour. _fieldEditorOpened is shared by the tour handlers and the help button, so the dialog opens
 * only once per tour pass. Closing is intercepted to offer saving unsaved template changes, and
 * settings are saved on every close attempt, including cancelled ones.
 */
using NoteBuilder.EventModels;
using NoteBuilder.Tour;
using NoteBuilder.ViewModels;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ThinkSharp.FeatureTouring.Models;
using ThinkSharp.FeatureTouring.Navigation;
using ThinkSharp.FeatureTouring.Touring;

namespace NoteBuilder.Views
{
    /// <summary>
    /// Interaction logic for BuilderView.xaml
    /// </summary>
    public partial class BuilderView : MahApps.Metro.Controls.MetroWindow
    {

        /// <summary>
        /// Set when the tour opens the field editor dialog and checked before closing it; the help
        /// button resets it.
        /// </summary>
        private bool _fieldEditorOpened;


        public BuilderView()
        {
            InitializeComponent();
            // Caps the window at the height of a maximized window on the primary screen.
            MaxHeight = System.Windows.SystemParameters.MaximizedPrimaryScreenHeight;
            var theme = Properties.Settings.Default.SelectedTheme;
            // The saved theme name is joined to the Steel accent, so "Dark" becomes "Dark.Steel".
            ControlzEx.Theming.ThemeManager.Current.ChangeTheme(Application.Current, theme + ".Steel");

            Closing += MetroWindow_Closing;
            // DataContext must already be a BuilderViewModel when Loaded fires, or the cast throws
            // InvalidCastException.
            Loaded += (s, e) => ((BuilderViewModel)DataContext).FormLoadedCommand.Execute(null);

            // Handlers are registered here, in the constructor, before any tour can run.
            NotesTourRunner(FeatureTour.GetNavigator());
        }


        private void NotesTourRunner(IFeatureTourNavigator nav)
        {
            // At most one dismissal action is attached to this closed-handler below, chosen by
            // which tours are already complete.
            var exit = nav.OnClosed();

            // The field names of these step-ID classes are used as tour step IDs, and the last
            // field returned by GetFields is treated as the tour's final step.
            var lastStep = typeof(ElementID_Intro).GetFields().Last();
            nav.OnStepLeft(lastStep.Name).Execute(new Action<Step>((step) =>
            {
                OpenFieldEditorTour();
            }));

            lastStep = typeof(ElementID_FieldEditor).GetFields().Last();
            nav.OnStepLeft(lastStep.Name).Execute(new Action<Step>((step) =>
            {
                CloseFieldEditorTour();
            }));

            // This takes the second-to-last field rather than the last; with five fields it takes
            // index 3, so 1C is marked complete before its final step is left.
            lastStep = typeof(ElementID_IntroCont).GetFields().ToList()[typeof(ElementID_IntroCont).
                GetFields().Length - 2];
            nav.OnStepLeft(lastStep.Name).Execute(new Action<Step>((step) =>
            {
                TourStarter.SetTourComplete("AdminNotesTour1C");
            }));


            var tour1AComplete = TourStarter.GetTourCompleted("AdminNotesTour1A", true);
            var tour1BComplete = TourStarter.GetTourCompleted("AdminNotesTour1B", true);
            var tour1CComplete = TourStarter.GetTourCompleted("AdminNotesTour1C", true);
            var tourCategoriesComplete = TourStarter.GetTourCompleted("AdminCategoriesTour", true);
            var tourImportComplete = TourStarter.GetTourCompleted("AdminImportTour", true);
            bool tourSettingsComplete;
            tourSettingsComplete = TourStarter.GetTourCompleted("AdminSettingsTour", true);
            // The checks run from the latest tour back to the first, and the first match returns.
            // Example: 1A and 1B complete, everything else not: the settings, import and
            // categories checks fail, and the 1C check matches, so AdminNotesTour1C is dismissed
            // on close. If every tour is complete, no close action is registered.
            if ((tourSettingsComplete == false) && (tourImportComplete == true))
            {
                exit.Execute(new Action<Step>((step) =>
                {
                    TourStarter.SetTourDismissed("AdminSettingsTour");
                }));
                return;
            }
            if ((tourImportComplete == false) && (tourCategoriesComplete == true))
            {
                exit.Execute(new Action<Step>((step) =>
                {
                    TourStarter.SetTourDismissed("AdminImportTour");
                }));
                return;
            }
            if ((tourCategoriesComplete == false) && (tour1CComplete == true))
            {
                exit.Execute(new Action<Step>((step) =>
                {
                    TourStarter.SetTourDismissed("AdminCategoriesTour");
                }));
                return;
            }
            if ((tour1CComplete == false) && (tour1BComplete == true))
            {
                exit.Execute(new Action<Step>((step) =>
                {
                    TourStarter.SetTourDismissed("AdminNotesTour1C");
                }));
                return;
            }
            if ((tour1BComplete == false) && (tour1AComplete == true))
            {
                exit.Execute(new Action<Step>((step) =>
                {
                    TourStarter.SetTourDismissed("AdminNotesTour1B");
                }));
                return;
            }
            // Reached with nothing complete, which makes 1A the tour dismissed on close.
            if ((tour1AComplete) == false)
            {
                exit.Execute(new Action<Step>((step) =>
                {
                    TourStarter.SetTourDismissed("AdminNotesTour1A");
                }));
                return;
            }

        }

        private void OpenFieldEditorTour()
        {
            // Prevents a second dialog if this step is left again; 1A is still marked complete
            // every time.
            if (_fieldEditorOpened == false)
            {
                _fieldEditorOpened = true;
                var model = (BuilderViewModel)DataContext;
                model.EditorViewModel.CmdOpenDialog.Execute(null);
            }
            TourStarter.SetTourComplete("AdminNotesTour1A");
        }


        private void CloseFieldEditorTour()
        {
            var doContinue = false;
            var model = ((BuilderViewModel)DataContext).EditorViewModel;
            // Closes the editor only if the tour opened it; the close is started without awaiting
            // it.
            if ((model.FieldEditorViewModel != null) && (_fieldEditorOpened == true))
            {
                model.FieldEditorViewModel.TryCloseAsync();
                _fieldEditorOpened = false;
                doContinue = true;
            }
            // The intro tour resumes only when the dialog was closed here, but 1B is marked
            // complete either way.
            if (doContinue == true)
            {
                TourStarter.ContinueIntroTour(null);
            }
            TourStarter.SetTourComplete("AdminNotesTour1B");
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Any exception from DragMove is ignored, so a failed drag just leaves the window
                // where it is.
                this.DragMove();
            }
            catch (Exception ex)
            {
            }
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void MaximizeButton_Click(object sender, RoutedEventArgs e)
        {
            ToggleMaximizieWindow();
        }

        private void ToggleMaximizieWindow()
        {
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
                return;
            }
            this.WindowState = WindowState.Maximized;
        }

        private void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            var model = DataContext as BuilderViewModel;
            // Prompts only when the view model reports unsaved UI changes and saving is enabled;
            // cancelling keeps the window open for the flyout's answer.
            if ((model != null) && (model._uiDirtyFlag == true) && (model.SaveButtonEnabled == true))
            {
                e.Cancel = true;
                // Must set this first before showing the flyout
                model._confirmationType = Enums.ConfirmationType_e.CloseApp;
                model.ShowFlyout("Would you like to save the changes to the template?", true);
            }
            
            //Save users theme preferences and settings
            Properties.Settings.Default.Save();
        }


        private void MoreDetailsButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            ToolTip toolTip = (ToolTip)button.ToolTip;
            // The button's ToolTip must hold a ToolTip object or the cast throws; setting
            // PlacementTarget lets the tooltip open beside the button on click.
            toolTip.PlacementTarget = button;
            toolTip.IsOpen = true;
        }

        private void MoreDetailsButton_MouseLeave(object sender, MouseEventArgs e)
        {
            Button button = (Button)sender;
            ToolTip toolTip = (ToolTip)button.ToolTip;
            toolTip.IsOpen = false;
        }


        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the flag lets the next tour pass open the field editor again.
            _fieldEditorOpened = false;
        }

    }
}
