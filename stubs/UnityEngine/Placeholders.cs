// Stand-in for the UnityEngine.UI and TextMeshPro assemblies: src/ imports their namespaces and uses
// nothing from them, and a namespace with no type does not reach another assembly.
namespace UnityEngine.UI
{
    internal static class Placeholder
    {
    }
}

namespace TMPro
{
    internal static class Placeholder
    {
    }
}
