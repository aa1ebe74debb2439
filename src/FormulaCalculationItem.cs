/*
 * Common base for a formula that turns an input definition into a result. Subclasses set
 * formulaInputItem, subscribe OnFormulaItemChanged to its PropertyChanged event, and write results
 * into formulaValueItem from CalculateValue. Dispose undoes that subscription and disposes the
 * value item, doing its work at most once.
 */
using System;
using System.ComponentModel;

namespace Calmelia.CanSnifferFormula
{
    public abstract class FormulaCalculationItem : INotifyPropertyChanged, IDisposable
    {
        protected FormulaInputItem formulaInputItem;
        /// <summary>
        /// Created together with the item, so FormulaValueItem is never null, even before a first
        /// result.
        /// </summary>
        protected FormulaValueItem formulaValueItem = new FormulaValueItem();
        private bool disposed = false;

        public abstract bool CalculateValue();
        protected abstract void OnFormulaItemChanged(object sender, PropertyChangedEventArgs e);

        public FormulaInputItem FormulaInputItem
        {
            get
            {
                return formulaInputItem;
            }
        }

        public FormulaValueItem FormulaValueItem
        {
            get
            {
                return formulaValueItem;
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

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;
            if (disposing)
            {
                formulaValueItem.Dispose();
                // Relies on the subclass having subscribed this handler in its constructor;
                // removing it stops later edits from rebuilding the calculation.
                formulaInputItem.PropertyChanged -= OnFormulaItemChanged;
            }
            disposed = true;
        }
    }
}
