/*
 * Holds the rebranding settings read from the ReBrand XML element: display flags, title text,
 * eleven brushes, and image, icon and help file names. UIConfig.Init calls ResolvePaths on a
 * freshly deserialized instance, which turns relative file names that exist under the active
 * profile directory into full paths. Init then copies the instance through Clone. ToString
 * produces an indented block that UIConfig.ToString places after its ReBrand label.
 */
namespace iMobility.Util {
    using System;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Every property except Id is an XmlElement, so each setting is a child element of ReBrand.
    /// XmlSerializer runs the default constructor first, so settings missing from the XML keep the
    /// values set there.
    /// </summary>
    [Serializable]
    public class ReBrandConfig : ICloneable {

        /// <summary>
        /// Default Ctor.
        /// </summary>
        public ReBrandConfig() {
            // Eight string settings start empty. Id, SplashScreenImage and EnterpriseLogo are not
            // set here and stay null when absent from the XML, and every brush stays null until
            // its element is present.
            this.TitleText          = String.Empty;
            this.LogoImage          = String.Empty;
            this.TrayIcon           = String.Empty;
            this.WindowIcon         = String.Empty;
            this.ExpanderImage      = String.Empty;
            this.ContracterImage    = String.Empty;
            this.ExtraHelpName      = String.Empty;
            // ResolvePath returns both empty and null unchanged, so either default survives
            // ResolvePaths as it is.
            this.ExtraHelpFilename  = String.Empty;
        }

        /// <summary>
        /// ID.
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// IsShowPoweredBy.
        /// </summary>
        [XmlElement("IsShowPoweredBy")]
        public bool IsShowPoweredBy { get; set; }

        /// <summary>
        /// IsTransparencyEnabled.
        /// </summary>
        [XmlElement("IsTransparencyEnabled")]
        public bool IsTransparencyEnabled { get; set; }

        /// <summary>
        /// IsShowiPassLogo.
        /// </summary>
        [XmlElement("IsShowiPassLogo")]
        public bool IsShowiPassLogo { get; set; }

        /// <summary>
        /// IsShowEnterpriseLogo.
        /// </summary>
        [XmlElement("IsShowEnterpriseLogo")]
        public bool IsShowEnterpriseLogo { get; set; }

        /// <summary>
        /// UseExtraHelpInsteadOfHelp.
        /// </summary>
        [XmlElement("UseExtraHelpInsteadOfHelp")]
        public bool UseExtraHelpInsteadOfHelp { get; set; }

        /// <summary>
        /// TitleText.
        /// </summary>
        [XmlElement("TitleText")]
        public string TitleText { get; set; }

        /// <summary>
        /// TitlebarColor.
        /// </summary>
        [XmlElement("TitlebarColor")]
        public UIConfigBrush TitlebarColor { get; set; }

        /// <summary>
        /// TitleTextColor.
        /// </summary>
        [XmlElement("TitleTextColor")]
        public UIConfigBrush TitleTextColor { get; set; }

        /// <summary>
        /// FooterColor.
        /// </summary>
        [XmlElement("FooterColor")]
        public UIConfigBrush FooterColor { get; set; }

        /// <summary>
        /// ButtonColor.
        /// </summary>
        [XmlElement("ButtonColor")]
        public UIConfigBrush ButtonColor { get; set; }

        /// <summary>
        /// SelectionColor.
        /// </summary>
        [XmlElement("SelectionColor")]
        public UIConfigBrush SelectionColor { get; set; }

        /// <summary>
        /// ButtonTextColor.
        /// </summary>
        [XmlElement("ButtonTextColor")]
        public UIConfigBrush ButtonTextColor { get; set; }

        /// <summary>
        /// ConnectButtonColor.
        /// </summary>
        [XmlElement("ConnectButtonColor")]
        public UIConfigBrush ConnectButtonColor { get; set; }

        /// <summary>
        /// DisconnectButtonColor.
        /// </summary>
        [XmlElement("DisconnectButtonColor")]
        public UIConfigBrush DisconnectButtonColor { get; set; }

        /// <summary>
        /// ConnectButtonTextColor.
        /// </summary>
        [XmlElement("ConnectButtonTextColor")]
        public UIConfigBrush ConnectButtonTextColor { get; set; }

        /// <summary>
        /// DisconnectButtonTextColor.
        /// </summary>
        [XmlElement("DisconnectButtonTextColor")]
        public UIConfigBrush DisconnectButtonTextColor { get; set; }

        /// <summary>
        /// AppToolbarBackgroundColor.
        /// </summary>
        [XmlElement("AppToolbarBackgroundColor")]
        public UIConfigBrush AppToolbarBackgroundColor { get; set; }

