/*
 * COM interface whose Guid and method order must match the native vtable exactly, because
 * InterfaceIsIUnknown maps methods by position after the IUnknown slots.
 */
namespace ManagedWpfUI
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("79eac9d7-bafa-11ce-8c82-00aa004ba90b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(true)]
    public interface IHttpSecurity
    {
        /// <summary>
        /// PreserveSig hands back the raw HRESULT as an int instead of throwing on failure codes.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetWindow([In] ref Guid rguidReason, [In, Out] ref IntPtr phwnd);
        [PreserveSig]
        int OnSecurityProblem([In, MarshalAs(UnmanagedType.U4)] uint dwProblem);
    }
}
