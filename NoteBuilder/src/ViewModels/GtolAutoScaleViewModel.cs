/*
 * Lets a user edit, for each category of a GTol note, a table of tolerance rows that cover
 * consecutive ranges, and keeps that table stored on the category. Choosing a category index loads
 * that category's AutoScaleInfo into TolTable, and the view model then edits that same collection,
 * writing it back and publishing an AddModifyCategoryEvent with UpdateGTol after each add or
 * removal. Adding a row extrapolates its tolerance and range from the rows before it. Removing a
 * row takes two steps: the row index is remembered, controls are disabled and a yes/no flyout is
 * shown, and only the Yes command removes the row and re-chains the From values.
 */
using Caliburn.Micro;
using NoteBuilder.Models;
using Enums;
using System;
using System.Windows;
using System.Windows.Input;
using NoteBuilder.EventModels;

namespace NoteBuilder.ViewModels
{
    public class GtolAutoScaleViewModel : ViewModelBase
    {
        #region fields
        IEventAggregator _events;
        INoteModel _gTolNote;

        private bool _categorySelected;
        private BindableCollection<CategoryModel> _categories = new BindableCollection<CategoryModel>();

        /// <summary>
        /// Null until a category is loaded or the first row is added; after loading it is the same
        /// collection object as the category's AutoScaleInfo, so edits land on the category
        /// directly.
        /// </summary>
        private BindableCollection<TolTableModel> _tolTable;

        /// <summary>
        /// -1 means no category is chosen; the setter only loads a table for values above -1, so
        /// nothing is shown until the view picks one.
        /// </summary>
        private int _selectedCategoryIndex = -1;
        private int _selectedRowIndex;
        /// <summary>
        /// Row index waiting for confirmation of removal; -1 means none is pending.
        /// </summary>
        private int _removeIndex = -1;

        private bool _NotificationFlyoutOpen;

        private string _flyoutMessage;
        private string _flyoutMessageDetails;
        private int _flyoutDuration;
        private Visibility _showFlyoutConfirmation;
        private bool _flyoutAutoClose;
        private Visibility _flyoutShowCloseButton;
        private Visibility _flyoutShowHelpIcon;
        /// <summary>
        /// Starts true; it is turned off while a yes/no prompt is open and turned back on by each
        /// of the three prompt answers.
        /// </summary>
        private bool _controlsEnabled = true;

        #endregion fields

        #region constructor
        public GtolAutoScaleViewModel(IEventAggregator events, INoteModel gTolNote)
        {
            _events = events;
            _gTolNote = gTolNote;

            // Assigns the reference, so Categories and the note's category list are one collection
            // at this point.
            Categories = gTolNote.Categories;           

            AddRowCommand = new ViewModelCommand(ExecuteAddRow);
            RemoveRowCommand = new ViewModelCommand(ExecuteRemoveRow);
            DeleteItemCommandKey = new ViewModelCommand(ExecuteDeleteItemCommandKey);
            ConfirmYesCommand = new ViewModelCommand(ExecuteConfirmYesCommand);
            ConfirmNoCommand = new ViewModelCommand(ExecuteConfirmNoCommand);
            CancelCloseCommandKey = new ViewModelCommand(ExecuteConfirmCancelCommand);
            CloseWindowCommand = new ViewModelCommand(ExecuteCloseWindowCommand);
        }
        #endregion constructor

        #region commands
        public ICommand AddRowCommand { get; }
        public ICommand RemoveRowCommand { get; }
        public ICommand DeleteItemCommandKey { get; }
        public ICommand ConfirmYesCommand { get; }
        public ICommand ConfirmNoCommand { get; }
        public ICommand CancelCloseCommandKey { get; }
        public ICommand CloseWindowCommand { get; }

        #endregion commands

        #region properties

        public BindableCollection<CategoryModel> Categories
        {
            get { return _categories; }
            set { _categories = value; }
        }
        
        public int SelectedCategoryIndex
        {
            get { return _selectedCategoryIndex; }
            set 
            { 
                _selectedCategoryIndex = value;
                // Setting -1 or lower only stores the value: CategorySelected stays as it was and
                // TolTable keeps the last loaded table.
                if (_selectedCategoryIndex > -1)
                {
                    CategorySelected = true;
                    LoadAutoScaleInfo();
                }

                OnPropertyChanged(nameof(SelectedCategoryIndex));
            }
        }

