/*
 * Evaluates one arithmetic formula over named variables. From a frame's data it first reads each
 * variable of its live collection from bits StartBit to EndBit, bit 0 being the first digit of the
 * data in binary, in the variable's byte order and type: the inverse of how the transmit item
 * writes a value into a binary template. Calculate never throws; it gives NaN where it can't
 * evaluate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmelia.CanSnifferModel;
using NCalc;

namespace Calmelia.CanSnifferFormula
{
    public class FormulaInterpreter : IInterpreter
    {
        private static readonly UserVariableConfig.TypesEnum[] signedTypes = new UserVariableConfig.TypesEnum[] { UserVariableConfig.TypesEnum.SByte, UserVariableConfig.TypesEnum.Int16, UserVariableConfig.TypesEnum.Int32, UserVariableConfig.TypesEnum.Int64 };
        private string formula;
        private IEnumerable<UserVariableConfig> userVariables;

        public FormulaInterpreter(string formula, IEnumerable<UserVariableConfig> userVariables)
        {
            this.formula = formula;
            this.userVariables = userVariables;
        }

        public object Calculate(byte[] data)
        {
            string bits = StringConversion.ByteArrayToString(data, 2);
            List<Variable> variables = new List<Variable>();
            foreach (UserVariableConfig config in userVariables)
            {
                // A variable with no range, or with a range past the data, is left out.
                if (config.StartBit < 0 || config.EndBit < config.StartBit || config.EndBit >= bits.Length)
                    continue;
                variables.Add(new Variable { Name = config.Name, Value = ReadValue(bits.Substring(config.StartBit, config.EndBit - config.StartBit + 1), config) });
            }
            return Calculate(variables);
        }

        public object Calculate(IEnumerable<Variable> variables)
        {
            try
            {
                Expression expression = new Expression(formula);
                foreach (Variable variable in variables)
                    expression.Parameters[variable.Name] = variable.Value;
                return Convert.ToDouble(expression.Evaluate());
            }
            catch (Exception)
            {
                return double.NaN;
            }
        }

        private static double ReadValue(string bits, UserVariableConfig config)
        {
            int wholeBits = 8 * (bits.Length / 8);
            // Little endian: the whole bytes, then the low bits of the next byte. Big endian: the
            // low bits of the first byte, then the whole bytes, so the bits are one number.
            byte[] bytes = config.Endian == EndianEnum.BigEndian
                ? bits.StringToByteArray(2).Reverse().ToArray()
                : bits.Substring(0, wholeBits).StringToByteArray(2).Concat(bits.Substring(wholeBits).StringToByteArray(2)).ToArray();
            Array.Resize(ref bytes, 8);
            ulong raw = BitConverter.ToUInt64(bytes, 0);
            // A signed value narrower than 64 bits takes the sign of its highest bit.
            if (signedTypes.Contains(config.Type) && bits.Length < 64 && (raw >> (bits.Length - 1) & 1) == 1)
                raw |= ulong.MaxValue << bits.Length;
            bytes = BitConverter.GetBytes(raw);
            switch (config.Type)
            {
                case UserVariableConfig.TypesEnum.Byte:
                    return bytes[0];
                case UserVariableConfig.TypesEnum.SByte:
                    return (sbyte)bytes[0];
                case UserVariableConfig.TypesEnum.UInt16:
                    return BitConverter.ToUInt16(bytes, 0);
                case UserVariableConfig.TypesEnum.Int16:
                    return BitConverter.ToInt16(bytes, 0);
                case UserVariableConfig.TypesEnum.UInt32:
                    return BitConverter.ToUInt32(bytes, 0);
                case UserVariableConfig.TypesEnum.Int32:
                    return BitConverter.ToInt32(bytes, 0);
                case UserVariableConfig.TypesEnum.UInt64:
                    return BitConverter.ToUInt64(bytes, 0);
                case UserVariableConfig.TypesEnum.Int64:
                    return BitConverter.ToInt64(bytes, 0);
                case UserVariableConfig.TypesEnum.Float:
                    return BitConverter.ToSingle(bytes, 0);
                default:
                    return BitConverter.ToDouble(bytes, 0);
            }
        }
    }
}
