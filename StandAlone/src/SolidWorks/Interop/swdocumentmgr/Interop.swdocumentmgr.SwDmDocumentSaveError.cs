/*
 * Status codes returned by ISwDMDocument19.Save. Zero means no error, and the explicit values
 * cover each outcome.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace SolidWorks.Interop.swdocumentmgr
{
    [Guid("EB215E1E-D9FD-47E6-A9E3-4E4C52D3A34D")]
    public enum SwDmDocumentSaveError
    {
        swDmDocumentSaveErrorNone = 0,
        swDmDocumentSaveErrorReadOnly = 1,
        swDmDocumentSaveErrorFail = 2
    }
}
