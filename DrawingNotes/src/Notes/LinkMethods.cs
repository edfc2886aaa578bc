/*
 * Turns link codes embedded in drawing-note text into shown or resolved text, and checks notes for
 * broken or missing links. It handles BOM codes <BOM_ITEM_n:TITLE>, child component codes
 * <COMP:.../PROP:...>, and $PRP or $PRPSHEET codes with a quoted property name. The display
 * helpers pair BOM and child codes with LinkItem lists by order of appearance, while live child
 * values replace each item's own DisplayText. GetResolvedNoteText resolves properties, BOM text
 * and child values with a SOLIDWORKS session, and otherwise only property codes through the
 * Document Manager.
 */
using DrawingNotesXML;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swdocumentmgr;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;

namespace DrawingNotes.Notes
{
    public class LinkMethods
    {

        public const string BOM_ITEM_PREFIX = "<BOM_ITEM_";
        public const string BOM_ITEM_SUFFIX = ">";

        public const string CHILD_ITEM_PREFIX = "<COMP:";
        public const string CHILD_ITEM_SEP = "/PROP:";
        public const string CHILD_ITEM_SUFFIX = ">";

        /// <summary>
        /// BOM codes are replaced first, then child codes, each by position in its list. For "Qty
        /// &lt;BOM_ITEM_3:QTY&gt;" with a first BOM item whose DwgNoteText is "4", the result is
        /// "Qty 4".
        /// </summary>
        public static string GetDwgTextFromLinkInfo(string displayText,List< LinkItem >bomLinkItems, List< LinkItem> childLinkItems)
        {
            string resultStr = displayText;

            //Get BOM links
            resultStr = GetDwgTextFromBomLinkInfo(resultStr, bomLinkItems);

            //Get CHILD links
            resultStr = GetDwgTextFromChildLinkInfo(resultStr, childLinkItems);
        
            return resultStr;

        }

        /// <summary>
        /// Each item is wrapped in a one-element list, so only the first BOM code and the first
        /// child code in the text, plus identical copies of them, are replaced.
        /// </summary>
        public static string GetDwgTextFromLinkInfo(string displayText, LinkItem bomLinkItem, LinkItem childLinkItem)
        {
            string resultStr = displayText;

            //Get BOM links
            resultStr = GetDwgTextFromBomLinkInfo(resultStr, new List<LinkItem>() {bomLinkItem});

            //Get CHILD links
            resultStr = GetDwgTextFromChildLinkInfo(resultStr, new List<LinkItem>() { childLinkItem });

            return resultStr;
        }

        private static string GetDwgTextFromBomLinkInfo(string displayText, List<LinkItem> bomLinkItems)
        {

            // Null text becomes an empty string; a null list returns the text unchanged.
            if (displayText == null) { return "";}

            //Replace Link Text
            string formattedPath = "<BOM_ITEM_\\d+:(.*?)>";

            //Parse any links from the text
            MatchCollection mtchs = Regex.Matches(displayText, formattedPath);

            string resolvedText = displayText;
            if (bomLinkItems == null) { return displayText; }
            int rowIndex = 0;
            // The nth match takes the nth entry's DwgNoteText; a missing or null entry leaves its
            // code in place but still uses up a position. Codes with "?" as item number fail \d+,
            // so they stay and take no position. Replace swaps every identical copy at once.
            foreach (var mp in mtchs)
            {
                string lnkText = mp.ToString();
                if (rowIndex < bomLinkItems.Count && bomLinkItems[rowIndex] != null)
                {
                    resolvedText = resolvedText.Replace(lnkText, bomLinkItems[rowIndex].DwgNoteText);
                }

                rowIndex++;
            }
            return resolvedText;
        }

        private static string GetDwgTextFromChildLinkInfo(string displayText, List<LinkItem> childLinkItems)
        {

            if (displayText == null) { return "";}

            //Replace Link Text
            string formattedPath = "<COMP:(.*?)/PROP:(.*?)>";

            //Parse any links from the text
            MatchCollection mtchs = Regex.Matches(displayText, formattedPath);


            string resolvedText = displayText;
            if (childLinkItems == null) { return displayText; }
            int linkLocationIndex = 0;

            // Same positional pairing as the BOM pass: the nth child code takes the nth entry's
            // DwgNoteText, and codes beyond the list's length stay as written.
            foreach (var mp in mtchs)
            {
                string lnkText = mp.ToString();

                if (linkLocationIndex < childLinkItems.Count)
                {
                    resolvedText = resolvedText.Replace(lnkText, childLinkItems[linkLocationIndex].DwgNoteText);
                }

                linkLocationIndex++;
            }
            return resolvedText;
        }

