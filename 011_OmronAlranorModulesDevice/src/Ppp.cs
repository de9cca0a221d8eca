namespace Omron.Alranor.Modules.Device.Ppp
{
    /// <summary>
    /// The PPP service imports this namespace; it holds no type of its own, and a namespace is
    /// only visible from another assembly through a type.
    /// </summary>
    internal static class NamespaceAnchor
    {
    }
}
