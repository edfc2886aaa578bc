/*
 * View models for the transfer dialog, one per drawing sheet, each holding its annotation views
 * and the one that is selected. Only Visible and SelectedAnnView raise PropertyChanged, so the
 * name, number and sequence properties do not refresh bound controls when they change.
 */
using System.Collections.ObjectModel;

namespace DrawingNotes
{
    public class XferAnnViewModel : ViewModelBase
    {
        public string AnnViewName { get; set; }

        /// <summary>
        /// A new annotation view starts out visible.
        /// </summary>
        private bool _visible = true;
        public bool Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                OnPropertyChanged("Visible");
            }
        }
    }

    public class XferDwgSheetModel : ViewModelBase
    {
        public string SheetName { get; set; }

        public int SheetNum { get; set; }
        /// <summary>
        /// Plain auto-property, so a change made in code raises no notification.
        /// </summary>
        public bool ContinueSequence { get; set; }

        public ObservableCollection<XferAnnViewModel> AnnotationViews { get; set; }

        private XferAnnViewModel _selectedAnnView;
        public XferAnnViewModel SelectedAnnView
        {
            get { return _selectedAnnView; }
            set
            {
                _selectedAnnView = value;
                OnPropertyChanged("SelectedAnnView");
            }
        }
    }
}
