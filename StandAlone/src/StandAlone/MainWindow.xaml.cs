/*
 * Code-behind for the main window: the constructor applies the saved theme, wires feature-tour
 * callbacks that record completion or dismissal through TourStarter, and opens a file passed on
 * the command line. Most handlers append property tokens, special text or symbols to the
 * NotesViewModel's CustomNoteText from combo boxes inside context menus. Each insert handler finds
 * the view model through the combo box's DataContext, resets the selection to -1 so the same item
 * can be picked again, and closes the enclosing ContextMenu. Closing is passed to the
 * MainViewModel, and a separate closing handler either saves settings or cancels the close while
 * notes have unapplied edits.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using MahApps.Metro.Controls;
using System.Windows.Controls;
using System.Diagnostics;
using DrawingNotes;
using System.ComponentModel;
using StandAlone.Tour;
using ControlzEx.Theming;
using ThinkSharp.FeatureTouring;
using ThinkSharp.FeatureTouring.Navigation;
using StandAlone.Properties;
using Notification.Wpf;
using DrawingNotes.Notes;

namespace StandAlone
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        public MainWindow()
        {
            InitializeComponent();

            //Set the accent appearance from saved settings
            string st = StandAlone.Properties.Settings.Default.SelectedTheme;
            // The saved value names the base theme and the part after the dot is always Steel, so
            // a saved "Dark" becomes "Dark.Steel".
            ThemeManager.Current.ChangeTheme(this, st + ".Steel");

            IFeatureTourNavigator feat = FeatureTour.GetNavigator();
            // OnClosed sets what happens when a running tour is closed; at most one of the two
            // branches below gives it an action.
            ITourExecution tc = feat.OnClosed();

            // The name of the last field reflection returns is used as the final step's ID, so
            // leaving that step marks the first tour completed in the registry.
            var fields = typeof(ElementID_Intro).GetFields();
            var lastField = fields[fields.Length - 1];
            feat.OnStepLeft(lastField.Name).Execute(s => TourStarter.SetTourComplete("DesktopIntro1"));

            // The same rule for the second tour: leaving its last step records DesktopIntro2 as
            // completed.
            var fields2 = typeof(ElementID_Intro2).GetFields();
            var lastField2 = fields2[fields2.Length - 1];
            feat.OnStepLeft(lastField2.Name).Execute(s => TourStarter.SetTourComplete("DesktopIntro2"));

            // Passing true counts a dismissed tour as finished, so a tour the user already
            // dismissed gets no dismiss action on close.
            bool btourComplete = TourStarter.GetTourCompleted(TourStarter.DESKTOP_TOUR1, true);
            bool btourComplete2 = TourStarter.GetTourCompleted(TourStarter.DESKTOP_TOUR2, true);

            // Example: tour 1 completed and tour 2 with no registry value give true and false, so
            // closing the running tour marks tour 2 dismissed; if tour 1 is unfinished, closing
            // marks tour 1 dismissed instead, and when both count as finished nothing is attached.
            if ((btourComplete2 == false) && btourComplete != false)
            {
                tc.Execute(s => TourStarter.SetTourDismissed(TourStarter.DESKTOP_TOUR2));
            }
            else if (btourComplete == false)
            {
                tc.Execute(s => TourStarter.SetTourDismissed(TourStarter.DESKTOP_TOUR1));
            }

            Closing += MainWindow_Closing;
            // FormLoadedCommand runs once the window has loaded, and the cast requires DataContext
            // to be a MainViewModel by then.
            Loaded += (s, e) => ((MainViewModel)DataContext).FormLoadedCommand.Execute(null);
            
            //open the file sent via command line
            string[] args = Environment.GetCommandLineArgs();
            // The first argument is the executable path, so a single argument means no file was
            // passed; the return skips only the file open, because the handlers are already
            // attached.
            if (args.Length == 1) return;
            string file = args[1];
            // An empty or nonexistent path is ignored; otherwise the path is set on the view model
            // before OpenSwDocument is called with false.
            if (!string.IsNullOrEmpty(file) && System.IO.File.Exists(file))
            {
                MainViewModel vm = DataContext as MainViewModel;
                vm.SwFilePath = file;
                vm.OpenSwDocument(false);
            }
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            MainViewModel viewModel = DataContext as MainViewModel;
            // The null-conditional call lets the window close normally when the DataContext is not
            // a MainViewModel.
            viewModel?.OnWindowClosing(e);
        }

        #region "eventHandlers"
        /// <summary>
        /// Toggles the settings flyout between open and closed on each click.
        /// </summary>
        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            if (SettingsFlyout.IsOpen == false)
            {
                SettingsFlyout.IsOpen = true;
            }
            else
            {
                SettingsFlyout.IsOpen = false;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed, and the exception is
                // swallowed so that such a click does nothing.
                DragMove();
            }
            catch (Exception)
            {

            }
        }

        private void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Acts only when the DataContext is a NotesViewModel; with unapplied edits the close
            // is cancelled and a confirmation flyout is shown, tagged CloseWindow as the reason
            // for the prompt.
            NotesViewModel nvm = DataContext as NotesViewModel;
            if (nvm != null)
            {
                if (nvm.uiDirtyFlag)
                {
                    e.Cancel = true;

                    nvm.ConfirmationType = DrawingNotes.Notes.Enums.ConfirmationType_e.CloseWindow;

                    nvm.ShowFlyout("Would you like to apply changes?");
                    
                    return;
                }
                    
            }
            // Settings, including a theme picked in the appearance list, are saved only when the
            // close goes ahead.
            Properties.Settings.Default.Save();
        }

        private void MetroWindow_Closed(object sender, EventArgs e)
        {
            // Shutting down the application here ends it even if other windows are still open.
            Application.Current.Shutdown();
        }


        #endregion

        #region "TabBar"
        private void tooltip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the API getting-started page in the default browser; UseShellExecute makes the
            // shell handle the URL instead of starting it as a program.
            Process.Start(new ProcessStartInfo("https://help.solidworks.com/2024/english/api/swdocmgrapi/GettingStarted-swdocmgrapi.html")
            { UseShellExecute = true });
        }
        #endregion

        #region SelectonChangeHandlers

        private void AppearanceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;

            string s = "";
            // A null selection leaves both the theme and the stored setting unchanged.
            if (comboBox.SelectedValue != null)
            {
                s = comboBox.SelectedValue.ToString();
                // The setting is held in memory here and written to disk when the closing handler
                // calls Save.
                Properties.Settings.Default.SelectedTheme = s;
                //Set the accent color change from USER selection only
                ThemeManager.Current.ChangeTheme(this, s + ".Steel");
            }
        }

        private void RecentList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            // Every change forces the selection back to the first item, so the box keeps showing
            // its first entry.
            comboBox.SelectedIndex = 0;
        }

        private void PropList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;

            // Resetting SelectedIndex to -1 below raises this handler again, and this guard makes
            // that second call do nothing.
            if (comboBox.SelectedIndex > -1)
            {
                ContextMenuModel tile = (ContextMenuModel)comboBox.SelectedValue;
                NotesViewModel nvm = ((MainViewModel)comboBox.DataContext).NotesVM;
                // The ComboBox must sit in a Grid placed directly inside the ContextMenu, or these
                // casts fail.
                ContextMenu contextMenu = (ContextMenu)((Grid)(comboBox.Parent)).Parent;

                DrawingNotes.Notes.Enums.PropType type;
                if (tile.ModelProp == false)
                    type = DrawingNotes.Notes.Enums.PropType.PRP;
                else
                    type = DrawingNotes.Notes.Enums.PropType.PRPSHEET;

                // Appends a token such as $PRP:"Title" or $PRPSHEET:"Title", where the prefix comes
                // from whether the entry is a model property.
                nvm.CustomNoteText = nvm.CustomNoteText + String.Format("${0}:\"{1}\"", type, tile.DisplayText);

                comboBox.SelectedIndex = -1;
                contextMenu.IsOpen = false;
                // Moves the caret to the end so typing continues after the inserted token.
                CustomNoteTextBox.CaretIndex = CustomNoteTextBox.Text.Length;
            }
        }

        private void GTolList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            InsertSpecialText(comboBox);
        }
        private void SymbolList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            InsertSpecialText(comboBox);
        }
        private void InsertSpecialText(ComboBox comboBox)
        {
            // Same guard as in PropList_SelectionChanged against the event raised again by the -1
            // reset; unlike that handler, this one leaves the caret where it is.
            if (comboBox.SelectedIndex > -1)
            {
                ContextMenuModel tile = (ContextMenuModel)comboBox.SelectedValue;
                ContextMenu contextMenu = (ContextMenu)((Grid)(comboBox.Parent)).Parent;
                NotesViewModel nvm = ((MainViewModel)comboBox.DataContext).NotesVM;

                nvm.CustomNoteText = nvm.CustomNoteText + tile.SWspecialText;

                comboBox.SelectedIndex = -1;
                contextMenu.IsOpen = false;
            }
        }

        #endregion

        #region "ClickHandlers"

        private void InsertSymbol(object sender, int index)
        {
            Button button = (Button)sender;
            // Walks up from the clicked button to its ComboBoxItem, then the ComboBox and the
            // ContextMenu holding it, so the button must sit inside that chain.
            ComboBoxItem comboBoxItem = button.TryFindParent<ComboBoxItem>();
            ComboBox comboBox = comboBoxItem.TryFindParent<ComboBox>();
            ContextMenu contextMenu = comboBox.TryFindParent<ContextMenu>();
            SymbolTileModel tile = (SymbolTileModel)button.DataContext;
            NotesViewModel nvm = ((MainViewModel)comboBox.DataContext).NotesVM;

            // A null note becomes empty so that EndsWith can be called on it.
            if (nvm.CustomNoteText == null)
                nvm.CustomNoteText = "";

            // A space goes before the symbol unless one is already there, so "Hole" becomes "Hole
            // " plus the symbol; the space is added even when the chosen symbol is empty.
            if (!nvm.CustomNoteText.EndsWith(" "))
                nvm.CustomNoteText = nvm.CustomNoteText + " ";

            // The index picks one of the tile's five symbols; any other value adds only the space.
            switch (index)
            {
                case 1:
                    if (tile.Symbol1 != "")
                        nvm.CustomNoteText = nvm.CustomNoteText + tile.Symbol1;
                    break;
                case 2:
                    if (tile.Symbol2 != "")
                        nvm.CustomNoteText = nvm.CustomNoteText + tile.Symbol2;
                    break;
                case 3:
                    if (tile.Symbol3 != "")
                        nvm.CustomNoteText = nvm.CustomNoteText + tile.Symbol3;
                    break;
                case 4:
                    if (tile.Symbol4 != "")
                        nvm.CustomNoteText = nvm.CustomNoteText + tile.Symbol4;
                    break;
                case 5:
                    if (tile.Symbol5 != "")
                        nvm.CustomNoteText = nvm.CustomNoteText + tile.Symbol5;
                    break;
                default:
                    break;

            }

            comboBox.SelectedIndex = -1;
            contextMenu.IsOpen = false;
            CustomNoteTextBox.CaretIndex = CustomNoteTextBox.Text.Length;
        }

        /// <summary>
        /// Each of the five buttons passes its fixed symbol slot to InsertSymbol.
        /// </summary>
        private void Symbol1Button_Click(object sender, RoutedEventArgs e)
        {
            InsertSymbol(sender, 1);
        }
        private void Symbol2Button_Click(object sender, RoutedEventArgs e)
        {
            InsertSymbol(sender, 2);
        }
        private void Symbol3Button_Click(object sender, RoutedEventArgs e)
        {
            InsertSymbol(sender, 3);
        }
        private void Symbol4Button_Click(object sender, RoutedEventArgs e)
        {
            InsertSymbol(sender, 4);
        }
        private void Symbol5Button_Click(object sender, RoutedEventArgs e)
        {
            InsertSymbol(sender, 5);
        }
        #endregion

        #region "ContextOpeners"
        private void CustomNoteTextBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            TextBox textbox = (TextBox)sender;
            MainViewModel vm = (MainViewModel)textbox.DataContext;

            if (vm.NotesVM == null)
                return;

            // The symbol library is rebuilt from the view model's template every time the menu
            // opens.
            vm.NotesVM.SymbolLibrary = SymbolMethods.ReturnSymbolLibrary(vm._template);
        }

        #endregion

        #region "TourIntegration"
        private void Open_Click(object sender, RoutedEventArgs e)
        {
            // Advances the tour only while its current step is the open button, so clicks outside
            // the tour change nothing.
            FeatureTour.GetNavigator().IfCurrentStepEquals(ElementID_Intro.OpenButton).GoNext();
        }

        private void NotesList_MouseMove(object sender, MouseEventArgs e)
        {
            NotesViewModel nvm = ((MainViewModel)((UserControl)sender).DataContext).NotesVM;
            if (nvm == null)
                return;

            // Starts the second tour on a mouse move over a non-empty notes list once tour 1 is
            // completed; a dismissed tour 1 does not count here, and a dismissed tour 2 still
            // reads as unfinished, so it can start again. StartTour2 sets TourInProgress, which
            // keeps further moves from restarting it.
            if (TourStarter.TourInProgress == false &&
                nvm.Notes.Count > 0 &&
                TourStarter.GetTourCompleted(TourStarter.DESKTOP_TOUR1) &&
                TourStarter.GetTourCompleted(TourStarter.DESKTOP_TOUR2) == false)
            {
                TourStarter.StartTour2();
                return;
            }
        }

        #endregion
        private void bttnTarget_MouseEnter(object sender, MouseEventArgs e)
        {
            // Waits 200 ms before opening the preview popup; the leave handler waits the same time
            // before closing it.
            Thread.Sleep(200);
            this.PreviewTipPopup.IsOpen = true;
        }
        private void bttnTarget_MouseLeave(object sender, MouseEventArgs e)
        {
            Thread.Sleep(200);
            this.PreviewTipPopup.IsOpen = false;
        }
    }
}
