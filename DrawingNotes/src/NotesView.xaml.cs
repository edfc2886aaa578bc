/*
 * Code-behind for the drawing-notes editor window. The constructor applies the stored theme,
 * routes pastes into the note box through OnPaste, and registers feature-tour callbacks that mark
 * tours complete or dismissed and open or close the options panel as steps are left. The remaining
 * handlers add text to the NotesViewModel held in DataContext: property tokens, BOM and
 * child-property links, special text and symbols. They also close pop-ups once a choice is made.
 * Closing the window is cancelled while the view model reports required notes missing or unapplied
 * changes.
 */
extern alias NoteBuilder;
using System;
using System.CodeDom;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ControlzEx.Theming;
using DrawingNotes.Notes;
using DrawingNotes.Notes.Enums;
using DrawingNotes.SWxMethods;
using DrawingNotes.Tour;
using DrawingNotesXML;
using MahApps.Metro.Controls;
using SolidWorks.Interop.sldworks;
using ThinkSharp.FeatureTouring.Models;
using TourStarter = NoteBuilder::ThinkSharp.FeatureTouring.Touring.TourStarter;

namespace DrawingNotes
{
    public partial class NotesView : MetroWindow
    {
        /// <summary>
        /// Mirrors the options panel's visibility and is set together with it in ShowOptions and
        /// HideOptions.
        /// </summary>
        private bool isFlyoutVisible = false;
        /// <summary>
        /// Passed on to the BOM link window that PropList_SelectionChanged opens.
        /// </summary>
        private bool _disableToast;

