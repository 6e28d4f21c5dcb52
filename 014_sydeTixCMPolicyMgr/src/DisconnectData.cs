/*
 * Pairs a minute count with an adapter identifier.
 */
namespace sydeTix.CMPolicyMgr
{
using sydeTix.BasicStructs;

    internal class DisconnectData
    {
        public int TotalMinutes { get;  set; }
        public AdapterId DeviceID { get; set; }
 
    }               
}
