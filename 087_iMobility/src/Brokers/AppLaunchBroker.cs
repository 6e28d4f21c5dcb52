namespace iMobility.Brokers
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using iMobility.Model;
	using iMobility.UserControls;
	using iMobility.Util;
	using sydeTix.galroLor;
	using sydeTix.Logger;
	using sydeTix.PluginConstants;
	using sydeTix.Presentation.Utils;
	using System.Windows.Media;
	using System.Windows;

	using FU = sydeTix.galroLor.FileUtilities;

	internal class AppLaunchBroker
	{
		// Caches icon images so we don't really construct them multiple times when things refresh
		private static readonly Dictionary<string, System.Windows.Media.ImageSource> _appIconSources = new Dictionary<string, System.Windows.Media.ImageSource>(StringComparer.OrdinalIgnoreCase);

		public AppToolBarItem Convert(AppToLaunch src)
		{
			// Must be called on the EpDispatcher thread. The static icon cache below is not
			// locked.
			App.EpDispatcher.VerifyAccess();

			AppToolBarItem app = null;
			if (src != null)
			{
				app = new AppToolBarItem();
				app.Name = src.AppName;
				app.AppId = src.AppId;
				app.AppType = src.AppType;
				app.Description = src.AppDesc;
				app.Location = src.Location;
				app.WorkingDir = src.WorkingDir;
				app.Arguments = src.Arguments;

				if (src.Icon != null && !String.IsNullOrEmpty(src.Icon.Value))
				{
					// We are using the IconPath to get the right Pin icon assigned to the context menu
					app.IsPinned = src.Icon.Pin;

					app.Icon = UIConfigHelper.ResolvePath(src.Icon.Value);

					if (File.Exists(app.Icon))
					{
						// Path.Combine returns app.Icon unchanged when it is rooted, so for an
						// absolute path tempPath may be the source file itself.
						string tempPath = Path.Combine(Path.GetTempPath(), app.Icon);

						// keep a copy of the icon to check if it's changed 
						if (!File.Exists(tempPath) || !FU.FileCompare(app.Icon, tempPath))
						{
							// if (1) doesn't exists in temp, or (2) if file contents of iconPath differ, overwrite it
							File.Copy(app.Icon, tempPath, true);
							app.HasIconUpdated = true;
						}


						ImageSource imageSource;
						// Cached by path, ignoring case. A copy with changed content is loaded again
						// and replaces the cached image.
						if (app.HasIconUpdated || !_appIconSources.TryGetValue(tempPath, out imageSource))
						{
							// Falls back to the warning icon when the bitmap cannot be loaded.
							// That fallback result is cached too.
							imageSource = ImageUtils.LoadBitmapImageFromUri(tempPath) ?? App.Current.TryFindResource("ICON_toasterwarning") as ImageSource;
							_appIconSources[tempPath] = imageSource;
						}
						app.IconImage = imageSource;
					}
					else
					{
						Logic.Fail("Icon path '{0}' not found.", app.Icon);

						// The missing-icon warning image is not cached, and any cached image for this
						// key is dropped, so a later conversion of an existing file loads it.
						string tempPath = Path.Combine(Path.GetTempPath(), app.Icon);
						ImageSource imageSource = App.Current.TryFindResource("ICON_toasterwarning") as ImageSource;
						_appIconSources.Remove(tempPath);
						app.IconImage = imageSource;
					}
				}
			}

			return app;
		}



		public AppToLaunch Convert(AppToolBarItem src)
		{
			AppToLaunch app = null;
			if (src != null)
			{
				app = new AppToLaunch();
				app.AppName = src.Name;
				app.AppId = src.AppId;
				app.AppType = src.AppType;
				app.AppDesc = src.Description;
				app.Location = src.Location;
				app.WorkingDir = src.WorkingDir;
				app.Arguments = src.Arguments;

				if (src.Icon != null)
				{
					app.Icon = new ApplicationIcon();
					app.Icon.Pin = src.IsPinned;
					app.Icon.Value = src.Icon;
				}
			}

			return app;
		}

	} // class AppLaunchBroker
} // namespace iMobility.Brokers
