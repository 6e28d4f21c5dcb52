/*
 * Base for view models that pairs change notification with a dirty flag and per-property
 * validation exposed through IDataErrorInfo. Each value change made through SetValue sets IsDirty,
 * while Error and ValidationMode put the previous flag back after changing, so neither counts as a
 * user edit. Validators are registered per property name, and the indexer runs the one for the
 * requested name according to ValidationMode: always in All, only for names recorded by
 * OnPropertyChanged in PropertyChanged, and never in None. IsValidForm switches the model to All
 * and then runs every registered validator.
 */
using sydeTix.Presentation.ComponentModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace sydeTix.Presentation.ComponentModel
{
    public abstract class BaseModel : BaseNotifyPropertyChanged, ICloneable, IDataErrorInfo
    {
        string _name;
        string _error;
        EnumPropertyValidationMode _validationMode;

        // dictionary of property validation methods, keyed by property name
        readonly Dictionary<string, PropertyValidationHandler> _propertyValidators = new Dictionary<string, PropertyValidationHandler>();

        // dictionary of modified properties, keyed by property name
        readonly Dictionary<string, object> _modifiedProperties = new Dictionary<string, object>();

        /// <summary>克隆实例</summary>
        public abstract object Clone();

        public virtual string Name
        {
            get { return _name; }
            set { SetValue(ref _name, value,"Name"); }
        }

        /// <summary>错误信息</summary>
        [System.Xml.Serialization.XmlIgnore]
        public string Error
        {
            get { return _error; }
            // SetValue ORs the change into IsDirty, so the old flag is saved and restored to keep
            // an error-message update from marking the model as modified.
            protected set { bool wasDirty = IsDirty; SetValue(ref _error, value,"Error"); IsDirty = wasDirty; }
        }

        /// <summary>属性校验模式</summary>
        [System.Xml.Serialization.XmlIgnore]
        public virtual EnumPropertyValidationMode ValidationMode
        {
            get { return _validationMode; }

            set
            {
                // Saved for the same reason as in Error: changing the validation mode is not a
                // data edit and must not set IsDirty.
                bool wasDirty = IsDirty;
                bool changed = SetValue(ref _validationMode, value,"ValidationMode");
                IsDirty = wasDirty;
                if (changed)
                {
                    switch (_validationMode)
                    {
                        case EnumPropertyValidationMode.None:
                            // Switching to None discards every registered validator, so a later
                            // switch back to PropertyChanged or All validates nothing until
                            // validators are registered again.
                            _propertyValidators.Clear();
                            OnAllPropertiesChanged();
                            break;

                        case EnumPropertyValidationMode.All:
                            OnAllPropertiesChanged();
                            break;
                    }
                }
            }
        }

        /// <summary>是否是有效的表单，若否的话，IDataErrorInfo接口将会返回错误信息</summary>
        [System.Xml.Serialization.XmlIgnore]
        public virtual bool IsValidForm
        {
            get
            {
                // The getter has a lasting side effect: the mode stays All afterwards, so every
                // later indexer lookup validates its property whether or not it was edited.
                ValidationMode = EnumPropertyValidationMode.All;
                // Returns false as soon as one validator reports a message; the indexer is what
                // supplies the per-property texts.
                return ValidateProperties();
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public virtual string this[string propertyName]
        {
            get
            {
                bool doValidateProperty = false;
                // Cleared on every lookup, so Error only ever holds the message of the most
                // recently queried property; the setter leaves IsDirty unchanged.
                Error = null;

                switch (ValidationMode)
                {
                    case EnumPropertyValidationMode.PropertyChanged:
                        // Only names recorded by OnPropertyChanged qualify, so fields the user has
                        // not touched show no error in this mode; nothing shown here removes names
                        // from the record.
                        doValidateProperty = _modifiedProperties.ContainsKey(propertyName);
                        break;

                    case EnumPropertyValidationMode.All:
                        doValidateProperty = true;
                        break;

                    case EnumPropertyValidationMode.None:
                        break;
                }

                PropertyValidationHandler validator;
                // A property without a registered validator yields null, which IDataErrorInfo
                // reads as valid.
                if (doValidateProperty && _propertyValidators.TryGetValue(propertyName, out validator))
                {
                    Error = validator(propertyName);
                }

                return Error;
            }
        }

        /// <summary>是否是数据有修改(不会自动还原)</summary>
        public bool IsDirty { get; set; }

        /// <summary>将指定模型的值赋给当前模型</summary>
        /// <param name="other"></param>
        public void CopyFrom(BaseModel other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            else if (other.GetType() != this.GetType())
            {
                throw new ArgumentException(string.Format("parameter type '{0}' does not match '{1}'", other.GetType(), this.GetType()));
            }

            // Assigns the field directly rather than through SetValue, so this copy does not set
            // IsDirty.
            _name = other._name;
            OnAllPropertiesChanged();
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>属性通知</summary>
        /// <param name="propertyName"></param>
        public override void OnPropertyChanged(string propertyName)
        {
            switch (ValidationMode)
            {
                case EnumPropertyValidationMode.PropertyChanged:
                case EnumPropertyValidationMode.All:
                    // The dictionary is used as a set of names; the null value carries no meaning,
                    // and repeated changes just overwrite the same entry.
                    _modifiedProperties[propertyName] = null;
                    break;

                case EnumPropertyValidationMode.None:
                    break;
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>为指定属性赋值</summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="field"></param>
        /// <param name="value"></param>
        /// <param name="propertyNames"></param>
        /// <returns></returns>
        protected override bool SetValue<T>(ref T field, T value, params string[] propertyNames)
        {
            bool retVal = false;

            // With several names in PropertyChanged mode, only the first goes through
            // base.SetValue; the rest are raised through base.OnPropertyChanged, which skips this
            // class's override, so they are never added to _modifiedProperties and the indexer
            // will not validate them in that mode. For example, SetValue(ref f, v, "A", "B")
            // notifies both names but leaves only "A" eligible for validation.
            if (propertyNames.Length > 1 && ValidationMode == EnumPropertyValidationMode.PropertyChanged)
            {
                // Set up validation such that the IDataErrorInfo methods are not
                // automatically called to validate each of these properties
                retVal = base.SetValue<T>(ref field, value, propertyNames[0]);

                if (retVal)
                {
                    for (int i = 1; i < propertyNames.Length; ++i)
                    {
                        base.OnPropertyChanged(propertyNames[i]);
                    }
                }
            }
            else
            {
                retVal = base.SetValue<T>(ref field, value, propertyNames);
            }

            // OR-assignment makes the flag sticky: a later call that changes nothing cannot clear
            // it, and only an explicit IsDirty = false resets it.
            IsDirty |= retVal;
            return retVal;
        }

        /// <summary>添加属性校验器</summary>
        /// <param name="validator"></param>
        /// <param name="propertyNames"></param>
        protected void SetPropertyValidator(PropertyValidationHandler validator, params string[] propertyNames)
        {
            // Registering a second validator for a name replaces the first; one handler may serve
            // several names and receives the name being checked.
            foreach (string name in propertyNames)
                _propertyValidators[name] = validator;
        }

        /// <summary>Adds a property validator for the properties the lambdas name.</summary>
        protected void SetPropertyValidator(PropertyValidationHandler validator, System.Linq.Expressions.Expression<Func<object>> property, params System.Linq.Expressions.Expression<Func<object>>[] moreProperties)
        {
            SetPropertyValidator(validator, GetPropertyNames(property, moreProperties));
        }

        /// <summary>移除属性校验器</summary>
        protected void RemovePropertyValidator(params string[] propertyNames)
        {
            foreach (string name in propertyNames)
                _propertyValidators.Remove(name);
        }

        /// <summary>使用属性校验器校验属性</summary>
        protected bool ValidateProperties()
        {
            bool isValid = true;

            // Runs every validator regardless of ValidationMode or of which properties were
            // edited; with no validators registered the result is true.
            foreach (KeyValuePair<string, PropertyValidationHandler> validator in _propertyValidators)
            {
                string message = validator.Value.Invoke(validator.Key);
                if (message != null)
                {
                    isValid = false;
                    break;
                }
            }

            return isValid;
        }
    }
}
