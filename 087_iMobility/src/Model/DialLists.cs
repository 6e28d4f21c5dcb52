using System.Collections.Generic;
using iMobility.Resources;
using sydeTix.ClientDefinitions;
using sydeTix.Presentation.ComponentModel;

namespace iMobility.Model
{
    /// <summary>
    /// This class encapsulates information corresponding to Dial PoP city a list barring.
    /// </summary>
    /// <remarks>Proposed. Does not currently have a proper interface.</remarks>
    public class DialCity : BaseModel
    {
        /// <summary>
        /// The full PoP list, shared with the TreeModel and every sibling city; each city picks out
        /// its own entries by name.
        /// </summary>
        readonly List<CDialPop> _popList;
        List<DialPop> _pops;

        /// <summary>Constructor.</summary>
        /// <param name="popList">The PoP list barring.</param>
        public DialCity(List<CDialPop> popList)
        {
            _popList = popList;
        }

        /// <summary>Gets the Dial PoPs list.</summary>
        public List<DialPop> Pops
        {
            get
            {
                // Built once on first read, so later changes to the PoP list or to Name are not
                // reflected.
                if (null == _pops)
                {
                    _pops = new List<DialPop>();
                    // Throws if any PoP has a null City. Matching is exact and case-sensitive
                    // against Name.
                    var pops = _popList.FindAll(o => o.City.Equals(Name));
                    foreach (var pop in pops)
                    {
                        _pops.Add(new DialPop(pop));
                    }
                }
                return _pops;
            }
        }

        /// <summary>Clone, Clean, and flag as not-dirty all child property objects.</summary>
        /// <remarks>The values may (should) be later overridden by means of other construct/import logic.</remarks>
        public override object Clone()
        {
            // The clone shares the same PoP list reference; only the base values are copied.
            var ret = new DialCity(_popList);
            ret.CopyFrom(this);
            return ret;
        }
    }

    internal class DialCountry
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public int TapiCode { get; set; }
        public bool IsAreaCodeRuleSupported { get; set; }
        public IList<string> Regions { get; set; }
        public IList<string> Cities { get; set; }
        public override string ToString()
        {
            return Name;
        }
    }

    internal class DialRegion
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public DialCountry Country { get; set; }
        public IList<string> Cities { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }


    /// <summary>
    /// This class encapsulates information corresponding to Dial PoP Available phone numbers barring.
    /// </summary>
    /// <remarks>Proposed. Does not currently have a proper interface.</remarks>
    public class DialPop : BaseModel
    {
        /// <summary>Constructor.</summary>
        /// <param name="pop">The pop barring.</param>
        public DialPop(CDialPop pop)
        {
            CDialPop = pop;
            // Formats as "(AreaCode) PhoneNumber", for example "(415) 5550100"; with no area code
            // it uses the bare number.
            Name = !string.IsNullOrEmpty(pop.AreaCode) ? string.Format("({0}) {1}", pop.AreaCode, pop.PhoneNumber) : pop.PhoneNumber;
        }

        /// <summary>Gets the Dial PoP.</summary>
        public CDialPop CDialPop { get; private set; }

        /// <summary>Clone, Clean, and flag as not-dirty all child property objects.</summary>
        /// <remarks>The values may (should) be later overridden by means of other construct/import logic.</remarks>
        public override object Clone()
        {
            // Builds the name again from the shared PoP without copying base state such as dirty
            // tracking.
            return new DialPop(CDialPop);
        }
    }

    /// <summary>
    /// TreeModel holds a list of dial pops
    /// </summary>
    public class TreeModel : BaseModel
    {
        readonly List<CDialPop> _popList;
        List<DialCity> _cities;
        EnumPopType _popType;

        /// <summary>Constructor.</summary>
        /// <param name="popList">The Pop list.</param>
        /// <param name="popType">The Pop list Type.</param>
        public TreeModel(List<CDialPop> popList, EnumPopType popType)
        {
            _popList = popList;
            _popType = popType;
            var isModem = popType.Equals(EnumPopType.Modem);
            var nlsString = isModem
                                ? StringTable.Get(SRID.String_DialModemList, @"Modem ({0})")
                                : StringTable.Get(SRID.String_DialIsdnList, @"ISDN ({0})");
            // The count is the number of PoP entries, not cities. For example 12 modem PoPs in 3
            // cities give "Modem (12)".
            Name = string.Format(nlsString, popList.Count);
        }

        /// <summary>
        /// Returns the poplist of the dial cities.
        /// 
        /// </summary>
        public List<DialCity> Cities
        {
            get
            {
                if (_cities == null)
                {
                    // Sort the modem pop list by city.
                    _cities = new List<DialCity>();
                    // Sorts the caller's list in place, which reorders it for every holder. A null
                    // City throws.
                    _popList.Sort((x, y) => x.City.CompareTo(y.City));
                    // Populate the cities.
                    foreach (var pop in _popList)
                    {
                        // Cities are unique by exact name. Each check scans the whole list, so
                        // building it takes quadratic time in the number of PoPs.
                        var notCityExists = !_cities.Exists(c => c.Name.Equals(pop.City));
                        if (notCityExists)
                        {
                            var city = new DialCity(_popList) { Name = pop.City };
                            _cities.Add(city);
                        }
                    }
                }
                return _cities;
            }
        }

        /// <summary>Clone, Clean, and flag as not-dirty all child property objects.</summary>
        /// <remarks>The values may (should) be later overridden by means of other construct/import logic.</remarks>
        public override object Clone()
        {
            // A new instance built from the same shared list; the cities are built again on first
            // read.
            return new TreeModel(_popList, _popType);
        }
    }
}
