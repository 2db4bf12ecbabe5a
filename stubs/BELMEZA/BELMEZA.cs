// Stand-in: the library whose namespace BELMEZA src/ imports; src/ uses none of its types, so
// the namespace only has to exist.
namespace BELMEZA
{
    internal static class Library
    {
    }
}
