/*
 * Groups a device's process-data entries into an input list and an output list of IOLinkData items
 * that views can bind to. Both start null and raise PropertyChanged on every assignment, changed
 * or not.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace AP_Tool.ObjectModels
{
    public class IOLinkProcessData : ObservableObject
    {
        ObservableCollection<IOLinkData> _pd_in;
        ObservableCollection<IOLinkData> _pd_out;

        public ObservableCollection<IOLinkData> PDIn
        {
            get
            {
                return _pd_in;
            }

            set
            {
                _pd_in = value;
                OnPropertyChanged("PDIn");
            }
        }

        public ObservableCollection<IOLinkData> PDOut
        {
            get
            {
                return _pd_out;
            }

            set
            {
                _pd_out = value;
                OnPropertyChanged("PDOut");
            }
        }
    }
}
