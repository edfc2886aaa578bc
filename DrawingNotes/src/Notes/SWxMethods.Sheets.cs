/*
 * Sheet and annotation-view helpers for a document's notes. They convert between 1-based sheet
 * positions and names, and read the notes XML through ReadXMLDwgNotes to test or move notes. In
 * drawings, sheets are matched by 1-based SheetIndex. In parts and assemblies, annotation-view
 * names stand in for sheets. MoveOrCopyNotesToSheet relies on ActivateSheet calls changing the
 * current sheet before GetCurrentSheetIndex reads it.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using DrawingNotesXML;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DrawingNotes.Notes 
{
  public static partial class SWxMethods
  {
    /// <summary>
    /// Activates a sheet by 1-based position in drawings. In a 3D document, sheetNum is looked up
    /// as an annotation-view index in allDwgNotes and passed on as a name.
    /// </summary>
    public static bool ActivateSheet(ModelDoc2 swDoc, int sheetNum, AllDwgNotes allDwgNotes = null, bool focusOnNotes = false)
    {
      if (ActiveDocIsDwg(swDoc))
      {
        DrawingDoc swDwg = (DrawingDoc)swDoc;
        foreach (string s in swDwg.GetSheetNames())
        {
          // Counts sheetNum down once per sheet, so with sheets A, B, C and sheetNum 3, the loop
          // activates C.
          if (sheetNum == 1)
          {

            swDwg.ActivateSheet((string)s);
            return true;
          }
          else
            sheetNum--;
        }
      }
      else
      {
        ActivateSheet(swDoc, GetAnnViewNameByIndex(swDoc, sheetNum, allDwgNotes), focusOnNotes);
      }
      
      // Reached when sheetNum is larger than the sheet count, or from the 3D branch after the
      // name-based call.
      return false;
    }


    /// <summary>
    /// Returns null for documents that are neither an assembly nor a part, such as drawings.
    /// </summary>
    public static double[] GetBoundingBox(ModelDoc2 swDoc)
    {
      double[] boundingBox = null;

      if (swDoc.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY)
      {
        // Assembly
        AssemblyDoc swAsm = (AssemblyDoc)swDoc;
        boundingBox = (double[])swAsm.GetBox((int)swBoundingBoxOptions_e.swBoundingBoxIncludeSketches);
      }
      else if (swDoc.GetType() == (int)swDocumentTypes_e.swDocPART)
      {
        // Part
        PartDoc swPart = (PartDoc)swDoc;
        boundingBox = (double[])swPart.GetPartBox(true);
      }

      return boundingBox;
    }

    /// <summary>
    /// Returns the 1-based position of the current sheet, or 0 for a null or non-drawing document.
    /// In a drawing, the caller's currentSheetName is always replaced by the active sheet's name.
    /// </summary>
    public static int GetCurrentSheetIndex(ModelDoc2 swDoc, string[] sheetNames = null, string currentSheetName = "")
    {
      int i = 0;

      if (swDoc == null)
        return i;

      if (ActiveDocIsDwg(swDoc))
      {
        DrawingDoc swDrw = (DrawingDoc)swDoc;
        Sheet currentSheet = swDrw.GetCurrentSheet();

        currentSheetName = currentSheet.GetName();

        if (sheetNames == null)
          sheetNames = swDrw.GetSheetNames();
      }
      else
      {
        return 0;
      }
      
      // With sheets A, B, C and current B, the count stops at 2. If no name matches, the result
      // equals the sheet count.
      foreach (var sheetName in sheetNames)
      {
        i++;

        if (currentSheetName == sheetName)
          break;
      }
      return i;
    }

    /// <summary>
    /// Returns the AnnotationViewIndex of the first header with a matching name, or 0 when nothing
    /// matches or no notes are loaded.
    /// </summary>
    public static int GetAnnViewIndex(ModelDoc2 swDoc, string annViewName, AllDwgNotes allDwgNotes)
    {

      if (allDwgNotes != null && allDwgNotes.SheetNotes != null)
      {
        foreach (SheetNotes sheetNotes in allDwgNotes.SheetNotes)
        {
          if (sheetNotes.NoteHeader.AnnotationViewName == annViewName)
            return sheetNotes.NoteHeader.AnnotationViewIndex;
        }
      }

      return 0;
    }

    /// <summary>
    /// Inverse of GetAnnViewIndex: returns the first matching header's name, or an empty string.
    /// </summary>
    public static string GetAnnViewNameByIndex(ModelDoc2 swDoc, int annViewIndex, AllDwgNotes allDwgNotes)
    {

      if(allDwgNotes != null && allDwgNotes.SheetNotes != null)
      {
        foreach (SheetNotes sheetNotes in allDwgNotes.SheetNotes)
        {
          if (sheetNotes.NoteHeader.AnnotationViewIndex == annViewIndex)
            return sheetNotes.NoteHeader.AnnotationViewName;
        }
      }

      return "";
    }

    /// <summary>
    /// Walks the views from the first one and records the path of each referenced model.
    /// </summary>
    public static List<string> GetReferencedModels(ModelDoc2 swDwg)
    {
      List<string> references = new List<string>();

      DrawingDoc swDraw = (DrawingDoc)swDwg;
      View currView = swDraw.GetFirstView();
      ModelDoc2 referencedDoc = null;
      do
      {
        if (currView != null)
        {
          referencedDoc = currView.ReferencedDocument;
          if (referencedDoc != null)
            references.Add(referencedDoc.GetPathName());
        }
        currView = currView.GetNextView();
      } while (currView != null && referencedDoc == null);

      return references;
    }

    /// <summary>
    /// Returns a 1-based position. A name that is not found yields the sheet count plus one; with
    /// sheets A and B, an unknown name gives 3.
    /// </summary>
    public static int GetSheetIndexByName(ModelDoc2 swDwg, string matchSheetName)
    {
      DrawingDoc swDrawingDoc = (DrawingDoc)swDwg;

      var sheetNames = swDrawingDoc.GetSheetNames();
      int sheetIndex = 1;
      foreach (string sheetName in sheetNames)
      {
        if (matchSheetName == sheetName)
          break;
        sheetIndex++;
      }

      return sheetIndex;
    }

    public static int GetSheetCount(ModelDoc2 swDwg)
    {
      DrawingDoc swDrawingDoc = (DrawingDoc)swDwg;
      return swDrawingDoc.GetSheetCount();
    }


    /// <summary>
    /// Reads the stored notes and reports whether any header belongs to the destination. Drawings
    /// compare SheetIndex with the destination's position, and 3D documents compare annotation-view
    /// names.
    /// </summary>
    public static bool DestSheetHasNotes(ModelDoc2 swDoc, string destSheetName, ref Dictionary<string, string> xmlNotes, ILogger logger)
    {
      var allDwgNotes = ReadXMLDwgNotes(swDoc, ref xmlNotes, logger);

      int destSheetIndex = 0;
      if (ActiveDocIsDwg(swDoc))
        destSheetIndex = GetSheetIndexByName(swDoc, destSheetName);

      if (allDwgNotes.SheetNotes != null)
      {
        foreach (SheetNotes sheetNotes in allDwgNotes.SheetNotes)
        {
          if (ActiveDocIsDwg(swDoc))
          {
            if (sheetNotes.NoteHeader.SheetIndex == destSheetIndex && sheetNotes != null)
            {
              return true;
            }
          }
          else
          {
            if (sheetNotes.NoteHeader.AnnotationViewName == destSheetName && sheetNotes != null)
            {
              return true;
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Moves or copies one sheet's notes to another and returns the note-table info cleared from
    /// the destination. The destination is cleared before the XML is read, so its old notes are not
    /// in allDwgNotes.
    /// </summary>
    public static List<NoteTableInfo> MoveOrCopyNotesToSheet(ModelDoc2 swDoc, string sourceSheetName, string destSheetName, double rowSpacing, DocumentEventHandler docHandler, 
      ref Dictionary<string, string> xmlNotes, ILogger logger, 
      bool focusOnNotes, bool copyNotes, DrawingNotesXML.Template template = null)
    {
      if (!copyNotes)
        DeleteNoteTable(swDoc, docHandler);

      ActivateSheet(swDoc, destSheetName);
      var noteTableInfo = ClearDwgNotes(swDoc, destSheetName, docHandler, ref xmlNotes);

      // Switching back to the source sheet lets GetCurrentSheetIndex return the source position
      // rather than the destination's.
      ActivateSheet(swDoc, sourceSheetName);

      var sourceSheetIndex = GetCurrentSheetIndex(swDoc);

      int destSheetIndex = 0;
      if (ActiveDocIsDwg(swDoc))
        destSheetIndex = GetSheetIndexByName(swDoc, destSheetName);

      var allDwgNotes = ReadXMLDwgNotes(swDoc, ref xmlNotes, logger);

      DwgCategory[] dwgCategoryArray = null;
      DwgNote[] dwgNoteArray = null;
      Dictionary<string, int> noteColumnDict = null;
      if (ActiveDocIsDwg(swDoc))
      {
        // Despite its name, destSheetNotes is the entry whose SheetIndex matches the source sheet.
        var destSheetNotes = allDwgNotes.SheetNotes?.FirstOrDefault(x => x.NoteHeader.SheetIndex == sourceSheetIndex);
        if (destSheetNotes != null && !copyNotes)
        {
          // On a move, the source entry is re-indexed to the destination and no longer continues a
          // sequence.
          destSheetNotes.NoteHeader.ContinueSequence = false;
          destSheetNotes.NoteHeader.SheetIndex = destSheetIndex;
        }
        else if (destSheetNotes != null)
        {
          // On a copy, the source entry stays in place, and its notes plus its category (if one is
          // set) are handed to the serializer as primary data for the destination.
          if (destSheetNotes.NoteHeader.CategoryID != "" && destSheetNotes.NoteHeader.CategoryID != null)
          {

            var dwgCategoryList = new List<DwgCategory>()
            {
              new DwgCategory()
              {
                CategoryID = destSheetNotes.NoteHeader.CategoryID,
                CategoryName = destSheetNotes.NoteHeader.CategoryName,
                IsPrimary = true
              }
            };
            dwgCategoryArray = dwgCategoryList.ToArray();
          }

          dwgNoteArray = destSheetNotes.DwgNote;
        }
      }
      else
      {
        // 3D

        if (allDwgNotes.SheetNotes != null)
        {
          foreach (SheetNotes sheetNotes in allDwgNotes.SheetNotes)
          {
            // In 3D documents, only the first header with the source view name is renamed, and
            // this happens for both move and copy.
            if (sheetNotes.NoteHeader.AnnotationViewName == sourceSheetName)
            {
              sheetNotes.NoteHeader.AnnotationViewName = destSheetName;
              break;
            }
          }
        }
      }


      NoteXML.Enums.DictionaryUpdateMode_e dictionaryUpdateMode_E;

      if (!copyNotes)
        dictionaryUpdateMode_E = NoteXML.Enums.DictionaryUpdateMode_e.USEMOVE;
      else
        dictionaryUpdateMode_E = NoteXML.Enums.DictionaryUpdateMode_e.USECOPY;



      // Serializes under the destination index. That index stays 0 for 3D documents, and the mode
      // tells the serializer whether this is a move or a copy.
      var xmlDwgNotes = NoteSerializer.SerializeXMLDwgNotes(allDwgNotes, destSheetIndex, "",
        0, false, "", dictionaryUpdateMode_E, rowSpacing, template, dwgCategoryArray, dwgNoteArray, noteColumnDict: noteColumnDict);

      WriteXMLDwgNotesToDictionary(swDoc, xmlDwgNotes, ref xmlNotes);

      // Ends with the destination sheet active.
      ActivateSheet(swDoc, destSheetName, focusOnNotes);


      return noteTableInfo;
    }


    /// <summary>
    /// Reports whether the lock property is present with the value "yes", comparing both
    /// case-insensitively. When it is true, the property is deleted unless the document is
    /// read-only, so a later call returns false.
    /// </summary>
    public static bool GetLockNotesProperty(ModelDoc2 swDoc, ILogger logger)
    {
      bool propFound = false;
      string propValue = "";
      bool returnValue = false;

      CustomPropertyManager swNoteCusPropMgr = swDoc.Extension.get_CustomPropertyManager("");
      var notExists = swNoteCusPropMgr.GetNames();

      if (notExists != null)
      {
        foreach (var s in swNoteCusPropMgr.GetNames())
        {
          if (s.ToString().ToLower() == SETLOCKPROPNAME.ToLower())
          {
            propFound = true;
          }
        }
      }

      // A failure while reading or deleting is logged and the global logger is flushed. The method
      // then returns false.
      try
      {
        if (propFound)
        {
          propValue = swNoteCusPropMgr.Get(SETLOCKPROPNAME);
          if (propValue.ToLower() == "yes")
          {
            returnValue = true;
            if (!swDoc.IsOpenedReadOnly())
              swNoteCusPropMgr.Delete(SETLOCKPROPNAME);
          }
        }
      }
      catch (Exception ex)
      {
        logger.Error(ex, "An error occurred reading VersaNote_SetLock property from " + swDoc.GetPathName());
        Serilog.Log.CloseAndFlush();
      }

      return returnValue;
    }
  }
}
