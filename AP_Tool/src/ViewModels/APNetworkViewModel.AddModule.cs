/*
 * Keeps the ordered module list of one network instance and derives the values shown for it.
 * Adding a module first renumbers existing addresses to free the requested one. It then links the
 * IN, OUT and T neighbor slots and picks a list position, based on whether the chain leads up to
 * an AP-I master, hangs from an AP-A or CTED master, or neither. Finally it queues a dispatcher
 * pass that assigns process-data offsets in address order. The remaining members save the list and
 * diagnosis traces (as XML or through the exporter), route log text to the console or to
 * ParentModel, and look up error texts, images and HTTP pages.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;
using SMITCP_Handling;
using System.Windows.Threading; // For accessing the application's dispatcher
using log4net;
using Zallevia.CPX.IniParser;
using Zallevia.CustomControls;
using System.Windows.Media;
using System.Text.Json;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Runtime.InteropServices;
using OxyPlot;
using System.Diagnostics;
using System.Net.NetworkInformation;
using OxyPlot.Axes;
using OxyPlot.Series;
using ConfiguratorCode_Handling;
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using System.Windows.Media.Media3D;
using Newtonsoft.Json;

namespace AP_Tool.ViewModels
{
    public partial class APNetworkViewModel: ObservableObject
    {
        // Add an given apmodule to an given relative_module at given port
        public void AddAPModule(int module_code, int koka_address, APModule relative_module, APPort port, bool is_virtual, bool is_optional, int relativ_module_port_offset = 0, bool io_link_support = false)
        {
            // Set flag to prevent multiple call of entwined methods
            zalvator_ea_calculation_done = false;
            
            // Create a local variable for the AP module list 
            if(APList == null) { APList = new ObservableCollection<APModule>(); }

            // If there is no relative_module, set relative_module to the last item of the APList.
            if (relative_module == null)
            {
                // With no relative module given, the last list entry becomes the anchor; on an
                // empty list this stays null and the module is appended below as the first one.
                relative_module = APList.LastOrDefault();
            }

            // Create a new APModule
            APModule new_apmodule = new APModule(module_code, koka_address, this);
            // The flags are set on the module before it is linked or inserted, so the offset pass
            // queued at the end already sees them.
            new_apmodule.Virtual = is_virtual;
            new_apmodule.Optional = is_optional;

            // Pre add IO-Link ports to devices of iolink slaves
            if (APHelpers.IsIOLModule(module_code) | io_link_support)
            {
                // The bitwise | evaluates both operands; either an IO-Link module code or the
                // io_link_support flag creates four placeholder devices with port numbers 0 to 3,
                // zeroed values, empty strings and a fresh parameter page, each pointing back at
                // the new module.
                new_apmodule.SubVisible = true;
                for (int i = 0; i < 4; i++)
                {
                    new_apmodule.IOLDeviceList.Add(new IOLDevice((byte)i, 0, 0, 0, 0, 0, 0, new Direct_Parameter_Page(), "", "", "", "", "", "", null, new_apmodule));
                }
            }

            

            // Everything from renumbering to scheduling the offset pass shares this try.
            // UpdateKokaAddresses runs first and moves every module at koka_address and the
            // consecutive addresses above it up by one, so the new module can take that address.
            // For example, modules 1..5 plus an add at 3 gives 1,2,4,5,6. A failure is only
            // logged, and changes made before it stay in place.
            try
            {
                // Update the kokaaddresses of other apmodules and of their neighbors
                UpdateKokaAddresses(koka_address);

                // If there is no relative_module, just add the new module to the end of APList and the Datagrid
                if(relative_module == null)
                {
                    // The first module of an empty list takes the current subsystem counter as its
                    // subsystem and has no neighbor links.
                    new_apmodule.APSubSystem = this.APSubSystems;
                    this.APList.Add(new_apmodule);
                }
                else
                {
                    // 2024-03-07 we have to distinguish between a junction at the AP-A side or at the AP-I side. Might combind, but lets upfold


                    bool SetStartSubsystem = false;
                    // By default the new module joins the subsystem of the module it is attached
                    // to; only a subsystem start below replaces this value.
                    byte ReferenceSubsystem = relative_module.APSubSystem;
                    byte MasterSubsystem = 0;

                    

                    // Check if a subsystem start is needed instead of a junction
                    if (APHelpers.IsAPEpliModule(module_code) ||
                        (port == APPort.T && !APHelpers.IsAPIMasterModule(relative_module.ModuleCode)))
                    {
                        // SetStartsubsystem means start of a subsystem
                        SetStartSubsystem = true;
                        // An EPLI module, or a T-port attach to anything but an AP-I master, opens
                        // a new subsystem. The counter is pre-incremented, so with APSubSystems at
                        // 2 the new module and the counter both end at 3.
                        ReferenceSubsystem = ++this.APSubSystems;
                    }

                    new_apmodule.APSubSystem = ReferenceSubsystem;

                    // AddedToMaster becomes true only when an AP-I master is the relative module
                    // or is found upstream. MasterPort records which master port the chain hangs
                    // from; it stays IN when no master is involved.
                    bool AddedToMaster = false;
                    APPort MasterPort = APPort.IN;
                    if (APHelpers.IsAPIMasterModule(relative_module.ModuleCode))
                    {
                        AddedToMaster = true;
                        MasterPort = port;
                        MasterSubsystem = relative_module.APSubSystem;
                    }
                    else if (APHelpers.IsAPAMasterModule(relative_module.ModuleCode) ||
                             APHelpers.IsCTEDMasterModule(relative_module.ModuleCode))
                    {
                        // For AP-A and CTED masters the port is remembered, but AddedToMaster
                        // stays false. This makes the later placement follow the plain non-master
                        // rules, except for the subsystem-start position.
                        AddedToMaster = false;
                        MasterPort = port;
                        MasterSubsystem = relative_module.APSubSystem;
                    }
                    else
                    {
                        // Check if module is directly connected to AP-I
                        int tmpNeighborIn = relative_module.Neighbors[(int)APPort.IN];
                        // Walks upstream through IN links, starting at the relative module.
                        // tmpAPIndex always holds the module just below tmpNeighbor, so that the
                        // master's OUT or T slot pointing at it can be recognised.
                        int tmpAPIndex = relative_module.APIndex;
                        APModule? tmpNeighbor = APList.Where(e => e.APIndex == tmpNeighborIn)
                                                       .FirstOrDefault();

                        while (tmpNeighbor != null)
                        {
                            if (APHelpers.IsAPIMasterModule(tmpNeighbor.ModuleCode))
                            {
                                AddedToMaster = true;
                                MasterSubsystem = tmpNeighbor.APSubSystem;
                                // The master slot that equals the index of the module below it
                                // tells whether the chain starts at the master's OUT or its T
                                // port.
                                if (tmpNeighbor.Neighbors[(int)APPort.OUT] == tmpAPIndex)
                                {
                                    MasterPort = APPort.OUT;
                                }
                                else if (tmpNeighbor.Neighbors[(int)APPort.T] == tmpAPIndex)
                                {
                                    MasterPort = APPort.T;
                                }
                                else
                                {
                                    // This should not happen
                                    CreateLogEntry(LogLevel.Error, string.Format("Something went wrong adding module with module code {0} and koka_address {1} at port {2}",
                                                                                 module_code, koka_address, port.ToString()));
                                }
                                // The walk stops at the first AP-I master. If an IN link points at
                                // no module, tmpNeighbor becomes null; the loop then ends with
                                // AddedToMaster false and MasterPort still IN.
                                break;
                            }
                            else
                            {
                                tmpNeighborIn = tmpNeighbor.Neighbors[(int)APPort.IN];
                                // Get the next neighbor
                                tmpAPIndex = tmpNeighbor.APIndex;
                                tmpNeighbor = APList.Where(e => e.APIndex == tmpNeighborIn).FirstOrDefault();
                            }
                        }
                        // We are done with our search for AP-I, if tmpNeighbor is not null eighter we have the master or the value is still null, what indicates there is no AP-I with IN connection
                    }



                    // Set module neighbor index correctly
                    if (relative_module.Neighbors[(int)port] <= 0)
                    {
                        // Index 0 (IN) of the relative module should always be != 0
                        relative_module.Neighbors[(int)port] = koka_address;

                        // Free-port branch: the relative module's slot was zero or negative and
                        // now holds the new address. What follows decides whether the new module
                        // starts a branch or simply extends the chain.
                        if (SetStartSubsystem)
                        {
                            // A subsystem start links back only through its own IN slot and is
                            // marked as a junction. JunctionNeighbor holds the relative module's
                            // index, so that UpdateKokaAddresses can later rewrite the number when
                            // addresses shift.
                            new_apmodule.SubSystemOffset = relativ_module_port_offset;
                            new_apmodule.Neighbors[(int)APPort.IN] = relative_module.APIndex; // Add relative module index to neighbor list of new module

                            new_apmodule.Junction = true;
                            // The junction text names a T-port junction when the relative module
                            // is any master module, and an AP-A junction otherwise.
                            if (APHelpers.IsAPMasterModule(relative_module.ModuleCode))
                            {
                                new_apmodule.JunctionText = $"T-Port Junction ⮀ Module ID {relative_module.APIndex}";
                            }
                            else
                            {
                                new_apmodule.JunctionText = $"AP-A Junction ⮀ Module ID {relative_module.APIndex}";
                            }
                            new_apmodule.JunctionNeighbor = relative_module.APIndex;

                            // Insert the new module to the Datagrid/ModuleList, if it is the start of a new subsystem for a master

                            // Junction/SubsystemStart at Master directly
                            if ((AddedToMaster && MasterPort == APPort.OUT) || (MasterPort == APPort.IN))
                            {
                                // The new branch goes to the top of the list when the chain runs
                                // through the AP-I OUT port, or when MasterPort stayed IN. Every
                                // other case appends it to the end, including both the AP-I T-port
                                // case and the fallback.
                                this.APList.Insert(0, new_apmodule);
                            }
                            else if (AddedToMaster && MasterPort == APPort.T)
                            {
                                this.APList.Add(new_apmodule);
                            }
                            else
                            {
                                this.APList.Add(new_apmodule);
                            }
                        }
                        else
                        {
                            // Add neighbor depending on port
                            if (port == APPort.IN)
                            {
                                // Attaching at IN puts the new module upstream, so its OUT slot
                                // points at the relative module. Attaching at OUT, or at an AP-I
                                // master's T port, puts it downstream with its IN slot pointing
                                // back.
                                new_apmodule.Neighbors[(int)APPort.OUT] = relative_module.APIndex;
                            }
                            else
                            {
                                new_apmodule.Neighbors[(int)APPort.IN] = relative_module.APIndex;
                            }


                            // Insert the new module to the Datagrid/ModuleList
                            // Add at beginning, if module is added to an APIModule:IO and below it before an existing module
                            // if module is added to an APIModule:I as more master data
                            if (AddedToMaster)
                            {
                                // Added to master but reference module in other subsystem so we always need a Junction here
                                if (relative_module.APSubSystem == MasterSubsystem)
                                {
                                    // Inside the master's own subsystem, the list direction
                                    // depends on the master port. For a chain on the T port, OUT
                                    // and T attaches go after the relative module and IN goes
                                    // before it. For example, with list [A,B,C] and relative B at
                                    // index 1, index+1 gives [A,B,new,C] while index gives
                                    // [A,new,B,C].
                                    if (MasterPort == APPort.T)
                                    {
                                        if (port == APPort.OUT)
                                        {
                                            this.APList.Insert(this.APList.IndexOf(relative_module) + 1, new_apmodule);
                                        }
                                        else if (port == APPort.IN)
                                        {
                                            this.APList.Insert(this.APList.IndexOf(relative_module), new_apmodule);
                                        }
                                        else if (port == APPort.T)
                                        {
                                            this.APList.Insert(this.APList.IndexOf(relative_module) + 1, new_apmodule);
                                        }
                                        else
                                        {
                                            CreateLogEntry(LogLevel.Error, string.Format("Something went wrong adding module. Unknown scenario 1 while adding module code {0} and koka_address {1} at port {2}",
                                                                                 module_code, koka_address, port.ToString()));
                                        }
                                    }
                                    else if (MasterPort == APPort.OUT)
                                    {
                                        // For a chain on the master's OUT port the order is
                                        // mirrored: IN attaches go after the relative module and
                                        // OUT attaches go before it.
                                        if (port == APPort.IN)
                                        {
                                            this.APList.Insert(this.APList.IndexOf(relative_module) + 1, new_apmodule); // Above
                                        }
                                        else if (port == APPort.OUT) // OUT
                                        {
                                            this.APList.Insert(this.APList.IndexOf(relative_module), new_apmodule); // Below
                                        }
                                        else
                                        {
                                            CreateLogEntry(LogLevel.Error, string.Format("Something went wrong adding module. Unknown scenario 2 while adding module code {0} and koka_address {1} at port {2}",
                                                                                 module_code, koka_address, port.ToString()));
                                        }
                                    }
                                    else
                                    {
                                        CreateLogEntry(LogLevel.Error, $"Something went wrong adding module. AP-I got unknown MasterPort {MasterPort}, while adding module code {module_code} and koka_address {koka_address} at port {port.ToString()}");
                                    }
                                }
                                else
                                {                                    
                                   // When the relative module lies in a different subsystem than
                                   // the master, placement follows the same IN-before and
                                   // OUT-after order as the non-master case.
                                   if (port == APPort.IN)
                                    {
                                        this.APList.Insert(this.APList.IndexOf(relative_module), new_apmodule); // Below
                                    }
                                    else if (port == APPort.OUT) // OUT
                                    {
                                        this.APList.Insert(this.APList.IndexOf(relative_module) + 1, new_apmodule); // Above
                                    }
                                    else
                                    {
                                        CreateLogEntry(LogLevel.Error, string.Format("Something went wrong adding module. Unknown scenario 3 while adding module code {0} and koka_address {1} at port {2}",
                                                                                 module_code, koka_address, port.ToString()));
                                    }
                                }                                
                            }                            
                            else
                            {                                
                                // Without an AP-I master, an IN attach is inserted before the
                                // relative module and an OUT attach right after it.
                                if (port == APPort.IN)
                                {
                                    this.APList.Insert(this.APList.IndexOf(relative_module), new_apmodule); // Below
                                }
                                else if (port == APPort.OUT) // OUT
                                {
                                    this.APList.Insert(this.APList.IndexOf(relative_module) + 1, new_apmodule); // Above
                                }
                                else
                                {
                                    CreateLogEntry(LogLevel.Error, string.Format("Something went wrong adding module. Unknown scenario while adding module code {0} and koka_address {1} at port {2}",
                                                                                 module_code, koka_address, port.ToString()));
                                }
                            }
                        }
                    }
                    else
                    {
                        // There is already a module connected to the relative_module at the required port
                        // Thus, it is necessary to connect the new module between those two modules
                        int tmpNeighborKoka = relative_module.Neighbors[(int)port];
                        // Occupied-port branch: the new module is spliced between the relative
                        // module and its existing neighbor. The old neighbor address is read after
                        // renumbering, so it already reflects any shift, and the relative module's
                        // slot is redirected to the new address.
                        relative_module.Neighbors[(int)port] = koka_address;
                        APModule tmpNeighbor = this.APList.Where(e => e.APIndex == tmpNeighborKoka).FirstOrDefault();

                        switch (port)
                        {



                            case APPort.IN:
                                if (tmpNeighbor != null)
                                {
                                    // The upstream module may reach the relative module through
                                    // its T slot or its OUT slot; whichever it is gets the new
                                    // address. For example, upstream 2 with OUT 4 and an insert at
                                    // 4: renumbering moves relative 4 to 5 and updates 2's OUT to
                                    // 5, this line sets it to 4, and the new module links IN 2 and
                                    // OUT 5.
                                    if (tmpNeighbor.Neighbors[(int)APPort.T] == relative_module.APIndex)
                                    {
                                        tmpNeighbor.Neighbors[(int)APPort.T] = koka_address;
                                    }
                                    else
                                    {
                                        tmpNeighbor.Neighbors[(int)APPort.OUT] = koka_address;
                                    }
                                }


                                new_apmodule.Neighbors[(int)APPort.IN] = tmpNeighborKoka;
                                new_apmodule.Neighbors[(int)APPort.OUT] = relative_module.APIndex;

                                // List placement for an IN splice matches the free-port IN case.
                                // In the master subsystem, a chain on OUT inserts after the
                                // relative module and a chain on T inserts before it; every other
                                // case inserts before it.
                                if (AddedToMaster)
                                {
                                    if (relative_module.APSubSystem == MasterSubsystem)
                                    {
                                        if (MasterPort == APPort.OUT)
                                        {
                                            this.APList.Insert(this.APList.IndexOf(relative_module) + 1, new_apmodule); // Above
                                        }
                                        else if (MasterPort == APPort.T) // OUT
                                        {
                                            this.APList.Insert(this.APList.IndexOf(relative_module), new_apmodule); // Below
                                        }                                        
                                    }
                                    else
                                    {
                                        this.APList.Insert(this.APList.IndexOf(relative_module), new_apmodule); // Below
                                    }
                                }
                                else
                                {                                    
                                    this.APList.Insert(this.APList.IndexOf(relative_module), new_apmodule); // Below

                                }
                                break;
                            case APPort.OUT:
                                if (tmpNeighbor != null)
                                {
                                    // An OUT splice points the downstream module's IN slot at the
                                    // new module and the new module's OUT slot at the downstream
                                    // one. The new module's IN slot is set to the relative module
                                    // whether or not a downstream module existed.
                                    tmpNeighbor.Neighbors[(int)APPort.IN] = koka_address;
                                    new_apmodule.Neighbors[(int)APPort.OUT] = tmpNeighborKoka;
                                }

                                new_apmodule.Neighbors[(int)APPort.IN] = relative_module.APIndex;

                                if (AddedToMaster)
                                {
                                    if (relative_module.APSubSystem == MasterSubsystem)
                                    {
                                        if (MasterPort == APPort.OUT)
                                        {
                                            this.APList.Insert(this.APList.IndexOf(relative_module), new_apmodule); // Below
                                        }
                                        else if (MasterPort == APPort.T) // OUT
                                        {
                                            this.APList.Insert(this.APList.IndexOf(relative_module) + 1, new_apmodule); // Above
                                        }
                                    }
                                    else
                                    {
                                        this.APList.Insert(this.APList.IndexOf(relative_module) + 1, new_apmodule); // Above
                                    }
                                }
                                else
                                {
                                    this.APList.Insert(this.APList.IndexOf(relative_module) + 1, new_apmodule); // Above

                                }

                                break;
                            case APPort.T:
                                // A T splice moves the junction role to the module that now sits
                                // directly on the T port. The new module copies Junction,
                                // JunctionText and JunctionNeighbor from the old branch head,
                                // which is cleared and relinked behind it.
                                new_apmodule.Neighbors[(int)APPort.IN] = relative_module.APIndex;
                                if (tmpNeighbor != null)
                                {
                                    new_apmodule.Neighbors[(int)APPort.OUT] = tmpNeighborKoka;
                                    
                                    new_apmodule.Junction = tmpNeighbor.Junction;
                                    new_apmodule.JunctionText = tmpNeighbor.JunctionText;
                                    new_apmodule.JunctionNeighbor = tmpNeighbor.JunctionNeighbor;

                                    tmpNeighbor.Neighbors[(int)APPort.IN] = koka_address;
                                    tmpNeighbor.Junction = false;
                                    tmpNeighbor.JunctionText = "";
                                    tmpNeighbor.JunctionNeighbor = 0;
                                }

                                if (AddedToMaster)
                                {
                                    if (relative_module.APSubSystem == MasterSubsystem)
                                    {
                                        if (MasterPort == APPort.OUT)
                                        {
                                            this.APList.Insert(this.APList.IndexOf(relative_module), new_apmodule); // Below
                                        }
                                        else if (MasterPort == APPort.T) // OUT
                                        {
                                            this.APList.Insert(this.APList.IndexOf(relative_module) + 1, new_apmodule); // Above
                                        }
                                    }
                                    else
                                    {
                                        this.APList.Insert(this.APList.IndexOf(relative_module) + 1, new_apmodule); // Above
                                    }
                                }
                                else
                                {
                                    this.APList.Insert(this.APList.IndexOf(relative_module) + 1, new_apmodule); // Above

                                }
                                break;
                        }
                    }
                }

                // Select the new added module
                this.SelectedItem = new_apmodule;

                // Find Master, to get the index after a new module was added
                if(APList != null)
                {
                    // Scans the whole list after renumbering, so APIndexMaster holds the shifted
                    // address. If several master modules exist, the last one in list order wins.
                    foreach (APModule module in APList)
                    {
                        if (APHelpers.IsAPMasterModule(module.ModuleCode))
                        {
                            this.APIndexMaster = module.APIndex;
                        }
                    }
                }

                // Recalculate the offsets for ioLink and cyclic data
                if (Application.Current != null)
                {
                    // BeginInvoke queues the offset pass on the UI dispatcher, so it runs after
                    // AddAPModule has returned. Without a WPF Application the pass is not
                    // scheduled at all.
                    Application.Current.Dispatcher.BeginInvoke(() => CalculateEADataOffsetOffline());
                }
            }
            catch
            {
                // Log something went wrong
                CreateLogEntry(LogLevel.Error, string.Format("Failed to add module with module code {0} and koka_address {1} at port {2}", module_code, koka_address, port.ToString()));
            }
        }

        /// <summary>
        /// Frees address added_koka by moving the module there, and every consecutive occupied
        /// address above it, up by one. The recursion moves the highest one first, so two modules
        /// never share an address during the shift. For example, with modules 3, 4 and 6, a call
        /// with 3 moves 4 to 5, then 3 to 4, and leaves 6 alone because 5 was a gap.
        /// </summary>
        private void UpdateKokaAddresses(int added_koka)
        {
            // After one shift the address is normally free and the next lookup ends the loop. If
            // several modules share added_koka, each further pass pushes the previous one up again
            // until none is left at that address.
            while (true)
            {
                APModule module_koka_address = APList.Where(e => e.APIndex == added_koka).FirstOrDefault();

                if (module_koka_address == null)
                {
                    break;
                }

                // First increase all addresses being higher than the given koka_address
                // Use a recursive call
                UpdateKokaAddresses(added_koka + 1);
                // Check all neighbors of the found module first
                for (int i = 0; i < 3; i++)
                {
                    // References in each linked neighbor are rewritten before this module's own
                    // index changes. Because higher modules already moved, a reference to
                    // added_koka+1 has already become added_koka+2 and cannot be confused with
                    // this module's new number.
                    APModule tmpNeighbor = APList.Where(e => e.APIndex == module_koka_address.Neighbors[i]).FirstOrDefault();
                    if (tmpNeighbor != null)
                    {
                        for(int j = 0; j < 3; j++)
                        {
                            if (tmpNeighbor.Neighbors[j] == added_koka)
                            {
                                tmpNeighbor.Neighbors[j] = added_koka + 1;
                            }
                        }
                    }
                }
                

                // Finally increase the koka address of the module
                module_koka_address.APIndex = (ushort)(added_koka + 1);

                // The module linked on the T slot is treated as a junction pointing back here. Its
                // JunctionNeighbor and text are updated to the new index, and the text always uses
                // the T-port wording.
                APModule junction_koka_address = APList.Where(e => e.APIndex == module_koka_address.Neighbors[(int)APPort.T]).FirstOrDefault();
                if (junction_koka_address != null)
                {
                    junction_koka_address.JunctionNeighbor = module_koka_address.APIndex;
                    junction_koka_address.JunctionText = $"T-Port Junction ⮀ Module ID {module_koka_address.APIndex}";
                }
            }
        }

        /// <summary>
        /// Assigns each module's input and output offsets as running sums over the modules sorted
        /// by address. The byte sums pack the data tightly, while the word sums add the
        /// RoundToPadding result after each module. For example, with no CC master, input lengths 3
        /// and 2 give byte offsets 0 and 3 and an input total of 5.
        /// </summary>
        private void CalculateEADataOffsetOffline()
        {
            // Calculate the OffsetIn and OffsetOut for each module
            ushort tmpInLength = 0;
            ushort tmpOutLength = 0;
            ushort tmpInWordLength = 0;
            ushort tmpOutWordLength = 0;
            try
            {
                // Get module count
                APModuleCount = APList.Count;
                // The master is found through the APIndexMaster value that AddAPModule stored
                // after renumbering; no matching module means no CC input block is reserved.
                APModule? master = APList != null ? APList.Where(i => i.APIndex == APIndexMaster).FirstOrDefault() : null;

                // Add the CCProfile inputs
                if (master != null)
                {
                    // A CC master reserves 12 input bytes in front of all modules in both the byte
                    // and the word sums, so the first module with inputs starts at offset 12.
                    if (APHelpers.IsCCModule(master.ModuleCode))
                    {
                        tmpInLength = (ushort)(tmpInLength + (ushort)12);
                        tmpInWordLength = (ushort)(tmpInWordLength + (ushort)12);
                    }
                }

                // Update all module offsets, based on their order, precalculated kokaAddresses and length of APModule properties in- and outputs
                foreach (APModule module in APList.OrderBy(p => p.APIndex))
                {
                    // A module with no or empty input data is skipped and keeps whatever input
                    // offsets it had; it does not advance the sums.
                    if (module.ProcessDataIn != null)
                    {
                        if (module.ProcessDataIn.Length > 0)
                        {
                            if (Application.Current != null)
                            {
                                // Invoke is synchronous, so each module's offsets are set on the
                                // UI thread and the captured sums grow before the next module is
                                // handled. Without an Application the sums stay 0 and no offsets
                                // change. The ushort casts wrap once a total passes 65535.
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    module.InOffset = tmpInLength;
                                    module.InOffsetWord = tmpInWordLength;
                                    tmpInLength = (ushort)(tmpInLength + (ushort)module.ProcessDataIn.Length);
                                    tmpInWordLength = (ushort)(tmpInWordLength + (ushort)module.ProcessDataIn.Length);
                                    tmpInWordLength = (ushort)(tmpInWordLength + GenericHelpers.RoundToPadding(tmpInWordLength, 2)); // pad to 16 bit boundary if neccessary
                                });
                            }
                        }
                    }

                    if (module.ProcessDataOut != null)
                    {
                        if (module.ProcessDataOut.Length > 0)
                        {
                            if (Application.Current != null)
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    module.OutOffset = tmpOutLength;
                                    module.OutOffsetWord = tmpOutWordLength;
                                    tmpOutLength = (ushort)(tmpOutLength + (ushort)module.ProcessDataOut.Length);
                                    tmpOutWordLength = (ushort)(tmpOutWordLength + (ushort)module.ProcessDataOut.Length);
                                    tmpOutWordLength = (ushort)(tmpOutWordLength + GenericHelpers.RoundToPadding(tmpOutWordLength, 2)); // pad to 16 bit boundary if neccessary
                                });
                            }
                        }
                    }
                }

                // Calculate the AP network statistics
                if (Application.Current != null)
                {
                    // The totals are published together on the UI thread; the header text shows
                    // the module count and the byte totals, not the word totals.
                    Application.Current.Dispatcher.Invoke(() =>
                    {

                        // Update EAInformationHeader
                        OutBytes = tmpOutLength;
                        InBytes = tmpInLength;

                        OutWordBytes = tmpOutWordLength;
                        InWordBytes = tmpInWordLength;

                        ModuleListHeaderInfo = "AP module list (Count: " + this.APModuleCount.ToString() + ", In: " + this.InBytes.ToString() +
                          " byte(s), Out: " + this.OutBytes.ToString() + " byte(s))";

                    });
                    
                }
            }
            catch (Exception e)
            {
                // Any exception in the pass is logged with its message only; offsets assigned to
                // modules before it remain as set.
                tmpInLength = 0;
                tmpOutLength = 0;
                tmpInWordLength = 0;
                tmpOutWordLength = 0;
                // Create log entry
                CreateLogEntry(LogLevel.Error, "Exception occured: " + e.Message);
            }




        }




        
        
        /// <summary>
        /// Writes the configuration package to the exact path given, passing the current zip path
        /// along, and reports nothing back.
        /// </summary>
        public void SaveInfosToAptez(string filePath)
        {
            AP_Tool.ExportImport.ExportAPNetwork.ExportAPNetworkConfiguration(this, filePath, this.ActualZipFilePath, false);
            return;
        }
        
        public void SaveInfosToAptez(string folderPath, out string filePath)
        {
            filePath = "";

            // The name is built from the instance number and a minute-precision invariant
            // timestamp; trailing backslashes are trimmed so that exactly one separator remains.
            // Two saves of the same instance within one minute produce the same name.
            string savePath = folderPath.TrimEnd('\\') + "\\configuration_i" + this.InstanceNumber.ToString() + "_" + DateTime.Now.ToString("yyyy_MM_dd_HHmm",CultureInfo.InvariantCulture) + ".aptez";



            AP_Tool.ExportImport.ExportAPNetwork.ExportAPNetworkConfiguration(this, savePath, this.ActualZipFilePath, false);

            filePath = savePath;
            return;
        }

        /// <summary>
        /// Same XML save as the overload below, with a generated file name; filePath stays empty
        /// when anything fails, because the exception is caught inside.
        /// </summary>
        public void SaveInfosToApte(string folderPath, out string filePath)
        {
            filePath = "";
            // Create Configuration object
            try
            {
                // The snapshot copies the module list and the diagnosis trace into new lists. The
                // history trace is included only when it exists.
                Configuration savedInfos = new Configuration();
                XmlSerializer serializer = new XmlSerializer(typeof(Configuration));

                // Set the module list
                savedInfos.APToolVersion = this.AssemblyVersion;
                savedInfos.APSystem = this.APList.ToList();
                savedInfos.IPAddress = this.UsedIPAddress.ToString();
                savedInfos.APIndexMaster = this.APIndexMaster;
                savedInfos.APDiagTrace = this.DiagnosisTrace.ToList();
                if (this.DiagnosisHistoryTrace != null) { savedInfos.APHistoryTrace = this.DiagnosisHistoryTrace.ToList(); }

                // Get a valid pathname
                string savePath = folderPath.TrimEnd('\\') + "\\configuration_i" + this.InstanceNumber.ToString() + "_" + DateTime.Now.ToString("yyyy_MM_dd_HHmm", CultureInfo.InvariantCulture) + ".apte";

                // Check the directory existence
                if (!Directory.Exists(Path.GetDirectoryName(savePath)))
                {
                    // A missing target folder, including missing parent folders, is created before
                    // writing.
                    Directory.CreateDirectory(Path.GetDirectoryName(savePath));
                }

                // Serializing
                using (StreamWriter sw = new StreamWriter(savePath))
                {
                    // StreamWriter overwrites an existing file, and the serializer writes the
                    // whole Configuration snapshot into it.
                    serializer.Serialize(sw, savedInfos);
                }

                filePath = savePath;
                CreateLogEntry(LogLevel.Info, "Result saved under: " + savePath);
            }
            catch (Exception e)
            {
                CreateLogEntry(LogLevel.Error, "Exception occured at SaveInfosToApte method: " + e.Message);
            }
        }

        /// <summary>
        /// Saves the XML snapshot to a caller-chosen path; failures are only logged, and the caller
        /// is told nothing.
        /// </summary>
        public void SaveInfosToApte(string filePath)
        {
            // Create Configuration object
            try
            {
                Configuration savedInfos = new Configuration();
                XmlSerializer serializer = new XmlSerializer(typeof(Configuration));

                // Set the module list
                savedInfos.APToolVersion = this.AssemblyVersion;
                savedInfos.APSystem = this.APList.ToList();
                savedInfos.IPAddress = this.UsedIPAddress.ToString();
                savedInfos.APIndexMaster = this.APIndexMaster;
                savedInfos.APDiagTrace = this.DiagnosisTrace.ToList();
                if (this.DiagnosisHistoryTrace!=null) { savedInfos.APHistoryTrace = this.DiagnosisHistoryTrace.ToList(); }

                // Check the directory existence
                if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                }

                // Serializing
                using (StreamWriter sw = new StreamWriter(filePath))
                {
                    serializer.Serialize(sw, savedInfos);
                }

                CreateLogEntry(LogLevel.Info, "Result saved under: " + filePath);
            }
            catch (Exception e)
            {
                CreateLogEntry(LogLevel.Error, "Exception occured at SaveInfosToApte method: " + e.Message);
            }
        }

        /// <summary>
        /// In command-line mode the entry is printed only when the LogLevel value of type does not
        /// exceed LogLevelCmdLine. When stdout is a real console whose cursor sits past column 1, a
        /// newline is written first so that the entry starts on its own line.
        /// </summary>
        public void CreateLogEntry(LogLevel type, string msg)
        {
            if (this.xCmdLine)
            {
                if (this.LogLevelCmdLine >= type)
                {
                    if (!Console.IsOutputRedirected && Console.GetCursorPosition().Item1 > 1)
                    {
                        Console.Write("\n");
                    }
                    Console.WriteLine(DateTime.Now.ToString() + " - " + type.ToString() + ": " + msg);
                }
            }
            else
            {
                // Outside command-line mode the entry is forwarded with this instance's number; it
                // is dropped when no ParentModel is set.
                this.ParentModel?.CreateLogEntry(InstanceNumber, type, msg);
            }
        }

        public void AddFlowDocumentEntry(string msg, Brush brush)
        {
            this.ParentModel?.AddFlowDocumentEntries(InstanceNumber, msg, brush);
        }

        /// <summary>
        /// Setting the text asks ParentModel to refresh system settings (except in command-line
        /// mode) and then raises change notification, even when the value is unchanged.
        /// </summary>
        public string? ReadableText
        {
            get
            {
                return _readable_text;
            }
            set
            {
                _readable_text = value;
                if (!xCmdLine)
                {
                    ParentModel?.UpdateSystemSetting();
                }
                OnPropertyChanged(nameof(ReadableText));
            }
        }

        /// <summary>
        /// Yields the master module's Type followed by the used IP address in parentheses, or the
        /// word null when no module matches APIndexMaster.
        /// </summary>
        public override string ToString()
        {
            string tmpType = "null";

            if (APList != null)
            {
                APModule? tmpApiMaster = APList.Where(e => e.APIndex == this.APIndexMaster).FirstOrDefault();
                if (tmpApiMaster != null)
                {
                    tmpType = tmpApiMaster.Type;

                }
            }

            return tmpType + String.Format(" ({0})", this.UsedIPAddress.ToString());
        }

        /// <summary>
        /// Looks up image and order text by module code and subcode; a subcode of 0 is searched,
        /// and returned, as -1. The port offsets are relative image coordinates from 0 to 1, with
        /// IN at the left middle, OUT at the right middle and a third row of -1. They are set
        /// before the try, so they are returned even when the lookup throws, in which case
        /// cpx_infos stays null. The return value is 0 in every case.
        /// </summary>
        private int GetCPXClassicImagePath(int moduleCode, int subCode, out CPXClassicInfos cpx_infos, out double[,] image_port_offsets)
        {
            // Get the image path and the CPX order text
            string image_path = "pack://application:,,,/Images/dummy.png";
            string orderText = "unknown";

            // Port offsets for polygon connection off image 0 to 100%
            image_port_offsets = new double[3, 2] { { 0, 0.5 }, { 1, 0.5 }, { -1, -1 } };


            // Default outbut
            cpx_infos = null;

            try
            {

                if (subCode == 0)
                {
                    subCode = -1;
                }

                CPXIniModule module = ParentModel.CPXIniParser.Modules
                                                .Where(e => e.Code == moduleCode)
                                                .Where(e => e.Subcode == subCode).FirstOrDefault();
                if (module != null)
                {
                    // The image file name comes from the first bitmap entry of the matching
                    // module; with no match, the dummy image and the text unknown are used.
                    image_path = "pack://application:,,,/Images/CPX/" + module.Bitmaps[0] + ".png";
                    orderText = module.OrderText;
                }


                // Create a CPX information class
                cpx_infos = new CPXClassicInfos(image_path, orderText, moduleCode, subCode);
            }
            catch
            {

            }

            return 0;
        }

        /// <summary>
        /// Performs a GET with a 3 second connect timeout and a 15 second read timeout, then copies
        /// the response into the archive entry in 1024-byte chunks, flushing after each chunk. Any
        /// failure is logged with the page address, and the entry may hold only part of the page.
        /// </summary>
        private void WriteHttpToZipArchive(ref ZipArchiveEntry entry, string httpPage)
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(httpPage);
                req.Method = "GET";
                req.Timeout = 3000;         // 3 seconds for connection timeout
                req.ReadWriteTimeout = 15000;// 15 seconds for reading values

                HttpWebResponse response = (HttpWebResponse)req.GetResponse();
                var sr = response.GetResponseStream();

                int buffersize = 1024;
                byte[] buffer = new byte[buffersize];
                int bytesRead = 0;

                using (var zipStream = entry.Open())
                {
                    while ((bytesRead = sr.Read(buffer, 0, buffersize)) != 0)
                    {
                        zipStream.Write(buffer, 0, bytesRead);
                        zipStream.Flush();
                    }
                }
            }
            catch (Exception e)
            {
                CreateLogEntry(LogLevel.Error, "Exception for http request of page " + httpPage + ": " + e.Message);
            }
        }


        /// <summary>
        /// Returns the message stored under key gb for the first matching error code; any exception
        /// during the lookup, such as no matching code, ends in an empty string.
        /// </summary>
        public string GetCPXErrorText(int errorCode)
        {
            try
            {
                var tmpenum = ParentModel.CPXIniParser.ErrorCodes.Where(e => e.Id == errorCode).FirstOrDefault().Messages.Where(m => m.Key == "gb");
                var first = tmpenum.FirstOrDefault();
                return first.Value;
            }
            catch { }
            return "";
        }
    }
}
