using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using CDRLogger = sydeTix.CDRLib;

using sydeTix.VPNConfigUtil;

// disable warning messages like "variable declared but never used"
#pragma warning disable 0219

namespace NortelVPNHelper
{
#pragma warning restore
}
