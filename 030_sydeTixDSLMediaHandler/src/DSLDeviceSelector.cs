/*
 * Provides a device selector for DSL over a given adapter collection, adding nothing to the base
 * selector's behaviour.
 */
using sydeTix.AdapterCommon;
using sydeTix.GenericMediaHandler;
using sydeTix.Constants;

// tabSize=4 indentSize=4
namespace sydeTix.DSLMediaHandler
{
    internal class DSLDeviceSelector : AbstractDeviceSelector
    {
        public DSLDeviceSelector(AdapterCollection dslAdaptersList)
            : base(EnumMediaType.DSL, dslAdaptersList)
        {
        }
    }
}
