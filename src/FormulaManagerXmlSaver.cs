/*
 * Saves and restores the formula set as XML under one element named by mainNode. WriteXml writes
 * every formula's input item in FormulaItems order, then one FormulaVariables element holding one
 * group of variable configs per formula, in the same order. ReadXml(XmlNode) drops the current
 * formulas, deserializes the formula elements, attaches each variable group to the formula at the
 * same position and hands the results to the FormulaManager. Formulas and groups are paired by
 * position only, so the two loops in WriteXml must keep the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OblaLia.XMLLibrary;
using System.Xml;
using System.IO;
using System.Xml.Serialization;

namespace Calmelia.CanSnifferFormula
{
    public class FormulaManagerXmlSaver : IExtendedXmlSerializable, IXmlSerializable
    {
        private static readonly string VariablesElementName = "FormulaVariables";
        private static readonly string VariablesPerFormulaName = "VariablesForSingleFormula";
        private FormulaManager formulaManager;
        private string mainNode;

        public FormulaManagerXmlSaver(FormulaManager formulaManager, string mainNode)
        {
            this.formulaManager = formulaManager;
            this.mainNode = mainNode;
        }

        public void ReadXml(XmlNode xmlNode)
        {
            XmlNode formulaNode = xmlNode[mainNode];
            // Marking the current formulas unused first makes their CalculateValue return false at
            // once. Frames arriving during the reload therefore produce no results from formulas
            // that are about to be disposed.
            foreach (FormulaReceiveFrameCalculationItem item in formulaManager.FormulaItems)
                item.FormulaInputItem.IsUsed = false;
            formulaManager.ClearFormulas();
            if (formulaNode != null)
            {
                List<FormulaInputItem> list = new List<FormulaInputItem>();
                // Every child is tried as a FormulaInputItem. The FormulaVariables element has a
                // different root name, so XmlSerializer throws for it and the catch skips it, as
                // it does any malformed formula element.
                foreach (XmlNode node in formulaNode.ChildNodes)
                {
                    FormulaInputItem item;
                    XmlSerializer serializerItem = new XmlSerializer(typeof(FormulaInputItem));
                    using (StringReader stringReaderItem = new StringReader(node.OuterXml))
                    {
                        try
                        {
                            item = (FormulaInputItem)serializerItem.Deserialize(stringReaderItem);
                        }
                        catch
                        {
                            continue;
                        }
                    }
                    list.Add(item);
                }
                // The variables element is looked for only as the last child, which is where
                // WriteXml puts it.
                if (formulaNode.LastChild != null && formulaNode.LastChild.Name == VariablesElementName)
                {
                    int i = 0;
                    XmlSerializer variableSerializer = new XmlSerializer(typeof(UserVariableConfig));
                    foreach (XmlNode variablesForSingleFormulaNode in formulaNode.LastChild.ChildNodes)
                    {
                        // Group i belongs to list[i], and groups beyond the number of formulas
                        // read are skipped. Example: three groups and two formulas leave the third
                        // group unused.
                        if (i < list.Count)
                        {
                            foreach (XmlNode node in variablesForSingleFormulaNode.ChildNodes)
                            {
                                UserVariableConfig item;
                                using (StringReader stringReaderItem = new StringReader(node.OuterXml))
                                {
                                    try
                                    {
                                        item = (UserVariableConfig)variableSerializer.Deserialize(stringReaderItem);
                                    }
                                    catch
                                    {
                                        // A variable config that fails to deserialize is dropped,
                                        // and the rest of its group is still read.
                                        continue;
                                    }
                                }
                                list[i].AddVariable(item);
                            }
                        }
                        i++;
                    }
                }
                foreach (FormulaInputItem item in list)
                {
                    formulaManager.Add(item);
                }
                // Every formula ends up with at least one variable; a formula saved with none gets
                // a default one from AddVariable().
                foreach (FormulaReceiveFrameCalculationItem item in formulaManager.FormulaItems)
                {
                    if (!item.FormulaInputItem.UserVariablesConfig.Any())
                        item.FormulaInputItem.AddVariable();
                }
            }
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        public void ReadXml(XmlReader reader)
        {
            throw new NotImplementedException();
        }

        public void WriteXml(XmlWriter writer)
        {
            // Layout: mainNode, then the formula elements, then FormulaVariables with one
            // VariablesForSingleFormula per formula. The variables element must come last because
            // ReadXml finds it through LastChild.
            writer.WriteStartElement(mainNode);
            XmlSerializer serializerItem = new XmlSerializer(typeof(FormulaInputItem));
            XmlSerializer variableSerializer = new XmlSerializer(typeof(UserVariableConfig));
            foreach (FormulaReceiveFrameCalculationItem item in formulaManager.FormulaItems)
            {
                serializerItem.Serialize(writer, item.FormulaInputItem);

            }
            writer.WriteStartElement(VariablesElementName);
            foreach (FormulaReceiveFrameCalculationItem item in formulaManager.FormulaItems)
            {
                // A group is written even for a formula with no variables, so group positions stay
                // aligned with the formula elements.
                writer.WriteStartElement(VariablesPerFormulaName);
                foreach (UserVariableConfig config in item.FormulaInputItem.UserVariablesConfig)
                {
                    variableSerializer.Serialize(writer, config);
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
