using System;
using System.Xml.Serialization;

namespace DrawingNotesXML
{
    /// <summary>
    /// code to support reading edits from serialized xml file
    /// which contains annotation moves per each sheet viewport
    /// </summary>
    public class SheetMigrateAnnotations
    {

        /// <summary>
        /// from xml - sheet num from DB where annotation will be moved to
        /// </summary>
        [System.Xml.Serialization.XmlAttribute()]
        public Int32 SheetNum;

        /// <summary>
        /// all annotation to be removed from sheet
        /// </summary>
        [System.Xml.Serialization.XmlElement()]
        public int[] AnnotationIDsToRemove;

        /// <summary>
        /// list of annotations with parent vp/section which belong to the SheetNum 
        /// </summary>
        [System.Xml.Serialization.XmlElement()]
        public ExtractedMigrateDwgNotes[] ExtractedMigrateDwgNotes;
    }
}
