/*
 * Names the kinds of custom property value; AddProperties in VersaNote passes the text kind for
 * every property.
 */
using System.Runtime.InteropServices;

namespace SolidWorks.Interop.swdocumentmgr
{
    [Guid("453E6E97-6541-404F-95A1-9DD3E30B3296")]
    public enum SwDmCustomInfoType
    {
        swDmCustomInfoUnknown = 0,
        swDmCustomInfoText = 30,
        swDmCustomInfoDate = 64,
        swDmCustomInfoNumber = 3,
        swDmCustomInfoYesOrNo = 11,
    }
}
