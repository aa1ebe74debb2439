/*
 * One formula's settings: the header and data patterns, the number system they are written in,
 * the formula, the remote flag, whether the formula is used, and its variables. Every property
 * setter raises PropertyChanged with its own name, so the calculation items rebuild on an edit.
 * The variables are left out of XML serialization because FormulaManagerXmlSaver writes them
 * itself.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Calmelia.CanSnifferModel;

namespace Calmelia.CanSnifferFormula
{
    public class FormulaInputItem : INotifyPropertyChanged
    {
        public const string DefaultVariableName = "x";
        private string header = string.Empty;
        private string data = string.Empty;
        private string formula = string.Empty;
        private NumberSystems numberSystem;
        private bool remote;
        private bool isUsed = true;
        private ObservableCollection<UserVariableConfig> userVariablesConfig = new ObservableCollection<UserVariableConfig>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChange(string propertyName)
        {
            if (PropertyChanged!=null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Header
        {
            get { return header; }
            set { header = value; NotifyPropertyChange("Header"); }
        }

        public string Data
        {
            get { return data; }
            set { data = value; NotifyPropertyChange("Data"); }
        }

        public string Formula
        {
            get { return formula; }
            set { formula = value; NotifyPropertyChange("Formula"); }
        }

        public NumberSystems NumberSystem
        {
            get { return numberSystem; }
            set { numberSystem = value; NotifyPropertyChange("NumberSystem"); }
        }

        public bool Remote
        {
            get { return remote; }
            set { remote = value; NotifyPropertyChange("Remote"); }
        }

        public bool IsUsed
        {
            get { return isUsed; }
            set { isUsed = value; NotifyPropertyChange("IsUsed"); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public ObservableCollection<UserVariableConfig> UserVariablesConfig
        {
            get { return userVariablesConfig; }
        }

        /// <summary>
        /// Adds a new variable, named DefaultVariableName.
        /// </summary>
        public void AddVariable()
        {
            AddVariable(new UserVariableConfig());
        }

        public void AddVariable(UserVariableConfig userVariableConfig)
        {
            userVariablesConfig.Add(userVariableConfig);
        }
    }
}
