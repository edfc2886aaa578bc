/*
 * Holds note behaviour settings, read and written by XmlSerializer as attributes of one element,
 * plus repeated DwgTemplateInfo child elements for template placement. Field initializers act as
 * defaults: XmlSerializer builds the object first and then sets only the attributes found, so a
 * missing attribute keeps its initialized value. Many permission flags therefore start as true,
 * and header, replacement, flag-style and prefix texts have fixed fallbacks.
 */
using System.Xml.Serialization;

namespace DrawingNotesXML
{
  public class NoteSettings
  {
    [XmlAttribute] public bool AllowModifyHeader;

    [XmlAttribute] public string VersionProperty;
    [XmlAttribute] public bool AutoCapitalize = true;
    [XmlAttribute] public bool AllowDeselectDefault = true;
    [XmlAttribute] public bool AllowEditGTol = true;
    [XmlAttribute] public bool ShowHeaderText = true;
    [XmlAttribute] public string HeaderText = "NOTES:";
    [XmlAttribute] public bool AllowReording = true;
    [XmlAttribute] public bool AllowReposition = true;
    [XmlAttribute] public bool AllowCustom = true;
    [XmlAttribute] public bool AllowLinks = true;
    [XmlAttribute] public bool KeepDeletedNotes = true;
    /// <summary>
    /// Flags with no initializer, such as this one, fall back to false whenever the attribute is
    /// missing.
    /// </summary>
    [XmlAttribute] public bool ForceAddNew;
    [XmlAttribute] public bool UpdateExistingStaticText;
    [XmlAttribute] public bool PreserveNumbering;
    [XmlAttribute] public bool OmitPreservedNumbers;
    [XmlAttribute] public bool RemoveDeleted;

    [XmlAttribute] public bool ClearDeletedFieldSelection;

    [XmlAttribute] public string ReplacementText = "DELETED";

    [XmlAttribute] public bool ReverseOrder;

    [XmlAttribute] public bool EnableFlagNotes;

    [XmlAttribute] public string FlagStyle = "Flag";

    [XmlAttribute] public bool AllowRemoveFlag = true;

    [XmlAttribute] public bool ContinueSequence;

    [XmlAttribute] public bool LaunchOnDwgCreation;

    [XmlAttribute] public bool LinkedAnns = true;

    [XmlAttribute] public string DefaultPrefixText = "SEE NOTE";
    [XmlAttribute] public string DefaultSuffixText = "";
    [XmlAttribute] public bool MultiColumn = true;
    [XmlAttribute] public bool AllowModelNotes = true;
    [XmlAttribute] public bool AllowDrawingsNotes = true;
    [XmlAttribute] public bool AllowTableEdit;
    [XmlAttribute] public bool EnableIndent = true;
    [XmlAttribute] public bool LockRowHeights = true;
    [XmlAttribute] public bool LockColumnWidths = true;
    [XmlAttribute] public bool AllowMultiCategory = true;
    [XmlAttribute] public bool CheckUpdates = true;
    [XmlAttribute] public bool ShareUsageStats = true;
    [XmlAttribute] public bool ForceNoteInsertion;
    [XmlAttribute] public bool DisableToast;
    [XmlAttribute] public bool EnableSheetFormatUpdates;
    [XmlAttribute] public bool SheetFormatUpdatesMandatory = true;
    /// <summary>
    /// Because the array is marked with XmlElement, each template is written as a sibling
    /// DwgTemplateInfo element, with no wrapping array element around them.
    /// </summary>
    [XmlElement] public DwgTemplateInfo[] DwgTemplateInfo;
  }
}
