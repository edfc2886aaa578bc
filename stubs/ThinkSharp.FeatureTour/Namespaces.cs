// Stand-in for ThinkSharp.FeatureTour: keeps the namespace that a using directive of the project names; nothing in it is used.
namespace ThinkSharp.FeatureTour
{
    internal static class NamespaceHolder
    {
    }
}
