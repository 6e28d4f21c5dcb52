/*
 * Before any App instance exists, the static constructor adds the Common folder next to the app's
 * folder to assembly lookup.
 */
using sydeTix.Logger;

namespace sydeTix.WPFWarmup
{
    public partial class App : System.Windows.Application
    {
        static App()
        {
            AssemblyLoader.Init("..\\Common");
        }

        public App()
        {
            AppLog.Initialize("WPFWarmup.log", null);
            ManagedThread.RegisterCurrentThread("WPFWarmup");
            new AppLog("", true).Info("Starting WPFWarmup...");
        }
    }
}
