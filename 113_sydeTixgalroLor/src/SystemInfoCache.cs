/*
 * Holds a single static map from string keys to integers, shared process-wide.
 */
using System;
using System.Collections.Generic;

internal class SystemInfoCache
{
    internal static Dictionary<String, int> ValueMap;
}
