/*
 * Reads or writes every IO-Link parameter of one named menu, with change notifications for UI
 * binding. Both bulk operations reach the connection through the first parameter's device, module
 * and network model chain: they open it, loop over the parameters, then close it. Parameters are
 * filtered by access rights, so a read skips write-only entries and a write skips read-only
 * entries and buttons. In block write mode the writes sit between two system-command writes, which
 * the log messages call ParamDownloadStart and ParamDownloadEnd.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;

namespace AP_Tool.ObjectModels
{
    public partial class IOLMenu : ObservableObject
    {
        private IOLMenuSetType iOLMenuType;
        private ObservableCollection<IOLParameter>? menu_parameters;
        private string _name = "";

        public IOLMenu()
        {
        }

        public string Name
        {
            get => _name;
            set
            {
                // Returning early on an equal value keeps bindings from getting a change
                // notification when nothing changed.
                if (value.Equals(_name)) return;

                _name = value;
                OnPropertyChanged();
            }
        }

        public IOLMenuSetType IOLMenuType
        {
            get => iOLMenuType;
            set
            {
                if (value.Equals(iOLMenuType)) return;

                iOLMenuType = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<IOLParameter>? MenuParameters
        {
            get => menu_parameters;
            set
            {
                // The static Equals compares without throwing when either side is null; assigning
                // a different collection instance raises the notification, while editing the
                // current collection's items does not.
                if (Equals(value, menu_parameters)) return;

                menu_parameters = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The toolkit generates a WriteAllCommand property from this method for binding.
        /// </summary>
        [RelayCommand]
        private void WriteAll()
        {
            // A null or empty list does nothing; otherwise the whole menu is written with the mode
            // selected on the first parameter's device.
            IOLParameter? first = MenuParameters?.FirstOrDefault();
            if (first == null) return;

            WriteAllParameter(first.IOLDeviceRef.SelectedParamWriteMode);
        }

        public void ReadAllParameter()
        {
            string error = "";

            //Connect to SMI/IOL master
            if (MenuParameters != null && MenuParameters.Count() > 0)
            {
                // Init gets the network model's DevMode, and any non-zero result counts as
                // failure, with its error text logged before giving up.
                if (MenuParameters.FirstOrDefault().IOLDeviceRef.APModuleRef.ApNetworkModelRef.SMIClient.Init(MenuParameters.FirstOrDefault().IOLDeviceRef.APModuleRef.ApNetworkModelRef.DevMode, out error) != 0)
                {
                    MenuParameters.FirstOrDefault().IOLDeviceRef.APModuleRef.CreateLogEntry(LogLevel.Error, "Failed to connect to SMI/IOL master: " + error);
                    return;
                }
            }
            else { return; }

                    //Read all Parameters in IOL Menutype Set
            foreach (IOLParameter p in MenuParameters)
            {
                // Each read is passed the parameter's own device reference; write-only parameters
                // are skipped because they cannot be read back.
                if (p.AccessRights != IOLAccessRights.wo) { p.ReadIOLParam(p?.IOLDeviceRef); }
            }

            //Close Smi/IOL Master connection
            MenuParameters.FirstOrDefault().IOLDeviceRef.APModuleRef.ApNetworkModelRef.SMIClient.Close();
        }

        /// <summary>
        /// The default writes each parameter on its own; BlockParameterMode adds the start and end
        /// commands around the loop.
        /// </summary>
        public void WriteAllParameter(WriteParameterMode param_write_mode = WriteParameterMode.DirectParameterMode)
        {
            string error = "";
            // Records that the start command went out, so the end command is sent only in that
            // case.
            bool b_parameter_block_mode = false;

            //Connect to SMI/IOL master
            if (MenuParameters != null && MenuParameters.Count() > 0)
            {
                if (MenuParameters.FirstOrDefault().IOLDeviceRef.APModuleRef.ApNetworkModelRef.SMIClient.Init(MenuParameters.FirstOrDefault().IOLDeviceRef.APModuleRef.ApNetworkModelRef.DevMode, out error) != 0)
                {
                    MenuParameters.FirstOrDefault().IOLDeviceRef.APModuleRef.CreateLogEntry(LogLevel.Error, "Failed to connect to SMI/IOL master: " + error);
                    return;
                }

                //Send parameter block start command if necessary
                if (param_write_mode.Equals(WriteParameterMode.BlockParameterMode))
                {
                    b_parameter_block_mode = true;
                    // Writes the single byte 0x03 to index 0x02, subindex 0, using the first
                    // device's port and its module's APIndex; on failure the already opened
                    // connection is closed before returning.
                    if (MenuParameters.FirstOrDefault().IOLDeviceRef.APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU((uint)MenuParameters.FirstOrDefault().IOLDeviceRef.APModuleRef.APIndex,
                                                 (byte)MenuParameters.FirstOrDefault().IOLDeviceRef.Port,
                                                 ((UInt16)0x02),
                                                 ((byte)0x00),
                                                 [((byte)0x03)],
                                                 ref error) != 0)
                    {
                        MenuParameters.FirstOrDefault().IOLDeviceRef.APModuleRef.CreateLogEntry(LogLevel.Error, "Failed to send SystemCommand ParamDownloadStart: " + error);
                        MenuParameters.FirstOrDefault().IOLDeviceRef.APModuleRef.ApNetworkModelRef.SMIClient.Close();
                        return;
                    }
                }
            }
            else { return; }

            //Write all Parameters in IOL Menutype Set
            foreach (IOLParameter p in MenuParameters)
            {
                // Read-only parameters and buttons are left out of a bulk write.
                if (p.AccessRights != IOLAccessRights.ro && p.IsButton == false) { p.WriteIOLParam(p?.IOLDeviceRef); }
            }

            //Send parameter block end command if necessary
            if (b_parameter_block_mode)
            {
                // Same index and subindex as the start command, with the byte 0x04; a failure here
                // is only logged and the connection is still closed below.
                if (MenuParameters.FirstOrDefault().IOLDeviceRef.APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU((uint)MenuParameters.FirstOrDefault().IOLDeviceRef.APModuleRef.APIndex,
                                                 (byte)MenuParameters.FirstOrDefault().IOLDeviceRef.Port,
                                                 ((UInt16)0x02),
                                                 ((byte)0x00),
                                                 [((byte)0x04)],
                                                 ref error) != 0)
                {
                    MenuParameters.FirstOrDefault().IOLDeviceRef.APModuleRef.CreateLogEntry(LogLevel.Error, "Failed to send SystemCommand ParamDownloadEnd: " + error);
                }
            }

            //Close Smi/IOL Master connection
            MenuParameters.FirstOrDefault().IOLDeviceRef.APModuleRef.ApNetworkModelRef.SMIClient.Close();
        }
    }
}
