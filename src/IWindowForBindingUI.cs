/*
 * COM interface with one method that returns a window handle through phwnd; PreserveSig returns
 * the HRESULT as an int rather than raising an exception.
 */
namespace ManagedWpfUI
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("79eac9d5-bafa-11ce-8c82-00aa004ba90b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(true)]
    public interface IWindowForBindingUI
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetWindow([In] ref Guid rguidReason, [In, Out] ref IntPtr phwnd);
    }
}
