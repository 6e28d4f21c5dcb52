/*
 * Defines an application record subclass with no members of its own, passing all constructor
 * arguments to the base.
 */
namespace sydeTix.SQM.SQMRecord
{
    public class SQMVPNApplicationRecord : SQMAbstractApplicationRecord
    {
        public SQMVPNApplicationRecord(string className, string rootElement, string subClass)
            : base(className, rootElement, subClass)
        {

        }
    }
}
