/*
 * Builds a minimal ConflictDetectionConfig in code, with config-file watching on, a poll interval
 * set, and empty variable, action and conflict arrays instead of nulls.
 */
using System;
using ModuleConfig;

namespace ConflictDetection
{
    public class DefaultXmlConfig
    {
        public static ConflictDetectionConfig Create()
        {
            var res = new ConflictDetectionConfig();

            res.Debug = new ConflictDetectionConfigDebug();
            res.Debug.WatchConfigFileSpecified = true;
            res.Debug.WatchConfigFile = true;

            res.PollInterval = new PollInterval();
            // The interval is carried as DateTime ticks: 100,000,000 ticks of 100 ns each is a
            // time of day of 10 seconds.
            res.PollInterval.TimeInterval = new DateTime(100 * 1000 * 1000);

            res.Resources = new Resources();
            res.Resources.Variables = new object[0];

            res.Resources.Actions = new Actions();
            res.Resources.Actions.actiondef = new actiondef[0];

            res.Conflicts = new Conflicts();
            res.Conflicts.Conflict = new Conflict[0];

            return res;
        }
    }
}
