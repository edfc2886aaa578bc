/*
 * Status codes set through GetPreviewPNGBitmap's out parameter. Values skip 3, so
 * swDmPreviewErrorMakeBmpFail is 4.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace SolidWorks.Interop.swdocumentmgr
{
    [Guid("DFE025C8-3F62-4EBF-9DD9-7CE27AF2D2A9")]
    public enum SwDmPreviewError
    {
        swDmPreviewErrorNone = 0,
        swDmPreviewErrorFileOpen = 1,
        swDmPreviewErrorNoPreview = 2,
        swDmPreviewErrorMakeBmpFail = 4
    }
}
