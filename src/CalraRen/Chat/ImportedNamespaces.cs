// Stands in for namespaces the app's files import but take no type from; each marker keeps its namespace in the build.
namespace CalraRen.Chat.Shared
{
    internal static class NamespaceMarker
    {
    }
}

namespace CalraRen.Chat.Rx
{
    internal static class NamespaceMarker
    {
    }
}

namespace CalraRen.Chat.UI.Main
{
    internal static class NamespaceMarker
    {
    }
}

namespace CalraRen.Chat.UI.Components
{
    internal static class NamespaceMarker
    {
    }
}

namespace CalraRen.Chat.UI.Attachment
{
    internal static class NamespaceMarker
    {
    }
}

namespace DraneNex.ViewModels
{
    internal static class NamespaceMarker
    {
    }
}

namespace CalraRen.Chat.UI.Enterprise
{
    internal static class NamespaceMarker
    {
    }
}
