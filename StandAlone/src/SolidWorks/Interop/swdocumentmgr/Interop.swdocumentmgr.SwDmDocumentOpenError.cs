/*
 * Document-open status codes with explicit values 0 through 6. TypeIdentifier marks this as an
 * embedded interop type, so it is treated as equivalent to the library's type by scope and name.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace SolidWorks.Interop.swdocumentmgr
{
    [Guid("B3373D34-0D7B-4E3B-8458-A84D54ECF47C")]
    [TypeIdentifier("4F55C30F-4CFD-49E9-A1A2-00C161EF4395", "SolidWorks.Interop.swdocumentmgr.SwDmDocumentOpenError")]
    public enum SwDmDocumentOpenError
    {
        swDmDocumentOpenErrorNone = 0,
        swDmDocumentOpenErrorFail = 1,
        swDmDocumentOpenErrorNonSW = 2,
        swDmDocumentOpenErrorFileNotFound = 3,
        swDmDocumentOpenErrorFileReadOnly = 4,
        swDmDocumentOpenErrorNoLicense = 5,
        swDmDocumentOpenErrorFutureVersion = 6
    }
}
