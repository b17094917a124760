/*
 * Bindable group of parameters with a name, a selected parameter and a list of group instance
 * numbers. Choosing a group instance pushes the same instance into every parameter's own
 * selection, so the whole group switches instance together.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace AP_Tool.ObjectModels
{
    [Serializable]
    public class ParameterGroup : ObservableObject
    {
        private string _parameter_group_name;
        private ObservableCollection<ParameterApdd> _parameters;
        private ParameterApdd _selected_parameter;

        //Group Functionality
        private ObservableCollection<UInt16> _group_instances;
        private UInt16 _selected_group_instance;

        /// <summary>
        /// Both collections start null. Parameters must be assigned before SelectedGroupInstance is
        /// set while GroupInstances is non-null, or the loop throws a NullReferenceException.
        /// </summary>
        public ParameterGroup() : base()
        { }

        public string ParameterGroupName
        {
            get
            {
                return _parameter_group_name;
            }
            set
            {
                _parameter_group_name = value;
                OnPropertyChanged("ParameterGroupName");
            }
        }

        public ObservableCollection<ParameterApdd> Parameters
        {
            get
            {
                return _parameters;
            }
            set
            {
                _parameters = value;
                OnPropertyChanged("Parameters");
            }
        }

        public ParameterApdd SelectedParameter
        {
            get
            {
                return _selected_parameter;
            }
            set
            {
                _selected_parameter = value;
                OnPropertyChanged("SelectedParameter");
            }
        }

        public ObservableCollection<UInt16> GroupInstances
        {
            get
            {
                return _group_instances;
            }
            set
            {
                _group_instances = value;
                OnPropertyChanged("GroupInstances");
            }
        }

        public UInt16 SelectedGroupInstance
        {
            get
            {
                return _selected_group_instance;
            }
            set
            {
                _selected_group_instance = value;
                // Only a null GroupInstances skips the sync; the chosen number is not checked
                // against that list.
                if (GroupInstances != null)
                {
                    foreach (var apdd in Parameters)
                    {
                        if (apdd.Instances != null)
                        {
                            var value_index = apdd.Instances.IndexOf(_selected_group_instance);
                            // A parameter lacking the instance falls back to its first one, or to
                            // the default value if its list is empty. For example, instances 1, 2,
                            // 3 and a choice of 5 give 1.
                            if (value_index <= -1)
                            {
                                apdd.SelectedInstance = apdd.Instances.FirstOrDefault();
                            }
                            else
                                apdd.SelectedInstance = apdd.Instances[value_index];
                        }
                    }
                }
                // Raised after every parameter has been updated, so listeners see a consistent
                // group.
                OnPropertyChanged("SelectedGroupInstance");
            }
        }
    }
}
