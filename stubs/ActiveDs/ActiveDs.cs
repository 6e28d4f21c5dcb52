// Stand-in for the Active DS type library interop (ActiveDs): the ADSI large integer in which
// directory attributes such as pwdLastSet arrive. ADSI is Windows' (activeds.dll); here no
// directory object is ever read, so nothing hands one out.
using System.Runtime.InteropServices;

namespace ActiveDs
{
    /// <summary>
    /// A 64-bit directory value as its two 32-bit halves.
    /// </summary>
    [ComImport]
    [Guid("9068270B-0939-11D1-8BE1-00C04FD8D503")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface LargeInteger
    {
        int HighPart { get; set; }

        int LowPart { get; set; }
    }
}
