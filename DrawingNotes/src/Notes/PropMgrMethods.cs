/*
 * Declares a class with only an empty parameterless constructor and no fields or other members.
 */
using DrawingNotesXML;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.sldworks;
using Microsoft.Win32;
using Serilog;

namespace DrawingNotes.Notes
{
    public class PropMgrMethods
    {

        public PropMgrMethods()
        {
        }


    }
}
