/*
 * The library's one short example: plays the sniffer's part. It feeds captured frames to a receive
 * formula, builds a frame to send, and saves and restores the formula set.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using Calmelia.CanSnifferFormula;
using Calmelia.CanSnifferModel;
using OblaLia.CommunicationClassLibrary;

namespace Calmelia.CanSnifferFormula.Example
{
    public static class Program
    {
        public static void Main()
        {
            // A receive formula: frames with identifier 0x1A3 and two data bytes; the temperature is
            // the first byte, x*0.5-40.
            ReceiveFormulaManager manager = new ReceiveFormulaManager(new ComparerFactory(), new ComparerFactory(), new InterpreterFactory());
            FormulaInputItem temperature = new FormulaInputItem { Header = "1A3", Data = "xxxx", Formula = "x*0.5-40" };
            // Bits 0 to 7 are the first byte of the data. For the captured 82 00 they read 130,
            // and 130*0.5-40 gives 25.
            temperature.AddVariable(new UserVariableConfig { StartBit = 0, EndBit = 7, Type = UserVariableConfig.TypesEnum.Byte });
            manager.Add(temperature);

            // Header bytes go least significant first, so A3 01 is identifier 0x1A3, which the
            // pattern 1A3 matches. The data 82 00 is four hex digits, as long as xxxx.
            FrameCanDataDecorator captured = new FrameCanDataDecorator(new FrameCanData(new byte[] { 0x82, 0x00 }, new byte[] { 0xA3, 0x01 }, false));
            // The value's time is taken from this T entry, here one and a half seconds.
            captured.AdditionalProperties["T"] = TimeSpan.FromMilliseconds(1500);
            // The second frame, identifier 0x1A4, fails the header pattern and leaves the value
            // alone.
            FrameLLC[] frames = { captured, new FrameCanData(new byte[] { 0x10, 0x00 }, new byte[] { 0xA4, 0x01 }, false) };
            manager.GetFrames(null, new FrameReceivedEventArgs<FrameLLC>(frames));
            FormulaValueItem result = manager.FormulaItems.Single().FormulaValueItem;
            Console.WriteLine("Received: " + result.Value + " at " + result.Time);

            // A transmit formula: the typed value t goes out as the first byte, (t+40)*2.
            FormulaInputItem setPoint = new FormulaInputItem { Header = "2B0", Data = "xx00" };
            setPoint.AddVariable(new UserVariableConfig { Name = "t", Mode = UserVariableConfig.VariableModes.UserInput, Value = 25.0 });
            // With t at 25 the output is (25+40)*2 = 130, or 0x82, the same byte the receive
            // formula above decodes back to 25.
            setPoint.AddVariable(new UserVariableConfig { Name = "out", Mode = UserVariableConfig.VariableModes.Output, StartBit = 0, EndBit = 1, Type = UserVariableConfig.TypesEnum.Byte, AdditionalInfo = "(t+40)*2" });
            FormulaTransmitFrameCalculationItem transmit = new FormulaTransmitFrameCalculationItem(setPoint);
            transmit.CalculateValue();
            FrameCanData built = (FrameCanData)transmit.FormulaValueItem.Value;
            // The header is reversed so that the identifier prints most significant digit first.
            Console.WriteLine("Built: header " + StringConversion.ByteArrayToString(built.Header.Reverse().ToArray(), 16) + ", data " + StringConversion.ByteArrayToString(built.Data, 16));

            StringBuilder text = new StringBuilder();
            // Disposing the writer at the end of the block flushes it into text, which has to
            // happen before the text is loaded below.
            using (XmlWriter writer = XmlWriter.Create(text))
            {
                // The Settings root makes the output one well-formed document, and it is the node
                // ReadXml is handed, holding the Formulas element.
                writer.WriteStartElement("Settings");
                new FormulaManagerXmlSaver(manager, "Formulas").WriteXml(writer);
                writer.WriteEndElement();
            }
            XmlDocument document = new XmlDocument();
            document.LoadXml(text.ToString());
            // This is a fresh manager with its own factories, so nothing carries over but what the
            // XML holds.
            ReceiveFormulaManager restored = new ReceiveFormulaManager(new ComparerFactory(), new ComparerFactory(), new InterpreterFactory());
            new FormulaManagerXmlSaver(restored, "Formulas").ReadXml(document.DocumentElement);
            // Variables are left out of FormulaInputItem's XML serialization and are written by
            // the saver itself. The printed names and the decoded 82 00 therefore show whether
            // they came back.
            foreach (FormulaReceiveFrameCalculationItem item in restored.FormulaItems)
                Console.WriteLine("Restored: header " + item.FormulaInputItem.Header + ", formula " + item.FormulaInputItem.Formula + ", variables " + string.Join(" ", item.FormulaInputItem.UserVariablesConfig.Select(config => config.Name)) + ", decodes 82 00 as " + item.CalculateValueUnconditionally(new byte[] { 0x82, 0x00 }));
        }
    }
}
