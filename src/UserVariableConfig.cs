/*
 * Describes one variable to be read from a message: its name, bit range, numeric type, byte order,
 * mode, current value, default and notes. Every property setter raises PropertyChanged, so bound
 * editing screens refresh. Static tables map each type choice to its CLR type and byte width, and
 * supply the choices an editor offers for type and byte order. The copy constructor copies layout,
 * naming and mode fields; Comment, Value and DefaultValue keep their null defaults on the copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
namespace Calmelia.CanSnifferFormula
{
    public class UserVariableConfig : INotifyPropertyChanged
    {
        /// <summary>
        /// None has no entry in types or typesLenght, so looking it up with either dictionary's
        /// indexer throws KeyNotFoundException.
        /// </summary>
        public enum TypesEnum{ None, Byte, SByte, UInt16, Int16, UInt32, Int32, UInt64, Int64,Float,Double };
        public static readonly Dictionary<TypesEnum, Type> types = new Dictionary<TypesEnum, Type>() { { TypesEnum.Byte, typeof(byte) }, { TypesEnum.SByte, typeof(sbyte) }, { TypesEnum.UInt16, typeof(ushort) }, { TypesEnum.Int16, typeof(short) }, { TypesEnum.UInt32, typeof(uint) }, { TypesEnum.Int32, typeof(int) }, { TypesEnum.UInt64, typeof(ulong) }, { TypesEnum.Int64, typeof(long) },{TypesEnum.Float,typeof(float)},{TypesEnum.Double, typeof(double)} };
        /// <summary>
        /// Width in bytes of each type, so its bit span is eight times this; for example, UInt16
        /// gives 2 bytes, or 16 bits.
        /// </summary>
        public static readonly Dictionary<TypesEnum, int> typesLenght = new Dictionary<TypesEnum, int>() { { TypesEnum.Byte, 1 }, { TypesEnum.SByte, 1 }, { TypesEnum.UInt16, 2 }, { TypesEnum.Int16, 2 }, { TypesEnum.UInt32, 4 }, { TypesEnum.Int32, 4 }, { TypesEnum.UInt64, 8 }, { TypesEnum.Int64, 8 }, {TypesEnum.Float, 4},{TypesEnum.Double,8}};
        /// <summary>
        /// None is left out, so an editor bound to AvailableTypes cannot offer it.
        /// </summary>
        private static readonly TypesEnum[] availableTypes = new TypesEnum[] { TypesEnum.Byte, TypesEnum.SByte, TypesEnum.UInt16, TypesEnum.Int16, TypesEnum.UInt32, TypesEnum.Int32, TypesEnum.UInt64, TypesEnum.Int64, TypesEnum.Float, TypesEnum.Double };
        /// <summary>
        /// None and LittleEndian share the value 0, so offering None here is the same as offering
        /// little endian.
        /// </summary>
        private static readonly EndianEnum[] availableEndians = new EndianEnum[] { EndianEnum.None,EndianEnum.BigEndian};

        /// <summary>
        /// SystemInput is 0, so a new instance whose mode was never set is in SystemInput mode.
        /// </summary>
        public enum VariableModes { SystemInput = 0, UserInput, Output }
        private string name = FormulaInputItem.DefaultVariableName;
        /// <summary>
        /// -1 in startBit and endBit marks a bit range that has not been set yet.
        /// </summary>
        private int startBit = -1;
        private int endBit = -1;
        TypesEnum type = TypesEnum.UInt16;
        /// <summary>
        /// Left at 0, which is both None and LittleEndian.
        /// </summary>
        private EndianEnum endian;
        private object value;
        private VariableModes mode;
        private string comment;
        private string additionalInfo;
        private object defaultValue;
        public UserVariableConfig()
        {
            
        }

        /// <summary>
        /// Builds a separate instance with the same layout, so editing the copy leaves the source
        /// unchanged; event subscribers are not carried over.
        /// </summary>
        public UserVariableConfig(UserVariableConfig userVariableConfig)
        {
            this.endBit = userVariableConfig.endBit;
            this.endian=userVariableConfig.endian;
            this.startBit=userVariableConfig.startBit;
            this.type=userVariableConfig.type;
            this.name=userVariableConfig.name;
            this.mode = userVariableConfig.mode;
            this.additionalInfo = userVariableConfig.additionalInfo;
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected void NotifyPropertyChange(string propertyName)
        {
            if (PropertyChanged!=null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public string Name
        {
            get { return name; }
            // Raises the notice even when the new name equals the old one.
            set { name = value;NotifyPropertyChange("Name"); }
        }

        public string Comment{get{ return comment; } set{ comment=value;NotifyPropertyChange("Comment");} }
        public string AdditionalInfo { get { return additionalInfo; } set { additionalInfo = value; NotifyPropertyChange("AdditionalInfo"); } }

        public int StartBit
        {
            get { return startBit; }
            set { startBit = value; NotifyPropertyChange("StartBit"); }
        }

        public int EndBit
        {
            get { return endBit; }
            set { endBit = value; NotifyPropertyChange("EndBit"); }
        }
        public TypesEnum Type
        {
            get { return type; }
            set { type = value; NotifyPropertyChange("Type"); }
        }
        public EndianEnum Endian
        {
            get { return this.endian; }
            set { this.endian = value; NotifyPropertyChange("Endian"); }
        }
        public VariableModes Mode
        {
            get { return this.mode; }
            set { this.mode = value; NotifyPropertyChange("Mode"); }
        }
        
        /// <summary>
        /// Kept out of XML serialization because it only lists fixed choices for an editor.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public IEnumerable<TypesEnum> AvailableTypes
        {
            get
            {
                return availableTypes;
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public IEnumerable<EndianEnum> AvailableEndians
        {
            get
            {
                return availableEndians;
            }

        }
        /// <summary>
        /// Not serialized, so the runtime value is lost on save and load, while DefaultValue is
        /// stored.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public object Value {
            get { return this.value; }
            set { this.value = value; NotifyPropertyChange("Value"); }
        }

        public object DefaultValue
        {
            get { return this.defaultValue; }
            set { this.defaultValue = value; NotifyPropertyChange("DefaultValue"); }
        }
    }
}
