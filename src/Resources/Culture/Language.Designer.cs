namespace MovieMaker.MaterialModule.Resources.Culture
{
    /// <summary>
    /// The module's string table (Language.resx), registered with LanguageExtend.
    /// </summary>
    internal class Language
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("MovieMaker.MaterialModule.Resources.Culture.Language", typeof(Language).Assembly);
                }
                return resourceMan;
            }
        }
    }
}
