/*
 * Edits a bindable list of field items held in an IFieldModel, as note field values, custom
 * property names or a symbol list, picked by the mode given to the constructor. The user types
 * into SelectedItemText, and the add/update command either rewrites the selected entry or appends
 * a new Custom entry. Deleting goes through a yes/no flyout whose Yes command calls RemoveItem.
 * Edits made in Notes mode set a flag that makes closing refresh the parent EditorViewModel. Edit
 * List opens a nested instance of this class in Properties mode, copies its list back into the
 * parent and the shared property collection, then publishes events.
 */
using NoteBuilder.EventModels;
using NoteBuilder.Models;
using ThinkSharp.FeatureTouring.Touring;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Caliburn.Micro;

namespace NoteBuilder.ViewModels
{
    public class FieldEditorViewModel : ViewModelBase
    {
        /// <summary>
        /// Set from outside; on close it picks which segment's user-edit flag of the selected note
        /// is reset, and only the values 2, 4, 6 and 8 have any effect.
        /// </summary>
        public int SegNum;
        private IEventAggregator _events;
        private IWindowManager _windowManager;
        private Enums.FieldEditorMode_e _fieldEditorMode;
        private EditorViewModel _editorViewModel;
        /// <summary>
        /// Set only in Notes mode, by add, update and remove; read once when the window closes.
        /// </summary>
        private bool _fieldItemsModified;
        private bool _tourInProgress;
        private string _headerText;
        private Visibility _editListButtonVis;
        /// <summary>
        /// -1 means no list row is selected, which is what routes the add/update command to AddItem
        /// rather than to an in-place update.
        /// </summary>
        private int _selectedIndex = -1;
        private string _selectedItemText;
        /// <summary>
        /// Shared with the caller; Edit List clears and refills this same instance rather than
        /// replacing it.
        /// </summary>
        private BindableCollection<FieldItemModel> _swCustomProperties;
        private BindableCollection<FieldItemModel> _gTolItems;
        private BindableCollection<FieldItemModel> _symbolItems;
        /// <summary>
        /// True selects model properties and false selects drawing properties; it drives both the
        /// icon of new items and which items SetPropertyVisibilities leaves shown.
        /// </summary>
        private bool _modelProps;
        private bool _modelPropsEnabled;
        private CharacterCasing _characterCasing = CharacterCasing.Upper;
        private Visibility _radioButtonVis;
        private Visibility _defaultButtonVisiblity = Visibility.Hidden;
        private Visibility _propertyNameButtonVisiblity = Visibility.Hidden;
        private IFieldModel _fieldItems;

        //FlyOut
        private bool _NotificationFlyoutOpen;
        private string _flyoutMessage;
        private string _flyoutMessageDetails;
        private int _flyoutDuration;
        private Visibility _showFlyoutConfirmation;
        private bool _flyoutAutoClose;
        private Visibility _flyoutShowCloseButton;
        private Visibility _flyoutShowHelpIcon;
        private bool _controlsEnabled = true;

