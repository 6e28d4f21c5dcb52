/*
 * Two SafeHandle subclasses wrap Win32 handles so the runtime closes them once through
 * NativeMethods.CloseHandle when released. The base class treats 0 and -1 as invalid and never
 * releases them, and the object and process types share the same code.
 */
using System;
using System.Security;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace sydeTix.SoftwareManager
{
   [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
   internal sealed class SafeObjectHandle : SafeHandleZeroOrMinusOneIsInvalid
   {
      private SafeObjectHandle()

 : base(true)
      {
      }

      /// <summary>
      /// With ownsHandle false the handle is only wrapped and ReleaseHandle is never run for it.
      /// </summary>
      internal SafeObjectHandle(IntPtr preexistingHandle, bool ownsHandle)
 : base(ownsHandle)
      {
         SetHandle(preexistingHandle);
      }

      protected override bool ReleaseHandle()
      {
         return NativeMethods.CloseHandle(handle);
      }
   }

   // link demand on class so we can copy file with different ACL
   [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
   internal sealed class SafeProcessHandle : SafeHandleZeroOrMinusOneIsInvalid
   {
      private SafeProcessHandle()
         : base(true)
      {
      }

      internal SafeProcessHandle(IntPtr preexistingHandle, bool ownsHandle)
         : base(ownsHandle)
      {
         SetHandle(preexistingHandle);
      }
      protected override bool ReleaseHandle()
      {
         return NativeMethods.CloseHandle(handle);
      }
   }
}
