using System;
using sydeTix.Bus.Config;
using System.IO.Pipes;



namespace sydeTix.Bus
{
    /// <summary>
    /// The minimum set of API allowed for UI plugin. 
    /// </summary>
    public class PluginUIHelper
    {
        public static void SayHello()
        {
            Console.WriteLine("Helper works now.");
        }
        public static void TrimWorkingSet()
        {
            OSUtil.TrimWorkingSet();
        }
    }
}
