/*
 * Models a named network profile with flags, a printer setting and a proxy setting on top of
 * BaseModel. The flags share one struct so CopyFrom copies them in one assignment, while the two
 * settings objects are cloned so that a copy gets its own instances. The constructor registers a
 * single validator, for Name, which checks for emptiness and for a clash with the NamesInUse set,
 * which has to be assigned from outside before duplicates can be found.
 */
using sydeTix.Presentation.ComponentModel;
using System.Collections.Generic;

namespace iMobility.Model
{
	public class UserNtwkProfile : BaseModel
	{
        public const string NP_NO_NAME = "NP_NO_NAME";

        public const string NP_NAME_ALREADY_DEFINED = "NP_NAME_ALREADY_DEFINED";

		private struct SimpleFields
		{
			public bool HomeNetwork;
			public bool DisableAutoConnect;
			public bool DisableVPNAutoConnect;
			public bool PhoneOrMifiNetwork;
			public bool IsReferenced;
			public bool ViewOnly;
		}

		private SimpleFields _fields = new SimpleFields();
		private PrinterSetting _printerSetting = new PrinterSetting();
		private ProxySetting _proxySetting = new ProxySetting();

		public UserNtwkProfile()
		{
			InitValidation();
		}

		public bool HomeNetwork { get { return _fields.HomeNetwork; } set { SetValue(ref _fields.HomeNetwork, value, "HomeNetwork"); } }
		public bool DisableAutoConnect { get { return _fields.DisableAutoConnect; } set { SetValue(ref _fields.DisableAutoConnect, value, "DisableAutoConnect"); } }
		public bool DisableVPNAutoConnect { get { return _fields.DisableVPNAutoConnect; } set { SetValue(ref _fields.DisableVPNAutoConnect, value, "DisableVPNAutoConnect"); } }
		public bool PhoneOrMifiNetwork { get { return _fields.PhoneOrMifiNetwork; } set { SetValue(ref _fields.PhoneOrMifiNetwork, value, "PhoneOrMifiNetwork"); } }

		public PrinterSetting PrinterSetting
		{
			get { return _printerSetting; }
			set { _printerSetting = value; }
		}

		public ProxySetting ProxySetting
		{
			get { return _proxySetting; }
			set { SetValue(ref _proxySetting, value, "ProxySetting"); }
		}

		public bool IsReferenced { get { return _fields.IsReferenced; } set { SetValue(ref _fields.IsReferenced, value, "IsReferenced"); } }
		
		public bool ViewOnly { get { return _fields.ViewOnly; } set { SetValue(ref _fields.ViewOnly, value, "ViewOnly"); } }

		/// <summary>
		/// Stays null unless assigned, and while it is null ValidateName skips the duplicate check.
		/// </summary>
		public HashSet<string> NamesInUse { get; set; }

		private void InitValidation()
		{
			SetPropertyValidator(ValidateName, "Name"); 
		}

		/// <summary>
		/// Example: with NamesInUse holding Home and Office, a Name of Office yields
		/// NP_NAME_ALREADY_DEFINED, while an empty Name yields NP_NO_NAME before the set is
		/// consulted.
		/// </summary>
		private string ValidateName(string propertyName)
		{
			if (string.IsNullOrEmpty(Name))
			{
                Error = NP_NO_NAME;
			}
			else if (NamesInUse != null && NamesInUse.Contains(Name))
			{
                Error = NP_NAME_ALREADY_DEFINED;
			}

			return Error;
		}

		public override object Clone()
		{
			UserNtwkProfile c = new UserNtwkProfile();
			c.CopyFrom(this);
			return c;
		}

		public void CopyFrom(UserNtwkProfile other)
		{
			_fields = other._fields;
			// Assigns clones rather than the source's references, so the two profiles do not share
			// settings objects as long as Clone returns a new instance.
			PrinterSetting = (PrinterSetting)other.PrinterSetting.Clone();
			ProxySetting = (ProxySetting)other.ProxySetting.Clone();
			base.CopyFrom(other);
		}
	}
}
