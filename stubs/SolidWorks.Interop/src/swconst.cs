// Stand-in for the CAD host's swconst interop enums: only the members the add-in names.
// Values are this stand-in's own; the host's assembly supplies the real ones on Windows.
using System;

namespace SolidWorks.Interop.swconst
{
    [Flags]
    public enum swAddControlOptions_e
    {
        /// <summary>
        /// The host numbers these two the other way round, with Visible as 1 and Enabled as 2,
        /// although Enabled | Visible comes to 3 either way.
        /// </summary>
        swControlOptions_Enabled = 1,
        swControlOptions_Visible = 2
    }

    [Flags]
    public enum swAddGroupBoxOptions_e
    {
        swGroupBoxOptions_Expanded = 1,
        swGroupBoxOptions_Visible = 2
    }

    public enum swAnnotationType_e
    {
        swNote,
        swTableAnnotation
    }

    public enum swArrangeRowHeight_e
    {
        swTableArrangeRowHeight_Fixed
    }

    public enum swBalloonStyle_e
    {
        swBS_Circular,
        swBS_FlagTriangle,
        swBS_None,
        swBS_Square,
        swBS_Triangle
    }

    public enum swBoundingBoxOptions_e
    {
        swBoundingBoxIncludeSketches
    }

    [Flags]
    public enum swCommandItemType_e
    {
        swMenuItem = 1,
        swToolbarItem = 2
    }

    public enum swComponentSuppressionState_e
    {
        swComponentLightweight,
        swComponentResolved,
        swComponentSuppressed
    }

    public enum swCustomInfoType_e
    {
        swCustomInfoNumber,
        swCustomInfoText
    }

    public enum swCustomPropertyAddOption_e
    {
        swCustomPropertyDeleteAndAdd,
        swCustomPropertyReplaceValue
    }

    public enum swDeleteSelectionOptions_e
    {
        swDelete_Absorbed
    }

    public enum swDestroyNotifyType_e
    {
        swDestroyNotifyDestroy
    }

    public enum swDetailingNoteOptions_e
    {
        swDetailingNoteAllNotPartNo
    }

    public enum swDocumentTypes_e
    {
        swDocASSEMBLY,
        swDocDRAWING,
        swDocPART
    }

    public enum swDrawingViewTypes_e
    {
        swDrawingNamedView,
        swDrawingStandardView
    }

    public enum swExportDataFileType_e
    {
        swExportPdfData
    }

    public enum swExportDataSheetsToExport_e
    {
        swExportData_ExportCurrentSheet
    }

    public enum swHorizontalTextJustification_e
    {
        swHorizontalTextJustificationCenter,
        swHorizontalTextJustificationLeft,
        swHorizontalTextJustificationRight
    }

    public enum swLeaderStyle_e
    {
        swBENT
    }

    public enum swLineWeights_e
    {
        swLW_NOPRINT,
        swLW_THIN
    }

    public enum swPropertyManagerPageCloseReasons_e
    {
        swPropertyManagerPageClose_Okay
    }

    public enum swPropertyManagerPageControlLeftAlign_e
    {
        swControlAlign_LeftEdge
    }

    public enum swPropertyManagerPageControlType_e
    {
        swControlType_Listbox,
        swControlType_Textbox
    }

    [Flags]
    public enum swPropertyManagerPageOptions_e
    {
        swPropertyManagerOptions_CancelButton = 1,
        swPropertyManagerOptions_OkayButton = 2
    }

    public enum swRebuildOnActivation_e
    {
        swDontRebuildActiveDoc
    }

    public enum swSaveAsVersion_e
    {
        swSaveAsCurrentVersion
    }

    public enum swTableAnchor_e
    {
        swTableAnchorBottomLeft,
        swTableAnchorBottomRight,
        swTableAnchorTopLeft,
        swTableAnchorTopRight
    }

    public enum swTableAnnotationType_e
    {
        swTableAnnotation_BillOfMaterials,
        swTableAnnotation_General
    }

    public enum swTableArrangeColumnWidth_e
    {
        swTableArrangeColumnWidth_Fixed
    }

    public enum swTableColumnTypes_e
    {
        swBomTableColumnType_ItemNumber,
        swBomTableColumnType_PartNumber
    }

    public enum swUserPreferenceTextFormat_e
    {
        swDetailingNoteTextFormat
    }

    public enum swVerticalTextJustification_e
    {
        swVerticalTextJustificationBottom,
        swVerticalTextJustificationMiddle
    }
}
