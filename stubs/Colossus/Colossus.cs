// Stand-in: the animation library whose namespaces src/ imports (Altered.Colossus,
// Colossus.Animation); src/ uses none of its types, so each namespace only has to exist.
namespace Altered.Colossus
{
    internal static class Library
    {
    }
}

namespace Colossus.Animation
{
    internal static class Library
    {
    }
}
