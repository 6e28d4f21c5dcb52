using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace sydeTix.Presentation.ComponentModel
{
    /// <summary>
    /// Base of the models and view models: raises PropertyChanged for the names a setter gives.
    /// </summary>
    public abstract class BaseNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// An empty property name tells the bindings that every property changed.
        /// </summary>
        protected internal void OnAllPropertiesChanged()
        {
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Stores value and raises PropertyChanged for each name; false, and nothing raised, when
        /// the field already held an equal value.
        /// </summary>
        protected virtual bool SetValue<T>(ref T field, T value, params string[] propertyNames)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            foreach (string name in propertyNames)
            {
                OnPropertyChanged(name);
            }
            return true;
        }

        /// <summary>
        /// SetValue for the property whose setter calls it, e.g. SetValue(ref _name, value) in Name.
        /// </summary>
        protected bool SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            return SetValue(ref field, value, new[] { propertyName });
        }

        /// <summary>
        /// SetValue with the properties named by lambdas, e.g. () => Name.
        /// </summary>
        protected bool SetValue<T>(ref T field, T value, Expression<Func<object>> property, params Expression<Func<object>>[] moreProperties)
        {
            return SetValue(ref field, value, GetPropertyNames(property, moreProperties));
        }

        /// <summary>
        /// The names of the members the lambdas read, e.g. "Name" for () => Name.
        /// </summary>
        protected static string[] GetPropertyNames(Expression<Func<object>> property, Expression<Func<object>>[] moreProperties)
        {
            var names = new string[moreProperties.Length + 1];
            for (int i = 0; i < names.Length; i++)
            {
                Expression body = (i == 0 ? property : moreProperties[i - 1]).Body;
                var unary = body as UnaryExpression;
                var member = (unary != null ? unary.Operand : body) as MemberExpression;
                if (member == null)
                {
                    throw new ArgumentException("Expression is not a member access", "property");
                }
                names[i] = member.Member.Name;
            }
            return names;
        }
    }
}
