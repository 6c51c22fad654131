// Stand-in for the Windows API Code Pack's Taskbar namespace, which 017 imports but takes no types from: it exists here empty.
namespace Microsoft.WindowsAPICodePack.Taskbar { internal static class NamespaceMarker { } }
