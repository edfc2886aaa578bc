// Stand-in for ThinkSharp.FeatureTour: keeps the namespace that 008 UpdateNoteTables.cs names in a using directive; nothing in it is used.
namespace ThinkSharp.FeatureTour
{
    internal static class NamespaceHolder
    {
    }
}
