using Caliburn.Micro;

namespace NoteBuilder.Models
{
    /// <summary>
    /// A plain field list handed to the field editor.
    /// </summary>
    public class NoteFieldModel : PropertyChangedBase, IFieldModel
    {
        private BindableCollection<FieldItemModel> _fieldList = new BindableCollection<FieldItemModel>();

        public BindableCollection<FieldItemModel> FieldList
        {
            get { return _fieldList; }
            set { _fieldList = value; NotifyOfPropertyChange(nameof(FieldList)); }
        }
    }
}
