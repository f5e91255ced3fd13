namespace PRB_Downloader.Properties
{
    /// <summary>
    /// The strings of Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("PRB_Downloader.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }
    }
}
