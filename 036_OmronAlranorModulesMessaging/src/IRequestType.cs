namespace Omron.Alranor.Modules.Messaging
{
    /// <summary>
    /// Control of one request; each connection kind has its own (HttpRequestType, NxrRequestType).
    /// </summary>
    public interface IRequestType
    {
        /// <summary>The protocol the request type belongs to, e.g. "http".</summary>
        string Protocol { get; }
    }
}
