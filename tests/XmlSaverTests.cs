/*
 * Tests of saving the formula set to XML with FormulaManagerXmlSaver and restoring it.
 */
using System.Linq;
using System.Text;
using System.Xml;
using Calmelia.CanSnifferFormula;
using Calmelia.CanSnifferModel;
using OblaLia.CommunicationClassLibrary;
using Xunit;

namespace Calmelia.CanSnifferFormula.Tests
{
    /// <summary>
    /// Round-trips a ReceiveFormulaManager through FormulaManagerXmlSaver: WriteXml writes the
    /// formula set inside a Settings wrapper element, and ReadXml on a second manager restores it
    /// from that element. The test checks item fields, variable settings and order, that a
    /// malformed item entry and the second manager's earlier contents are absent afterwards, and
    /// that the restored manager still evaluates a received frame.
    /// </summary>
    public class XmlSaverTests
    {
        /// <summary>
        /// Each call gives a fresh manager, so the saving and restoring sides share no state.
        /// </summary>
        private static ReceiveFormulaManager CreateManager()
        {
            return new ReceiveFormulaManager(new ComparerFactory(), new ComparerFactory(), new InterpreterFactory());
        }

        [Fact]
        public void SavedFormulaSetIsRestored()
        {
            ReceiveFormulaManager manager = CreateManager();
            FormulaInputItem first = ReceiveTests.CreateReceiveInput("1A3", "xxxx", "x*0.5+y");
            first.UserVariablesConfig[0].Endian = EndianEnum.BigEndian;
            // y reads bits 16 to 23 as a signed byte; the next line widens the template to three
            // bytes so those bits exist.
            first.AddVariable(new UserVariableConfig { Name = "y", StartBit = 16, EndBit = 23, Type = UserVariableConfig.TypesEnum.SByte, Mode = UserVariableConfig.VariableModes.Output, AdditionalInfo = "x+1", DefaultValue = 2.5 });
            first.Data = "xxxxxx";
            manager.Add(first);
            // A second item with a binary header, no AddVariable call and the flags Remote = true,
            // IsUsed = false checks that these non-default values survive the round trip.
            manager.Add(new FormulaInputItem { Header = "111b", Data = "00000001", NumberSystem = NumberSystems.Binary, Formula = "3", Remote = true, IsUsed = false });
            StringBuilder text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text))
            {
                writer.WriteStartElement("Settings");
                new FormulaManagerXmlSaver(manager, "Formulas").WriteXml(writer);
                writer.WriteEndElement();
            }
            XmlDocument document = new XmlDocument();
            document.LoadXml(text.ToString());
            XmlNode formulas = document.DocumentElement["Formulas"];
            // An extra FormulaInputItem element holding only IsUsed "maybe" is inserted before the
            // last saved item; the count of 2 afterwards shows ReadXml does not add it.
            formulas.InsertBefore(document.CreateElement("FormulaInputItem"), formulas.LastChild).InnerXml = "<IsUsed>maybe</IsUsed>";
            ReceiveFormulaManager restored = CreateManager();
            // This item exists before ReadXml and is not among the two items afterwards, so
            // reading replaces the manager's contents.
            restored.Add(ReceiveTests.CreateReceiveInput("100", "xx", "x"));

            new FormulaManagerXmlSaver(restored, "Formulas").ReadXml(document.DocumentElement);

            Assert.Equal(2, restored.FormulaItems.Count());
            FormulaInputItem firstBack = restored.FormulaItems.First().FormulaInputItem;
            Assert.Equal(new object[] { "1A3", "xxxxxx", "x*0.5+y", NumberSystems.Hexadecimal, false, true }, new object[] { firstBack.Header, firstBack.Data, firstBack.Formula, firstBack.NumberSystem, firstBack.Remote, firstBack.IsUsed });
            Assert.Equal(new[] { "x", "y" }, firstBack.UserVariablesConfig.Select(config => config.Name));
            UserVariableConfig y = firstBack.UserVariablesConfig[1];
            Assert.Equal(new object[] { 16, 23, UserVariableConfig.TypesEnum.SByte, UserVariableConfig.VariableModes.Output, "x+1", 2.5 }, new object[] { y.StartBit, y.EndBit, y.Type, y.Mode, y.AdditionalInfo, y.DefaultValue });
            Assert.Equal(EndianEnum.BigEndian, firstBack.UserVariablesConfig[0].Endian);
            FormulaInputItem secondBack = restored.FormulaItems.Last().FormulaInputItem;
            Assert.Equal(new object[] { "111b", "00000001", "3", NumberSystems.Binary, true, false }, new object[] { secondBack.Header, secondBack.Data, secondBack.Formula, secondBack.NumberSystem, secondBack.Remote, secondBack.IsUsed });
            // The second item comes back with exactly one variable, named DefaultVariableName.
            Assert.Equal(FormulaInputItem.DefaultVariableName, secondBack.UserVariablesConfig.Single().Name);

            // Header {0xA3, 0x01} matches the first item's 1A3. y takes bits 16 to 23, the 0xFF
            // byte, which as SByte is -1; the expected 7 = 16 * 0.5 - 1 matches x reading the
            // first two bytes big-endian as 0x0010.
            restored.GetFrames(this, new FrameReceivedEventArgs<FrameLLC>(new FrameLLC[] { new FrameCanData(new byte[] { 0x00, 0x10, 0xFF }, new byte[] { 0xA3, 0x01 }, false) }));
            Assert.Equal(7.0, restored.FormulaItems.First().FormulaValueItem.Value);
        }
    }
}
