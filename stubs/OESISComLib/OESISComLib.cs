// Stand-in for the OESISComLib COM interop assembly (the OPSWAT OESIS framework's type library,
// registered from opswat\OesisCom.dll), which no package registry serves. Only the members the
// code calls. Like COM activation, creating the class fails unless its CLSID is registered. The
// SDK itself is not here, so no licence key is ever accepted: SetLicense refuses, and every
// other call answers "no licence" (ORC_ERR_NOLICENSE, -17).
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace OESISComLib
{
    [Guid("D6E7D82D-3230-4374-BC81-8B580DB5CEDD")]
    public class OESISCoreComClass
    {
        const int NoLicense = -17;
        const string NoLicenseText = "OESIS: no licence";
        const string ClassKey = @"Software\Classes\CLSID\{D6E7D82D-3230-4374-BC81-8B580DB5CEDD}\InprocServer32";

        int _lastError;

        public OESISCoreComClass()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ClassKey))
            {
                if (key == null)
                    throw new COMException("Class not registered", unchecked((int)0x80040154));
            }
        }

        public int OESIS_SetLicense(string licenseKey)
        {
            return _lastError = NoLicense;
        }

        public int OESIS_Init()
        {
            return _lastError = NoLicense;
        }

        public int OESIS_Deinit()
        {
            return 0;
        }

        public int OESIS_InvokeMethod(int softwareProductId, int securityInterfaceId, int methodId, ref string version,
                                      ref object argsIn, ref object argsOut, ref typeInvocationArgsCom invocationArgs)
        {
            return _lastError = NoLicense;
        }

        public int OESIS_GetLastErrorInfo(out int errorCode, out string errorInfo)
        {
            errorCode = _lastError;
            errorInfo = _lastError == NoLicense ? NoLicenseText : string.Empty;
            return 0;
        }

        public int OESIS_GetErrorDescription(int errorCode, out string description)
        {
            description = errorCode == NoLicense ? NoLicenseText : string.Empty;
            return 0;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct typeInvocationArgsCom
    {
    }
}
