/*
 * Builds an outgoing CAN data frame from values typed in by the user. The input item's variables
 * are split into user-input and output variables; each output variable carries its own formula,
 * compiled into an interpreter that reads the input values. A CalculationModule holds one compiled
 * set, and a new one is built and queued whenever Data, NumberSystem or Formula changes.
 * CalculateValue takes the newest module, copies the input values in, runs every interpreter, and
 * writes each output value into its bit range of the data template to form the resulting frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Calmelia.CanSnifferModel;
using System.Collections.Concurrent;
using System.ComponentModel;

namespace Calmelia.CanSnifferFormula
{
    public class FormulaTransmitFrameCalculationItem : FormulaCalculationItem
    {
        /// <summary>
        /// Module used by the last CalculateValue call; null until the first call.
        /// </summary>
        private CalculationModule currentModule;
        /// <summary>
        /// Modules built after edits; CalculateValue keeps only the last one queued. The
        /// constructor queues one, so the first call always has a module.
        /// </summary>
        private ConcurrentQueue<CalculationModule> queue = new ConcurrentQueue<CalculationModule>();
        /// <summary>
        /// Blocks a nested rebuild when building a module raises another Data, NumberSystem or
        /// Formula change on the same thread.
        /// </summary>
        private bool recursionLock;

        public FormulaTransmitFrameCalculationItem(FormulaInputItem formulaInputItem)
        {
            this.formulaInputItem = formulaInputItem;
            this.queue.Enqueue(CreateCalculationModule());
            this.formulaInputItem.PropertyChanged += OnFormulaItemChanged;
        }

        public override bool CalculateValue()
        {
            // Drains the queue so that currentModule ends as the newest module; with an empty
            // queue the previous module stays.
            while (queue.Any())
                queue.TryDequeue(out currentModule);
            // Input value i is copied to intermediate variable i, so the intermediate list must
            // follow the order of the input variables. It is empty when there is no output
            // variable, and then nothing is copied. Non-double values are skipped and keep the
            // last copied value.
            for (int i = 0; i < currentModule.IntermediateVariables.Count; i++)
            {
                if (currentModule.InputUserVariables[i].Value is double)
                    currentModule.IntermediateVariables[i].Value = (double)currentModule.InputUserVariables[i].Value;
            }
            // Interpreter i was built from output variable i, so each result lands in the variable
            // that owns its formula.
            for (int i = 0; i < currentModule.Interpreters.Count; i++)
            {
                currentModule.OutputUserVariables[i].Value = currentModule.Interpreters[i].Calculate(currentModule.IntermediateVariables);
            }
            // Header, data template and remote flag are read from the input item on every call;
            // only the variable set comes from the module.
            formulaValueItem.Value = CreateFrame(formulaInputItem.Header, formulaInputItem.Data, formulaInputItem.Remote, currentModule.OutputUserVariables, formulaInputItem.NumberSystem);
            return true;
        }

        public CalculationModule CurrentModule
        {
            get
            {
                return currentModule;
            }
        }

        //Creating payload module
        private byte[] CreateData(string data, IEnumerable<UserVariableConfig> variables, NumberSystems numberSystem)
        {
            // Data is a template string in the chosen number system. Each output variable
            // overwrites the characters from StartBit to EndBit with its encoded value, and the
            // whole string is then parsed into bytes.
            byte[] tmp = null;
            StringBuilder dataStringBuilder = new StringBuilder(data);
            foreach (UserVariableConfig item in variables)
            {
                // Only primitive comparable values are written; any other value leaves the
                // template untouched.
                if ((item.Value.GetType().IsPrimitive && item.Value is IConvertible && item.Value is IComparable))
                {
                    Type boundaryType;
                    // The type map gives a CLR type whose static MinValue and MaxValue fields
                    // define the allowed range.
                    UserVariableConfig.types.TryGetValue(item.Type, out boundaryType);
                    // An out-of-range value is replaced by 0.0 rather than clipped, and the
                    // variable itself keeps that 0.0. Example: for type Byte, 300.0 compares above
                    // 255 converted to double, so 0 is written.
                    if ((item.Value as IComparable).CompareTo(Convert.ChangeType(boundaryType.GetField("MinValue").GetValue(null), item.Value.GetType())) < 0 ||
                        (item.Value as IComparable).CompareTo(Convert.ChangeType(boundaryType.GetField("MaxValue").GetValue(null), item.Value.GetType())) > 0)
                        item.Value = 0.0;
                    // Each case converts the value to the target type and takes its bytes;
                    // BitConverter returns them in the machine's byte order.
                    switch (item.Type)
                    {
                        case UserVariableConfig.TypesEnum.Byte:
                            tmp = new[] { (byte)Convert.ChangeType(item.Value, typeof(byte)) };
                            break;
                        case UserVariableConfig.TypesEnum.SByte:
                            tmp = new[] { (byte)(sbyte)Convert.ChangeType(item.Value, typeof(sbyte)) };
                            break;
                        case UserVariableConfig.TypesEnum.UInt16:
                            tmp = BitConverter.GetBytes((ushort)Convert.ChangeType(item.Value, typeof(ushort)));
                            break;
                        case UserVariableConfig.TypesEnum.Int16:
                            tmp = BitConverter.GetBytes((short)Convert.ChangeType(item.Value, typeof(short)));
                            break;
                        case UserVariableConfig.TypesEnum.UInt32:
                            tmp = BitConverter.GetBytes((uint)Convert.ChangeType(item.Value, typeof(uint)));
                            break;
                        case UserVariableConfig.TypesEnum.Int32:
                            tmp = BitConverter.GetBytes((int)Convert.ChangeType(item.Value, typeof(int)));
                            break;
                        case UserVariableConfig.TypesEnum.UInt64:
                            tmp = BitConverter.GetBytes((ulong)Convert.ChangeType(item.Value, typeof(ulong)));
                            break;
                        case UserVariableConfig.TypesEnum.Int64:
                            tmp = BitConverter.GetBytes((long)Convert.ChangeType(item.Value, typeof(long)));
                            break;
                        case UserVariableConfig.TypesEnum.Float:
                            tmp = BitConverter.GetBytes((float)Convert.ChangeType(item.Value, typeof(float)));
                            break;
                        case UserVariableConfig.TypesEnum.Double:
                        case UserVariableConfig.TypesEnum.None:
                        default:
                            tmp = BitConverter.GetBytes((double)Convert.ChangeType(item.Value, typeof(double)));
                            break;
                    }
                    // Big-endian variables reverse the byte order; on a little-endian machine an
                    // Int16 of 0x0102 becomes bytes 01 02.
                    if (item.Endian == EndianEnum.BigEndian)
                        tmp = tmp.Reverse().ToArray();
                    // The bytes are rendered in base 2 for binary data and base 16 otherwise, to
                    // match the characters of the template.
                    string tmpValueString = StringConversion.ByteArrayToString(tmp, (numberSystem == NumberSystems.Binary) ? 2 : 16);
                    // A negative or reversed range writes nothing for this variable.
                    if (item.StartBit >= 0 && item.EndBit >= 0 && item.StartBit <= item.EndBit)
                    {
                        int lastByteBitLength;
                        // When binary data gets a bit range that is not a whole number of bytes
                        // and is shorter than the value, the encoded string is cut to fit: the
                        // whole bytes plus only the lowest bits of the next byte. Hexadecimal data
                        // is placed by character and never cut.
                        if (numberSystem == NumberSystems.Binary && (lastByteBitLength = (item.EndBit - item.StartBit + 1) % 8) != 0 && tmp.Length > (item.EndBit - item.StartBit + 1) / 8)
                        {
                            // Little-endian keeps the leading whole bytes and appends the low bits
                            // of the byte after them. Example: range 4..15 is 12 bits, and
                            // 12 / 8 = 1, 12 % 8 = 4, so 8 characters are kept plus the last 4
                            // bits of byte 1's 8-bit form, which is "0101" for 0x05.
                            if (item.Endian == EndianEnum.LittleEndian)
                            {
                                string lastByteBinary = Convert.ToString(tmp[(item.EndBit - item.StartBit + 1) / 8], 2).PadLeft(8, '0');
                                tmpValueString = tmpValueString.Substring(0, 8 * ((item.EndBit - item.StartBit + 1) / 8)) + lastByteBinary.Substring(8 - lastByteBitLength, lastByteBitLength);
                            }
                            else
                            {
                                // Big-endian puts the low bits of the byte before the last whole
                                // bytes first, followed by those whole bytes.
                                string firstByteBinary = Convert.ToString(tmp[tmp.Length - 1 - (item.EndBit - item.StartBit + 1) / 8], 2).PadLeft(8, '0');
                                tmpValueString = firstByteBinary.Substring(8 - lastByteBitLength, lastByteBitLength) + tmpValueString.Substring(8 * (tmp.Length - (item.EndBit - item.StartBit + 1) / 8), 8 * ((item.EndBit - item.StartBit + 1) / 8));
                            }
                        }
                        // Characters are copied one by one from StartBit. Positions past the end
                        // of the template or of the encoded string are skipped, so a short value
                        // leaves the rest of the range as it was.
                        for (int j = item.StartBit, i = 0; j <= item.EndBit; j++, i++)
                        {
                            if (j < dataStringBuilder.Length && i < tmpValueString.Length)
                                dataStringBuilder[j] = tmpValueString[i];
                        }
                    }
                }
            }
            if (numberSystem == NumberSystems.Binary)
            {

                // Any character other than 0 or 1 still left in the template is read as 0 before
                // parsing.
                for (int i = 0; i < dataStringBuilder.Length; i++)
                {
                    if (dataStringBuilder[i] != '0' && dataStringBuilder[i] != '1')
                    {
                        dataStringBuilder[i] = '0';
                    }
                }
                return dataStringBuilder.ToString().StringToByteArray(2);
            }
            else
                return dataStringBuilder.ToString().StringToByteArray();
        }

        private FrameCanData CreateFrame(string header, string data, bool remote, IEnumerable<UserVariableConfig> variables, NumberSystems numberSystem)
        {
            // The payload is built from the template and the output values; the header is parsed
            // separately by its own rules.
            byte[] payload = CreateData(data, variables, numberSystem);
            byte[] headerField;
            if (numberSystem == NumberSystems.Binary)
            {
                StringBuilder headerStringBuilder = new StringBuilder(header);
                // A trailing 'b' is dropped, then every other non-binary character becomes 0.
                // Example: "1x1b" becomes "101".
                if (headerStringBuilder.Length > 0 && headerStringBuilder[headerStringBuilder.Length - 1] == 'b')
                    headerStringBuilder.Remove(headerStringBuilder.Length - 1, 1);
                for (int i = 0; i < headerStringBuilder.Length; i++)
                {
                    if (headerStringBuilder[i] != '0' && headerStringBuilder[i] != '1')
                    {
                        headerStringBuilder[i] = '0';
                    }
                }
                // The parsed header bytes are reversed before going into the frame.
                headerField = headerStringBuilder.ToString().StringToByteArray(2).Reverse().ToArray();
            }
            else
                headerField = header.StringToByteArrayHeader();
            return new FrameCanData(payload, headerField, remote);
        }

        private CalculationModule CreateCalculationModule()
        {
            bool error;
            string errorMessage;
            bool erroneousFormulaes = false;
            StringBuilder allErrorMessage = new StringBuilder();
            IEnumerable<Variable> intermediateVariables = null;
            // Only UserInput variables feed the formulas and only Output variables receive
            // results; variables in other modes are left out of the module.
            List<UserVariableConfig> inputUserVariables = formulaInputItem.UserVariablesConfig.Where(y => y.Mode == UserVariableConfig.VariableModes.UserInput).ToList();
            List<UserVariableConfig> outputUserVariables = formulaInputItem.UserVariablesConfig.Where(y => y.Mode == UserVariableConfig.VariableModes.Output).ToList();
            List<IInterpreter> interpreters = new List<IInterpreter>();
            // Input variables always end up typed Double. This changes the config objects held by
            // the input item itself, not copies.
            foreach (UserVariableConfig item in inputUserVariables)
                if (item.Type != UserVariableConfig.TypesEnum.Double)
                    item.Type = UserVariableConfig.TypesEnum.Double;
            foreach (UserVariableConfig item in outputUserVariables)
            {
                // Each output variable's AdditionalInfo holds its formula, compiled against the
                // input variables. intermediateVariables keeps only the value from the last call,
                // so with no output variables it stays null and the module falls back to an empty
                // list.
                interpreters.Add(InterpreterCreator.CreateInterpreterFromUserVariables(item.AdditionalInfo,
                                                                                       inputUserVariables,
                                                                                       out error,
                                                                                       out errorMessage,
                                                                                       out intermediateVariables));
                // One bad formula marks the whole module as erroneous. Messages are joined with a
                // line break after each one, even an empty one.
                erroneousFormulaes |= error;
                allErrorMessage.Append(errorMessage);
                allErrorMessage.Append("\r\n");
            }
            return new CalculationModule(interpreters, inputUserVariables, outputUserVariables, intermediateVariables, erroneousFormulaes, allErrorMessage.ToString());
        }

        protected override void OnFormulaItemChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other properties, such as Header, need no rebuild because CalculateValue reads them
            // from the input item each time.
            if (e.PropertyName == "Data" || e.PropertyName == "NumberSystem" || e.PropertyName == "Formula")
            {
                if (!recursionLock)
                {
                    recursionLock = true;
                    this.queue.Enqueue(CreateCalculationModule());
                    recursionLock = false;
                }
            }
        }

        /// <summary>
        /// Snapshot of one compiled variable set. The constructor copies each collection into a new
        /// list, so later changes to the passed collections do not reach it. Null interpreters or
        /// intermediate variables become empty lists, while null input or output variables leave
        /// those lists null.
        /// </summary>
        public class CalculationModule
        {
            private List<IInterpreter> interpreters = new List<IInterpreter>();

            public CalculationModule(IEnumerable<IInterpreter> interpreters, IEnumerable<UserVariableConfig> inputUserVariables, IEnumerable<UserVariableConfig> outputUserVariables, IEnumerable<Variable> intermediateVariables, bool error, string errorMessage)
            {
                if (interpreters != null)
                    this.interpreters = interpreters.ToList();
                if (inputUserVariables != null)
                    this.inputUserVariables = inputUserVariables.ToList();
                if (outputUserVariables != null)
                    this.outputUserVariables = outputUserVariables.ToList();
                if (intermediateVariables != null)
                    this.intermediateVariables = intermediateVariables.ToList();
                else
                    this.intermediateVariables = new List<Variable>();
                this.error = error;
                this.errorMessage = errorMessage;
            }
            private List<UserVariableConfig> inputUserVariables;
            private List<UserVariableConfig> outputUserVariables;
            private List<Variable> intermediateVariables;
            private bool error;
            private string errorMessage;

            public List<IInterpreter> Interpreters
            {
                get
                {
                    return interpreters;
                }
            }

            public List<UserVariableConfig> InputUserVariables
            {
                get
                {
                    return inputUserVariables;
                }
            }

            public List<UserVariableConfig> OutputUserVariables
            {
                get
                {
                    return outputUserVariables;
                }
            }

            public List<Variable> IntermediateVariables
            {
                get
                {
                    return intermediateVariables;
                }
            }

            public bool Error
            {
                get
                {
                    return error;
                }
            }

            public string ErrorMessage
            {
                get
                {
                    return errorMessage;
                }
            }
        }
    }
}
