/*
 * Base class that raises PropertyChanging and PropertyChanged around field updates for its
 * subclasses. Property setters pass their backing field by reference to SetProperty. When the
 * value differs, SetProperty raises Changing, stores the new value, raises Changed and then runs
 * an optional callback with the old and new values. It returns whether anything changed.
 */
using System;
using System.ComponentModel;

namespace Neurotec.ClusterConfigurator.ComponentModel
{
    public abstract class PropertyNotificationImplementation : INotifyPropertyChanged, INotifyPropertyChanging
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local before the null check means a handler that
            // unsubscribes between the check and the call cannot turn the call into a null
            // invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        protected virtual void OnPropertyChanging(string propertyName)
        {
            PropertyChangingEventHandler handler = PropertyChanging;
            if (handler != null)
            {
                handler(this, new PropertyChangingEventArgs(propertyName));
            }
        }

        #region SetProperty

        protected bool SetProperty<T>(string propertyName, ref T field, T newValue)
        {
            return this.SetProperty(propertyName, ref field, newValue, null);
        }

        protected bool SetProperty<T>(string propertyName, ref T field, T newValue, Action<T, T> onChanged)
        {
            // object.Equals accepts null on either side, so assigning null to a field that is
            // already null raises no events and returns false; value types are compared by value
            // after boxing.
            if (!object.Equals(field, newValue))
            {
                this.OnPropertyChanging(propertyName);
                T oldValue = field;
                field = newValue;
                this.OnPropertyChanged(propertyName);
                // The callback runs after PropertyChanged, so the field already holds newValue
                // when it runs.
                if (onChanged != null)
                {
                    onChanged(oldValue, newValue);
                }
                return true;
            }
            return false;
        }
        #endregion
    }
}
