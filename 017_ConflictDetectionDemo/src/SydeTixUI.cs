using System.Drawing;
using ConflictDetection.Shared;
using sydeTix.Logger;
using UIForms;

namespace ConflictDetectionDemo
{
    /// <summary>
    /// The client's own network window, placed in the first grid cell above the demo's form.
    /// </summary>
    public class SydeTixUI : UIForm
    {
        public SydeTixUI(IAppLog log, string owner, string formName, IAppFramework app, Icon icon)
            : base(log, owner, formName, app, icon, new Point(0, 0))
        {
        }
    }
}
