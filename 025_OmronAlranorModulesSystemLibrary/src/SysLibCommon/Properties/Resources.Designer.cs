namespace Omron.Alranor.Modules.SystemLibrary.SysLibCommon.Properties
{
    /// <summary>
    /// Texts shared by the library's browsers.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("Omron.Alranor.Modules.SystemLibrary.SysLibCommon.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The network type is not supported.
        /// </summary>
        internal static string ErrNotSupport
        {
            get { return ResourceManager.GetString("ErrNotSupport"); }
        }
    }
}