        public bool CategorySelected
        {
            get { return _categorySelected; }
            set { _categorySelected = value; OnPropertyChanged(nameof(CategorySelected)); }
        }

        public BindableCollection<TolTableModel> TolTable
        {
            get 
            { 
                return _tolTable; 
            }
            set 
            { 
                _tolTable = value;
                OnPropertyChanged(nameof(TolTable));
            }
        }

        public int SelectedRowIndex
        {
            get { return _selectedRowIndex; }
            set
            {
                _selectedRowIndex = value;

                OnPropertyChanged(nameof(SelectedRowIndex));
            }
        }


        //Flyout properties
        public bool NotificationFlyoutOpen
        {
            get { return _NotificationFlyoutOpen; }
            set { _NotificationFlyoutOpen = value; OnPropertyChanged(nameof(NotificationFlyoutOpen)); }
        }

        public string FlyoutMessage
        {
            get { return _flyoutMessage; }
            set { _flyoutMessage = value; OnPropertyChanged(nameof(FlyoutMessage)); }
        }

        public string FlyoutMessageDetails
        {
            get { return _flyoutMessageDetails; }
            set { _flyoutMessageDetails = value; OnPropertyChanged(nameof(FlyoutMessageDetails)); }
        }

        public int FlyoutDuration
        {
            get { return _flyoutDuration; }
            set { _flyoutDuration = value; OnPropertyChanged(nameof(FlyoutDuration)); }
        }

        public Visibility ShowFlyoutConfirmation
        {
            get { return _showFlyoutConfirmation; }
            set { _showFlyoutConfirmation = value; OnPropertyChanged(nameof(ShowFlyoutConfirmation)); }
        }

        public bool FlyoutAutoClose
        {
            get { return _flyoutAutoClose; }
            set { _flyoutAutoClose = value; OnPropertyChanged(nameof(FlyoutAutoClose)); }
        }

        public Visibility FlyoutShowCloseButton
        {
            get { return _flyoutShowCloseButton; }
            set { _flyoutShowCloseButton = value; OnPropertyChanged(nameof(FlyoutShowCloseButton)); }
        }

        public Visibility FlyoutShowHelpIcon
        {
            get { return _flyoutShowHelpIcon; }
            set { _flyoutShowHelpIcon = value; OnPropertyChanged(nameof(FlyoutShowHelpIcon)); }
        }

        public bool ControlsEnabled
        {
            get { return _controlsEnabled; }
            set { _controlsEnabled = value; OnPropertyChanged(nameof(ControlsEnabled)); }
        }
        #endregion properties

        #region CommandMethods
        /// <summary>
        /// Executed when the AddRow button is pressed
        /// </summary>
        /// <param name="obj"></param>
        private void ExecuteAddRow(object obj)
        {
            AddRow();
        }

        private void ExecuteRemoveRow(object obj)
        {
            // Snapshot the selection now, because RemoveItem works from _removeIndex and not from
            // SelectedRowIndex at the moment Yes is pressed.
            _removeIndex = SelectedRowIndex;
            ConfirmRemoveItem();
        }

        /// <summary>
        /// Executed when keyboard command is pressed
        /// </summary>
        /// <param name="obj"></param>
        private void ExecuteDeleteItemCommandKey(object obj)
        {
            _removeIndex = SelectedRowIndex;
            ConfirmRemoveItem();
        }

        /// <summary>
        /// A delete item command key (DEL) or the remove item button has been
        /// pressed on a category list item. Confirm with the user that they want to remove it.
        /// </summary>
        public void ConfirmRemoveItem()
        {
            // A negative index shows no prompt and leaves controls enabled. Controls are disabled
            // before the flyout opens so the table can't be changed while the question is pending.
            if (SelectedRowIndex > -1)
            {
                ControlsEnabled = false;
                // The true confirmation flag makes ShowFlyout force auto-close off, so the prompt
                // stays open until answered even though 3000 is passed as a duration.
                ShowFlyout("Remove Item?", true, 3000, true, "");
            }
        }

        private void ExecuteConfirmYesCommand(object obj)
        {
            // Removal runs before the flyout closes, and controls are re-enabled only after it.
            RemoveItem();
            NotificationFlyoutOpen = false;
            ControlsEnabled = true;
        }

