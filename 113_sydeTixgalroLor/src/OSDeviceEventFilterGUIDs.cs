/*
 * Defines the XML shape of a list of media-type filters, where each filter has a MediaType
 * attribute and a list of device class GUID entries that carry a Description attribute and the
 * GUID as element text. The constructors create empty lists, so a newly built object has empty
 * lists rather than null ones.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using sydeTix.Logger;

namespace sydeTix.galroLor
{
    [Serializable]
    public class OSDeviceEventFilterGUIDs
    {
        public OSDeviceEventFilterGUIDs()
        {
            this._MediaTypeFilterGUIDs = new List<MediaTypeFilterGUIDs>();
        }
        /// <summary>
        /// Serialized as a MediaTypeFilters element with one MediaTypeFilterGUIDs child per entry.
        /// </summary>
        [XmlArray("MediaTypeFilters")]
        [XmlArrayItem("MediaTypeFilterGUIDs", typeof(MediaTypeFilterGUIDs))]
        public List<MediaTypeFilterGUIDs> _MediaTypeFilterGUIDs { get; set; }
    }

    [Serializable]
    public class MediaTypeFilterGUIDs
    {
        public MediaTypeFilterGUIDs()
        {
            this.DeviceGUIDList = new List<DeviceClassGUID>();
        }

        [XmlAttribute("MediaType")]
        public string MediaType { get; set; }

        [XmlArray("DeviceClassGUIDs")]
        [XmlArrayItem("DeviceClassGUID", typeof(DeviceClassGUID))]
        public List<DeviceClassGUID> DeviceGUIDList { get; set; }
    }

    [Serializable]
    public class DeviceClassGUID
    { 
        [XmlAttribute("Description")]
        public string Description { get; set; }

        [XmlText()]
        public string Value { get; set; }
    }
}
