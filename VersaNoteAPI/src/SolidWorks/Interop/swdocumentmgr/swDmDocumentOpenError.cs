/*
 * Result codes from opening a document; OpenInDocMgr returns null for any code but None, and the
 * VersaNote constructor then reads no notes.
 */
using System.Runtime.InteropServices;

namespace SolidWorks.Interop.swdocumentmgr
{
    [Guid("B3373D34-0D7B-4E3B-8458-A84D54ECF47C")]
    public enum SwDmDocumentOpenError
    {
        swDmDocumentOpenErrorNone = 0,
        swDmDocumentOpenErrorFail = 1,
        swDmDocumentOpenErrorNonSW = 2,
        swDmDocumentOpenErrorFileNotFound = 3,
        swDmDocumentOpenErrorFileReadOnly = 4,
        swDmDocumentOpenErrorNoLicense = 5,
        swDmDocumentOpenErrorFutureVersion = 6,
    }
}