        private void ExecuteConfirmNoCommand(object obj)
        {
            //Close the flyout and re-enable controls
            NotificationFlyoutOpen = false;
            // _removeIndex is left as it was; the next remove request overwrites it before any new
            // prompt.
            ControlsEnabled = true;
        }

        private void ExecuteConfirmCancelCommand(object obj)
        {
            //Close the flyout and re-enable controls
            NotificationFlyoutOpen = false;
            ControlsEnabled = true;
        }
        private void ExecuteCloseWindowCommand(object obj)
        {
            //Single cancel button at bottom of window
            TryCloseAsync();
        }
        #endregion CommandMethods

        #region methods

        /// <summary>
        /// Appends one row whose range starts where the last one ends, then stores the table on the
        /// selected category and announces the change. SelectedCategoryIndex must point at an
        /// existing category here, since it indexes the note's list directly.
        /// </summary>
        private void AddRow()
        {
            double from = 0;
            double tol = 0;

            if (TolTable == null)
            {
                // Reached when the selected category had no AutoScaleInfo; the new collection is
                // attached to the category only by the write-back further down.
                TolTable = new BindableCollection<TolTableModel>();
            }

            if (TolTable.Count == 0)
            {
                double startTol = 0;
                try
                {
                    // The note's Tolerance seeds the first row; if the conversion throws, the
                    // first row gets tolerance 0.
                    startTol = Convert.ToDouble(_gTolNote.Tolerance);
                }
                catch (Exception) { }

                TolTable.Add(new TolTableModel(this) {Tolerance = startTol, From = 0, To = 100});
            }
            else if (TolTable.Count == 1)
            {
                tol = TolTable[TolTable.Count - 1].Tolerance;
                from = TolTable[TolTable.Count - 1].To;

                // With one row, the tolerance and the upper bound both double: tol 0.1 over 0 to
                // 100 gives tol 0.2 over 100 to 200.
                TolTable.Add(new TolTableModel(this) { Tolerance = tol*2, From = from, To = from*2 });
            }
            else
            {
                from = TolTable[TolTable.Count - 1].To;
                // From two rows on, the tolerance keeps the step between the last two rows: 0.1
                // then 0.2 gives 0.3.
                double nextTol = TolTable[TolTable.Count - 1].Tolerance + (TolTable[TolTable.Count - 1].Tolerance - TolTable[TolTable.Count - 2].Tolerance);
            

                // Row 0 holds the last table row and row 1 the row before it; column 0 is
                // Tolerance and column 1 is To, the layout GetExtrapolatedRangeh reads.
                double[,] existingVals = new double[2, 2];
                existingVals[0, 0] = TolTable[TolTable.Count - 1].Tolerance;
                existingVals[1, 0] = TolTable[TolTable.Count - 2].Tolerance;

                existingVals[0, 1] = TolTable[TolTable.Count - 1].To;
                existingVals[1, 1] = TolTable[TolTable.Count - 2].To;

                // Continuing the example, To values 100 and 200 with the new tolerance 0.3 give a
                // new row from 200 to 300.
                double nextTo = GetExtrapolatedRangeh(existingVals, nextTol);

                TolTable.Add(new TolTableModel(this) { Tolerance = nextTol, From = from, To = nextTo});
            }

            if (TolTable.Count > 0)
            {
                // Shows the category's tolerance icon now that its table has rows.
                _gTolNote.Categories[SelectedCategoryIndex].ShowTolIcon = Visibility.Visible;
            }
            _gTolNote.Categories[SelectedCategoryIndex].AutoScaleInfo = TolTable;
            // Listeners receive the category itself, with UpdateGTol as the event kind.
            _events.PublishOnUIThreadAsync(new AddModifyCategoryEvent(_gTolNote.Categories[SelectedCategoryIndex], CategoryEventType_e.UpdateGTol));

        }

        private double GetExtrapolatedRangeh(double[,] existingVals, double newTol)
        {
            // Straight-line extrapolation through the last two (Tolerance, To) points, solved for
            // To at newTol. Example: rows (tol 0.1, to 100) and (tol 0.2, to 200) with newTol 0.3
            // give 200 + (0.3-0.2)/(0.1-0.2)*(100-200) = 300. Equal tolerances in the last two
            // rows make the divisor zero, so the step between their To values is repeated instead.
            if (existingVals[1, 0] - existingVals[0, 0] == 0)
                return existingVals[0, 1] + (existingVals[0, 1] - existingVals[1, 1]);
            return existingVals[0, 1] + (newTol - existingVals[0, 0]) / (existingVals[1, 0] - existingVals[0, 0]) * (existingVals[1, 1] - existingVals[0, 1]);
        }

