/*
 * Describes a token PIN account attribute that is displayed and editable, with empty text and
 * value until Initialize runs. Initialize copies a Token's provider, length limits and data type,
 * then passes display, default value and cache data to the base initializers.
 */
using System;

namespace sydeTix.Shared.MultiUserAccount
{
    public class AttributeTokenPin : AccountAttributeBase, IEnableSave, IInitializeable<Token>
    {
        public AttributeTokenPin()
        {
            Type = ENUMACCOUNTATTRIBUTE.ATTR_TOKENPIN;
            Display = true;
            AllowEdit = true;
            DisplayText = string.Empty;
            Value = string.Empty;
        }

        #region IEnableSave Members

        public bool EnableSave { get; set; }
        public bool ShowSavePin { get; set; }

        #endregion

        #region Token Members
        public string TokenProvider { get; set; }
        public int MinLength { get; set; }
        public int MaxLength { get; set; }
        public string DataType { get; set; }

        #endregion


        public void Initialize(Token obj)
        {
            // A null token leaves every property as the constructor set it.
            if (obj != null)
            {
                TokenProvider = obj.TokenProvider;
                MinLength = obj.MinLength;
                MaxLength = obj.MaxLength;
                DataType = obj.DataType;
                Initialize(obj.Display, obj.DefaultValue);
                Initialize(obj.CacheData);

                // Read after both base Initialize calls: the save-PIN option shows only when the
                // cache type is then FOREVER.
                ShowSavePin = CacheType == ENUMCACHETYPE.FOREVER;
            }
        }
    }
}
