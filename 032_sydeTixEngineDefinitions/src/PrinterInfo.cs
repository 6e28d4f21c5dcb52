/*
 * Holds a printer as an optional server plus a name and rebuilds a UNC-style path from the two.
 */
namespace sydeTix.EngineDefinitions
{
    public class PrinterInfo
    {
        public string Path => string.IsNullOrEmpty(Server) ? Name : string.Format("\\\\{0}\\{1}", Server, Name);
        public string Server { get; private set; }
        public string Name { get; private set; }

        public PrinterInfo()
        {

        }

        public PrinterInfo(string server, string name)
        {
            Server = server ?? string.Empty;
            Name = name;
        }

        public PrinterInfo(string path)
        {
            // Example: \\srv\lp1 splits at index 5 into Server srv and Name lp1. With lp1 or \lp1
            // there is no split past index 0, so Server stays null and Path returns Name. A null
            // path throws.
            var index = path.LastIndexOf('\\');

            if (index > 0)
            {
                Server = path.Substring(0, index).TrimStart('\\');
                Name = path.Substring(index + 1);
            }
            else
            {
                Name = path.TrimStart('\\');
            }
        }
    }
}
