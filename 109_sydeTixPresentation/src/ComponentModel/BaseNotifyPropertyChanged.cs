using System.Collections.Generic;
using System.ComponentModel;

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
        protected void OnAllPropertiesChanged()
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
    }
}
