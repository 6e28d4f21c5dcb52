/*
 * Hands callers an IFHWebView backed by a new FHWebView.
 */
namespace sydeTix.FHIS
{

    public class FHWebViewFactory
    {
        public static IFHWebView CreateWebView()
        {
            return new FHWebView();
        }
    }

}
