using System.Xml.Serialization;
using Microsoft.Win32;


#pragma warning disable 0219

namespace sydeTix.SmartWiUtil
{
}

#pragma warning restore
