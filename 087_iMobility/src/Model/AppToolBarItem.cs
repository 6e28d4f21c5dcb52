/*
 * Holds one application toolbar entry: its id, type, description, launch location, working
 * directory, arguments, pinned state, and icon path and image. All values live in one private
 * struct, so copying or cloning an entry takes a single assignment. Setters are internal and go
 * through the base class's SetValue, which is given the property as an expression.
 */
using System.Windows.Media;
using sydeTix.PluginConstants;
using sydeTix.Presentation.ComponentModel;

namespace iMobility.Model
{
	public class AppToolBarItem : BaseModel
	{
		private SimpleFields _fields;

		public string AppId { get { return _fields.AppId; } internal set { SetValue(ref _fields.AppId, value, ()=>AppId); } }
		public EnumAppType AppType { get { return _fields.AppType; } internal set { SetValue(ref _fields.AppType, value, () => AppType); } }
		public string Description { get { return _fields.Description; } internal set { SetValue(ref _fields.Description, value, () => Description); } }
		public string Location { get { return _fields.Location; } internal set { SetValue(ref _fields.Location, value, () => Location); } }
		public string WorkingDir { get { return _fields.WorkingDir; } internal set { SetValue(ref _fields.WorkingDir, value, () => WorkingDir); } }
		public string Arguments { get { return _fields.Arguments; } internal set { SetValue(ref _fields.Arguments, value, () => Arguments); } }
		public bool IsPinned { get { return _fields.IsPinned; } internal set { SetValue(ref _fields.IsPinned, value, () => IsPinned); } }
		public string Icon { get { return _fields.Icon; } internal set { SetValue(ref _fields.Icon, value, () => Icon); } }
		public ImageSource IconImage { get { return _fields.IconImage;} internal set { SetValue(ref _fields.IconImage, value, () => IconImage); } }
		internal bool HasIconUpdated { get { return _fields.HasIconUpdated; } set { SetValue(ref _fields.HasIconUpdated, value, () => HasIconUpdated); } }
		/// <summary>
		/// Assigning the struct copies every value at once. Strings and the ImageSource are
		/// references, so both entries then point to the same icon image object. This direct
		/// assignment bypasses the per-property SetValue calls, and the base-class state is then
		/// copied separately.
		/// </summary>
		public void CopyFrom(AppToolBarItem other)
		{
			_fields = other._fields;
			CopyFrom(other as BaseModel);
		}

		/// <summary>
		/// A fresh item is filled through CopyFrom, so the clone has the same field values and
		/// base-class state as this entry.
		/// </summary>
		public override object Clone()
		{
			var clone = new AppToolBarItem();
			clone.CopyFrom(this);
			return clone;
		}
		/// <summary>
		/// The values are kept together so that CopyFrom can copy them all in one struct
		/// assignment.
		/// </summary>
		private struct SimpleFields
		{
			public string AppId;
			public EnumAppType AppType;
			public string Description;
			public string Location;
			public string WorkingDir;
			public string Arguments;
			public bool IsPinned;
			public string Icon;
			public ImageSource IconImage;
			public bool HasIconUpdated;

		}
	}

}
