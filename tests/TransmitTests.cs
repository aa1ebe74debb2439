/*
 * Tests of transmitting: frames built by FormulaTransmitFrameCalculationItem from typed values.
 */
using Calmelia.CanSnifferFormula;
using Calmelia.CanSnifferModel;
using Xunit;

namespace Calmelia.CanSnifferFormula.Tests
{
    /// <summary>
    /// Builds transmit inputs with a user-input variable "v" and an output variable "out" whose
    /// formula, held in AdditionalInfo, maps v to the value written into the data template.
    /// FormulaTransmitFrameCalculationItem then turns each input into a FrameCanData read from
    /// FormulaValueItem.Value. The tests check data bytes under both endians and several bit
    /// ranges, the header bytes and Remote flag, error reporting for a formula that does not
    /// evaluate, and that edits to the input after construction take effect on the next
    /// CalculateValue.
    /// </summary>
    public class TransmitTests
    {
        /// <summary>
        /// Variables keep the order they are added in, so callers reach "v" at
        /// UserVariablesConfig[0] and "out" at [1]. Remote is set true, which the theory asserts is
        /// carried into the frame.
        /// </summary>
        public static FormulaInputItem CreateTransmitInput(string header, string data, NumberSystems numberSystem, EndianEnum endian, int startBit, int endBit, string formula)
        {
            FormulaInputItem input = new FormulaInputItem { Header = header, Data = data, NumberSystem = numberSystem, Remote = true };
            input.AddVariable(new UserVariableConfig { Name = "v", Mode = UserVariableConfig.VariableModes.UserInput, Value = 0.0 });
            input.AddVariable(new UserVariableConfig { Name = "out", Mode = UserVariableConfig.VariableModes.Output, Type = UserVariableConfig.TypesEnum.UInt16, Endian = endian, StartBit = startBit, EndBit = endBit, AdditionalInfo = formula });
            return input;
        }

        /// <summary>
        /// Each row's header, "1A3" in hex or "110100011b" in binary, is the same 0x1A3, hence the
        /// shared header assertion of {0xA3, 0x01}, low byte first. Each character of Data is one
        /// digit of the number system, so eight hex x's give four bytes and sixteen binary ones
        /// give two. Fixed digits stay in the frame: the leading 1111 turns the first byte from
        /// 0x0B into 0xFB.
        /// </summary>
        [Theory]
        [InlineData("1A3", "xxxxxxxx", NumberSystems.Hexadecimal, EndianEnum.LittleEndian, UserVariableConfig.TypesEnum.UInt16, 0, 15, 0x1234, new byte[] { 0x34, 0x12, 0x00, 0x00 })]
        [InlineData("1A3", "xxxxxxxx", NumberSystems.Hexadecimal, EndianEnum.BigEndian, UserVariableConfig.TypesEnum.UInt16, 0, 15, 0x1234, new byte[] { 0x12, 0x34, 0x00, 0x00 })]
        [InlineData("1A3", "xxxxxxxx", NumberSystems.Hexadecimal, EndianEnum.LittleEndian, UserVariableConfig.TypesEnum.UInt16, 0, 3, 0x1234, new byte[] { 0x34, 0x12, 0x00, 0x00 })]
        [InlineData("110100011b", "xxxxxxxxxxxxxxxx", NumberSystems.Binary, EndianEnum.LittleEndian, UserVariableConfig.TypesEnum.UInt16, 4, 15, 0xABC, new byte[] { 0x0B, 0xCA })]
        [InlineData("110100011b", "1111xxxxxxxxxxxx", NumberSystems.Binary, EndianEnum.LittleEndian, UserVariableConfig.TypesEnum.UInt32, 4, 15, 0xABC, new byte[] { 0xFB, 0xCA })]
        [InlineData("110100011b", "1111xxxxxxxxxxxx", NumberSystems.Binary, EndianEnum.BigEndian, UserVariableConfig.TypesEnum.UInt32, 4, 15, 0xABC, new byte[] { 0xFA, 0xBC })]
        [InlineData("110100011b", "1111xxxxxxxxxxxx", NumberSystems.Binary, EndianEnum.LittleEndian, UserVariableConfig.TypesEnum.Byte, 4, 7, 5, new byte[] { 0xF5, 0x00 })]
        public void BuildsFrameFromTypedValueThroughOutputFormula(string header, string data, NumberSystems numberSystem, EndianEnum endian, UserVariableConfig.TypesEnum type, int startBit, int endBit, int value, byte[] expected)
        {
            // The formula v*2+1 undoes the assignment of v below: for 0x1234 = 4660, v = 4659 /
            // 2.0 = 2329.5 and 2329.5 * 2 + 1 = 4660, so the output equals the row's value
            // exactly.
            FormulaInputItem input = CreateTransmitInput(header, data, numberSystem, endian, startBit, endBit, "v*2+1");
            // The type is overridden per row after CreateTransmitInput set UInt16 and before the
            // item is constructed.
            input.UserVariablesConfig[1].Type = type;
            FormulaTransmitFrameCalculationItem item = new FormulaTransmitFrameCalculationItem(input);
            // v is set after construction, and the result shows the item reads variable values
            // when CalculateValue runs.
            input.UserVariablesConfig[0].Value = (value - 1) / 2.0;

            Assert.True(item.CalculateValue());

            FrameCanData frame = (FrameCanData)item.FormulaValueItem.Value;
            Assert.Equal(expected, frame.Data);
            Assert.Equal(new byte[] { 0xA3, 0x01 }, frame.Header);
            Assert.True(frame.Remote);
            Assert.False(item.CurrentModule.Error);
        }

