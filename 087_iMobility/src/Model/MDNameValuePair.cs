/*
 * Pairs a name with a string value; both stay settable after construction and raise no change
 * notifications.
 */
namespace iMobility.Model
{
    public class MDNameValuePair
    {
        public MDNameValuePair(string name, string value)
        {
            this.Name = name;
            this.Value = value; 
        }

        public string Name { get; set; }
        public string Value { get; set; }

    }
}
