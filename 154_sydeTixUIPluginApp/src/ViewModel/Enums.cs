namespace sydeTix.UIPluginApp.ViewModel
{
    /// <summary>
    /// How a credentials dialog ended.
    /// </summary>
    public enum EnumAuthAction
    {
        Cancel,
        ProceedToSave,
        ProceedToConnect,
        RepeatAuthentication,
        Ignore
    }

    /// <summary>
    /// Which account form the credentials window shows.
    /// </summary>
    public enum EnumAccountFormType
    {
        MYACCOUNT = 0,
        CONNECT_CREDENTIALS,
        VPNCONNECT_CREDENTIALS,
        RECONNECT_CREDENTIALS
    }

    /// <summary>
    /// The state a form shows; a default value shows no message.
    /// </summary>
    public enum EnumFormStatus
    {
        CLEAR_MESSAGE = 0,
        INITIALIZING,
        INVALID_INPUT
    }
}
