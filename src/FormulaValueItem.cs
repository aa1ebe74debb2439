/*
 * Holds one formula's latest result for display: its value, the frame time, and whether any value
 * has been computed since the last reset. Each setter raises PropertyChanged with its own property
 * name, and Clear returns all three to their starting state.
 */
using System;
using System.ComponentModel;

namespace Calmelia.CanSnifferFormula
{
    public class FormulaValueItem : INotifyPropertyChanged, OblaLia.CommunicationClassLibrary.IClearable, IDisposable
    {
        private TimeSpan time;
        private bool evaluated;

        public object Value
        {
            get
            {
                return value;
            }

            set
            {
                this.value = value;
                NotifyPropertyChange("Value");
                // Evaluated turns true on the first value after a reset and raises its own
                // notification only then.
                if (!evaluated)
                {
                    this.Evaluated = true;
                }
            }
        }

        public TimeSpan Time
        {
            get
            {
                return time;
            }
            set
            {
                time = value;
                NotifyPropertyChange("Time");
            }
        }

        public bool Evaluated
        {
            get
            {
                return evaluated;
            }
            set
            {
                evaluated = value;
                NotifyPropertyChange("Evaluated");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChange(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Starts as a boxed float NaN, the same marker Clear restores, so a result that was never
        /// computed shows as NaN.
        /// </summary>
        private object value = float.NaN;

        public void Clear()
        {
            // The order matters to listeners: setting Value first makes Evaluated true, and
            // Evaluated is set false last, so it reads false once Clear returns.
            Value = float.NaN;
            Time = new TimeSpan(0);
            Evaluated = false;
        }

        public FormulaValueItem()
        {
        }

        #region Dispose

        bool alreadyDisposed;
        public void Dispose()
        {
            Dispose(true); // true: safe to free managed resources
        }

        protected virtual void Dispose(bool disposing)
        {
            if (alreadyDisposed)
                return;

            if (disposing)
            {
                // Dropping every subscriber means later value changes notify no one; the flag
                // makes repeated calls do nothing.
                PropertyChanged = null;
            }

            alreadyDisposed = true;
        }

        #endregion
    }
}
