/*
 * Runs the remediation steps attached to failed policy conditions. For each condition whose action
 * has a remediation, it optionally asks Opswat to protect the condition's security type, then runs
 * the configured command lines either as the system or as the current user.
 */
using System;
using System.Collections.Generic;
using sydeTix.EPcmdHelper;
using sydeTix.Logger;
using sydeTix.PolicyEnforcer.Config;

namespace sydeTix.PolicyEnforcer
{
    public class Remediation
    {
        private readonly IAppLog _log;
        private readonly Opswat _opswat;
        public Remediation(IAppLog log, Opswat opswat)
        {
            _log = log;
            _opswat = opswat;
        }

        public void PerformRemediation(string source, IEnumerable<Condition> failedConditions)
        {
            _log.Info("Start remediation for {0}", source);

            foreach (var condition in failedConditions)
            {
                // Conditions without an action or remediation are skipped; RunCLI entries still
                // run when auto-remediation is off or not specified.
                if (condition.Action == null) continue;
                if (condition.Action.Remediation == null) continue;

                var rem = condition.Action.Remediation;
                if (rem.AutoRemediationSpecified && rem.AutoRemediation)
                {
                    PerformAutoRemediation(condition);
                }
                PerformRunCLIs(rem.RunCLI);
            }
            _log.Info("Finish remediation for {0}", source);
        }

        /// <summary>
        /// Only security-category conditions have an automatic fix; other condition kinds are
        /// passed over without a log entry.
        /// </summary>
        private void PerformAutoRemediation(Condition condition)
        {
            var cond = condition.ConfigCondition;
            if (cond is ConditionSecurityCategory)
            {
                PerformOpswatAutoRemediation((ConditionSecurityCategory)cond);
            }
        }

        private void PerformOpswatAutoRemediation(ConditionSecurityCategory condition)
        {
            // A Remediation built without an Opswat instance only runs command lines.
            if (_opswat == null)
            {
                return;
            }

            _opswat.Protect(condition.SecurityType);
        }

        private void PerformRunCLIs(RunCLI[] runCLIs)
        {
            if (runCLIs == null)
            {
                return;
            }

            // Each command is tried on its own, so a failing one is logged and the rest still run.
            for (int i = 0; i < runCLIs.Length; i++)
            {
                try
                {
                    PerformRunCLI(runCLIs[i]);
                }
                catch (Exception e)
                {
                    _log.Error("Failed to run cli: " + runCLIs[i].Value);
                    _log.Error(e);
                }
            }
        }

        private void PerformRunCLI(RunCLI runcli)
        {
            var cli = runcli.Value;

            _log.Info("  RunCLI(context={0}, cli={1}", runcli.Context, cli);

            // System context starts the command from this process through the shell; User context
            // hands it to the command proxy to run as the current user; any other context does
            // nothing.
            switch (runcli.Context)
            {
            case RunCLIContext.System:
                var startInfo = new System.Diagnostics.ProcessStartInfo(cli) { UseShellExecute = true };
                System.Diagnostics.Process.Start(startInfo);
                break;
            case RunCLIContext.User:
                EnforcerEPCmdProxy.Instance.RunAsCurrentUser(cli);
                break;
            }
        }
    }
}
