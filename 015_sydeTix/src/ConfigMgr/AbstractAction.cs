/*
 * Base for file actions on a named file under two paths; true means success.
 */
namespace sydeTix.ConfigMgr
{
    public abstract class AbstractAction
    {
        public abstract bool ExecuteAction(string sourceFilePath, string targetFilePath, string fileName);
    }
}
