/*
 * Holds one category's data and its assigned flag for the notes view model, which it gets at
 * construction and calls back into. Setting IsAssigned refreshes primary-category status on that
 * view model. Once notes are loaded, it also refilters note visibility and renumbers the notes
 * before raising the change notification.
 */
using DrawingNotesXML;
using System.Windows;


namespace DrawingNotes.Models
{
    public class CategoryModel : ViewModelBase
    {
        /// <summary>
        /// Shared owner that each IsAssigned set calls into, so it must not be null, or the setter
        /// throws.
        /// </summary>
        private NotesViewModel _noteVM;
        private bool _isAssigned;

        public bool SuppressUpdate { get; set; }
        public CategoryModel(NotesViewModel noteVM)
        {
            _noteVM = noteVM;
        }
        public AutoScaleInfo[] AutoScaleInfo { get; set; }
        public string CategoryName { get; set; }
        public string CategoryID { get; set; }
        public bool Default { get; set; }
        public bool IsAssigned
        {
            get
            {
                return _isAssigned;
            }
            set
            {
                _isAssigned = value;
                _noteVM.SetPrimaryCategoryStatus();
                //only re-sort notes if this isn't loading
                if (_noteVM.NotesLoaded)
                {
                    _noteVM.SetNoteVisibilityForSelectedCategories(false); //don't update category note numbers
                    _noteVM.UpdateNoteNums(); //update the numbers because they may need new ones
                }

                // Raised last, so listeners see the notes already refiltered and renumbered.
                OnPropertyChanged("IsAssigned");
            }
        }
        public bool IsPrimary { get; set; }
        public bool IsMissing { get; set; }
        public string LinkToPropVal1 { get; set; }
        public string LinkToPropVal2 { get; set; }
        public Visibility MultiCategoryVis { get; set; }
    }
}
