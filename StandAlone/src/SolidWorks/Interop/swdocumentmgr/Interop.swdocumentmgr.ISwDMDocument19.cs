/*
 * COM interface that extends ISwDMDocument18 with closing, saving and PNG preview retrieval.
 * Because it is declared IUnknown-based, calls go through the vtable, so member order must match
 * the native layout.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace SolidWorks.Interop.swdocumentmgr
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("4E06C136-843C-49DA-AEDA-9C60F29C7805")]
    public interface ISwDMDocument19 : ISwDMDocument18
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void CloseDoc();

        [MethodImpl(MethodImplOptions.InternalCall)]
        SwDmDocumentSaveError Save();

        /// <summary>
        /// The preview comes back as an IDispatch object, and its status is reported through the
        /// out parameter.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetPreviewPNGBitmap(out SwDmPreviewError result);
    }
}
