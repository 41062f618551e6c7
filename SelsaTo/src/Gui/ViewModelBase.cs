/*
 * Supplies common view-model plumbing: property-change notification for bindings, and a Closing
 * event that Close raises for whatever hosts the view model. Dispose forwards to the overridable
 * OnDispose hook.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace SelsaTo.Gui
{
    public abstract class ViewModelBase : IDisposable, INotifyPropertyChanged
    {
        protected ViewModelBase()
        {
            ThrowOnInvalidPropertyName = true;
        }

        public event EventHandler Closing;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local stops a handler removed between the null check and
            // the call from causing a null reference.
            var handler = PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are compiled away outside
        /// DEBUG builds.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // TypeDescriptor lists the instance's properties, so a misspelt name returns null
            // here.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;

                if (ThrowOnInvalidPropertyName)
                    throw new Exception(msg);
            }
        }

        // Returns whether an exception is thrown when an invalid property name
        // is passed to the VerifyPropertyName method.
        public bool ThrowOnInvalidPropertyName { get; protected set; }

        #region IDisposable Members

        public void Dispose()
        {
            OnDispose();
        }
        #endregion // IDisposable Members

        #region Public / virtual

        public virtual void OnDispose()
        {

        }

        public virtual void Close()
        {
            // Close does nothing beyond raising Closing, so with no subscriber it has no effect.
            if (Closing != null)
            {
                Closing(this, new EventArgs());
            }
        }
        public virtual double Opacity
        {
            get { return m_opacity; }
            set
            {
                m_opacity = value; OnPropertyChanged("Opacity");
            }
        }

        #endregion // Public / virtual

        #region Public Properties

        public string DisplayName { get; protected set; }

        #endregion // Properties
        /// <summary>
        /// Opacity starts fully opaque.
        /// </summary>
        double m_opacity = 1;

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion // INotifyPropertyChanged Members
    }
}
