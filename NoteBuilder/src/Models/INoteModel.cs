/*
 * Contract for a note laid out as nine numbered segments plus category, state and GTol members,
 * using the WPF types Visibility, FontStyle and CharacterCasing. Odd segments hold text values
 * with a font style. Even segments hold QRFieldModel lists with optional, user-edit and visibility
 * switches. Category membership is exposed both as CategoryModel objects and as an array of ID
 * strings.
 */
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;

namespace NoteBuilder.Models;

public interface INoteModel
{
    bool ShowHelpText { get; set; }

    BindableCollection<CategoryModel> Categories { get; set; }

    CharacterCasing CharacterCasing { get; set; }

    bool CategoryMatch { get; set; }

    string CategoryCount { get; set; }

    string[] CategoryIDs { get; set; }

    bool IsChecked { get; set; }

    bool DefaultNote { get; set; }

    bool FlagNote { get; set; }

    bool SubNote { get; set; }

    bool IsDeleted { get; set; }

    bool NewItem { get; set; }

    bool NoCategories { get; set; }

    string NoteId { get; set; }

    /// <summary>
    /// The GTol members pair two Visibility switches with a tolerance, three datum strings and x
    /// and y offsets, all held as strings.
    /// </summary>
    Visibility GTolVis { get; set; }

    Visibility GTolSettingsVis { get; set; }

    string Tolerance { get; set; }

    string Datum1 { get; set; }

    string Datum2 { get; set; }

    string Datum3 { get; set; }

    string GTolxOffset { get; set; }

    string GTolyOffset { get; set; }

    /// <summary>
    /// Segments 1, 3, 5, 7 and 9 each carry a string value and a FontStyle; 3, 5, 7 and 9 add a
    /// read-only flag, while segment 1 has none.
    /// </summary>
    string Seg1Value { get; set; }

    FontStyle Seg1FontStyle { get; set; }

    QRFieldModel Seg2List { get; set; }

    bool Seg2Optional { get; set; }

    Visibility Seg2OptionalVis { get; set; }

    bool Seg2UserEdit { get; set; }

    Visibility Seg2Vis { get; set; }

    bool Seg3ReadOnly { get; set; }

    string Seg3Value { get; set; }

    FontStyle Seg3FontStyle { get; set; }

    /// <summary>
    /// Segments 4, 6 and 8 add a button's enabled state, its visibility and a tip string to what
    /// segment 2 has.
    /// </summary>
    QRFieldModel Seg4List { get; set; }


    bool Seg4Optional { get; set; }

    Visibility Seg4OptionalVis { get; set; }

    bool Seg4UserEdit { get; set; }

    bool Seg4ButtonEnabled { get; set; }

    Visibility Seg4ButtonVis { get; set; }

    string ShowSeg4Tip { get; set; }

    Visibility Seg4Vis { get; set; }

    bool Seg5ReadOnly { get; set; }

    string Seg5Value { get; set; }

    FontStyle Seg5FontStyle { get; set; }

    QRFieldModel Seg6List { get; set; }

    bool Seg6Optional { get; set; }

    Visibility Seg6OptionalVis { get; set; }

    bool Seg6UserEdit { get; set; }

    bool Seg6ButtonEnabled { get; set; }

    Visibility Seg6ButtonVis { get; set; }

    string ShowSeg6Tip { get; set; }

    Visibility Seg6Vis { get; set; }

    bool Seg7ReadOnly { get; set; }

    string Seg7Value { get; set; }

    FontStyle Seg7FontStyle { get; set; }

    QRFieldModel Seg8List { get; set; }

    bool Seg8Optional { get; set; }

    Visibility Seg8OptionalVis { get; set; }

    bool Seg8UserEdit { get; set; }

    bool Seg8ButtonEnabled { get; set; }

    Visibility Seg8ButtonVis { get; set; }

    string ShowSeg8Tip { get; set; }

    Visibility Seg8Vis { get; set; }

    bool Seg9ReadOnly { get; set; }

    Visibility Seg9ButtonVis { get; set; }

    string Seg9Value { get; set; }

    FontStyle Seg9FontStyle { get; set; }
}
