namespace sydeTix.FHIS
{
    /// <summary>
    /// Result of IFHWebView.PerformAction; only SUCCEEDED means the script was handed to the page.
    /// </summary>
    public enum PerformActionResult
    {
        FAILED,
        EXCEPTION_FAILED,
        TIMED_OUT_FAILED,
        SUCCEEDED
    }
    public interface IFHWebView
    {
        /// <summary>
        /// Must complete before Navigate; IsInitialized reports whether it did.
        /// </summary>
        void Initialize();
        bool Navigate(string url);
        string GetPageContent();
        PerformActionResult PerformAction(string action);
        /// <summary>
        /// This is used to get the current page URL.
        /// </summary>
        /// <returns></returns>
        string GetPageURL();
        string UserAgent { get; set; }
/// <summary>
/// Flag indicating whether webpage is navigated.
/// </summary>
        bool IsNavigated { get; }
/// <summary>
/// Flag indicating whether webview is created
/// </summary>
        bool IsInitialized { get; }
  }

}