        /// <summary>
        /// The three optional collections may stay null. disableModelOption is stored inverted in
        /// ModelPropsEnabled. FieldItems is assigned before the mode switch, because the QR and
        /// Properties branches call SetPropertyVisibilities, which reads it.
        /// </summary>
        public FieldEditorViewModel(IFieldModel fieldItems, EditorViewModel editorVM, CharacterCasing characterCasing, Enums.FieldEditorMode_e mode, IEventAggregator events, IWindowManager windowManager,
            BindableCollection<FieldItemModel> customProps = null, BindableCollection<FieldItemModel>gTolItems = null, 
            BindableCollection<FieldItemModel> symbolItemes = null, bool tourInProgress = false, bool disableModelOption = false) 
        {
            _events = events;
            _windowManager = windowManager;
            _characterCasing = characterCasing;
            _editorViewModel = editorVM;
            _fieldItems = fieldItems;
            _fieldEditorMode = mode;
            _swCustomProperties = customProps;
            _gTolItems = gTolItems;
            _symbolItems = symbolItemes;
            _tourInProgress = tourInProgress;
            ModelPropsEnabled = !disableModelOption;

            // Only Notes mode shows the context menu and the default button; QR shows the
            // property-name button. QR and Properties show the radio buttons and filter the list,
            // with ModelProps still false at this point, so only drawing custom properties start
            // visible.
            if (_fieldEditorMode == Enums.FieldEditorMode_e.Notes)
            {
                ContextMenuVisibility = Visibility.Visible;
                DefaultButtonVisiblity = Visibility.Visible;
                PropertyNameButtonVisiblity = Visibility.Collapsed;
                RadioButtonVis = Visibility.Hidden;
                HeaderText = "Note Field Values";
            }
            else if (_fieldEditorMode == Enums.FieldEditorMode_e.QR)
            {
                ContextMenuVisibility = Visibility.Hidden;
                DefaultButtonVisiblity = Visibility.Collapsed;
                PropertyNameButtonVisiblity = Visibility.Visible;
                RadioButtonVis = Visibility.Visible;
                HeaderText = "Custom Properties";
                SetPropertyVisibilities();
            }
            else if (_fieldEditorMode == Enums.FieldEditorMode_e.Properties)
            {
                ContextMenuVisibility = Visibility.Hidden;
                DefaultButtonVisiblity = Visibility.Collapsed;
                PropertyNameButtonVisiblity = Visibility.Collapsed;
                RadioButtonVis = Visibility.Visible;
                HeaderText = "Custom Properties";
                SetPropertyVisibilities();
            }
            else if (_fieldEditorMode == Enums.FieldEditorMode_e.Chars)
            {
                ContextMenuVisibility = Visibility.Hidden;
                DefaultButtonVisiblity = Visibility.Collapsed;
                PropertyNameButtonVisiblity = Visibility.Collapsed;
                RadioButtonVis = Visibility.Hidden;
                HeaderText = "Symbol Library";
            }

            // Edit List needs a window manager to show its nested dialog, so the button is hidden
            // without one; otherwise it keeps the default Visibility value, Visible.
            if (_windowManager == null)
            {
                EditListButtonVis = Visibility.Hidden;
            }

            UpdateItemText = new ViewModelCommand(ExecuteUpdateItemText);
            AddUpdateItemCommandKey = new ViewModelCommand(ExecuteAddUpdateItemCommandKey);
            DeleteItemCommandKey = new ViewModelCommand(ExecuteDeleteItemCommandKey);
            ConfirmYesCommand = new ViewModelCommand(ExecuteConfirmYesCommand);
            ConfirmNoCommand = new ViewModelCommand(ExecuteConfirmNoCommand);
            CancelCloseCommandKey = new ViewModelCommand(ExecuteConfirmCancelCommand);
            CloseWindowCommand = new ViewModelCommand(ExecuteCloseWindowCommand);
            EditListCommand = new ViewModelCommand(ExecuteEditList);
            FormLoadedCommand = new ViewModelCommand(ExecuteFormLoaded);
        }

