namespace iMobility.ViewModel
{
    /// <summary>
    /// This enum contain data as to what status the Delay Message Window
    /// should be Showing.
    /// </summary>
    public enum EnumFormStatus
    {
        /// <summary>
        /// CLEAR_MESSAGE is pinned to zero so a default value clears the message; the rest count up
        /// from it.
        /// </summary>
        CLEAR_MESSAGE = 0,
        INITIALIZING,
        INVALID_INPUT,
        OPERATION_INPROGRESS,
        OPERATION_FAILURE,
        OPERATION_SUCCESS,
        DEVICE_ARRIVED,
        DEVICE_REMOVED,
        PREFERRED_DEVICE_SET,
        NO_APNINFO,
        SAVE_APNINFO_ERROR,
        INVALID_INPUT_APP_NAME_EMPTY,
        INVALID_INPUT_APP_PATH_EMPTY,
        INVALID_INPUT_URL_EMPTY
    }
}