        /// <summary>
        /// $PRP codes are resolved first from displayText, then BOM text and finally live child
        /// values are applied to that result. Without swApp the two lists are not used and swDmDoc
        /// supplies the property values.
        /// </summary>
        public static string GetResolvedNoteText(ISldWorks swApp,string displayText, List<LinkItem> bomLinkItems, List<LinkItem> childLinkItems, SwDMDocument19 swDmDoc = null)
        {
            string resultStr = displayText;

            if(swApp != null)
            {
                //First replace any $PRP
                resultStr = GetResolvedTextFromPrpLink(swApp, displayText);
                resultStr = GetDwgTextFromBomLinkInfo(resultStr, bomLinkItems);
                resultStr = GetResolvedTextFromChildLinkInfo(swApp,resultStr, childLinkItems);
            }
            else
            {
                resultStr = GetResolvedTextFromPrpLinkDm(swDmDoc,displayText);
            }
           
            return resultStr;

        }

        private static string GetResolvedTextFromPrpLink(ISldWorks swApp,string displayText)
        {
            // Text with no $PRP code returns before the active document is even read.
            if(!displayText.Contains("$PRP")) { return displayText; }

            // In a drawing whose text has $PRPSHEET, the source switches to the first referenced
            // model, and from then on every code in the text, plain $PRP included, is read from
            // that model.
            ModelDoc2 swDoc = swApp.ActiveDoc;

            //First check check to see if text needs to be pulled from the model
            if (SWxMethods.General.ActiveDocIsDwg(swDoc) && displayText.Contains("$PRPSHEET"))
            {
                //Get the model and open it
                List<string> refModelPaths = SWxMethods.General.GetReferencedModels(swDoc);
                // With no referenced model nothing is resolved.
                if(refModelPaths.Count == 0) { return displayText; }
                swDoc = swApp.GetOpenDocumentByName(refModelPaths[0]);
            }

            // A match such as $PRPSHEET:"Material" splits on quotes into ["$PRPSHEET:",
            // "Material", ""], so index 1 is the name; the whole code is replaced by the value
            // wherever it appears.
            MatchCollection mtchs = Regex.Matches(displayText, "\\$PRP[A-Z]*:\".*?\"");

            string resolvedText = displayText;
            foreach (var v in mtchs)
            {
                string t = v.ToString();
                string[] texts = t.Split('\"');
                string propName = texts[1];
                string propVal = SWxMethods.General.GetCustomPropertyValue(swDoc, propName);
                resolvedText = resolvedText.Replace(v.ToString(), propVal);
            }

            return resolvedText;
        }

        private static string GetResolvedTextFromPrpLinkDm(SwDMDocument19 swDmDoc, string displayText)
        {
            if (!displayText.Contains("$PRP")) { return displayText; }

            //First check check to see if text needs to be pulled from the model
            if (SWxMethods.General.ActiveDocIsDwg(swDmDoc) && displayText.Contains("$PRPSHEET"))
            {
                //Get the model and open it
                List<string> refModelPaths = SWxMethods.General.GetReferencedModels(swDmDoc);
                if (refModelPaths.Count == 0) { return displayText; }
                string modelPath = refModelPaths[0];

                // The type is picked from the extension found anywhere in the lower-cased path; a
                // path with neither .sldasm nor .sldprt is opened as unknown.
                SwDmDocumentType fileType = SwDmDocumentType.swDmDocumentUnknown;
                //Set the document type
                if (modelPath.ToLower().Contains(".sldasm"))
                {
                    fileType = SwDmDocumentType.swDmDocumentAssembly;
                }
                else if (modelPath.ToLower().Contains(".sldprt"))
                {
                    fileType = SwDmDocumentType.swDmDocumentPart;
                }

                SwDmDocumentOpenError openErr;

                // The Document Manager application comes from the drawing's own document, and the
                // opened model replaces swDmDoc for the lookups below.
                swDmDoc = (SwDMDocument19)((SwDMApplication4)swDmDoc.Application).GetDocument(modelPath, fileType, false, out openErr);

            }

            MatchCollection mtchs = Regex.Matches(displayText, "\\$PRP[A-Z]*:\".*?\"");

            string resolvedText = displayText;

            // If swDmDoc is null here, every code is left as written.
            if (swDmDoc != null)
            {
                foreach (var v in mtchs)
                {
                    string t = v.ToString();
                    string[] texts = t.Split('\"');
                    string propName = texts[1];
                    string propVal = SWxMethods.General.GetCustomPropertyValue(swDmDoc, propName);
                    resolvedText = resolvedText.Replace(v.ToString(), propVal);
                }
            }
            return resolvedText;
        }

