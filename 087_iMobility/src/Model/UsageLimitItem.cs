/*
 * Holds a data-usage limit setting: its data source, monthly limit, initial and incremental
 * warnings and billing-period start, each with an Admin counterpart, plus network names. After
 * every property change the missing-network-name flag is recomputed. A validator registered in the
 * constructor turns that flag into the NETWORKNAMES_MISSING error. The main values sit in one
 * struct, so CopyFrom and Clone copy them in a single assignment.
 */
using sydeTix.Presentation.ComponentModel;
using sydeTix.Constants;

namespace iMobility.Model
{
	public class UsageLimitItem : BaseModel
	{
		/// <summary>
		/// Public field holding the error text the validator assigns; the constructor sets it.
		/// </summary>
		public string NETWORKNAMES_MISSING;
		private SimpleFields _fields;

		private bool _isMissingNetworkName;

		#region CTOR / Destructor

		public UsageLimitItem()
		{
			NETWORKNAMES_MISSING = "NETWORKNAMES_MISSING";
			// Ties ValidateNetworkNames to IsMissingNetworkName, so the flag's state drives the
			// error.
			SetPropertyValidator(ValidateNetworkNames, () => IsMissingNetworkName);
			ValidationMode = EnumPropertyValidationMode.All;
		}

		#endregion

		public EnumUsageDataSource UsageDataSource { get { return _fields.UsageDataSource; } set { SetValue(ref _fields.UsageDataSource, value, () => UsageDataSource);} }
		public double LimitPerMonth { get { return _fields.LimitPerMonth; } set { SetValue(ref _fields.LimitPerMonth, value, () => LimitPerMonth); } }
		public double AdminLimitPerMonth { get { return _fields.AdminLimitPerMonth; } set { SetValue(ref _fields.AdminLimitPerMonth, value, () => AdminLimitPerMonth); } }
		public double InitialWarning { get { return _fields.InitialWarning; } set { SetValue(ref _fields.InitialWarning, value, () => InitialWarning); } }
		public double AdminInitialWarning { get { return _fields.AdminInitialWarning; } set { SetValue(ref _fields.AdminInitialWarning, value, () => AdminInitialWarning); } }
		public double IncrementalWarning { get { return _fields.IncrementalWarning; } set { SetValue(ref _fields.IncrementalWarning, value, () => IncrementalWarning); } }
		public double AdminIncrementalWarning { get { return _fields.AdminIncrementalWarning; } set { SetValue(ref _fields.AdminIncrementalWarning, value, () => AdminIncrementalWarning); } }
		public int StartBillingPeriod { get { return _fields.StartBillingPeriod; } set { SetValue(ref _fields.StartBillingPeriod, value, () => StartBillingPeriod); } }
		public int AdminStartBillingPeriod { get { return _fields.AdminStartBillingPeriod; } set { SetValue(ref _fields.AdminStartBillingPeriod, value, () => AdminStartBillingPeriod); } }
		public string NetworkNames { get { return _fields.NetworkNames; } set { SetValue(ref _fields.NetworkNames, value, () => NetworkNames); } }
		/// <summary>
		/// This flag is outside the struct, so CopyFrom does not assign it; OnPropertyChanged
		/// recomputes it.
		/// </summary>
		public bool IsMissingNetworkName { get { return _isMissingNetworkName; } private set { SetValue(ref _isMissingNetworkName, value, () => IsMissingNetworkName); } }

		public void CopyFrom(UsageLimitItem other)
		{
			_fields = other._fields;
			CopyFrom(other as BaseModel);
		}

		public override object Clone()
		{
			var clone = new UsageLimitItem();
			clone.CopyFrom(this);
			return clone;
		}

		public override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
			// Skipping the flag's own change stops setting the flag here from re-entering this
			// check.
			if (propertyName != "IsMissingNetworkName")
			{
				// For example, with an Unknown source, empty NetworkNames and LimitPerMonth set to
				// 500, the flag is true. Setting the limit and both warnings to 0 makes it false.
				// Admin values are not considered.
				IsMissingNetworkName = UsageDataSource == EnumUsageDataSource.Unknown && 
															string.IsNullOrEmpty(NetworkNames) && 
															(LimitPerMonth > 0 || InitialWarning > 0 || IncrementalWarning > 0);
			}
		}

		private string ValidateNetworkNames(string propertyName)
		{
			if (IsMissingNetworkName)
			{
				// When no name is missing, Error is left as it is and returned.
				Error = NETWORKNAMES_MISSING;
			}
			return Error;
		}
		/// <summary>
		/// Keeping these values together lets CopyFrom copy them all in one struct assignment.
		/// </summary>
		private struct SimpleFields
		{
			public EnumUsageDataSource UsageDataSource;
			public double LimitPerMonth;
			public double AdminLimitPerMonth;
			public double InitialWarning;
			public double AdminInitialWarning;
			public double IncrementalWarning;
			public double AdminIncrementalWarning;
			public int StartBillingPeriod;
			public int AdminStartBillingPeriod;
			public string NetworkNames;
		}
	}
}
