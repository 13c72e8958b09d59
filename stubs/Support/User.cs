// Stand-in for the support library's user namespace (Syrofen.Support.User), which
// OutFileAllItemsToCSVDataExchanger imports; nothing in it is called.
namespace Syrofen.Support.User
{
    internal static class UserNamespace
    {
    }
}
