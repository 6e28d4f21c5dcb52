/*
 * Defines the handler shape for search callbacks: one CDialSearchEventArg in, nothing returned.
 */
namespace sydeTix.DialSDK
{
    public delegate void DialSearchEventDelegate(sydeTix.ClientDefinitions.CDialSearchEventArg eventArg);
}
