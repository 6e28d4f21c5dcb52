using System;
using System.Collections.Generic;
using System.Windows;
using iMobility.Resources;

namespace iMobility.ViewModel
{
    /// <summary>
    /// The connection prompts the main window shows, by id: their title and the options (fields,
    /// check boxes, links) the callers fill in by ID. New makes a fresh prompt with the title
    /// formatted with the arguments; Get gives the one shared prompt of an id.
    /// </summary>
    public static class ConnectionPrompts
    {
        static readonly Dictionary<ConnectionPromptId, ConnectionPrompt> _shared = new Dictionary<ConnectionPromptId, ConnectionPrompt>();

        public static ConnectionPrompt New(ConnectionPromptId id, params object[] args)
        {
            var prompt = Create(id);
            if (args != null && args.Length > 0 && prompt.Title != null)
            {
                prompt.Title = string.Format(prompt.Title, args);
            }
            return prompt;
        }

        public static ConnectionPrompt Get(ConnectionPromptId id)
        {
            ConnectionPrompt prompt;
            if (!_shared.TryGetValue(id, out prompt))
            {
                prompt = Create(id);
                _shared[id] = prompt;
            }
            return prompt;
        }

        static ConnectionPrompt Create(ConnectionPromptId id)
        {
            var prompt = new ConnectionPrompt();
            switch (id)
            {
                case ConnectionPromptId.NetworkConnectionFailed:
                    prompt.Title = "Could not connect to the network.";
                    break;
                case ConnectionPromptId.NoNetworksDetected:
                    prompt.Title = StringTable.Get(SRID.Conn_Msg_NoNetworksFound, "No networks found.");
                    Add(prompt, new ConnectionPromptMultilink(), "BearerType", null);
                    break;
                case ConnectionPromptId.NoUsageLimitsSet:
                    prompt.Title = StringTable.Get(SRID.Usage_SetLimitsToolTip, "No usage limits are set.");
                    break;
                case ConnectionPromptId.SearchingForService:
                    prompt.Title = StringTable.Get(SRID.Conn_Msg_SearchingForService, "Searching for the client service...");
                    break;
                case ConnectionPromptId.ServiceNotRunning:
                    prompt.Title = StringTable.Get(SRID.Conn_Msg_ServiceNotRunning, "The client service is not running.");
                    break;
                case ConnectionPromptId.UpdateAvailable:
                    prompt.Title = "An update is available.";
                    break;
                case ConnectionPromptId.WifiKeyRequired:
                    prompt.Title = StringTable.Get(SRID.Conn_Msg_WiFiKeyRequired, "Enter the security key for {0}.");
                    prompt.ShowContinueCancel = true;
                    Add(prompt, new ConnectionPromptTextBox { HideCharacters = HideCharacters.True }, "SecurityKey", "Security key");
                    break;
                case ConnectionPromptId.UserConsentRequired:
                    prompt.Title = StringTable.Get(SRID.Conn_Msg_UserConsentRequired, "Do you want to connect to {0}?");
                    prompt.ShowContinueCancel = true;
                    break;
                case ConnectionPromptId.GenericTokenRequired:
                    prompt.Title = "Enter the token for {0}.";
                    prompt.ShowContinueCancel = true;
                    Add(prompt, new ConnectionPromptHyperlink(), "Header", null);
                    Add(prompt, new ConnectionPromptTextBox { HideCharacters = HideCharacters.True }, "Token", "Token");
                    break;
                case ConnectionPromptId.CredentialsRequired:
                    prompt.Title = StringTable.Get(SRID.Conn_Msg_CredentialsRequired, "Login information is required.");
                    prompt.ShowContinueCancel = true;
                    Add(prompt, new ConnectionPromptHyperlink(), "Header", null);
                    Add(prompt, new ConnectionPromptTextBox(), "Prefix", "{0} prefix");
                    Add(prompt, new ConnectionPromptTextBox(), "Username", "{0} username");
                    Add(prompt, new ConnectionPromptComboBox(), "Domain", "{0} domain");
                    Add(prompt, new ConnectionPromptTextBox { HideCharacters = HideCharacters.True }, "Password", "{0} password");
                    Add(prompt, new ConnectionPromptTextBox { HideCharacters = HideCharacters.True, IsPinMode = true }, "Pin", "{0} PIN");
                    Add(prompt, new ConnectionPromptTextBox { HideCharacters = HideCharacters.True, IsPinMode = true }, "TokenPin", "{0} token PIN");
                    Add(prompt, new ConnectionPromptTextBox { HideCharacters = HideCharacters.True }, "Passcode", "{0} passcode");
                    Add(prompt, new ConnectionPromptCheckBox(), "SavePassword", "Save {0} password");
                    Add(prompt, new ConnectionPromptCheckBox(), "SavePin", "Save {0} PIN");
                    Add(prompt, new ConnectionPromptCheckBox(), "SaveTokenPin", "Save {0} token PIN");
                    Add(prompt, new ConnectionPromptComboBox(), "VPNGateway", "{0} VPN gateway");
                    break;
                case ConnectionPromptId.SmartCardPinRequired:
                    prompt.Title = StringTable.Get(SRID.String_SmartcardPinRequestLabel, "Enter the smart card PIN of {1} for {0}.");
                    prompt.ShowContinueCancel = true;
                    Add(prompt, new ConnectionPromptHyperlink(), "Header", null);
                    Add(prompt, new ConnectionPromptTextBox { HideCharacters = HideCharacters.True, IsPinMode = true }, "Pin", "PIN");
                    break;
                case ConnectionPromptId.AuthenticationFailover:
                    prompt.Title = "The login to {0} failed. Do you want to log in another way?";
                    prompt.ShowContinueCancel = true;
                    break;
                case ConnectionPromptId.SpeedTestFailed:
                    prompt.Title = "The speed test could not be completed.";
                    break;
                case ConnectionPromptId.BearerSelectionFailed:
                    prompt.Title = StringTable.Get(SRID.MB_BearerSelection_Failed, "The network type could not be selected.");
                    break;
            }
            return prompt;
        }

        static void Add(ConnectionPrompt prompt, ConnectionPromptOption option, string id, string description)
        {
            option.ID = id;
            option.Description = description;
            prompt.Options.Add(option);
        }
    }
}
