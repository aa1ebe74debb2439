/*
 * Evaluates one formula against received CAN data frames. A frame counts only when both its header
 * and its data match the patterns in the input item; the interpreter then decodes the data into
 * the shared result. Edits to the input item do not swap the comparers or interpreter directly:
 * OnFormulaItemChanged builds new ones and queues them, and CalculateValue drains the queues
 * before comparing, so the swap happens on the thread that evaluates frames. FrameCanData must be
 * set before each CalculateValue call.
 */
using System;
using System.ComponentModel;
using Calmelia.CanSnifferModel;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Calmelia.CanSnifferFormula
{
    public class FormulaReceiveFrameCalculationItem : FormulaCalculationItem
    {
        private IComparer headerComparer;
        private IComparer dataComparer;
        private IInterpreter interpreter;
        private IComparerFactory headerComparerFactory;
        private IComparerFactory dataComparerFactory;
        private IInterpreterFactory interpreterFactory;
        private FrameCanData frameCanData;
        /// <summary>
        /// Replacement header comparers; only the newest one queued is kept when the queue is
        /// drained.
        /// </summary>
        private ConcurrentQueue<IComparer> headerComparers = new ConcurrentQueue<IComparer>();
        /// <summary>
        /// Replacement data comparer and interpreter pairs; a null key means only the interpreter
        /// changes.
        /// </summary>
        private ConcurrentQueue<KeyValuePair<IComparer, IInterpreter>> dataComparersAndInterpreters = new ConcurrentQueue<KeyValuePair<IComparer, IInterpreter>>();

        public FormulaReceiveFrameCalculationItem(IComparerFactory headerComparerFactory, IComparerFactory dataComparerFactory, IInterpreterFactory interpreterFactory, FormulaInputItem formulaInputItem)
        {
            this.formulaInputItem = formulaInputItem;
            this.headerComparerFactory = headerComparerFactory;
            this.dataComparerFactory = dataComparerFactory;
            this.interpreterFactory = interpreterFactory;
            this.dataComparer = this.dataComparerFactory.CreateComparer(this.formulaInputItem.Data, this.formulaInputItem.NumberSystem);
            this.headerComparer = this.headerComparerFactory.CreateComparer(this.formulaInputItem.Header);
            this.interpreter = this.interpreterFactory.Create(this.formulaInputItem.Formula, this.formulaInputItem.Data, this.formulaInputItem.NumberSystem, this.FormulaInputItem.UserVariablesConfig);
            this.formulaInputItem.PropertyChanged += OnFormulaItemChanged;
        }

        public FrameCanData FrameCanData
        {
            set
            {
                frameCanData = value;
            }
        }

        public override bool CalculateValue()
        {
            KeyValuePair<IComparer, IInterpreter> pair;
            IComparer tmpHeaderComparer;
            // Read once into a local, so a frame set by another caller during this call is not
            // mixed with the one being compared.
            FrameCanData tmpFrameCanData = frameCanData;
            // Applies every queued change in order. After the loop the newest interpreter is in
            // use, and the data comparer is the newest non-null one.
            while (dataComparersAndInterpreters.TryDequeue(out pair))
            {
                this.interpreter = pair.Value;
                if (pair.Key != null)
                    this.dataComparer = pair.Key;
            }
            while (headerComparers.TryDequeue(out tmpHeaderComparer))
            {
                headerComparer = tmpHeaderComparer;
            }
            if (this.FormulaInputItem.IsUsed)
            {
                if (headerComparer.Compare(tmpFrameCanData.Header) && dataComparer.Compare(tmpFrameCanData.Data))
                {
                    formulaValueItem.Value = this.interpreter.Calculate(tmpFrameCanData.Data);
                    Object timeObject;
                    // The timestamp comes only from a decorated frame whose extra properties hold
                    // a TimeSpan under key "T"; otherwise Time keeps its previous value.
                    if ((tmpFrameCanData as FrameCanDataDecorator)!= null && (tmpFrameCanData as FrameCanDataDecorator).AdditionalProperties.TryGetValue("T", out timeObject) && timeObject is TimeSpan)
                        formulaValueItem.Time = (TimeSpan)timeObject;
                    // If an edit was queued while this frame was being evaluated, the result came
                    // from the old settings and is cleared at once.
                    if (dataComparersAndInterpreters.Any() || headerComparers.Any())
                        formulaValueItem.Clear();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        //Jeżeli ta metoda uzna że ramka danych pasuje do formuły to obliczy wynik.
        //Jeżeli nie pasuje to zwróci null.

        public object CalculateValueUnconditionally(byte[] data)
        {
            // Applies queued data changes the same way as CalculateValue, but ignores the header
            // comparer and the IsUsed flag.
            KeyValuePair<IComparer, IInterpreter> pair;
            while (dataComparersAndInterpreters.TryDequeue(out pair))
            {
                this.interpreter = pair.Value;
                if (pair.Key != null)
                    this.dataComparer = pair.Key;
            }
            if (dataComparer.Compare(data))
                return interpreter.Calculate(data);
            return null;
        }

        protected override void OnFormulaItemChanged(object sender, PropertyChangedEventArgs e)
        {
            bool dirty = false;
            if (e.PropertyName == "Data" || e.PropertyName == "NumberSystem")
            {
                // Data and NumberSystem affect both matching and decoding, so a new comparer and a
                // new interpreter are built together.
                dataComparersAndInterpreters.Enqueue(new KeyValuePair<IComparer, IInterpreter>(this.dataComparerFactory.CreateComparer(this.formulaInputItem.Data, this.formulaInputItem.NumberSystem),
                                                                                               this.interpreterFactory.Create(this.formulaInputItem.Formula, this.formulaInputItem.Data, this.formulaInputItem.NumberSystem, this.formulaInputItem.UserVariablesConfig)));
                dirty = true;
            }
            if (e.PropertyName == "Header")
            {
                headerComparers.Enqueue(this.headerComparerFactory.CreateComparer(this.formulaInputItem.Header));
                dirty = true;
            }
            if (e.PropertyName == "Formula")
            {
                // A formula edit needs only a new interpreter; the null key tells the drain loops
                // to keep the current data comparer.
                dataComparersAndInterpreters.Enqueue(new KeyValuePair<IComparer, IInterpreter>(null,
                                                                                               this.interpreterFactory.Create(this.formulaInputItem.Formula, this.formulaInputItem.Data, this.formulaInputItem.NumberSystem, this.formulaInputItem.UserVariablesConfig)));
                dirty = true;
            }
            // Clearing at once removes the result computed with the old settings from view.
            if (dirty)
                this.formulaValueItem.Clear();
        }
    }
}
