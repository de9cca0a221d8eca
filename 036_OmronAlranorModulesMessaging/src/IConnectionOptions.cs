namespace Omron.Alranor.Modules.Messaging
{
    /// <summary>
    /// Options of a connection (no connection supports any yet).
    /// </summary>
    public interface IConnectionOptions
    {
    }
}
