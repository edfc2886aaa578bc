/*
 * Maintains the ordered list of categories behind a WPF view and reports each change through the
 * Caliburn.Micro event aggregator. The constructor fills the list from template categories,
 * restores the link-to-property setting and builds the commands. The view then drives the commands
 * through SelectedIndex and SelectedCategoryText, which add, update, remove and reorder all share
 * as state. Removal takes two steps: the remove command only publishes a ConfirmDeleteEvent, and
 * the category is taken out when a DeleteEvent comes back, at whatever index is selected then.
 * GetCategoryList turns the models back into plain Category objects.
 */
namespace NoteBuilder.ViewModels
{
    using Caliburn.Micro;
    using DrawingNotesXML;
    using Enums;
    using NoteBuilder.EventModels;
    using NoteBuilder.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Implementing IHandle&lt;DeleteEvent&gt; lets the aggregator call HandleAsync once the
    /// constructor has subscribed this instance.
    /// </summary>
    public class CategoriesViewModel : ViewModelBase, Caliburn.Micro.IHandle<DeleteEvent>
    {
        private Caliburn.Micro.IEventAggregator _events;
        private Caliburn.Micro.IWindowManager _windowManager;
        /// <summary>
        /// The add command dereferences this without a null check to apply the category limit, so
        /// the constructor must be given a license object.
        /// </summary>
        private VersaNoteLicense.VersaNoteLicenseInfo _versaNoteLicenseInfo;
        public ICommand AddCategoryCommand { get; }
        public ICommand RemoveCategoryCommand { get; }
        public ICommand MoveUpCommand { get; }
        public ICommand MoveDnCommand { get; }
        public ICommand UpdateCategoryCommand { get; }
        /// <summary>
        /// The keyboard variant chooses between update and add by the current selection; the delete
        /// key variant below goes straight to the remove handler.
        /// </summary>
        public ICommand AddUpdateCategoryCommandKey { get; }
        public ICommand DeleteItemCommandKey { get; }
        public ICommand ClearSelectedTextKey { get; }
        public ICommand EditPropListCommand { get; }
        public string LinkCategoryTip { get; }
            = "Automatically select categories based on the value of a custom property.";
        private Caliburn.Micro.BindableCollection<CategoryModel> _categories = new Caliburn.Micro.BindableCollection<CategoryModel>();
        private Caliburn.Micro.BindableCollection<FieldItemModel> _swCustomProps;
        private bool _linkToProp = false;
        private Visibility _linkToPropVis = Visibility.Collapsed;
        private FontWeight _categoryFont = FontWeights.Normal;
        private FieldItemModel _selectedLinkProp = null;
        /// <summary>
        /// Becomes Upper only when the constructor is asked to auto-capitalize; otherwise it stays
        /// Normal.
        /// </summary>
        private CharacterCasing _characterCasing = CharacterCasing.Normal;
        private string _selectedCategoryText;
        /// <summary>
        /// -1 means no category is selected; add, update, remove and the text setter check it
        /// before indexing Categories.
        /// </summary>
        private int _selectedIndex = -1;

