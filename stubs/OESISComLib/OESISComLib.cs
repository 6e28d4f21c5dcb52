// Stand-in for the OESISComLib COM interop assembly (the OPSWAT OESIS framework's type library,
// registered from opswat\OesisCom.dll), which no package registry serves. Only the members the
// code calls; without Windows (COM) and the registered library, creating the class throws.
using System.Runtime.InteropServices;

namespace OESISComLib
{
    [ComImport, Guid("D6E7D82D-3230-4374-BC81-8B580DB5CEDD"), ClassInterface(ClassInterfaceType.None)]
    public class OESISCoreComClass
    {
    }
}
