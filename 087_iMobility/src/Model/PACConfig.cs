using System.Collections.Generic;
using sydeTix.Presentation.ComponentModel;

namespace iMobility.Model
{
    /// <summary>
    /// This class encapsulates information corresponding to the campus PAC XML file format.
    /// </summary>
    /// <remarks>Proposed. Does not currently have a proper interface.</remarks>
    public class PACConfig : BaseModel
    {
        ProvisionModes _provisionModes;
        /// <summary>
        /// A fixed option list holding only "Auto"; it is readonly, has no setter and is not copied
        /// by CopyFrom, so every instance starts with its own new list.
        /// </summary>
        readonly List<string> _modes = new List<string> { "Auto" };

        /// <summary>Default constructor.</summary>
        public PACConfig()
        {
            // Goes through the setter, so construction raises a change notification for
            // ProvisionModes.
            ProvisionModes = new ProvisionModes();
        }

        /// <summary>Gets or sets the PAC provisioning mode selection (Mode.Auto or Mode.Manual).</summary>
        public ProvisionModes ProvisionModes
        {
            get { return _provisionModes; }
            set { SetValue(ref _provisionModes, value, "ProvisionModes"); }
        }

        /// <summary>Gets the PAC provisioning mode options list.</summary>
        public List<string> Modes
        {
            get { return _modes; }
        }

        /// <summary>Clone, Clean, and flag as not-dirty all child property objects.</summary>
        /// <remarks>The values may (should) be later overridden by means of other construct/import logic.</remarks>
        public override object Clone()
        {
            var other = new PACConfig();
            other.CopyFrom(this);
            return other;
        }

        /// <summary>Copy all values and tracking ("dirty") settings from another PACConfig object.</summary>
        /// <remarks>Copies all local member variables by value or by using <see cref="Mark-Clean methods"/>, where appropriate.</remarks>
        /// <param name="other">The object to clone.</param>
        public void CopyFrom(PACConfig other)
        {
            // A deep copy, so the clone does not share its ProvisionModes with the source; a null
            // source stays null.
            _provisionModes = (null == other._provisionModes) ? null : (ProvisionModes)other._provisionModes.Clone();

            base.CopyFrom(other);
        }
    }

    /// <summary>
    /// This class encapsulates information corresponding to the campus PAC XML file provisioning modes.
    /// </summary>
    /// <remarks>Proposed. Does not currently have a proper interface.</remarks>
    public class ProvisionModes : BaseModel
    {
        /// <summary>
        /// Both modes are created up front, so AutoMode and ManualMode are not null unless null is
        /// assigned or copied in.
        /// </summary>
        private PACAutoMode _autoMode = new PACAutoMode();
        private PACManualMode _manualMode = new PACManualMode();


        /// <summary>Gets or sets the state of the PAC deployment mode: Auto.</summary>
        public PACAutoMode AutoMode
        {
            get { return _autoMode; }
            set { SetValue(ref _autoMode, value, "AutoMode"); }
        }

        /// <summary>Gets or sets the state of the PAC deployment mode: Manual.</summary>
        public PACManualMode ManualMode
        {
            get { return _manualMode; }
            set { SetValue(ref _manualMode, value, "ManualMode"); }
        }

        /// <summary>Clone, Clean, and flag as not-dirty all child property objects.</summary>
        /// <remarks>The values may (should) be later overridden by means of other construct/import logic.</remarks>
        public override object Clone()
        {
            var other = new ProvisionModes();
            other.CopyFrom(this);
            return other;
        }

        /// <summary>Copy all values and tracking ("dirty") settings from another ProvisionMode object.</summary>
        /// <remarks>Copies all local member variables by value or by using <see cref="Mark-Clean methods"/>, where appropriate.</remarks>
        /// <param name="other">The object to clone.</param>
        public void CopyFrom(ProvisionModes other)
        {
            // Each mode is cloned separately, keeping the copy independent of the source; null is
            // kept as null.
            _autoMode = (null == other._autoMode) ? null : (PACAutoMode)other._autoMode.Clone();
            _manualMode = (null == other._manualMode) ? null : (PACManualMode)other._manualMode.Clone();

            base.CopyFrom(other);
        }
    }

    /// <summary>
    /// This class encapsulates information corresponding to the campus PAC XML file AutoProvision mode.
    /// </summary>
    public class PACAutoMode : BaseModel
    {
        /// <summary>
        /// The setter keeps the list reference it is given, so changing that list later changes
        /// this instance without a change notification.
        /// </summary>
        private List<string> _types = new List<string>();


        /// <summary>
        /// Gets or sets the List of PAC machine auto provisioning types: EAP-FAST | EAP-TLS
        /// </summary>
        public List<string> Types
        {
            get { return _types; }
            // SetValue sees a change only when the list reference is replaced; adding or removing
            // items raises nothing.
            set { SetValue(ref _types, value, "Types"); }
        }

        /// <summary>Returns the Mode to which the current instance refers - Auto.</summary>
        public override string ToString()
        {
            // The display text is fixed and does not reflect Types.
            return "Auto";
        }

        /// <summary>Clone, Clean, and flag as not-dirty all child property objects.</summary>
        /// <remarks>The values may (should) be later overridden by means of other construct/import logic.</remarks>
        public override object Clone()
        {
            PACAutoMode other = new PACAutoMode();
            other.CopyFrom(this);
            return other;
        }

        /// <summary>Copy all values and tracking ("dirty") settings from another PACAutoMode object.</summary>
        /// <remarks>Copies all local member variables by value or by using <see cref="Mark-Clean methods"/>, where appropriate.</remarks>
        /// <param name="other">The object to clone.</param>
        public void CopyFrom(PACAutoMode other)
        {
            // A shallow copy of the list into a new instance, so later edits to either list do not
            // affect the other.
            _types = (null == other._types) ? null : new List<string>(other._types);

            base.CopyFrom(other);
        }
    }

    /// <summary>
    /// This class encapsulates information corresponding to the campus PAC XML file Manual mode.
    /// </summary>
    public class PACManualMode : BaseModel
    {
        /// <summary>Returns the Mode to which the current instance refers - Manual.</summary>
        public override string ToString()
        {
            return "Manual";
        }

        /// <summary>Clone, Clean, and flag as not-dirty all child property objects.</summary>
        /// <remarks>The values may (should) be later overridden by means of other construct/import logic.</remarks>
        public override object Clone()
        {
            var other = new PACManualMode();
            other.CopyFrom(this);
            return other;
        }

        /// <summary>Copy all values and tracking ("dirty") settings from another PACManualMode object.</summary>
        /// <remarks>Copies all local member variables by value or by using <see cref="Mark-Clean methods"/>, where appropriate.</remarks>
        /// <param name="other">The object to clone.</param>
        public void CopyFrom(PACManualMode other)
        {
            // No fields of its own; only the base state is copied.
            base.CopyFrom(other);
        }
    }
}
