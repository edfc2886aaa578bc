/*
 * Holds one template category for WPF binding. Each property setter stores the value and then
 * raises PropertyChanged through Caliburn.Micro's NotifyOfPropertyChange. CategoryID is the
 * exception: it is a plain auto-property and raises no notification.
 */
using Caliburn.Micro;
using System.Windows;

namespace NoteBuilder.Models
{
    /// <summary>
    /// A template category as shown in the lists and as a note's category check box.
    /// </summary>
    public class CategoryModel : PropertyChangedBase
    {
        private string _categoryName;
        private bool _isAssigned;
        private bool _isDefault;
        private string _linkToPropVal1;
        private string _linkToPropVal2;
        /// <summary>
        /// The collection is held by reference. Adding rows to a collection that is already
        /// assigned does not run the setter, so the tolerance icon changes only when a new
        /// collection is assigned.
        /// </summary>
        private BindableCollection<TolTableModel> _autoScaleInfo;
        /// <summary>
        /// Both visibilities start Hidden, which keeps their layout space in WPF. This class never
        /// sets Prop2ButtonVis itself.
        /// </summary>
        private Visibility _showTolIcon = Visibility.Hidden;
        private Visibility _prop2ButtonVis = Visibility.Hidden;

        /// <summary>
        /// Changing the ID after the views are bound does not refresh them, because no notification
        /// is raised.
        /// </summary>
        public string CategoryID { get; set; }
        public string CategoryName
        {
            get { return _categoryName; }
            set { _categoryName = value; NotifyOfPropertyChange(nameof(CategoryName)); }
        }
        public bool IsAssigned
        {
            get { return _isAssigned; }
            set { _isAssigned = value; NotifyOfPropertyChange(nameof(IsAssigned)); }
        }
        public bool IsDefault
        {
            get { return _isDefault; }
            set { _isDefault = value; NotifyOfPropertyChange(nameof(IsDefault)); }
        }
        public string LinkToPropVal1
        {
            get { return _linkToPropVal1; }
            set { _linkToPropVal1 = value; NotifyOfPropertyChange(nameof(LinkToPropVal1)); }
        }
        public string LinkToPropVal2
        {
            get { return _linkToPropVal2; }
            set { _linkToPropVal2 = value; NotifyOfPropertyChange(nameof(LinkToPropVal2)); }
        }
        /// <summary>
        /// Setting a table with rows shows the tolerance icon.
        /// </summary>
        public BindableCollection<TolTableModel> AutoScaleInfo
        {
            get { return _autoScaleInfo; }
            set
            {
                _autoScaleInfo = value;
                // A null or empty table leaves ShowTolIcon as it was, so hiding the icon again
                // needs ShowTolIcon set to Hidden explicitly. ShowTolIcon's notification fires
                // before AutoScaleInfo's.
                if (_autoScaleInfo != null && _autoScaleInfo.Count > 0)
                {
                    ShowTolIcon = Visibility.Visible;
                }
                NotifyOfPropertyChange(nameof(AutoScaleInfo));
            }
        }
        public Visibility ShowTolIcon
        {
            get { return _showTolIcon; }
            set { _showTolIcon = value; NotifyOfPropertyChange(nameof(ShowTolIcon)); }
        }
        public Visibility Prop2ButtonVis
        {
            get { return _prop2ButtonVis; }
            set { _prop2ButtonVis = value; NotifyOfPropertyChange(nameof(Prop2ButtonVis)); }
        }
    }
}