        /// <summary>
        /// SplashScreenImage.
        /// </summary>
        [XmlElement("SplashScreenImage")]
        public string SplashScreenImage { get; set; }

        /// <summary>
        /// LogoImage.
        /// </summary>
        [XmlElement("LogoImage")]
        public string LogoImage { get; set; }
      
        /// <summary>
        /// EnterpriseLogo.
        /// </summary>
        [XmlElement("EnterpriseLogo")]
        public string EnterpriseLogo { get; set; }
    
        /// <summary>
        /// TrayIcon.
        /// </summary>
        [XmlElement("TrayIcon")]
        public string TrayIcon { get; set; }

        /// <summary>
        /// WindowIcon.
        /// </summary>
        [XmlElement("WindowIcon")]
        public string WindowIcon { get; set; }

        /// <summary>
        /// ExpanderImage.
        /// </summary>
        [XmlElement("ExpanderImage")]
        public string ExpanderImage { get; set; }

        /// <summary>
        /// ContracterImage.
        /// </summary>
        [XmlElement("ContracterImage")]
        public string ContracterImage { get; set; }

        /// <summary>
        /// ExtraHelpName.
        /// </summary>
        [XmlElement("ExtraHelpName")]
        public string ExtraHelpName { get; set; }

        /// <summary>
        /// ExtraHelpFilename.
        /// </summary>
        [XmlElement("ExtraHelpFilename")]
        public string ExtraHelpFilename { get; set; }


        /// <summary>
        /// Converts to a multi-line string.
        /// </summary>
        /// <returns>This instance as a string.</returns>
        public override string ToString() {
            // Each line is written as an indented "Name : value" pair. String.Format prints a null
            // argument as nothing, so an unset name such as EnterpriseLogo yields a line that ends
            // after the colon.
            StringBuilder sb = new StringBuilder();
            // The leading newline ends the line of whatever label precedes this text, so the
            // opening brace starts a line of its own; a default instance's output begins with that
            // newline and then "  {".
            sb.AppendLine("\n  {");
            // Bools print through their ToString, so a default instance shows "    IsShowPoweredBy
            // : False".
            sb.AppendLine(String.Format("    IsShowPoweredBy : {0}",                 this.IsShowPoweredBy));
            sb.AppendLine(String.Format("    IsTransparencyEnabled : {0}",           this.IsTransparencyEnabled));
            sb.AppendLine(String.Format("    IsShowiPassLogo : {0}",                 this.IsShowiPassLogo));
            sb.AppendLine(String.Format("    IsShowEnterpriseLogo : {0}",            this.IsShowEnterpriseLogo));
            sb.AppendLine(String.Format("    UseExtraHelpInsteadOfHelp : {0}",       this.UseExtraHelpInsteadOfHelp));
            sb.AppendLine(String.Format("    TitleText : {0}",                       this.TitleText));
            // Brushes go through BrushToString, which returns an empty string for a null brush, so
            // an unset color prints an empty value instead of throwing on a null ToString call.
            sb.AppendLine(String.Format("    TitlebarColor : {0}",                   UIConfigHelper.BrushToString(this.TitlebarColor)));
            sb.AppendLine(String.Format("    TitleTextColor : {0}",                  UIConfigHelper.BrushToString(this.TitleTextColor)));
            sb.AppendLine(String.Format("    FooterColor : {0}",                     UIConfigHelper.BrushToString(this.FooterColor)));
            sb.AppendLine(String.Format("    ButtonColor : {0}",                     UIConfigHelper.BrushToString(this.ButtonColor)));
            sb.AppendLine(String.Format("    SelectionColor : {0}",                  UIConfigHelper.BrushToString(this.SelectionColor)));
            sb.AppendLine(String.Format("    ConnectButtonColor : {0}",              UIConfigHelper.BrushToString(this.ConnectButtonColor)));
            sb.AppendLine(String.Format("    DisconnectButtonColor : {0}",           UIConfigHelper.BrushToString(this.DisconnectButtonColor)));
            sb.AppendLine(String.Format("    ConnectButtonTextColor : {0}",          UIConfigHelper.BrushToString(this.ConnectButtonTextColor)));
            sb.AppendLine(String.Format("    DisconnectButtonTextColor : {0}",       UIConfigHelper.BrushToString(this.DisconnectButtonTextColor)));
            sb.AppendLine(String.Format("    AppToolbarBackgroundColor : {0}",       UIConfigHelper.BrushToString(this.AppToolbarBackgroundColor)));
            sb.AppendLine(String.Format("    LogoImage : {0}",                       this.LogoImage));
            sb.AppendLine(String.Format("    EnterpriseLogo : {0}",                  this.EnterpriseLogo));
            sb.AppendLine(String.Format("    TrayIcon : {0}",                        this.TrayIcon));
            sb.AppendLine(String.Format("    WindowIcon : {0}",                      this.WindowIcon));
            sb.AppendLine(String.Format("    ExpanderImage : {0}",                   this.ExpanderImage));
            sb.AppendLine(String.Format("    ContracterImage : {0}",                 this.ContracterImage));
            sb.AppendLine(String.Format("    ExtraHelpName : {0}",                   this.ExtraHelpName));
            sb.AppendLine(String.Format("    ExtraHelpFilename : {0}",               this.ExtraHelpFilename));
            // The closing line also gets a newline, so the returned text ends with "  }" followed
            // by a line break.
            sb.AppendLine("  }");
            return sb.ToString();
        }

