/*
 * Loads a skin assembly from a file path and creates the ResourceDictionary type named by its
 * SkinResourcesAttribute. The attribute's branding and transparency options come back through out
 * parameters. Any exception in the load is logged and passed to Logic.Fail; if that returns, the
 * method yields null, so callers must check the dictionary for null.
 */
namespace iMobility.Util
{
    /// <summary>
    /// Miscellaneous utility methods for dealing with skins
    /// </summary>
    class SkinUtil
    {
        private static readonly sydeTix.Logger.IAppLog _log = new sydeTix.Logger.AppLog("", /* isGUIApp_ */ true);

        /// <summary>
        /// Load the ClientSkin SDK's skin resource dictionary that is specified in the skin assembly's SkinResources attribute
        /// </summary>
        public static System.Windows.ResourceDictionary LoadSkinAssemblyResources(
            string assemblyPath,
            out iMobility.Resources.BrandingResourceOptions useBrandingResources,
            out bool allowBackgroundTransparency
            )
        {
            System.Windows.ResourceDictionary res = null;
            // The out parameters are given defaults before the try so they are assigned on every
            // path. On failure the caller gets None and transparency allowed.
            useBrandingResources = iMobility.Resources.BrandingResourceOptions.None;
            allowBackgroundTransparency = true;

            try
            {
                if (!System.IO.File.Exists(assemblyPath))
                {
                    throw new System.IO.FileNotFoundException(string.Format("Could not load baml streams from file {0} because it does not exist", assemblyPath));
                }
                System.Reflection.Assembly skinAssembly = System.Reflection.Assembly.LoadFile(assemblyPath);

                // Attributes are read without inheritance, and only the first
                // SkinResourcesAttribute found is used.
                object[] rdaa = skinAssembly.GetCustomAttributes(typeof(iMobility.Resources.SkinResourcesAttribute), false);
                if (rdaa == null || rdaa.Length < 1)
                {
                    throw new System.Windows.ResourceReferenceKeyNotFoundException("Could not find SkinResourceDictionaryAttribute in assembly", assemblyPath);
                }

                iMobility.Resources.SkinResourcesAttribute rda = (iMobility.Resources.SkinResourcesAttribute)rdaa[0];
                if (rda.ResourceDictionaryType == null)
                {
                    throw new System.Windows.ResourceReferenceKeyNotFoundException("SkinResourceDictionaryAttribute does not define a SkinResourceDictionaryType", assemblyPath);
                }

                // The type needs a public parameterless constructor. If it is not a
                // ResourceDictionary, the cast throws InvalidCastException, which lands in the
                // catch below.
                res = (System.Windows.ResourceDictionary)System.Activator.CreateInstance(rda.ResourceDictionaryType);

                // The options are copied only after the dictionary was created, so a failed load
                // leaves the defaults in place.
                useBrandingResources = rda.UseBrandingResources;
                allowBackgroundTransparency = rda.AllowBackgroundTransparency;
            }
            catch (System.Exception ex)
            {
                _log.Error(ex);
                sydeTix.Logger.Logic.Fail(ex.Message);
            }

            return res;
        }
    }
}
