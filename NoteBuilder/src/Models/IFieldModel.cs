/*
 * Requires one settable bindable collection of FieldItemModel entries, named FieldList.
 */
using Caliburn.Micro;

namespace NoteBuilder.Models;

public interface IFieldModel
{
    BindableCollection<FieldItemModel> FieldList { get; set; }
}