        public ICommand UpdateItemText { get; }
        public ICommand AddUpdateItemCommandKey { get; }
        public ICommand DeleteItemCommandKey { get; }
        public ICommand ConfirmYesCommand { get; }
        public ICommand ConfirmNoCommand { get; }
        public ICommand CancelCloseCommandKey { get; }
        public ICommand CloseWindowCommand { get; }
        public ICommand EditListCommand { get; }
        public ICommand FormLoadedCommand { get; }
        public string OptionalFieldTip { get; set; }
        /// <summary>
        /// The setter raises no change notification; in this class it is assigned only in the
        /// constructor.
        /// </summary>
        public string HeaderText
        {
            get { return _headerText; }
            set { _headerText = value; }
        }
        public Visibility EditListButtonVis 
        {
            get { return _editListButtonVis; }
            set { _editListButtonVis = value; }
        }
        public string SelectedItemText
        {
            get { return _selectedItemText; }
            set 
            { 
                // With a row selected, every keystroke is written straight into that list item, so
                // the item changes live; with no selection only this text buffer changes.
                _selectedItemText = value;
                if (SelectedIndex > -1)
                {
                    FieldItems.FieldList[SelectedIndex].ItemText = _selectedItemText;
                }
                OnPropertyChanged("SelectedItemText");
            }
        }
        public BindableCollection<FieldItemModel> swCustomProperties
        {
            get { return _swCustomProperties; }
            set { _swCustomProperties = value; OnPropertyChanged("swCustomProperties"); }
        }
        public BindableCollection<FieldItemModel> GTolItems
        {
            get { return _gTolItems; }
            set { _gTolItems = value; }
        }
        public BindableCollection<FieldItemModel> SymbolItems
        {
            get { return _symbolItems; }
            set { _symbolItems = value; }
        }
        public bool ModelProps
        {
            get { return _modelProps; }
            // Toggling the model/drawing choice re-filters the visible items at once.
            set { _modelProps = value; SetPropertyVisibilities(); OnPropertyChanged("ModelProps"); }
        }
        public bool ModelPropsEnabled
        {
            get { return _modelPropsEnabled; }
            set { _modelPropsEnabled = value; OnPropertyChanged("ModelPropsEnabled"); }
        }
        public Visibility RadioButtonVis
        {
            get { return _radioButtonVis; }
            set { _radioButtonVis = value; }
        }
        public Visibility ContextMenuVisibility { get; set; }
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set { _selectedIndex = value; OnPropertyChanged("SelectedIndex"); }
        }
        public IFieldModel FieldItems
        {
            get { return _fieldItems; }
            set { _fieldItems = value; OnPropertyChanged("FieldItems"); }
        }
        public CharacterCasing CharacterCasing
        {
            get { return _characterCasing; }
            set { _characterCasing = value; }
        }
        public Visibility DefaultButtonVisiblity
        {
            get { return _defaultButtonVisiblity; }
            set { _defaultButtonVisiblity = value; }
        }
        public Visibility PropertyNameButtonVisiblity
        {
            get { return _propertyNameButtonVisiblity; }
            set { _propertyNameButtonVisiblity = value; }
        }
        public bool NotificationFlyoutOpen
        {
            get { return _NotificationFlyoutOpen; }
            set { _NotificationFlyoutOpen = value; OnPropertyChanged("NotificationFlyoutOpen"); }
        }
        public string FlyoutMessage
        {
            get { return _flyoutMessage; }
            set { _flyoutMessage = value; OnPropertyChanged("FlyoutMessage"); }
        }
        public string FlyoutMessageDetails
        {
            get { return _flyoutMessageDetails; }
            set { _flyoutMessageDetails = value; OnPropertyChanged("FlyoutMessageDetails"); }
        }
        public int FlyoutDuration
        {
            get { return _flyoutDuration; }
            set { _flyoutDuration = value; OnPropertyChanged("FlyoutDuration"); }
        }
        public Visibility ShowFlyoutConfirmation
        {
            get { return _showFlyoutConfirmation; }
            set { _showFlyoutConfirmation = value; OnPropertyChanged("ShowFlyoutConfirmation"); }
        }
        public bool FlyoutAutoClose
        {
            get { return _flyoutAutoClose; }
            set { _flyoutAutoClose = value; OnPropertyChanged("FlyoutAutoClose"); }
        }
        public Visibility FlyoutShowCloseButton
        {
            get { return _flyoutShowCloseButton; }
            set { _flyoutShowCloseButton = value; OnPropertyChanged("FlyoutShowCloseButton"); }
        }
        public Visibility FlyoutShowHelpIcon
        {
            get { return _flyoutShowHelpIcon; }
            set { _flyoutShowHelpIcon = value; OnPropertyChanged("FlyoutShowHelpIcon"); }
        }
        public bool ControlsEnabled 
        {
            get { return _controlsEnabled; }
            set { _controlsEnabled = value; OnPropertyChanged("ControlsEnabled"); }
        }
        
