namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// Provides client service required interface.
    /// </summary>
    public interface IClientService
    {
        /// <summary>
        /// Gets the the group collection.
        /// </summary>
        /// <returns>The name of the the group collection.</returns>
        string[] GetGroups();

        /// <summary>
        /// Gets the agent collection.
        /// </summary>
        /// <param name="group">Target group.</param>
        /// <param name="all">Get all agents.</param>
        /// <returns>The name of the agent collection.</returns>
        SerialAgent[] GetAgents(string group, bool all);

        /// <summary>
        /// Gets the error information.
        /// </summary>
        /// <returns>The error information.</returns>
        ErrorInformation GetError();
    }
}
