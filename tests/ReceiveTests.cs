/*
 * Tests of receiving through ReceiveFormulaManager with the library's comparer and
 * interpreter factories: matching, decoding, editing, managing the set and compiling formulas.
 */
using System;
using System.Linq;
using Calmelia.CanSnifferFormula;
using Calmelia.CanSnifferModel;
using OblaLia.CommunicationClassLibrary;
using Xunit;

namespace Calmelia.CanSnifferFormula.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with an empty manager and a
    /// fresh factory.
    /// </summary>
    public class ReceiveTests
    {
        /// <summary>
        /// This factory is kept as a field, unlike the comparer factories, so a test can read the
        /// error of the last formula the manager compiled.
        /// </summary>
        private InterpreterFactory interpreterFactory = new InterpreterFactory();
        private ReceiveFormulaManager manager;

        public ReceiveTests()
        {
            manager = new ReceiveFormulaManager(new ComparerFactory(), new ComparerFactory(), interpreterFactory);
        }

        public static FormulaInputItem CreateReceiveInput(string header, string data, string formula)
        {
            FormulaInputItem input = new FormulaInputItem { Header = header, Data = data, Formula = formula };
            // This is one variable over both data bytes, with default type and byte order. The
            // tests expect it to read data 12 34 as 0x3412, the first byte being the low one.
            input.AddVariable(new UserVariableConfig { StartBit = 0, EndBit = 15 });
            return input;
        }

        private void Feed(params FrameLLC[] frames)
        {
            manager.GetFrames(this, new FrameReceivedEventArgs<FrameLLC>(frames));
        }

        private static FrameCanData Frame(int identifier, params byte[] data)
        {
            // On a little-endian machine BitConverter puts the identifier least significant first,
            // as FrameCanData headers are; 0x11A3 becomes A3 11.
            return new FrameCanData(data, BitConverter.GetBytes((ushort)identifier), false);
        }

        [Fact]
        public void MatchingFramesSetValueAndTime()
        {
            manager.Add(CreateReceiveInput("1A3", "xxxx", "x*0.5"));
            manager.Add(CreateReceiveInput("1A4", "xxxx", "x"));
            FormulaValueItem first = manager.FormulaItems.First().FormulaValueItem;
            FormulaValueItem second = manager.FormulaItems.Last().FormulaValueItem;
            FrameCanDataDecorator decorated = new FrameCanDataDecorator(Frame(0x1A3, 0x12, 0x34));
            decorated.AdditionalProperties["T"] = TimeSpan.FromSeconds(3);

            Feed(decorated);
            // Data 12 34 reads as 0x3412, halved by the first formula. The second formula's header
            // 1A4 doesn't match 0x1A3.
            Assert.Equal(0x3412 * 0.5, first.Value);
            Assert.Equal(TimeSpan.FromSeconds(3), first.Time);
            Assert.True(first.Evaluated);
            Assert.False(second.Evaluated);

            // None of these frames matches, so the first value stays. Three data bytes are six hex
            // digits against xxxx, 0x11A3 has a non-zero digit left of 1A3, and a bare FrameLLC is
            // no CAN data frame.
            Feed(Frame(0x1A3, 0x12, 0x34, 0x56), Frame(0x11A3, 0x00, 0x00), new FrameLLC());
            Assert.Equal(0x3412 * 0.5, first.Value);
            Assert.False(second.Evaluated);
        }

        [Fact]
        public void EditClearsValueAndNextFrameUsesNewSetting()
        {
            FormulaInputItem input = CreateReceiveInput("1A3", "xxxx", "x");
            manager.Add(input);
            FormulaValueItem value = manager.FormulaItems.Single().FormulaValueItem;
            Feed(Frame(0x1A3, 0x01, 0x00));
            Assert.Equal(1.0, value.Value);

            // Setting a property raises PropertyChanged, which clears the value and rebuilds the
            // formula before the next frame.
            input.Formula = "x+10";
            Assert.False(value.Evaluated);
            Feed(Frame(0x1A3, 0x01, 0x00));
            Assert.Equal(11.0, value.Value);

            // Under the three-digit pattern, 0x1A3 reads as 1A3 and fails its first digit 2. 0x2FF
            // gives 2FF and matches; 01 00 is 1, plus 10 makes 11.
            input.Header = "2xx";
            Assert.False(value.Evaluated);
            Feed(Frame(0x1A3, 0x01, 0x00));
            Assert.False(value.Evaluated);
            Feed(Frame(0x2FF, 0x01, 0x00));
            Assert.Equal(11.0, value.Value);

            input.NumberSystem = NumberSystems.Binary;
            // In binary, 01 00 starts 00000001 and fails the pattern's first byte. 02 00 matches
            // and reads 2, giving 12.
            input.Data = "00000010xxxxxxxx";
            Assert.False(value.Evaluated);
            Feed(Frame(0x2FF, 0x01, 0x00));
            Assert.False(value.Evaluated);
            Feed(Frame(0x2FF, 0x02, 0x00));
            Assert.Equal(12.0, value.Value);
        }

        [Fact]
        public void CalculateValueUnconditionallyIgnoresHeader()
        {
            manager.Add(CreateReceiveInput("7FF", "12xx", "x"));
            FormulaReceiveFrameCalculationItem item = manager.FormulaItems.Single();

            // The header 7FF is never checked; only the data pattern decides, and a mismatch gives
            // null.
            Assert.Equal((double)0x3412, item.CalculateValueUnconditionally(new byte[] { 0x12, 0x34 }));
            Assert.Null(item.CalculateValueUnconditionally(new byte[] { 0x13, 0x34 }));
        }

        [Fact]
        public void ClearKeepsFormulasAndDroppedFormulasAreNotFed()
        {
            manager.Add(CreateReceiveInput("1A3", "xxxx", "x"));
            manager.Add(CreateReceiveInput("1A3", "xxxx", "x+1"));
            FormulaReceiveFrameCalculationItem first = manager.FormulaItems.First();
            FormulaReceiveFrameCalculationItem second = manager.FormulaItems.Last();
            Feed(Frame(0x1A3, 0x01, 0x00));

            // Clear resets the values but keeps both formulas.
            manager.Clear();
            Assert.Equal(2, manager.FormulaItems.Count());
            Assert.False(first.FormulaValueItem.Evaluated);

            manager.Remove(first);
            // The removed formula is no longer fed, while the second computes 1+1.
            Feed(Frame(0x1A3, 0x01, 0x00));
            Assert.Single(manager.FormulaItems);
            Assert.False(first.FormulaValueItem.Evaluated);
            Assert.Equal(2.0, second.FormulaValueItem.Value);

            // Clearing first resets the second value, so its staying unevaluated below shows that
            // ClearFormulas cut it off from the feed.
            manager.Clear();
            manager.ClearFormulas();
            Feed(Frame(0x1A3, 0x01, 0x00));
            Assert.Empty(manager.FormulaItems);
            Assert.False(second.FormulaValueItem.Evaluated);
        }

        [Fact]
        public void BadFormulaGivesNaNAndFactoryError()
        {
            // x* doesn't parse, yet an interpreter is still built; its evaluation fails and gives
            // NaN.
            manager.Add(CreateReceiveInput("1A3", "xxxx", "x*"));
            Assert.True(interpreterFactory.LastCreationError);
            Assert.False(string.IsNullOrEmpty(interpreterFactory.LastCreationErrorMessage));
            Feed(Frame(0x1A3, 0x01, 0x00));
            Assert.Equal(double.NaN, manager.FormulaItems.Single().FormulaValueItem.Value);

            // The factory keeps only the outcome of the latest creation, so a good formula resets
            // the error.
            manager.Add(CreateReceiveInput("1A3", "xxxx", "x-1"));
            Assert.False(interpreterFactory.LastCreationError);
        }

        /// <summary>
        /// x matches any digit, and lower-case hex digits count. 110100011b is 0x1A3 in binary,
        /// read from 0000000110100011 with the seven leading zeros allowed. The empty pattern
        /// matches identifier 0 because every digit of 0000 lies left of it and is zero.
        /// </summary>
        [Theory]
        [InlineData("1A3", 0x1A3, true)]
        [InlineData("1x3", 0x1A3, true)]
        [InlineData("1a3", 0x1A3, true)]
        [InlineData("110100011b", 0x1A3, true)]
        [InlineData("1A3", 0x11A3, false)]
        [InlineData("1A3", 0x1A2, false)]
        [InlineData("", 0x000, true)]
        public void HeaderPatternIsReadRightAligned(string pattern, int identifier, bool matches)
        {
            Assert.Equal(matches, new ComparerFactory().CreateComparer(pattern).Compare(BitConverter.GetBytes((ushort)identifier)));
        }

        /// <summary>
        /// Data is compared digit by digit without padding, so a third byte gives six digits
        /// against four. 0x1A is 00011010, and the x takes its 1.
        /// </summary>
        [Theory]
        [InlineData("12xx", NumberSystems.Hexadecimal, new byte[] { 0x12, 0x34 }, true)]
        [InlineData("12xx", NumberSystems.Hexadecimal, new byte[] { 0x13, 0x34 }, false)]
        [InlineData("12xx", NumberSystems.Hexadecimal, new byte[] { 0x12, 0x34, 0x56 }, false)]
        [InlineData("0001x010", NumberSystems.Binary, new byte[] { 0x1A }, true)]
        public void DataPatternMatchesDigitByDigit(string pattern, NumberSystems numberSystem, byte[] data, bool matches)
        {
            Assert.Equal(matches, new ComparerFactory().CreateComparer(pattern, numberSystem).Compare(data));
        }

        /// <summary>
        /// The transmit item builds a frame with header 110100011b, or 0x1A3, from a 40-digit
        /// binary template; ten hex digits cover the same bits. Read little endian, 12 bits give
        /// the first 8 as the low byte and the last 4 as the next, so 2748, 0xABC, is BC then A. As
        /// Int16, -5 is 0xFFB in 12 bits, and its set top bit sign-extends it back to -5.
        /// </summary>
        [Theory]
        [InlineData(EndianEnum.LittleEndian, UserVariableConfig.TypesEnum.UInt16, 0, 15, 4660.0)]
        [InlineData(EndianEnum.LittleEndian, UserVariableConfig.TypesEnum.UInt16, 4, 15, 2748.0)]
        [InlineData(EndianEnum.BigEndian, UserVariableConfig.TypesEnum.UInt16, 5, 15, 1234.0)]
        [InlineData(EndianEnum.LittleEndian, UserVariableConfig.TypesEnum.Int16, 4, 15, -5.0)]
        [InlineData(EndianEnum.BigEndian, UserVariableConfig.TypesEnum.Int32, 0, 31, -70000.0)]
        [InlineData(EndianEnum.LittleEndian, UserVariableConfig.TypesEnum.Float, 8, 39, 1.5)]
        public void TransmittedValueIsDecodedBack(EndianEnum endian, UserVariableConfig.TypesEnum type, int startBit, int endBit, double value)
        {
            FormulaInputItem transmitInput = TransmitTests.CreateTransmitInput("110100011b", "xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx", NumberSystems.Binary, endian, startBit, endBit, "v");
            transmitInput.UserVariablesConfig[1].Type = type;
            transmitInput.UserVariablesConfig[0].Value = value;
            FormulaTransmitFrameCalculationItem transmit = new FormulaTransmitFrameCalculationItem(transmitInput);
            transmit.CalculateValue();
            FormulaInputItem receiveInput = new FormulaInputItem { Header = "1A3", Data = "xxxxxxxxxx", Formula = "y" };
            receiveInput.AddVariable(new UserVariableConfig { Name = "y", Type = type, Endian = endian, StartBit = startBit, EndBit = endBit });
            manager.Add(receiveInput);

            Feed((FrameCanData)transmit.FormulaValueItem.Value);

            Assert.Equal(value, manager.FormulaItems.Single().FormulaValueItem.Value);
        }

        [Fact]
        public void VariableWithoutRangeOrPastDataIsLeftOut()
        {
            FormulaInputItem input = CreateReceiveInput("1A3", "xxxx", "x");
            manager.Add(input);
            FormulaValueItem value = manager.FormulaItems.Single().FormulaValueItem;

            // The interpreter reads the live variable collection on each frame, so this edit
            // counts at once. Bit 16 is past the 16 bits of two data bytes, so x is left out and
            // the formula fails to NaN.
            input.UserVariablesConfig[0].EndBit = 16;
            Feed(Frame(0x1A3, 0x01, 0x00));
            Assert.Equal(double.NaN, value.Value);
            input.UserVariablesConfig[0].StartBit = -1;
            input.UserVariablesConfig[0].EndBit = -1;
            input.UserVariablesConfig.Add(new UserVariableConfig { Name = "y", StartBit = 8, EndBit = 15 });
            // A variable at -1 is left out too, and one that a constant formula doesn't use does
            // no harm, so 7 comes out.
            input.Formula = "7";
            Feed(Frame(0x1A3, 0x01, 0x02));
            Assert.Equal(7.0, value.Value);
        }
    }
}