        /// <summary>
        /// Adds only when the text is non-empty and no row is selected. The duplicate test probes
        /// with an item carrying just ItemText, so it depends on FieldItemModel's equality.
        /// </summary>
        public void AddItem(string selectedItemText)
        {
            if (SelectedItemText != "" && SelectedItemText != null && SelectedIndex == -1)
            {
                if (!(FieldItems.FieldList.Contains(new FieldItemModel() { ItemText = selectedItemText })))
                {
                    string imgPath;
                    string iconToolTipText;
                    // New items get the drawing icon and tooltip unless ModelProps is set, in
                    // which case they get the model icon and tooltip.
                    if (ModelProps == false)
                    {
                        imgPath = "/Views/Images/DwgIconSmall.png";
                        iconToolTipText = "Drawing Custom Property";
                    }
                    else
                    {
                        imgPath = "/Views/Images/PartIconSmall.png";
                        iconToolTipText = "Model Custom Property";
                    }
                    FieldItems.FieldList.Add(new FieldItemModel() { ItemText = SelectedItemText, ItemType = Enums.FieldItemType_e.Custom, ModelProp = ModelProps, ImagePath = imgPath, IconToolTipText = iconToolTipText });
                    // In Properties mode the list is re-sorted. OrderBy is stable, so the final
                    // OrderBy on ModelProp puts drawing items (false) before model items while
                    // keeping the reversed ItemType order inside each group. Example: A(type low,
                    // drawing), B(type high, model), C(type high, drawing) sorts to A,B,C,
                    // reverses to C,B,A, then ends as C,A,B.
                    if (_fieldEditorMode == Enums.FieldEditorMode_e.Properties)
                    {
                        //Sort
                        List<FieldItemModel> newList = FieldItems.FieldList.OrderBy(x => x.ItemType).Reverse().OrderBy(y => y.ModelProp).ToList();
                        // The same collection instance is cleared and refilled, so anything bound
                        // to it keeps its reference.
                        FieldItems.FieldList.Clear();
                        FieldItems.FieldList.AddRange(newList);
                        FieldItems.FieldList.Refresh();
                    }

                    // SelectedIndex is still -1 here, so clearing the text does not write into any
                    // item.
                    SelectedItemText = "";
                    SelectedIndex = -1;
                    if (_fieldEditorMode == Enums.FieldEditorMode_e.Notes)
                    {
                        _fieldItemsModified = true;
                    }
                }
            }
        }
        /// <summary>
        /// Runs only with a selection and non-empty text, and writes the text into the selected
        /// item.
        /// </summary>
        private void ExecuteUpdateItemText(object obj)
        {
            if (SelectedItemText != "" && SelectedItemText != null && SelectedIndex > -1)
            {
                FieldItems.FieldList[SelectedIndex].ItemText = SelectedItemText;
                // The selection is dropped before the text is cleared. In the reverse order, the
                // SelectedItemText setter would blank the item that was just updated.
                SelectedIndex = -1;
                SelectedItemText = "";
                if (_fieldEditorMode == Enums.FieldEditorMode_e.Notes)
                {
                    _fieldItemsModified = true;
                }
            }
        }
        private void ExecuteAddUpdateItemCommandKey(object obj)
        {
            //Selected index is updated only when a user clicks inside the list box.
            if (SelectedIndex > -1)
            {
                ExecuteUpdateItemText(null);
            }
            else
            {
                AddItem(SelectedItemText);
            }
        }
        private void ExecuteDeleteItemCommandKey(object obj)
        {
            ConfirmRemoveItem();
        }
        /// <summary>
        /// Removes the row that is still selected when Yes is chosen, then closes the flyout and
        /// restores the controls.
        /// </summary>
        private void ExecuteConfirmYesCommand(object obj)
        {
            RemoveItem();
            NotificationFlyoutOpen = false;
            ControlsEnabled = true;
        }
        /// <summary>
        /// No and Cancel behave the same: close the flyout and re-enable controls without removing
        /// anything.
        /// </summary>
        private void ExecuteConfirmNoCommand(object obj)
        {
            NotificationFlyoutOpen = false;
            ControlsEnabled = true;
        }
        private void ExecuteConfirmCancelCommand(object obj)
        {
            NotificationFlyoutOpen = false;
            ControlsEnabled = true;
        }
        /// <summary>
        /// Does nothing without a selection. Controls stay disabled until one of the three flyout
        /// commands re-enables them; the confirmation flyout never auto-closes.
        /// </summary>
        public void ConfirmRemoveItem()
        {
            if (SelectedIndex > -1)
            {
                ControlsEnabled = false;
                ShowFlyout("Remove Item?", true, 3000);
            }
        }
        /// <summary>
        /// Builds a temporary model from the shared properties with system properties removed,
        /// edits it in a nested Properties-mode dialog, then copies the result back. The dialog's
        /// result is ignored, so the copy-back runs however the dialog was closed.
        /// </summary>
        private async void ExecuteEditList(object obj)
        {
            IFieldModel tmpFieldModel = new NoteFieldModel();
            tmpFieldModel.FieldList = HelperMethods.RemoveSystemPropertieFromCollection(_swCustomProperties);
            // The nested editor runs in Properties mode with normal casing and no symbol or
            // tolerance lists. It uses the same window manager; its own Edit List button is hidden,
            // as in every mode but Notes (ContextMenuVisibility).
            FieldEditorViewModel vm = new FieldEditorViewModel(tmpFieldModel, _editorViewModel,
                CharacterCasing.Normal, Enums.FieldEditorMode_e.Properties, _events, _windowManager);
            await _windowManager.ShowDialogAsync(vm);
            // The parent editor receives the list without link options, while the shared
            // collection receives it with link options added by the helper.
            _editorViewModel.SWCustomProps = tmpFieldModel.FieldList;
            _swCustomProperties.Clear();
            _swCustomProperties.AddRange(HelperMethods.AddLinkOptionsToSwPropertyList(tmpFieldModel.FieldList));
            _swCustomProperties.Refresh();
            // Both publishes are started and not awaited, so this method does not wait for their
            // handlers.
            _events.PublishOnUIThreadAsync(new AddModifyPropsEvent(AddModifyPropsEvent.SourceModel_e.Editor));
            _events.PublishOnUIThreadAsync(new uiDirtyEvent());
        }//ExecuteEditList
        /// <summary>
        /// Starts the field tour when the view loads, but only when the editor was opened during a
        /// tour.
        /// </summary>
        private void ExecuteFormLoaded(object obj)
        {
            if (_tourInProgress)
            {
                TourStarter.StartFieldTour(null);
            }
        }
        /// <summary>
        /// Removes by the current index; in Notes mode it also marks the list modified so closing
        /// refreshes the parent.
        /// </summary>
        private void RemoveItem()
        {
            if (SelectedIndex > -1)
            {
                FieldItems.FieldList.RemoveAt(SelectedIndex);
                if (_fieldEditorMode == Enums.FieldEditorMode_e.Notes)
                {
                    _fieldItemsModified = true;
                }
            }
        }
        /// <summary>
        /// Index 0 cannot move up. Example: the selected row 2 moves to position 1.
        /// </summary>
        public void MoveUp()
        {
            if (SelectedIndex > 0)
            {
                FieldItems.FieldList.Move(SelectedIndex, SelectedIndex - 1);
            }
        }
        /// <summary>
        /// The last row cannot move down. Example: with Count 5, row 4 stays in place, while row 3
        /// moves to 4.
        /// </summary>
        public void MoveDn()
        {
            if (SelectedIndex > -1 && SelectedIndex < FieldItems.FieldList.Count - 1)
            {
                FieldItems.FieldList.Move(SelectedIndex, SelectedIndex + 1);
            }
        }
        /// <summary>
        /// Refreshes the parent only when one was given and the list was changed in Notes mode; in
        /// every other case the window just closes.
        /// </summary>
        private void ExecuteCloseWindowCommand(object obj)
        {
            if (_editorViewModel != null && _fieldItemsModified)
            {
                _editorViewModel.RefreshList(false, false);
                int foundIndex;
                foundIndex = _editorViewModel.SelectedIndex; //Save off Selected Index (Not sure why it changes)
                if (foundIndex > -1)
                {
                    _editorViewModel.SelectedIndex = foundIndex;
                    //Needed to force list text update.
                    if (HelperMethods.ListContainsLinkItem(FieldItems.FieldList))
                    {
                        // Resets the user-edit flag of the chosen segment on the selected note;
                        // any SegNum other than 2, 4, 6 or 8 leaves all flags unchanged.
                        switch (SegNum)
                        {
                            case 2:
                                _editorViewModel.Notes[foundIndex].Seg2UserEdit = false;
                                break;
                            case 4:
                                _editorViewModel.Notes[foundIndex].Seg4UserEdit = false;
                                break;
                            case 6:
                                _editorViewModel.Notes[foundIndex].Seg6UserEdit = false;
                                break;
                            case 8:
                                _editorViewModel.Notes[foundIndex].Seg8UserEdit = false;
                                break;
                        }
                    }
                }
            }
            // The close is not awaited, so the intro tour continues right after the close is
            // requested.
            TryCloseAsync();
            if (_tourInProgress)
            {
                TourStarter.ContinueIntroTour(null);
            }
        }
        /// <summary>
        /// Hides every item first, then shows only Custom items whose ModelProp matches ModelProps;
        /// non-Custom items always end hidden. A null list is skipped, but FieldItems itself must
        /// be set.
        /// </summary>
        private void SetPropertyVisibilities()
        {
            if (FieldItems.FieldList != null)
            {
                foreach (var p in FieldItems.FieldList)
                {
                    p.ItemHidden = true;
                    if (p.ItemType == Enums.FieldItemType_e.Custom)
                    {
                        if (ModelProps && p.ModelProp)
                        {
                            p.ItemHidden = false;
                        }
                        if (ModelProps == false && p.ModelProp == false)
                        {
                            p.ItemHidden = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The close button appears only when the flyout does not auto-close, and the help icon
        /// only when details are given. A yes/no request then forces auto-close off without showing
        /// the close button. Example: ConfirmRemoveItem's ("Remove Item?", true, 3000) gives a
        /// hidden close button, a hidden help icon, no auto-close and visible Yes/No buttons.
        /// </summary>
        public void ShowFlyout(string flyoutMessage, bool yesNoconfirmation, int flyoutDuration = 3000, bool autoClose = true, string details = "")
        {
            Visibility tempVis = Visibility.Hidden;
            if (autoClose == false)
            {
                tempVis = Visibility.Visible;
            }
            Visibility detailsVis = Visibility.Hidden;
            if (details != "")
            {
                detailsVis = Visibility.Visible;
            }
            FlyoutMessage = flyoutMessage;
            FlyoutDuration = flyoutDuration;
            FlyoutAutoClose = autoClose;
            FlyoutShowCloseButton = tempVis;
            FlyoutShowHelpIcon = detailsVis;
            FlyoutMessageDetails = details;
            ShowFlyoutConfirmation = Visibility.Hidden;
            if (yesNoconfirmation)
            {
                FlyoutAutoClose = false;
                ShowFlyoutConfirmation = Visibility.Visible;
            }
            // Opening is the last step, so the flyout shows with all of the settings above already
            // applied.
            NotificationFlyoutOpen = true;
        }//ShowFlyout
    }
}