        /// <summary>
        /// Resolves file paths to full paths.
        /// </summary>
        public void ResolvePaths() {
            // Each file name goes through ResolvePath. Null, empty and rooted names come back
            // unchanged. A relative name is replaced by its combination with
            // Utils.GetActiveProfilePath() only when a file exists there: "logo.png" becomes the
            // full path when that file is in the profile directory, and stays "logo.png" when it
            // is not.
            this.SplashScreenImage      = UIConfigHelper.ResolvePath(this.SplashScreenImage);
            this.LogoImage              = UIConfigHelper.ResolvePath(this.LogoImage);
            this.EnterpriseLogo         = UIConfigHelper.ResolvePath(this.EnterpriseLogo);
            this.TrayIcon               = UIConfigHelper.ResolvePath(this.TrayIcon);
            this.WindowIcon             = UIConfigHelper.ResolvePath(this.WindowIcon);
            this.ExpanderImage          = UIConfigHelper.ResolvePath(this.ExpanderImage);
            this.ContracterImage        = UIConfigHelper.ResolvePath(this.ContracterImage);
            // Only these eight properties are treated as file names; TitleText, ExtraHelpName and
            // Id are left as they are. The instance changes in place. A resolved name is rooted,
            // so a second call leaves it alone, while an unresolved relative name is looked up
            // again on each call.
            this.ExtraHelpFilename      = UIConfigHelper.ResolvePath(this.ExtraHelpFilename);
        }

        /// <summary>
        /// Strings and bools in the copy are shared with this instance, which is harmless because
        /// strings are immutable, while each brush gets its own copy.
        /// </summary>
        public object Clone() {
            // MemberwiseClone copies every field, so at this point the clone still shares all
            // eleven brush objects with this instance.
            ReBrandConfig clone         = (ReBrandConfig)this.MemberwiseClone();
            // TryClone returns null for a null brush and otherwise the brush's own Clone result
            // cast back to UIConfigBrush. Its ICloneable constraint requires UIConfigBrush to
            // implement that interface. Replacing all eleven keeps a change to a brush on the copy
            // from reaching the original.
            clone.TitlebarColor         = UIConfigHelper.TryClone<UIConfigBrush>(this.TitlebarColor);
            clone.TitleTextColor        = UIConfigHelper.TryClone<UIConfigBrush>(this.TitleTextColor);
            clone.FooterColor           = UIConfigHelper.TryClone<UIConfigBrush>(this.FooterColor);
            clone.ButtonColor           = UIConfigHelper.TryClone<UIConfigBrush>(this.ButtonColor);
            clone.SelectionColor        = UIConfigHelper.TryClone<UIConfigBrush>(this.SelectionColor);
            clone.ButtonTextColor       = UIConfigHelper.TryClone<UIConfigBrush>(this.ButtonTextColor);
            clone.ConnectButtonColor    = UIConfigHelper.TryClone<UIConfigBrush>(this.ConnectButtonColor);
            clone.DisconnectButtonColor = UIConfigHelper.TryClone<UIConfigBrush>(this.DisconnectButtonColor);
            clone.ConnectButtonTextColor= UIConfigHelper.TryClone<UIConfigBrush>(this.ConnectButtonTextColor);
            clone.DisconnectButtonTextColor = UIConfigHelper.TryClone<UIConfigBrush>(this.DisconnectButtonTextColor);
            clone.AppToolbarBackgroundColor = UIConfigHelper.TryClone<UIConfigBrush>(this.AppToolbarBackgroundColor);
            // UIConfig.CloneFrom stores this copy, so the UIConfig that Init fills shares no brush
            // with the instance the XML was deserialized into.
            return clone;
        }
    }

}