        public NotesView(bool disableToast)
        {
            InitializeComponent();
            _disableToast = disableToast;
            string selectedTheme = global::DrawingNotes.Settings.Default.SelectedTheme;
            // The theme name is the stored accent plus ".Steel", the same form
            // ComboBox_SelectionChanged builds and stores.
            ThemeManager.Current.ChangeTheme(this, selectedTheme + ".Steel");
            // Every paste into CustomNoteTextBox goes through OnPaste, which can block or rewrite
            // it.
            DataObject.AddPastingHandler(CustomNoteTextBox, new DataObjectPastingEventHandler(this.OnPaste));
            var navigator = ThinkSharp.FeatureTouring.Navigation.FeatureTour.GetNavigator();
            var tourEnd = navigator.OnClosed();
            // GetFields returns the public fields of the tour ID type. The second-to-last field's
            // name is used as the step that completes the intro tour, so the type needs at least
            // two public fields or the index throws.
            var fields = typeof(ElementID_Intro).GetFields();
            var lastField = fields[fields.Length - 2];
            navigator.OnStepLeft(lastField.Name).Execute((Step s) =>
            {
                TourStarter.SetTourComplete("IntroTour");
            });
            fields = typeof(ElementID_Intro2).GetFields();
            lastField = fields[fields.Length - 2];
            // Leaving that step marks the second intro tour complete.
            navigator.OnStepLeft(lastField.Name).Execute((Step s) =>
            {
                TourStarter.SetTourComplete("IntroTour2");
            });
            fields = typeof(ElementID_OpenAdmin).GetFields();
            // For the admin tour the last field is used, not the second-to-last, so leaving the
            // tour's final step marks it complete.
            lastField = fields[fields.Length - 1];
            navigator.OnStepLeft(lastField.Name).Execute((Step s) =>
            {
                TourStarter.SetTourComplete("LaunchAdminTour");
            });

            // Leaving the MoreOptions step opens the options panel and leaving the NewColumn step
            // closes it, so the controls the tour points at are visible during the steps in
            // between.
            Action showOptionsAction = () => ShowOptions();
            navigator.OnStepLeft(ElementID_Intro.MoreOptions).Execute((Step s) =>
            {
                showOptionsAction();
            });
            Action hideOptionsAction = () => HideOptions();
            navigator.OnStepLeft(ElementID_Intro.NewColumn).Execute((Step s) =>
            {
                hideOptionsAction();
            });

            bool isIntro1Complete = TourStarter.GetTourCompleted("IntroTour", true);
            bool isIntro2Complete = TourStarter.GetTourCompleted("IntroTour2", true);
            bool isLaunchAdminComplete = TourStarter.GetTourCompleted("LaunchAdminTour", false);
            // Only one tour gets close handlers, chosen in order. The admin tour is chosen when
            // intro 2 is complete but the admin tour is not. Intro 2 is chosen when intro 1 is
            // complete but intro 2 is not. Intro 1 is chosen when it is not complete. For example,
            // intro 1 done and intro 2 not done registers only the IntroTour2 dismissal. When all
            // three are complete, no close handler is registered.
            if (!isLaunchAdminComplete && isIntro2Complete)
            {
                navigator.OnStepLeft(ElementID_OpenAdmin.OpenAdmin).Execute((Step s) =>
                {
                    // Leaving the OpenAdmin step hands this window and the view model's template
                    // path to CloseEditorAndOpenAdmin.
                    TourStarter.CloseEditorAndOpenAdmin(this, ((NotesViewModel)DataContext).TemplatePath);
                });
                tourEnd.Execute((Step s) =>
                {
                    TourStarter.SetTourDismissed("LaunchAdminTour", false);
                });
            }
            else if (!isIntro2Complete && isIntro1Complete)
            {
                tourEnd.Execute((Step s) =>
                {
                    TourStarter.SetTourDismissed("IntroTour2", false);
                });
            }
            else if (!isIntro1Complete)
            {
                tourEnd.Execute((Step s) =>
                {
                    TourStarter.SetTourDismissed("IntroTour", false);
                });
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws when the left button is no longer pressed, so the exception is
            // swallowed and the click still goes on to close the settings flyout.
            try
            {
                this.DragMove();
            }
            catch (System.Exception)
            {
            }

            if (SettingsFlyout.IsOpen)
            {
                SettingsFlyout.IsOpen = false;
            }
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the settings flyout. A click elsewhere on the window closes it through
            // Window_MouseLeftButtonDown.
            if (SettingsFlyout.IsOpen == false)
            {
                SettingsFlyout.IsOpen = true;
            }
            else
            {
                SettingsFlyout.IsOpen = false;
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox colorSelectList = (System.Windows.Controls.ComboBox)sender;
            string newAccentColor = "";
            // A null selection changes nothing. Otherwise the accent is stored and applied at
            // once, so "Blue" becomes the theme "Blue.Steel".
            if (colorSelectList.SelectedValue != null)
            {
                newAccentColor = colorSelectList.SelectedValue.ToString();
                HelperMethods.StoreAppearance(newAccentColor);
                ThemeManager.Current.ChangeTheme(this, newAccentColor + ".Steel");
            }
        }

        private void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            NotesViewModel vm = this.DataContext as NotesViewModel;
            if (vm != null)
            {
                // The two checks are independent. When notes are required but absent and changes
                // are also unapplied, both cancel the close and the second flyout follows the
                // first.
                if (vm.xButton && vm.ForceNoteInsertion && !vm.DwgHasNotes())
                {
                    e.Cancel = true;
                    vm.ShowFlyout("Administrative settings require notes to be added to new drawings", false, true, "", 3000);
                }
                //ask if changes should be applied
                if (vm.uiDirtyFlag)
                {
                    // The close is held back and the confirmation type is set to CloseWindow, so
                    // the view model can tell what the answer to the flyout applies to.
                    e.Cancel = true;
                    vm.ConfirmationType = ConfirmationType_e.CloseWindow;
                    vm.ShowFlyout("Would you like to apply changes?", true, true);
                }
            }
        }

        private void MetroWindow_Deactivated(object sender, System.EventArgs e)
        {
            Window window = (Window)sender;
            // The window is forced back on top whenever it loses activation, so it stays above
            // other windows while unfocused.
            window.Topmost = true;
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MoreDetailsButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the button's tooltip on click, anchored to the button. A missing tooltip, or
            // one that is not a ToolTip object, throws and is ignored.
            try
            {
                Button b = ((Button)sender);
                ToolTip t = (ToolTip)b.ToolTip;
                t.PlacementTarget = b;
                t.IsOpen = true;
            }
            catch (Exception)
            {
            }
        }

        private void MoreDetailsButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void PropList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = (System.Windows.Controls.ComboBox)sender;
            // Setting SelectedIndex to -1 at the end raises this event again, and this guard makes
            // that second call do nothing. Resetting also lets the same item be picked twice in a
            // row.
            if (cb.SelectedIndex > -1)
            {
                ContextMenuModel propSelection = (ContextMenuModel)cb.SelectedValue;
                NotesViewModel vm = (NotesViewModel)cb.DataContext;
                // The combo box must sit in a Grid directly inside a ContextMenu. Any other layout
                // fails these casts.
                Grid grid = (Grid)cb.Parent;
                ContextMenu parent = (ContextMenu)grid.Parent;

                if(propSelection.DisplayText == "Link Child Property")
                {
                    // The child-property dialog is modal. Its result is used only when it produced
                    // a DwgNoteText, and then its display text is appended to the note and the
                    // link is stored.
                    AssyChildPropViewModel acpViewModel = new AssyChildPropViewModel(vm.iSwApp,vm.childLinkDrawingView, "");
                    AssyChildPropView linkAssyChildPropView = new AssyChildPropView();
                    acpViewModel.OnRequestClose += delegate (object s, EventArgs p) { linkAssyChildPropView.Close(); };
                    linkAssyChildPropView.DataContext = acpViewModel;
                    linkAssyChildPropView.Topmost = true;
                    linkAssyChildPropView.ShowDialog();
                    if (acpViewModel.NewChildPropItem.DwgNoteText != null)
                    {
                        vm.CustomNoteText += acpViewModel.NewChildPropItem.DisplayText;
                        // The link list is created on first use and appended to afterwards.
                        if (vm.SelectedChildPropLinks == null)
                        {
                            vm.SelectedChildPropLinks = new System.Collections.Generic.List<LinkItem>() { acpViewModel.NewChildPropItem };
                        }
                        else
                        {
                            vm.SelectedChildPropLinks.Add(acpViewModel.NewChildPropItem);
                        }
                    }
                }
                else if(propSelection.DisplayText == "Link BOM Item")
                {
                    // Looks up BOM table IDs in the active document. With none, only a flyout is
                    // shown and no dialog opens.
                    ObservableCollection<int> idBomTable = LinkBomItems.GetBomTableIDs(vm.iSwApp.ActiveDoc);
                    if (idBomTable.Count == 0)
                    {
                        vm.ShowFlyout("No BOM table found", false, true);
                    }
                    else
                    {
                        string prevBomTableId = "";
                        if (vm.SelectedBomLinks != null && vm.SelectedBomLinks.Count > 0)
                        {
                            // The table ID of the first existing BOM link is passed to the dialog,
                            // which gives it the table already used by earlier links.
                            prevBomTableId = vm.SelectedBomLinks[0].IdLinkColumn;
                        }
                        BomItemLinkViewModel blVM = new BomItemLinkViewModel(vm.iSwApp, idBomTable, prevBomTableId);
                        BomItemLinkView linkBomItemView = new BomItemLinkView(_disableToast);
                        blVM.OnRequestClose += delegate { linkBomItemView.Close(); };
                        linkBomItemView.DataContext = blVM;
                        linkBomItemView.Topmost = true;
                        linkBomItemView.ShowDialog();
                        // The display text is appended before DwgNoteText is checked, while the
                        // link is stored only when DwgNoteText is not null.
                        vm.CustomNoteText += blVM.NewBomLinkItem.DisplayText;
                        if (blVM.NewBomLinkItem.DwgNoteText != null)
                        {
                            if (vm.SelectedBomLinks == null)
                            {
                                vm.SelectedBomLinks = new System.Collections.Generic.List<LinkItem>() { blVM.NewBomLinkItem };
                            }
                            else
                            {
                                vm.SelectedBomLinks.Add(blVM.NewBomLinkItem);
                            }
                        }
                    }
                }
                else
                {
                    PropType propType;
                    // Properties not marked ModelProp give PRP and model properties give PRPSHEET.
                    // A non-model "Material" appends $PRP:"Material".
                    if (!propSelection.ModelProp)
                    {
                        propType = PropType.PRP;
                    }
                    else
                    {
                        propType = PropType.PRPSHEET;
                    }
                    vm.CustomNoteText += string.Format("${0}:\"{1}\"", propType, propSelection.DisplayText);
                }
                cb.SelectedIndex = -1;
                parent.IsOpen = false;
                // After any insertion the caret moves to the end of the note text, where the new
                // text was appended.
                this.CustomNoteTextBox.CaretIndex = this.CustomNoteTextBox.Text.Length;
            }
        }

