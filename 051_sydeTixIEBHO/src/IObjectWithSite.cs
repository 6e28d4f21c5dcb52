/*
 * Declares the COM site interface that the browser uses to give the helper object its host and to
 * ask for it back. The GUID is the standard interface ID of IObjectWithSite.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace sydeTix.IEBHO
{
    /// <summary>
    /// IObjectWithSite interface definition
    /// </summary>
    [ComVisible(true), Guid("FC4801A3-2BA9-11CF-A229-00AA003D7352")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IObjectWithSite
    {
        /// <summary>
        /// PreserveSig makes the HRESULT come back as the int return value instead of being turned
        /// into an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetSite(
            [MarshalAs(UnmanagedType.IUnknown)]
                  object site);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetSite(
            [In] ref Guid guid,
            [Out] out IntPtr ppvSite);
    }
}
