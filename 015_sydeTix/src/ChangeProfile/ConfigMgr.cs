using System.Management;

using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;


using System.Security;
using sydeTix.Localizer;

namespace sydeTix.ChangeProfile
{
}
