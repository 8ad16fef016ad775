// Stand-in for Acr.UserDialogs: the app only imports the namespace, so it holds one placeholder. Not the real package.
namespace Acr.UserDialogs
{
    public static class UserDialogsNamespacePlaceholder
    {
    }
}
