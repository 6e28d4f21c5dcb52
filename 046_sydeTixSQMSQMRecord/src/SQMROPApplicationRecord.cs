/*
 * Defines an application record subclass whose constructor passes its three strings unchanged to
 * the abstract base.
 */
namespace sydeTix.SQM.SQMRecord
{
    public class SQMROPApplicationRecord : SQMAbstractApplicationRecord
    {
        public SQMROPApplicationRecord(string className, string rootElement, string subClass)
            : base(className, rootElement, subClass)
        {

        }


    }
}