        public CategoriesViewModel(
            Caliburn.Micro.IEventAggregator events,
            Caliburn.Micro.IWindowManager windowManager,
            Category[] templateCategories,
            Caliburn.Micro.BindableCollection<FieldItemModel> swCustomProps,
            bool autoCapitalize,
            LinkedCategorySettings linkedCategorySettings,
            VersaNoteLicense.VersaNoteLicenseInfo versaNoteLicenseInfo)
        {
            try
            {

                // The aggregator is assigned before LinkToProp is set further down, because that
                // setter publishes through it.
                _events = events;
                // Subscribing on the UI thread makes HandleAsync change the bound collection on
                // the dispatcher thread.
                _events.SubscribeOnUIThread(this);
                this.SWCustomProps = swCustomProps;
                _windowManager = windowManager;
                _versaNoteLicenseInfo = versaNoteLicenseInfo;

                // With null templates the list stays as the empty collection created by the field
                // initializer.
                if (templateCategories != null)
                {
                    this.Categories = HelperMethods.PopulateCategoryModel(templateCategories);
                }
                if (linkedCategorySettings != null)
                {
                    // This goes through the LinkToProp setter, so the link controls are shown or
                    // hidden and a LinkCategory event is published during construction too.
                    this.LinkToProp = linkedCategorySettings.LinkCategoryToProp;
                    if (linkedCategorySettings.LinkedCategoryPropName != null)
                    {
                        // Properties are matched by their text. If several share the name, the
                        // last one wins; with no match SelectedLinkProp stays null.
                        foreach (FieldItemModel item in this.SWCustomProps)
                        {
                            if (item.ItemText == linkedCategorySettings.LinkedCategoryPropName)
                            {
                                this.SelectedLinkProp = item;
                            }
                        }
                    }
                }

                this.AddCategoryCommand = new ViewModelCommand(this.ExecuteAddCategoryCommand);
                this.RemoveCategoryCommand = new ViewModelCommand(this.ExecuteRemoveCategoryCommand);
                this.MoveUpCommand = new ViewModelCommand(this.ExecuteMoveUpCommand);
                this.MoveDnCommand = new ViewModelCommand(this.ExecuteMoveDnCommand);
                this.UpdateCategoryCommand = new ViewModelCommand(this.ExecuteUpdateCategoryCommand);
                this.AddUpdateCategoryCommandKey = new ViewModelCommand(this.ExecuteAddUpdateCategoryCommandKey);
                this.DeleteItemCommandKey = new ViewModelCommand(this.ExecuteDeleteItemCommandKey);
                this.EditPropListCommand = new ViewModelCommand(this.ExecuteEditPropList);
                if (autoCapitalize)
                {
                    _characterCasing = CharacterCasing.Upper;
                }

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Replacing the collection raises a change notice here; adds, moves and removals inside it
        /// are raised by BindableCollection itself.
        /// </summary>
        public Caliburn.Micro.BindableCollection<CategoryModel> Categories
        {
            get { return _categories; }
            set
            {
                _categories = value;
                OnPropertyChanged("Categories");
            }
        }

        public Caliburn.Micro.BindableCollection<FieldItemModel> SWCustomProps
        {
            get { return _swCustomProps; }
            set
            {
                _swCustomProps = value;
                OnPropertyChanged("SWCustomProps");
            }
        }

        /// <summary>
        /// Turning the link on shows the link controls, bolds the category text and makes each
        /// current category's Prop2ButtonVis Visible. Turning it off collapses the controls and
        /// uses normal weight. Either way a LinkCategory event carrying the new value is published.
        /// </summary>
        public bool LinkToProp
        {
            get { return _linkToProp; }
            set
            {
                _linkToProp = value;
                if (LinkToProp)
                {
                    this.LinkToPropVis = Visibility.Visible;
                    this.CategoryFont = FontWeights.Bold;
                    foreach (CategoryModel item in this.Categories)
                    {
                        item.Prop2ButtonVis = Visibility.Visible;
                    }
                    _events.PublishOnUIThreadAsync(new LinkCategory(true));
                }
                else
                {
                    this.LinkToPropVis = Visibility.Collapsed;
                    this.CategoryFont = FontWeights.Normal;
                    foreach (CategoryModel item in this.Categories)
                    {
                        // These buttons are Hidden rather than Collapsed, so each row keeps the
                        // button's space.
                        item.Prop2ButtonVis = Visibility.Hidden;
                    }
                    _events.PublishOnUIThreadAsync(new LinkCategory(false));

                }
                this.OnPropertyChanged("LinkToProp");
            }
        }

        public Visibility LinkToPropVis
        {
            get { return _linkToPropVis; }
            set
            {
                _linkToPropVis = value;
                this.OnPropertyChanged("LinkToPropVis");
            }
        }

        public FontWeight CategoryFont
        {
            get { return _categoryFont; }
            set
            {
                _categoryFont = value;
                this.OnPropertyChanged("CategoryFont");
            }
        }

        public FieldItemModel SelectedLinkProp
        {
            get { return _selectedLinkProp; }
            set
            {
                _selectedLinkProp = value;
                this.OnPropertyChanged("SelectedLinkProp");
            }
        }

        /// <summary>
        /// No change notice is raised, so the view sees a new value only when it reads the property
        /// again.
        /// </summary>
        public CharacterCasing CharacterCasing
        {
            get { return _characterCasing; }
            set { _characterCasing = value; }
        }

        /// <summary>
        /// Typing while a row is selected renames that category at once. With SelectedIndex 2,
        /// setting the text to "Rev" writes "Rev" into Categories[2].CategoryName before any update
        /// command runs. With nothing selected, the text is only held for a later add.
        /// </summary>
        public string SelectedCategoryText
        {
            get { return _selectedCategoryText; }
            set
            {
                _selectedCategoryText = value;
                if (SelectedIndex > -1)
                {
                    Categories[SelectedIndex].CategoryName = _selectedCategoryText;
                }
                this.OnPropertyChanged("SelectedCategoryText");
            }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                this.OnPropertyChanged("SelectedIndex");
            }
        }

        /// <summary>
        /// Empty or null text does nothing; otherwise the license limit is checked and a new
        /// category is appended at the end of the list.
        /// </summary>
        private void ExecuteAddCategoryCommand(object obj)
        {
            if (SelectedCategoryText != null & SelectedCategoryText != "")
            {
                // Only the Personal tier is capped; for example, with a CategoryLimit of 10, the add
                // is refused when the list already has 10 or more categories.
                if (_versaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier == VersaNoteLicense.PurchasedLicenseTier.Personal &&
                    Categories.Count >= _versaNoteLicenseInfo.PurchasedLicenseInfo.CategoryLimit)
                {
                    _events.PublishOnUIThreadAsync(new ShowFlyoutEvent("You have reached the maximum category limit for your license.", ""));
                    return;
                }

                CategoryModel category = new CategoryModel();
                // Each new category gets a fresh ID, so two categories may share a name; nothing
                // here checks for duplicate names.
                category.CategoryID = NoteSerializer.GenerateID();
                category.CategoryName = SelectedCategoryText;
                this.Categories.Add(category);
                // Deselecting first means the text reset below does not rename a selected
                // category to "".
                SelectedIndex = -1;
                this.SelectedCategoryText = "";
                // Listeners hear about the add only after the list and the input text have been
                // reset.
                _events.PublishOnUIThreadAsync(new AddModifyCategoryEvent(category, CategoryEventType_e.Add));
            }
        }

        /// <summary>
        /// Nothing is removed here. The selected category is sent for confirmation, and HandleAsync
        /// removes it when a DeleteEvent arrives.
        /// </summary>
        public void ExecuteRemoveCategoryCommand(object obj)
        {
            if (SelectedIndex > -1)
            {
                CategoryModel category = this.Categories[SelectedIndex];
                _events.PublishOnUIThreadAsync(new ConfirmDeleteEvent(ConfirmationType_e.DeleteCategory, category));
            }
        }

        /// <summary>
        /// An index of 0 or no selection is ignored. The Reorder event carries no category, because
        /// the whole order is what changed.
        /// </summary>
        public void ExecuteMoveUpCommand(object obj)
        {
            if (SelectedIndex > 0)
            {
                this.Categories.Move(SelectedIndex, SelectedIndex - 1);
                _events.PublishOnUIThreadAsync(new AddModifyCategoryEvent(null, CategoryEventType_e.Reorder));
            }
        }

        public void ExecuteMoveDnCommand(object obj)
        {
            // With 3 categories, only indexes 0 and 1 can move down, because index 2 is already
            // last.
            if (SelectedIndex > -1 && SelectedIndex < this.Categories.Count - 1)
            {
                this.Categories.Move(SelectedIndex, SelectedIndex + 1);
                _events.PublishOnUIThreadAsync(new AddModifyCategoryEvent(null, CategoryEventType_e.Reorder));
            }
        }

        /// <summary>
        /// This needs both a selection and non-empty text. The name may already have been written
        /// live by SelectedCategoryText; Refresh makes the bound view redraw the rows either way.
        /// </summary>
        private void ExecuteUpdateCategoryCommand(object obj)
        {
            if (SelectedIndex > -1 && SelectedCategoryText != "" && SelectedCategoryText != null)
            {
                Categories[SelectedIndex].CategoryName = SelectedCategoryText;
                Categories.Refresh();
                // The event reads Categories[SelectedIndex] before the selection is cleared, while
                // the index still points at the updated category.
                _events.PublishOnUIThreadAsync(new AddModifyCategoryEvent(Categories[SelectedIndex], CategoryEventType_e.Update));
                // The index is cleared before the text, so the empty text is not written into the
                // category just updated.
                SelectedIndex = -1;
                SelectedCategoryText = "";
            }
        }

        private void ExecuteAddUpdateCategoryCommandKey(object obj)
        {
            if (SelectedIndex > -1)
            {
                ExecuteUpdateCategoryCommand(null);
            }
            else
            {
                ExecuteAddCategoryCommand(null);
            }
        }

        private void ExecuteDeleteItemCommandKey(object obj)
        {
            ExecuteRemoveCategoryCommand(null);
        }

        /// <summary>
        /// Because the method is async void, callers return as soon as the dialog opens; the code
        /// after the await runs once the dialog closes.
        /// </summary>
        public async void ExecuteEditPropList(object obj)
        {
            // The dialog edits a copy of the property list; the result is assigned back to
            // SWCustomProps once the dialog has closed.
            IFieldModel model = new QRFieldModel();
            model.FieldList.AddRange(this.SWCustomProps);

            // The field editor opens in Properties mode with Normal casing over the copied list.
            await _windowManager.ShowDialogAsync(
               new FieldEditorViewModel(
                   model,
                   null,
                   CharacterCasing.Normal,
                   FieldEditorMode_e.Properties,
                   _events,
                   _windowManager,
                   null,
                   null,
                   null,
                   false,
                   false
                   ));
            // Both events go out after the dialog closes, whether or not anything was changed,
            // because the result is not inspected here.
            _events.PublishOnUIThreadAsync(new AddModifyPropsEvent(AddModifyPropsEvent.SourceModel_e.Categories));
            _events.PublishOnUIThreadAsync(new uiDirtyEvent());
            this.SWCustomProps = model.FieldList;
        }

        // DeleteEvent from Event Aggregator - Deletes selected category from Category list
        public System.Threading.Tasks.Task HandleAsync(DeleteEvent message, System.Threading.CancellationToken cancellationToken)
        {
            // The model is kept before RemoveAt so the Remove event can still carry it.
            var cm = this.Categories[SelectedIndex];
            this.Categories.RemoveAt(this.SelectedIndex);
            this.SelectedCategoryText = "";
            _events.PublishOnUIThreadAsync(new AddModifyCategoryEvent(cm, CategoryEventType_e.Remove));
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// The result is a new list in the current display order, with only the name and ID of each
        /// model copied. An empty Categories gives an empty list.
        /// </summary>
        public List<Category> GetCategoryList()
        {
            {
                List<Category> catList = new List<Category>();
                foreach (CategoryModel cm in Categories)
                {
                    catList.Add(new Category() { CategoryName = cm.CategoryName, CategoryID = cm.CategoryID });
                }

                return catList;
            }
        }

    }
}
