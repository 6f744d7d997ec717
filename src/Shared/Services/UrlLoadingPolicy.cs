/*
 * Decides whether a URL may load inside the web view by matching its host exactly against a fixed
 * list.
 */
using Midify;

namespace Midify.Shared.Services;

public class UrlLoadingPolicy
{
    private static readonly HashSet<string> AllowedHosts = new HashSet<string>
    {
        "youtube.com",
        "www.youtube.com",
        "docs.google.com",
        "soundcloud.com"
    };

    public bool ShouldLoadUrlInWebView(string url)
    {
        try
        {
            var uri = new Uri(url);
            // Subdomains outside the list, such as m.youtube.com, are rejected.
            return AllowedHosts.Contains(uri.Host);
        }
        catch (UriFormatException)
        {
            return false;
        }
    }
}
