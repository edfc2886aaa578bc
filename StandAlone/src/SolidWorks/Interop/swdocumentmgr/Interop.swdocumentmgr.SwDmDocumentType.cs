/*
 * Document kinds, embedded as an interop type. Values are implicit, so swDmDocumentUnknown is 0
 * through swDmDocumentDrawing at 3, and reordering the members would change them.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace SolidWorks.Interop.swdocumentmgr
{
    [Guid("46AC2AEE-4EE9-4A29-9966-78300320C0F6")]
    [TypeIdentifier("4F55C30F-4CFD-49E9-A1A2-00C161EF4395", "SolidWorks.Interop.swdocumentmgr.SwDmDocumentType")]
    public enum SwDmDocumentType
    {
        swDmDocumentUnknown,
        swDmDocumentPart,
        swDmDocumentAssembly,
        swDmDocumentDrawing
    }
}
