using System.Management;
using CDRLogger = sydeTix.CDRLib;

using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;


using System.Security;
using sydeTix.Localizer;

namespace sydeTix.ChangeProfile
{
}
