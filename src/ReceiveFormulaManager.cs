/*
 * The FormulaManager that owns its formulas: Add builds a receive formula from the manager's
 * factories and puts it into formulaItems before the snapshot is refreshed, Remove takes it out
 * first, and ClearFormulas removes every formula.
 */
using System.Collections.Generic;
using System.Linq;

namespace Calmelia.CanSnifferFormula
{
    public class ReceiveFormulaManager : FormulaManager
    {
        private List<FormulaReceiveFrameCalculationItem> items = new List<FormulaReceiveFrameCalculationItem>();

        public ReceiveFormulaManager(IComparerFactory headerComparerFactory, IComparerFactory dataComparerFactory, IInterpreterFactory interpreterFactory)
            : base(headerComparerFactory, dataComparerFactory, interpreterFactory)
        {
            formulaItems = items;
        }

        public override void Add(FormulaInputItem formulaInputItem)
        {
            items.Add(new FormulaReceiveFrameCalculationItem(headerComparerFactory, dataComparerFactory, interpreterFactory, formulaInputItem));
            base.Add(formulaInputItem);
        }

        public override void Remove(FormulaReceiveFrameCalculationItem formulaItem)
        {
            items.Remove(formulaItem);
            base.Remove(formulaItem);
        }

        /// <summary>
        /// Removes the formulas one by one, so each is disposed and none is left in the snapshot
        /// that GetFrames feeds.
        /// </summary>
        public override void ClearFormulas()
        {
            foreach (FormulaReceiveFrameCalculationItem item in items.ToList())
                Remove(item);
        }
    }
}
