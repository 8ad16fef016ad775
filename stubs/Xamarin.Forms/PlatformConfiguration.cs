// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): the platform-configuration namespaces the app imports; only placeholders. Not the real package.
namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class PlatformConfigurationPlaceholder
    {
    }
}

namespace Xamarin.Forms.PlatformConfiguration.AndroidSpecific
{
    public sealed class AndroidSpecificPlaceholder
    {
    }
}
