/*
 * Contract for a field list shown as up to five fields. Each field has a width; fields 2 to 5 also
 * have a visibility, while field 1 has none.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using Caliburn.Micro;

namespace NoteBuilder.Models;

public interface IQRFieldModel
{
    BindableCollection<FieldItemModel> FieldList { get; set; }

    int QRField1Width { get; set; }

    Visibility QRField2Vis { get; set; }

    int QRField2Width { get; set; }

    Visibility QRField3Vis { get; set; }

    int QRField3Width { get; set; }

    Visibility QRField4Vis { get; set; }

    int QRField4Width { get; set; }

    Visibility QRField5Vis { get; set; }

    int QRField5Width { get; set; }
}
