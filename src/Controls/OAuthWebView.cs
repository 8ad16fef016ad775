/*
 * A WebView subclass that adds no members of its own.
 */
namespace CalroMex.Controls
{
    public class OAuthWebView : Xamarin.Forms.WebView
    {
    }
}