        /// <summary>
        /// Loads the autoscale list from the serialized Gtol note
        /// or adds a new list if none is present
        /// </summary>
        private void LoadAutoScaleInfo()
        {
            if (_gTolNote == null)
                return;
            //Set the tolerance list to the selected category auto-scale list
            //Any updates to the AutoScaleInfo will be reflected in the default category list
            TolTable = _gTolNote.Categories[SelectedCategoryIndex].AutoScaleInfo;
        }

        /// <summary>
        /// Remove an item from the auto-scale table
        /// </summary>
        private void RemoveItem()
        {
            if (_removeIndex > -1)
            {
               TolTable.RemoveAt(_removeIndex);
            }
            // Reset so a second Yes without a new remove request removes nothing.
            _removeIndex = -1;

            if (TolTable.Count == 0)
            {
                // An empty table hides the category's tolerance icon again, the reverse of what
                // AddRow does.
                _gTolNote.Categories[SelectedCategoryIndex].ShowTolIcon = Visibility.Hidden;
            }
            _gTolNote.Categories[SelectedCategoryIndex].AutoScaleInfo = TolTable;
            _events.PublishOnUIThreadAsync(new AddModifyCategoryEvent(_gTolNote.Categories[SelectedCategoryIndex], CategoryEventType_e.UpdateGTol));
            // Re-chain the ranges across the gap: rows 0-100, 100-200 and 200-300 with the middle
            // one removed become 0-100 and 100-300.
            UpdateFromValues();
        }

        /// <summary>
        /// Automatically updates the from values in the list after the user changes the tolerance
        /// value of an existing item, or a new item is added.
        /// </summary>
        public void UpdateFromValues()
        {
            double prevTo = 0;
            int i = 0;

            if (TolTable.Count == 0) { return; }

            // The first row always starts at 0, whatever its From was before.
            TolTable[0].From = 0;
            int index = 0;
            foreach (TolTableModel tol in TolTable)
            {
                // After the first pass, i trails index by one, so this holds for every row except
                // the first; each later row starts at the previous row's To.
                if (index == i + 1)
                {
                    tol.From = prevTo;
                }

                prevTo = tol.To;
                i = index;
                index++;
            }
        }

        /// <summary>
        /// Displays a notification in the Flyout
        /// </summary>
        /// <param name="flyoutMessage">Message to display</param>
        /// <param name="yesNoconfirmation">A conformation prompt of yes of no will be displayed</param>
        /// <param name="flyoutDuration">Time to displa the flyout</param>
        /// <param name="autoClose">Automatically close the flyout</param>
        public void ShowFlyout(string flyoutMessage, bool yesNoconfirmation, int flyoutDuration = 3000, bool autoClose = true, string details = "")
        {
            // The close button is shown only when the flyout won't close by itself. This is judged
            // from the autoClose argument before the confirmation override below, so the remove
            // prompt shows no close button.
            Visibility closeButtonVisibility = Visibility.Hidden;
            if (!autoClose)
            {
                closeButtonVisibility = Visibility.Visible;
            }

            Visibility helpIconVisibility = Visibility.Hidden;
            // The help icon appears only when details text is given.
            if (details != "")
            {
                helpIconVisibility = Visibility.Visible;
            }

            //need to set these in advance in the ViewModel so that their value may
            //be referenced in the view
            FlyoutMessage = flyoutMessage;
            FlyoutDuration = flyoutDuration;
            FlyoutAutoClose = autoClose;
            FlyoutShowCloseButton = closeButtonVisibility;
            FlyoutShowHelpIcon = helpIconVisibility;
            FlyoutMessageDetails = details;
            // Reset on each call so a plain message doesn't keep the Yes/No buttons of an earlier
            // prompt.
            ShowFlyoutConfirmation = Visibility.Hidden;

            if (yesNoconfirmation)
            {
                // A question must wait for an answer, so auto-close is forced off whatever value
                // was passed.
                FlyoutAutoClose = false;
                ShowFlyoutConfirmation = Visibility.Visible;
            }

            NotificationFlyoutOpen = true;
        }

        #endregion methods



    }
}
