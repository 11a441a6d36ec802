using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using BelsaTra.Utils;

namespace ManagedInterfaces
{
    /// <summary>
    /// Base of the view models and list items: raises PropertyChanged on the calling thread.
    /// </summary>
    public abstract class BindableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
            AfterPropertyChanged(propertyName);
        }

        protected void Notify<T>(Expression<Func<T>> property)
        {
            Notify(GetPropertyName(property));
        }

        /// <summary>
        /// Sets the field and notifies, only when the value changed. Returns true when it changed.
        /// </summary>
        protected bool SetAndNotify<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            Notify(propertyName);
            return true;
        }

        protected bool SetAndNotify<T>(ref T field, T value, Expression<Func<T>> property)
        {
            return SetAndNotify(ref field, value, GetPropertyName(property));
        }

        /// <summary>
        /// Notifies later on the UI thread, e.g. from a setter that rejected the new value,
        /// so that the binding reads the kept value back after it has finished updating.
        /// </summary>
        protected void DelayedNotify(string propertyName)
        {
            UIDispatcher.BeginInvoke(() => Notify(propertyName));
        }

        /// <summary>
        /// Called after each notification.
        /// </summary>
        protected virtual void AfterPropertyChanged(string propertyName)
        {
        }

        private static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            Expression body = property.Body;
            if (body is UnaryExpression)
            {
                body = ((UnaryExpression)body).Operand;
            }
            MemberExpression member = body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression must name a property, e.g. () => Name", "property");
            }
            return member.Member.Name;
        }
    }
}
