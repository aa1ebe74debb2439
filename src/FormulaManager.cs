/*
 * Feeds every captured data frame to each active receive formula, and keeps its own list snapshot
 * of the formulas for that loop. GetFrames is the frame-received handler. Add, Remove and
 * ClearFormulas refresh the snapshot from formulaItems after the formula set changes, so they must
 * run after formulaItems itself has been updated. Clear only resets the shown results and leaves
 * the formulas in place.
 */
using System.Collections.Generic;
using System.Linq;
using OblaLia.CommunicationClassLibrary;
using Calmelia.CanSnifferModel;

namespace Calmelia.CanSnifferFormula
{
    public class FormulaManager : IFrameGetable<FrameLLC>, IClearable
    {
        public IEnumerable<FormulaReceiveFrameCalculationItem> FormulaItems
        {
            get
            {
                return formulaItems;
            }
        }

        protected IEnumerable<FormulaReceiveFrameCalculationItem> formulaItems;
        protected IComparerFactory headerComparerFactory;
        protected IComparerFactory dataComparerFactory;
        protected IInterpreterFactory interpreterFactory;
        /// <summary>
        /// Copy of formulaItems made with ToList, so GetFrames walks a fixed list even if
        /// formulaItems is replaced. It starts empty, so no formula is evaluated before the first
        /// refresh.
        /// </summary>
        private List<FormulaReceiveFrameCalculationItem> usableFormulaItems = new List<FormulaReceiveFrameCalculationItem>();

        public FormulaManager(IComparerFactory headerComparerFactory, IComparerFactory dataComparerFactory, IInterpreterFactory interpreterFactory)
        {
            this.headerComparerFactory = headerComparerFactory;
            this.dataComparerFactory = dataComparerFactory;
            this.interpreterFactory = interpreterFactory;
        }

        public void GetFrames(object sender, FrameReceivedEventArgs<FrameLLC> e)
        {
            foreach (FrameLLC frame in e.Frames)
            {
                // Only data frames are evaluated; any other FrameLLC kind passes without touching
                // the formulas.
                if (frame is FrameCanData)
                {
                    foreach (FormulaReceiveFrameCalculationItem formulaItem in usableFormulaItems)
                    {
                        // Each item reads the frame from this property during CalculateValue, so
                        // it must be set just before the call. Every formula sees the same frame,
                        // and a formula whose header or data pattern does not match returns false.
                        formulaItem.FrameCanData = frame as FrameCanData;
                        formulaItem.CalculateValue();
                    }
                }
            }
        }

        public virtual void Add(FormulaInputItem formulaInputItem)
        {
            // In this class Add only refreshes the snapshot; the new item must already be in
            // formulaItems.
            usableFormulaItems = formulaItems.ToList();
        }

        public virtual void Remove(FormulaReceiveFrameCalculationItem formulaItem)
        {
            // Disposing unhooks the item from its input item's change events and drops the
            // listeners of its result before the snapshot is refreshed.
            formulaItem.Dispose();
            usableFormulaItems = formulaItems.ToList();
        }

        public void Clear()
        {
            foreach (FormulaReceiveFrameCalculationItem item in usableFormulaItems)
            {
                // Resets only the displayed result of each formula; the formulas and their
                // settings stay.
                item.FormulaValueItem.Clear();
            }
        }

        public virtual void ClearFormulas()
        {
            foreach (FormulaReceiveFrameCalculationItem item in formulaItems)
            {
                item.Dispose();
            }

            usableFormulaItems = formulaItems.ToList();
        }
    }
}
