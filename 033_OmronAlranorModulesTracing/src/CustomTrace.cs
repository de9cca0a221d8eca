namespace Omron.Alranor.Modules.Tracing.CustomTrace
{
    /// <summary>
    /// The services import this namespace; it holds no type of its own, and a namespace is only
    /// visible from another assembly through a type.
    /// </summary>
    internal static class NamespaceAnchor
    {
    }
}