        private void GTolList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox comboBox = (System.Windows.Controls.ComboBox)sender;
            InsertSpecialText(comboBox);
        }

        private void SymbolList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox comboBox = (System.Windows.Controls.ComboBox)sender;
            InsertSpecialText(comboBox);
        }
        
        /// <summary>
        /// Shared by the GTol and symbol lists: appends the chosen item's SolidWorks special text
        /// to the note, then resets the list and closes its context menu. The same parent layout
        /// rule as in PropList_SelectionChanged applies.
        /// </summary>
        private void InsertSpecialText(System.Windows.Controls.ComboBox comboBox)
        {
            if (comboBox.SelectedIndex > -1)
            {
                ContextMenuModel selection = (ContextMenuModel)comboBox.SelectedValue;
                Grid grid = (Grid)comboBox.Parent;
                ContextMenu parent = (ContextMenu)grid.Parent;
                NotesViewModel vm = (NotesViewModel)comboBox.DataContext;
                vm.CustomNoteText += selection.SWspecialText;
                comboBox.SelectedIndex = -1;
                parent.IsOpen = false;
            }
        }
        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicking the border around the note box moves focus into the box.
            TextBox tb = (TextBox)this.FindName("CustomNoteTextBox");
            tb.Focus();
        }
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            bool isText = e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true);
            // Pastes without Unicode text go ahead unchanged.
            if (isText == false) return;
            var text = e.SourceDataObject.GetData(DataFormats.UnicodeText).ToString();

            // Text holding link markup is refused with a flyout. Links can only enter through the
            // context-menu dialogs, which also record them in the view model's link lists.
            if (LinkMethods.CheckIfTextContainsLinks(text))
            {
                e.CancelCommand();
                NotesViewModel vm = (NotesViewModel)this.DataContext;
                vm.ShowFlyout("Link text cannot be pasted. Right click to add BOM or child links.", false, true, "", 3000);
                return;
            }
            TextBox a = (TextBox)sender;
            // Assigning SelectedText inserts the upper-cased text itself. The paste command is
            // then cancelled so the original text is not inserted as well.
            a.SelectedText = HelperMethods.ReturnUpperCaseText(text);
            e.CancelCommand();
        }

        private void CustomNoteTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the note box sets CustomBoxExpanded on the view model.
            NotesViewModel vm = (NotesViewModel)this.DataContext;
            vm.CustomBoxExpanded = true;
        }

        private void FlyoutButton_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so only an explicit true shows the panel and null
            // hides it.
            if (FlyoutButton.IsChecked == true)
            {
                ShowOptions();
            }
            else
            {
                HideOptions();
            }
        }
        private void ShowOptions()
        {
            // Keeps the toggle button, the flag and the panel's visibility in step, so the tour
            // and the button agree on the panel's state.
            FlyoutButton.IsChecked = true;
            isFlyoutVisible = true;
            FlyoutMenu.Visibility = Visibility.Visible;
        }
        private void HideOptions()
        {
            FlyoutButton.IsChecked = false;
            isFlyoutVisible = false;
            FlyoutMenu.Visibility = Visibility.Collapsed;
        }
        private void InsertSymbol(object sender, int index)
        {
            Button symbolButton = (Button)sender;
            // Walks up the visual tree from the clicked tile button to its ComboBoxItem, ComboBox
            // and ContextMenu. If any ancestor is missing, the later uses of parentCB or parentCM
            // fail.
            ComboBoxItem parentCBI = TreeHelper.TryFindParent<ComboBoxItem>(symbolButton);
            System.Windows.Controls.ComboBox parentCB = TreeHelper.TryFindParent<System.Windows.Controls.ComboBox>(parentCBI);
            ContextMenu parentCM = TreeHelper.TryFindParent<ContextMenu>(parentCB);
            SymbolTileModel symbols = (SymbolTileModel)symbolButton.DataContext;

            NotesViewModel vm = (NotesViewModel)parentCB.DataContext;
            // The new caret position is taken before the view model changes the text: the current
            // caret plus the length of Symbol1. A caret at 4 with a one-character Symbol1 gives 5.
            int caretIndex = CustomNoteTextBox.CaretIndex + symbols.Symbol1.Length;
            switch (index)
            {
                case 1:
                    // Empty symbol slots insert nothing. The selected note is still updated and
                    // the menu still closes.
                    if (symbols.Symbol1 != "")
                    {
                        vm.InsertSymbol(symbols.Symbol1, CustomNoteTextBox.CaretIndex);
                    }
                    break;
                case 2:
                    if (symbols.Symbol2 != "")
                    {
                        vm.InsertSymbol(symbols.Symbol2, CustomNoteTextBox.CaretIndex);
                    }
                    break;
                case 3:
                    if (symbols.Symbol3 != "")
                    {
                        vm.InsertSymbol(symbols.Symbol3, CustomNoteTextBox.CaretIndex);
                    }
                    break;
                case 4:
                    if (symbols.Symbol4 != "")
                    {
                        vm.InsertSymbol(symbols.Symbol4, CustomNoteTextBox.CaretIndex);
                    }
                    break;
                case 5:
                    if (symbols.Symbol5 != "")
                    {
                        vm.InsertSymbol(symbols.Symbol5, CustomNoteTextBox.CaretIndex);
                    }
                    break;
            }
            // Runs after every click, including when nothing was inserted.
            vm.UpdateSelectedNote();
            parentCB.SelectedIndex = -1;
            parentCM.IsOpen = false;
            // Restored last, after the view model has updated the note text and the menu has
            // closed.
            CustomNoteTextBox.CaretIndex = caretIndex;
        }
        /// <summary>
        /// Each of the five tile buttons passes its slot number, 1 to 5, to pick which symbol of
        /// the tile is inserted.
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
    }
}