        [Fact]
        public void BadFormulaShowsErrorAndDataEditIsUsedNext()
        {
            // The formula "v*" has no right operand, so evaluating it fails.
            FormulaInputItem input = CreateTransmitInput("7FF", "xxxx", NumberSystems.Hexadecimal, EndianEnum.LittleEndian, 0, 15, "v*");
            FormulaTransmitFrameCalculationItem item = new FormulaTransmitFrameCalculationItem(input);

            item.CalculateValue();
            Assert.True(item.CurrentModule.Error);
            Assert.False(string.IsNullOrWhiteSpace(item.CurrentModule.ErrorMessage));
            // Even on failure a frame is built from the template: "xxxx" gives two zero bytes and
            // header 7FF gives {0xFF, 0x07}.
            Assert.Equal(new byte[] { 0x00, 0x00 }, ((FrameCanData)item.FormulaValueItem.Value).Data);
            Assert.Equal(new byte[] { 0xFF, 0x07 }, ((FrameCanData)item.FormulaValueItem.Value).Header);

            // The same item is reused: the new formula, v = 4 and a longer template are all picked
            // up, giving 4 + 1 = 5 in the low byte, 0x00 above it and the fixed AB as the third
            // byte.
            input.UserVariablesConfig[1].AdditionalInfo = "v+1";
            input.UserVariablesConfig[0].Value = 4.0;
            input.Data = "xxxxAB";
            item.CalculateValue();
            Assert.False(item.CurrentModule.Error);
            Assert.Equal(new byte[] { 0x05, 0x00, 0xAB }, ((FrameCanData)item.FormulaValueItem.Value).Data);
        }

        [Fact]
        public void InputsWithoutOutputVariableKeepTheTemplate()
        {
            FormulaInputItem input = new FormulaInputItem { Header = "7FF", Data = "AB" };
            input.AddVariable(new UserVariableConfig { Name = "v", Mode = UserVariableConfig.VariableModes.UserInput, Value = 1.0 });
            FormulaTransmitFrameCalculationItem item = new FormulaTransmitFrameCalculationItem(input);

            // With no output variable nothing is written, so the data is the template "AB" as a
            // single byte and the calculation still reports success.
            Assert.True(item.CalculateValue());
            Assert.Equal(new byte[] { 0xAB }, ((FrameCanData)item.FormulaValueItem.Value).Data);
        }
    }
}
