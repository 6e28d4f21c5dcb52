/*
 * Declares the input bundle and the contract for an opcode. Execute takes one CONDITION_PARAMS,
 * copied by value since it is a struct, and returns a status code; GetOpcodeProbeType reports
 * whether the probe is LOCAL or REMOTE.
 */
namespace sydeTix.Shared.VenueDiscovery 
{
    public enum OpcodeProbeType
    {
        LOCAL = 0,
        REMOTE = 1
    }

    public struct CONDITION_PARAMS
    {
        private string datasource;
        private string data;
        private string adapterType;
        /// <summary>
        /// Each string setter here drops an empty value, so assigning "" keeps whatever was stored
        /// before. ConnectedNetwork and AdapterProperty accept any value.
        /// </summary>
        public string AdapterType { get { return adapterType; } set { if (value.Length > 0) { adapterType = value; } } }
        public string Datasource { get { return datasource; } set { if (value.Length > 0) { datasource = value; } } }
        public string Data { get { return data; } set { if (value.Length > 0) { data = value; } } }
        public string ConnectedNetwork { get; set; }
        public sydeTix.galroLor.INETAdapterAddressProperties AdapterProperty { get; set;}
    }

    public interface  IOpcodeInterface
    {
        VENUE_DISCOVERY_RETURN_CODES Execute(CONDITION_PARAMS inputParams,bool disableTSLogging);
        OpcodeProbeType GetOpcodeProbeType();
    }
}
