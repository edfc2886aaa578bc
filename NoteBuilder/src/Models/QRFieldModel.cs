/*
 * Carries a field item list together with the width and visibility of up to five selectors, each
 * as a change-notifying property for binding. Selector 1 has a width but no visibility property
 * and starts at QRViewModel.QR_FIELD_WIDTH, while selectors 2 to 5 start Collapsed with width 0.
 * Replacing FieldList notifies through this class, while adding or removing items notifies through
 * the BindableCollection itself.
 */
using Caliburn.Micro;
using System.Windows;

namespace NoteBuilder.Models
{
    /// <summary>
    /// A field list: a note segment's drop-down items, or the QR field list with the layout of its
    /// five selectors. Only the first selector is shown at first.
    /// </summary>
    public class QRFieldModel : PropertyChangedBase, IQRFieldModel, IFieldModel
    {
        /// <summary>
        /// Starts as an empty collection rather than null, so bindings and loops over FieldList
        /// work before any list is assigned.
        /// </summary>
        private BindableCollection<FieldItemModel> _fieldList = new BindableCollection<FieldItemModel>();
        private int _qrField1Width = ViewModels.QRViewModel.QR_FIELD_WIDTH;
        private Visibility _qrField2Vis = Visibility.Collapsed;
        /// <summary>
        /// The width fields of selectors 2 to 5 default to 0, so making a selector visible without
        /// also setting its width leaves it at width 0.
        /// </summary>
        private int _qrField2Width;
        private Visibility _qrField3Vis = Visibility.Collapsed;
        private int _qrField3Width;
        private Visibility _qrField4Vis = Visibility.Collapsed;
        private int _qrField4Width;
        private Visibility _qrField5Vis = Visibility.Collapsed;
        private int _qrField5Width;

        public BindableCollection<FieldItemModel> FieldList
        {
            get { return _fieldList; }
            set { _fieldList = value; NotifyOfPropertyChange(nameof(FieldList)); }
        }
        public int QRField1Width
        {
            get { return _qrField1Width; }
            set { _qrField1Width = value; NotifyOfPropertyChange(nameof(QRField1Width)); }
        }
        public Visibility QRField2Vis
        {
            get { return _qrField2Vis; }
            set { _qrField2Vis = value; NotifyOfPropertyChange(nameof(QRField2Vis)); }
        }
        public int QRField2Width
        {
            get { return _qrField2Width; }
            set { _qrField2Width = value; NotifyOfPropertyChange(nameof(QRField2Width)); }
        }
        public Visibility QRField3Vis
        {
            get { return _qrField3Vis; }
            set { _qrField3Vis = value; NotifyOfPropertyChange(nameof(QRField3Vis)); }
        }
        public int QRField3Width
        {
            get { return _qrField3Width; }
            set { _qrField3Width = value; NotifyOfPropertyChange(nameof(QRField3Width)); }
        }
        public Visibility QRField4Vis
        {
            get { return _qrField4Vis; }
            set { _qrField4Vis = value; NotifyOfPropertyChange(nameof(QRField4Vis)); }
        }
        public int QRField4Width
        {
            get { return _qrField4Width; }
            set { _qrField4Width = value; NotifyOfPropertyChange(nameof(QRField4Width)); }
        }
        public Visibility QRField5Vis
        {
            get { return _qrField5Vis; }
            set { _qrField5Vis = value; NotifyOfPropertyChange(nameof(QRField5Vis)); }
        }
        public int QRField5Width
        {
            get { return _qrField5Width; }
            set { _qrField5Width = value; NotifyOfPropertyChange(nameof(QRField5Width)); }
        }
    }
}
