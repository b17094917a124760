/*
 * Holds a set of boolean flags for data binding. Each property keeps its value in its own field
 * and raises PropertyChanged under its own name through ObservableObject, so any bound view
 * updates when a flag changes. The class does nothing else with the flags.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AP_Tool.ObjectModels
{
    public class AP_ASIC_Information_Memory_WriteBits : ObservableObject
    {
        private bool _serial_number;
        private bool _product_key;
        private bool _module_code;
        private bool _hw_revision;
        private bool _mac1;
        private bool _mac2;
        private bool _mac3;
        private bool _production_plant;
        private bool _pcba_id;
        private bool _production_date;
        private bool _production_test_rev;
        private bool _use_file;
        /// <summary>
        /// Every setter raises the notification even when the value is unchanged, because it
        /// assigns the field and calls OnPropertyChanged directly instead of going through
        /// SetProperty, which skips equal values. A new flag needs both its own field and a setter
        /// that passes its own nameof.
        /// </summary>
        public bool SerialNumber { get => _serial_number; set { _serial_number = value; OnPropertyChanged(nameof(SerialNumber)); } }
        public bool ProductKey { get => _product_key; set { _product_key = value; OnPropertyChanged(nameof(ProductKey)); } }
        public bool ModuleCode { get => _module_code; set { _module_code = value; OnPropertyChanged(nameof(ModuleCode)); } }
        public bool HWRevision { get => _hw_revision; set { _hw_revision = value; OnPropertyChanged(nameof(HWRevision)); } }
        public bool MAC1 { get => _mac1; set { _mac1 = value; OnPropertyChanged(nameof(MAC1)); } }
        public bool MAC2 { get => _mac2; set { _mac2 = value; OnPropertyChanged(nameof(MAC2)); } }
        public bool MAC3 { get => _mac3; set { _mac3 = value; OnPropertyChanged(nameof(MAC3)); } }
        public bool ProductionPlant { get => _production_plant; set { _production_plant = value; OnPropertyChanged(nameof(ProductionPlant)); } }
        public bool PCBAID { get => _pcba_id; set { _pcba_id = value; OnPropertyChanged(nameof(PCBAID)); } }
        public bool ProductionDate { get => _production_date; set { _production_date = value; OnPropertyChanged(nameof(ProductionDate)); } }
        public bool ProductionTestRev { get => _production_test_rev; set { _production_test_rev = value; OnPropertyChanged(nameof(ProductionTestRev)); } }
        public bool UseFile { get => _use_file; set { _use_file = value; OnPropertyChanged(nameof(UseFile)); } }
    }
}
