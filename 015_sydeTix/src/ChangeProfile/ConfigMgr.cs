using System.Management;
using CDRLogger = sydeTix.CDRLib;

using NativeUtility;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;

using PortableHotspotMode;

using System.Security;
using sydeTix.Localizer;
using sydeTix.EngineConfig;

namespace sydeTix.ChangeProfile
{
}
