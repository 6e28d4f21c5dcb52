using System;

namespace iMobility.Resources
{
    /// <summary>
    /// Marks a skin assembly: the ResourceDictionary type the client loads from it, whether the
    /// skin brings branding resources and whether it allows a transparent background.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public sealed class SkinResourcesAttribute : Attribute
    {
        public SkinResourcesAttribute(Type resourceDictionaryType)
        {
            ResourceDictionaryType = resourceDictionaryType;
            AllowBackgroundTransparency = true;
        }

        public Type ResourceDictionaryType { get; private set; }

        public BrandingResourceOptions UseBrandingResources { get; set; }

        public bool AllowBackgroundTransparency { get; set; }
    }
}
