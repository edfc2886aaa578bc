/*
 * Document kinds passed when opening; OpenInDocMgr picks one by which extension text the
 * lowercased path contains.
 */
using System.Runtime.InteropServices;

namespace SolidWorks.Interop.swdocumentmgr
{
    [Guid("46AC2AEE-4EE9-4A29-9966-78300320C0F6")]
    public enum SwDmDocumentType
    {
        swDmDocumentUnknown = 0,
        swDmDocumentPart = 1,
        swDmDocumentAssembly = 2,
        swDmDocumentDrawing = 3,
    }
}
