/*
 * Observable pair of a module name and a selected flag. Both setters raise a change notification
 * on every assignment; the parameterless constructor gives an empty name and an unselected state.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AP_Tool.ObjectModels
{
    public class SyslogModule : ObservableObject
    {
        private bool isSelected;
        private string name = "";
        public SyslogModule()
        {
            this.Name = "";
            this.IsSelected = false;
        }

        public SyslogModule(string _name, bool _is_selected)
        {
            this.Name = _name;
            this.IsSelected = _is_selected;         
        }

        public string Name 
        { 
            get => name; 
            set 
            { 
                name = value;
                OnPropertyChanged("Name");
            } 
        }
        
        public bool IsSelected 
        { 
            get => isSelected; 
            set 
            { 
                isSelected = value; 
                OnPropertyChanged("IsSelected");
            }
        }
    }
}