        private static string GetResolvedTextFromChildLinkInfo(ISldWorks swApp,string resolvedText, List<LinkItem> childLinkItems)
        {
            // Unlike the positional display pass, each non-null item replaces every copy of its
            // own DisplayText with the value read through its AssyPath, ComponentPath and
            // PropName.
            if(childLinkItems == null) { return resolvedText; }

            foreach( var i in childLinkItems)
            {
                if(i != null)
                {
                    string componentPath = i.ComponentPath;
                    string propName = i.PropName;
                    string propValue = SWxMethods.General.GetAssyChildPropVal(swApp, i.AssyPath,componentPath, propName);
                    resolvedText = resolvedText.Replace(i.DisplayText, propValue);
                }
            }

            return resolvedText;
        }

        /// <summary>
        /// A BOM code whose item number is "?" counts as broken; codes with digits do not match.
        /// </summary>
        public static bool NoteContainsBrokenBomLink(string displayText)
        {
            //Replace Link Text
            string formattedPath = "<BOM_ITEM_\\?:(.*?)>";

            //Parse any links from the text
            MatchCollection mtchs = Regex.Matches(displayText, formattedPath);

            if(mtchs.Count > 0)
            {
                return true;
            }
            return false;
        }

        public static LinkResult NotesContainBrokenChildLink(ISldWorks iSwApp,AllDwgNotes dwgNotes, int currentSheetIndex, SwDMDocument19 swDmDoc = null)
        {
            LinkResult lr = new LinkResult();

            // Stays Linked unless a suppressed or missing marker turns up.
            lr.LinkSatus = LinkStatus_e.Linked;

            if (dwgNotes.SheetNotes != null)
            {
                foreach (SheetNotes ds in dwgNotes.SheetNotes)
                {
                    // Only sheets whose stored SheetIndex equals currentSheetIndex are checked.
                    if (ds.NoteHeader.SheetIndex == currentSheetIndex)
                    {
                        //Get all notes in the sheet
                        foreach (DwgNote dn in ds.DwgNote)
                        {
                            // The segments are joined into one text, and only child links are
                            // resolved, with null passed for the BOM list.
                            string noteText = HelperMethods.BuildNoteTextFromSegments(dn);

                            //If note contains child links then check
                            if (dn.ChildPropLinks != null)
                            {
                                //Parse any links from the text, We only check for child links to save time
                                string resultStr = GetResolvedNoteText(iSwApp,noteText, null, dn.ChildPropLinks.ToList(), swDmDoc);

                                if (dn.ChildPropLinks != null)
                                {
                                    // Suppressed is tested before missing, so a note with both
                                    // reports Suppressed. The break stops scanning this sheet's
                                    // notes at the first flagged note; the loop over sheets goes
                                    // on.
                                    if (NoteContainsSuppressedChildLink(resultStr))
                                    {
                                        lr.CmponentName = LinkMethods.GetCompName(resultStr, "*SUPPRESSED*");
                                        lr.LinkSatus = LinkStatus_e.Suppressed;
                                        break;
                                    }

                                    if (NoteContainsBrokenChildLink(resultStr))
                                    {
                                        lr.CmponentName = LinkMethods.GetCompName(resultStr, "*MISSING*");
                                        lr.LinkSatus = LinkStatus_e.Missing;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return lr;

        }

        /// <summary>
        /// Returns the component name that sits before textCode, or an empty string when nothing
        /// matches.
        /// </summary>
        private static string GetCompName(string resolvedText, string textCode)
        {
                        //Pull out link text
            string formattedPath = "\\*(.*?)" + textCode + "\\*";

            //Parse any links from the text
            MatchCollection mtchs = Regex.Matches(resolvedText, formattedPath);

            if(mtchs.Count > 0)
            {
                string result = mtchs[0].ToString();
                // For resolved text holding *Bracket-1*SUPPRESSED*, removing the code and then
                // every asterisk leaves Bracket-1.
                result = result.Replace(textCode, "");
                result = result.Replace("*", "");
                return result;
            }
            return "";
        }
        /// <summary>
        /// Case-sensitive substring test for *MISSING*; the suppressed check below works the same
        /// with *SUPPRESSED*.
        /// </summary>
        public static bool NoteContainsBrokenChildLink(string displayText)
        {
            if (displayText.Contains("*MISSING*"))
            {
                return true;
            }
            return false;
        }

        public static bool NoteContainsSuppressedChildLink(string displayText)
        {
            if (displayText.Contains("*SUPPRESSED*"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns one CustomPropLink per property code in textSegment, in order, or an empty list
        /// for null text.
        /// </summary>
        public static List<Structures.CustomPropLink> ParseCustomPropertyLinks(ModelDoc2 swDoc, System.Collections.ObjectModel.ObservableCollection<ContextMenuModel> customProperties, string textSegment)
        {
            

            List<Structures.CustomPropLink> linkList = new List<Structures.CustomPropLink>();
            string propCode = "$PRP";

            if (SWxMethods.General.ActiveDocIsDwg(swDoc))
            {
                // In a drawing only $PRPSHEET codes count as model properties; elsewhere the test
                // string is $PRP, which every match contains, so ModelProp is always true outside
                // drawings.
                propCode = propCode + "SHEET";
            }

            if (textSegment == null)
            {
                return linkList;
            }

            if (textSegment.Contains("$PRP"))
            {
                

                //Pull out link text
                string formattedPath = "\\$PRP[A-Z]*:\".*?\"";
                MatchCollection mtchs = Regex.Matches(textSegment, formattedPath);

                foreach(var mp in mtchs)
                {
                    Structures.CustomPropLink link;
                    // Every field of the local struct must be assigned before it is added to the
                    // list; these defaults satisfy that rule.
                    link.PropertyName = "";
                    link.ModelProp = false;
                    link.PropExists = false;

                    string[] linkTextArr = mp.ToString().Split('\"');
                    link.PropertyName = linkTextArr[1];
                    link.ModelProp = mp.ToString().Contains(propCode);

                    //Check to make sure the property exists
                    for(int i = 0; i < customProperties.Count; i ++)
                    {
                        // In a drawing, $PRP:"Material" needs an entry named "material" in any
                        // case with ModelProp false.
                        if(customProperties[i].DisplayText.ToLower() == link.PropertyName.ToLower() && customProperties[i].ModelProp == link.ModelProp)
                        {
                            link.PropExists = true;
                            break;
                        }
                    }

                    linkList.Add(link);
                }
            }

            return linkList;
        }

        /// <summary>
        /// Returns true at the first property code on the current sheet that has no matching menu
        /// entry, checking each text segment on its own; otherwise false.
        /// </summary>
        public static bool NotesContainMissingPrpRef(ModelDoc2 swDoc,AllDwgNotes dwgNotes, int currentSheetIndex, System.Collections.ObjectModel.ObservableCollection<ContextMenuModel> customProperties)
        {
            if (dwgNotes.SheetNotes != null)
            {
                //Get each sheet 
                foreach (var v in dwgNotes.SheetNotes)
                {
                    //Check to see if we are in the same sheet
                    //Sheets may not have been synced so we have to verify
                    if (v.NoteHeader.SheetIndex == currentSheetIndex)
                    {
                        //Get all notes in the sheet
                        foreach (var row in v.DwgNote)
                        {

                            string noteText = HelperMethods.BuildNoteTextFromSegments(row);

                            //Check individual link for each text segment
                            foreach (var segment in row.TextSegment)
                            {
                                List<Structures.CustomPropLink> links = ParseCustomPropertyLinks(swDoc, customProperties, segment.SegmentValue);
                                foreach(var link in links)
                                {
                                    if (!link.PropExists)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The BOM pattern accepts any item marker, "?" included; the child pattern is tried only
        /// when no BOM code is found.
        /// </summary>
        public static bool CheckIfTextContainsLinks(string text)
        {


                        //Pull out link text
            string formattedPath = "<BOM_ITEM_(.*?)+:(.*?)>";

            //Parse any links from the text
            MatchCollection mtchs = Regex.Matches(text, formattedPath);

            //Check to see if any links exist
            if(mtchs.Count > 0)
            {
                return true;
            }
            else
            {
                formattedPath = "<COMP:(.*?)/PROP:(.*?)>";

                //Parse any links from the text
                mtchs = Regex.Matches(text, formattedPath);

                if(mtchs.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Keeps, in list order, only items whose DisplayText equals the full text of some
        /// digit-numbered BOM code in displayText, so items for "?" codes are dropped.
        /// </summary>
        public static List<LinkItem> RemoveMissingBomLinksFromList(string displayText, List<LinkItem> bomLinkItems)
        {
            List<LinkItem> newItems = new List<LinkItem>();

            //Get all the links in the string
            //Pull out link text
            string formattedPath = "<BOM_ITEM_\\d+:(.*?)>";

            //Parse any links from the text
            MatchCollection mtchs = Regex.Matches(displayText, formattedPath);

            //For each item in both lists see if there is a match
            foreach (LinkItem itm in bomLinkItems)
            {
                bool match = false;
                foreach (var mp in mtchs)
                {
                    if (itm.DisplayText == mp.ToString())
                    {
                        match = true;
                        break;
                    }
                }
                if(match == true) { newItems.Add(itm); }
 
            }
            return newItems;
        }

        /// <summary>
        /// Same filtering for child codes: an item survives only if its DisplayText matches a child
        /// code in the text exactly.
        /// </summary>
        public static List<LinkItem> RemoveMissingChildLinksFromList(string displayText, List<LinkItem> childLinkItems)
        {
            List<LinkItem> newItems = new List<LinkItem>();

            //Get all the links in the string
            //Pull out link text
            string formattedPath = "<COMP:(.*?)/PROP:(.*?)>";

            //Parse any links from the text
            MatchCollection mtchs = Regex.Matches(displayText, formattedPath);

            //For each item in both lists see if there is a match
            foreach (LinkItem itm in childLinkItems)
            {
                bool match = false;
                foreach (var mp in mtchs)
                {
                    if (itm.DisplayText == mp.ToString())
                    {
                        match = true;
                        break;
                    }
                }
                if (match == true) { newItems.Add(itm); }

            }
            return newItems;
        }

        /// <summary>
        /// Rewrites the link at position linkIndexToUpdate to the new item number and the
        /// upper-cased column title. The pattern allows an item number of one or more digits, or "?".
        /// </summary>
        public static string UpdateNoteTextBomItemNum(string displayText, List<LinkItem>bomLinkItems, string newItemNum, int linkIndexToUpdate)
        {
            //Get all the links in the string

            //Pull out link text
            string formattedPath = "<BOM_ITEM_(\\d+)?(\\?)?:(.*?)>";

            //Parse any links from the text
            MatchCollection mtchs = Regex.Matches(displayText, formattedPath);

            string newDisplayText = displayText;

            //Loop through each link and see if it matches the text to update
            int linkIndex = 0;
            foreach (var mp in mtchs)
            {

                // bomLinkItems is indexed by link position, so it needs an entry at
                // linkIndexToUpdate when that code exists. With index 0, item number "7" and
                // ColumnTitle "Qty", <BOM_ITEM_?:Qty> becomes <BOM_ITEM_7:QTY>; identical copies
                // change too.
                if (linkIndexToUpdate == linkIndex)
                {
                    string lnkText = mp.ToString();
                    string newLnkText = BOM_ITEM_PREFIX + newItemNum + ":" + bomLinkItems[linkIndex].ColumnTitle.ToUpper() + BOM_ITEM_SUFFIX;

                    newDisplayText = newDisplayText.Replace(lnkText, newLnkText);
                }

                linkIndex++;
            }

            return newDisplayText;
        }

        /// <summary>
        /// Removes the placeholder prefixes and drops the last character, so
        /// "&lt;BOM_ITEM_#:QTY&gt;" gives "QTY". At least one character must remain once the prefix
        /// is gone.
        /// </summary>
        public static string GetPropNameFromLinkText(string linkText)
        {
                string name = linkText;
                name = name.Replace("<COMP:?/PROP:", "");
                name = name.Replace("<BOM_ITEM_#:", "");
                name = name.Substring(0, name.Length - 1);
                return name;
        }
    }
}
