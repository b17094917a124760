/*
 * Reads diagnostic parameters from the AP modules in APList through the ENGP client, decodes the
 * raw byte replies and writes the values onto each APModule; it also shuts down the live-analysis
 * timer. ParameterUpdate is the repeated refresh: it expects a client that is already connected,
 * skips simulated or absent modules, and updates uptime, the CRC and error counters, link
 * information, UElsen, ULoad, ASIC temperature and the IO-Link devices already in each module's
 * list. ParameterUpdateAfterRestart opens the ENGP client, and the SMI client when ActivateIOLink
 * is set. It re-reads module code, versions and counters for every module, rebuilds each IO-Link
 * device list from scratch and closes the clients at the end. The ExtendedCRC flag it sets decides
 * which counters ParameterUpdate later publishes. Both methods reuse one byte buffer and one error
 * string for every read, and an exception inside one module's block is swallowed before the loop
 * moves on to the next module.
 */
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using Zallevia.CPX.IniParser;
using IODD_Parser;
using Newtonsoft.Json;
using Timer = System.Timers.Timer;
using System.Threading;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;

using Zallevia.CustomWindow;
using Zallevia.DialogService;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace AP_Tool.ViewModels
{
	public partial class APNetworkViewModel : ObservableObject
	{
		/// <summary>
		/// Refreshes the changing values of each real, present module. It does not connect by
		/// itself, so it does nothing until a connected ENGP client exists. Module code, versions
		/// and the ExtendedCRC flag are taken as left by ParameterUpdateAfterRestart.
		/// </summary>
		private void ParameterUpdate(bool localhost)
		{
			// Filled by each failing ReadAPParameter call and copied into the log message; it is
			// not cleared between calls.
			string errorDescription = "";
			// With localhost set no hardware is polled at all.
			if (localhost) return;

			if (ENGPClient == null) return;
			if (!ENGPClient.Connected()) return;

			// A single buffer passed by ref to every read. Each successful call replaces it, so
			// every block checks it right after its own call.
			byte[] dataBytes = null;

			foreach (APModule mod in APList)
			{
				// Simulated modules and modules whose diagnostic state is not Present are left
				// unchanged, which keeps the number of bus reads down.
				if (!mod.Simulated && mod.DiagState.Present)
				{
					// Any exception in the decoding below, for example a BitConverter call on a
					// reply shorter than the offset it reads, ends the reads for this module only.
					try
					{
						ushort uelsen = 0, uload = 0;
						// Up to three entries, one per subindex of parameter 20089.
						List<LinkInformation> linkinfos = new List<LinkInformation>(3);

						//Param UpTime
						if (_engpclient.ReadAPParameter(mod.APIndex, 20092, 0, ref dataBytes, ref errorDescription) != 0)
						{
							// Only the uptime and CRC reads move _online_error_counter: a failure
							// adds one and a success resets it to zero, so it counts consecutive
							// failures of these reads.
							_online_error_counter++;
							CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20092 (Uptime) at module with index '{mod.APIndex}': {errorDescription}");
						}
						else
						{
							_online_error_counter = 0;
							// The uptime is a 32-bit value, so any other length is logged and the
							// old Uptime stays.
							if (dataBytes != null && dataBytes.Count() == 4)
							{
								// The value is taken as seconds. For example 90061 seconds becomes
								// 1 day 1:01:01 and is shown as "1d, 01:01:01".
								var timespan = TimeSpan.FromSeconds(Convert.ToDouble(BitConverter.ToUInt32(dataBytes, 0)));
								mod.Uptime = timespan.ToString(@"d'd, 'hh\:mm\:ss");
							}
							else
							{
								CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20092 (Uptime). Output Data Length is not 4. Check module or ENGP implemenation.");
							}
						}

						// One slot per subindex 0..2 of parameter 20069. A break in the loop
						// leaves the remaining slots at zero, and the zeros are still published.
						ushort[] crcfailures = new ushort[3];

						ushort[] protocolErrorCount = new ushort[3];
						ushort[] decodeErrorCount = new ushort[3];
						ushort[] invalidApSlots = new ushort[3];
						uint[] slotCounter = new uint[3];

						// On a failed read the loop stops, so later subindices are not tried for
						// this module.
						for (ushort i = 0; i < 3; i++)
						{
							//Param CRC Failure		
							if (_engpclient.ReadAPParameter(mod.APIndex, 20069, i, ref dataBytes, ref errorDescription) != 0)
							{
								_online_error_counter++;
								CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20069 at module with index '{mod.APIndex}': {errorDescription}");
								break;
							}

							_online_error_counter = 0;
							if (dataBytes != null)
							{
								// The first two bytes always hold the CRC failure count. The other
								// counters are only present in replies of at least 12 bytes.
								crcfailures[i] = BitConverter.ToUInt16(dataBytes, 0);

								if (dataBytes.Count() >= 12)
								{
									// Reply layout for 12 or more bytes: bytes 2-3 decode errors,
									// 4-5 protocol errors, 6-7 invalid AP slots, and 8-11 a 32-bit
									// slot counter.
									decodeErrorCount[i] = BitConverter.ToUInt16(dataBytes, 2);
									protocolErrorCount[i] = BitConverter.ToUInt16(dataBytes, 4);
									invalidApSlots[i] = BitConverter.ToUInt16(dataBytes, 6);
									slotCounter[i] = BitConverter.ToUInt32(dataBytes, 8);
								}
							}
							else
							{
								CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20069. Output Data Length is 0. Check module or ENGP implemenation.");
							}
						}

						// CRCFailures is always replaced, while the other four counters are only
						// published for modules flagged ExtendedCRC during the restart read.
						// Otherwise they would be shown as zeros.
						mod.CRCFailures = crcfailures;
						if (mod.ExtendedCRC)
						{
							mod.DecodeErrorCounter = decodeErrorCount;
							mod.ProtocolErrorCounter = protocolErrorCount;
							mod.InvalidApSlotCounter = invalidApSlots;
							mod.SlotCounter = slotCounter;
						}

						// Read InvalidAPSlot Counter for old fw ap master
						// Param Invalid AP Slot Counter
						if (APHelpers.IsAPMasterModule(mod.ModuleCode) && !mod.ExtendedCRC)
						{
							for (ushort i = 0; i < 3; i++)
							{
								if (_engpclient.ReadAPParameter(mod.APIndex, 20070, i, ref dataBytes, ref errorDescription) != 0)
								{
									CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20070 at module with index '{mod.APIndex}': {errorDescription}");
									break;
								}

								if (dataBytes != null)
								{
									// Here any non-null reply is accepted, unlike the restart
									// path, which requires exactly two bytes.
									invalidApSlots[i] = BitConverter.ToUInt16(dataBytes, 0);
								}
								else
								{
									CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20070. Output Data Length is 0. Check module or ENGP implemenation.");
								}
							}

							// Overwrites only InvalidApSlotCounter. The other extended counters
							// remain unpublished for such modules.
							mod.InvalidApSlotCounter = invalidApSlots;
						}

						// Param Link Information
						for (ushort i = 0; i < 3; i++)
						{
							// A failed read stops the loop, so the list can hold fewer than three
							// entries. Null replies are skipped without adding an entry.
							if (_engpclient.ReadAPParameter(mod.APIndex, 20089, i, ref dataBytes, ref errorDescription) != 0)
							{
								CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20089 at module with index '{mod.APIndex}': {errorDescription}");
								break;
							}

							if (dataBytes != null)
							{
								linkinfos.Add(new LinkInformation(dataBytes));
							}
							else
							{
								CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20089 at module with index '{mod.APIndex}'. Output Data Length is 0. Check module or ENGP implemenation.");
							}
						}

						// A new collection replaces the old one as a whole, so entries from the
						// previous poll never linger.
						mod.LinkInformation = new ObservableCollection<LinkInformation>(linkinfos);

						//Param UElsen	
						if (_engpclient.ReadAPParameter(mod.APIndex, 20087, 0, ref dataBytes, ref errorDescription) != 0)
						{

							CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20087 at module with index '{mod.APIndex}': {errorDescription}");
						}
						else if (dataBytes != null)
						{
							// Only the first two bytes are decoded; a longer reply is not checked.
							uelsen = BitConverter.ToUInt16(dataBytes, 0);
							mod.UElsen = uelsen;
						}
						else
						{
							CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20087. Output Data Length is 0. Check module or ENGP implemenation.");
						}

						//Param ASIC Temperature	
						if (_engpclient.ReadAPParameter(mod.APIndex, 20085, 0, ref dataBytes, ref errorDescription) != 0)
						{
							CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20085 at module with index '{mod.APIndex}': {errorDescription}");
						}
						else if (dataBytes != null)
						{
							// The temperature is a signed 16-bit value, so readings below zero
							// decode correctly. A reply of any length other than two is ignored
							// without a log entry.
							if (dataBytes.Count() == 2)
							{
								mod.AsicTemperature = BitConverter.ToInt16(dataBytes, 0);
							}
						}
						else
						{
							CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20085. Output Data Length is 0. Check module or implemenation.");
						}

						//Param ULoad	
						if (!APHelpers.HasNotUload(mod.ModuleCode))
						{
							if (_engpclient.ReadAPParameter(mod.APIndex, 20088, 0, ref dataBytes, ref errorDescription) != 0)
							{
								CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20088 at module with index '{mod.APIndex}': {errorDescription}");
							}
							else if (dataBytes != null)
							{
								uload = BitConverter.ToUInt16(dataBytes, 0);
								mod.ULoad = uload;
							}
							else
							{
								CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20088. Output Data Length is 0. Check module or ENGP implemenation.");
							}
						}

						// Param IOLinkStatus / Param IOLinkBaudrate / Param IOLinkCycletime / Param IOLinkVendorId / Param IOLinkDeviceId						
						if (APHelpers.IsIOLModule(mod.ModuleCode) || mod.IOLinkSupport)
						{
							foreach (IOLDevice iolDev in mod.IOLDeviceList)
							{
								// Device ports are numbered from 1, and the parameter subindex is
								// the port number minus one. Port 1 reads subindex 0.
								if (ENGPClient.ReadAPParameter(mod.APIndex, 20074, (ushort)(iolDev.Port - 1), ref dataBytes, ref errorDescription) == 0)
								{
									if (dataBytes != null && dataBytes.Count() == 1)
									{
										// 20074 is the port status, as in the restart path.
										iolDev.Status = (IOLPortStatus)dataBytes[0];
									}
								}

								if (ENGPClient.ReadAPParameter(mod.APIndex, 20076, (ushort)(iolDev.Port - 1), ref dataBytes, ref errorDescription) == 0)
								{
									if (dataBytes != null && dataBytes.Count() == 1)
									{
										// The single byte is cast straight to the enum, so an
										// undefined value is stored as it is.
										iolDev.Baudrate = (IOLBaudrate)dataBytes[0];
									}
								}

								if (ENGPClient.ReadAPParameter(mod.APIndex, 20077, (ushort)(iolDev.Port - 1), ref dataBytes, ref errorDescription) == 0)
								{
									if (dataBytes != null && dataBytes.Count() == 2)
									{
										iolDev.CycleTime = BitConverter.ToUInt16(dataBytes, 0);
									}
								}

								if (ENGPClient.ReadAPParameter(mod.APIndex, 20078, (ushort)(iolDev.Port - 1), ref dataBytes, ref errorDescription) == 0)
								{
									if (dataBytes != null && dataBytes.Count() == 2)
									{
										iolDev.VendorId = BitConverter.ToUInt16(dataBytes, 0);
									}
								}

								if (ENGPClient.ReadAPParameter(mod.APIndex, 20079, (ushort)(iolDev.Port - 1), ref dataBytes, ref errorDescription) == 0)
								{
									if (dataBytes != null && dataBytes.Count() == 4)
									{
										// Each field is written only when the reply has its exact
										// size (1, 1, 2, 2 and 4 bytes); otherwise the previous
										// value stays.
										iolDev.DeviceId = BitConverter.ToUInt32(dataBytes, 0);
									}
								}
							}
						}
					}
					catch (Exception) { }
				}
			}
		}

		// Through restart of AP modules, we have to re-read ap master parameters which was not necessary without a restart of the master
		private void ParameterUpdateAfterRestart()
		{
			// Unlike ParameterUpdate, this method opens and closes the ENGP connection on its own,
			// so it must not run while another user of ENGPClient relies on an open connection.
			if (ENGPClient == null) return;
			string errorDescription = "";
			byte[] dataBytes = null;



			// A failed Init aborts before any module is touched, and the SMI client is never
			// opened in that case.
			if (ENGPClient.Init(DevMode, ref errorDescription, ENGTOption, ref certificationInfo) != 0)
			{
				CreateLogEntry(LogLevel.Error, $"Failed to connect to USB adapter/AP master: {errorDescription}");
				return;
			}

			// Decides whether IO-Link identity strings are fetched through the SMI client later.
			// Any failure or exception while opening the SMI client turns it off again, and the
			// ENGP reads still go ahead.
			bool isSMIComActivated = false;

			if (ActivateIOLink)
			{
				isSMIComActivated = true;
			}


			try
			{
				if (isSMIComActivated)
				{

					if (SMIClient.Init(DevMode, out errorDescription) != 0)
					{
						CreateLogEntry(LogLevel.Error, $"Failed to connect to SMI master: {errorDescription}");
						isSMIComActivated = false;
					}
				}
			}
			catch
			{
				isSMIComActivated = false;
			}

			// Every module in APList is read here, with no Simulated or Present check.
			foreach (APModule mod in APList)
			{
				// An exception stops the reads for the current module. Values already written
				// stay, and the loop goes on to the next module.
				try
				{
					// Param Module Code
					if (_engpclient.ReadAPParameter(mod.APIndex, 20000, 0, ref dataBytes, ref errorDescription) != 0)
					{
						CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20000 (ModuleCode) at module with index '{mod.APIndex}': {errorDescription}");
					}
					else if (dataBytes != null && dataBytes.Count() == 4)
					{
						// Only exactly four bytes are accepted. The unsigned value is cast to int
						// for ModuleCode.
						mod.ModuleCode = (int)(BitConverter.ToUInt32(dataBytes, 0));
					}
					else
					{
						CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20000 (ModuleCode). Output Data Length is 0. Check module or ENGP implemenation.");
					}


					// Param AP Stack Version
					if (_engpclient.ReadAPParameter(mod.APIndex, 20011, 0, ref dataBytes, ref errorDescription) != 0)
					{
						CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20011 (LibAPVersionString) at module with index '{mod.APIndex}': {errorDescription}");
					}
					else
					{
						if (dataBytes != null && dataBytes.Count() > 0)
						{
							// Remove nullbyte
							mod.APStackVersion = new System.Text.ASCIIEncoding().GetString(dataBytes).TrimEnd('\0');
						}
						else
						{
							CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20011 (LibAPVersionString). Output Data Length is 0. Check module or ENGP implemenation.");
						}
					}

					// Param SW Version
					if (_engpclient.ReadAPParameter(mod.APIndex, 960, 0, ref dataBytes, ref errorDescription) != 0)
					{
						CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 960 (FWVersion) at module with index '{mod.APIndex}': {errorDescription}");
					}
					else
					{
						if (dataBytes != null && dataBytes.Count() > 0)
						{
							mod.SWRevision = Encoding.ASCII.GetString(dataBytes).TrimEnd('\0');
						}
						else
						{
							CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 960 (FWVersion). Output Data Length is 0. Check module or ENGP implemenation.");
						}
					}

					// Param HW Version
					if (_engpclient.ReadAPParameter(mod.APIndex, 20093, 0, ref dataBytes, ref errorDescription) != 0)
					{
						CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20093 (HWVersion) at module with index '{mod.APIndex}': {errorDescription}");
					}
					else
					{
						if (dataBytes != null && dataBytes.Count() > 0)
						{
							// Only the first byte of the reply is kept as the hardware version.
							mod.HWVersion = dataBytes[0];
						}
						else
						{
							CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20093 (HWVersion). Output Data Length is 0. Check module or ENGP implemenation.");
						}
					}


					// Param ASIC Temperature	
					if (_engpclient.ReadAPParameter(mod.APIndex, 20085, 0, ref dataBytes, ref errorDescription) != 0)
					{
						CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20085 (ASIC temperature) at module with index '{mod.APIndex}': {errorDescription}");
					}
					else
					{
						if (dataBytes != null && dataBytes.Count() == 2)
						{
							mod.AsicTemperature = BitConverter.ToInt16(dataBytes, 0);
						}
						else
						{
							CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20085 (ASIC temperature). Output Data Length is 0. Check module or ENGP implemenation.");
						}
					}


					// Fresh zeroed arrays for each module. Slots after a failed subindex stay
					// zero.
					ushort[] crcfailures = new ushort[3];

					// Param Comm Errors

					ushort[] protocolErrorCount = new ushort[3];
					ushort[] decodeErrorCount = new ushort[3];
					ushort[] invalidApSlots = new ushort[3];
					uint[] slotCounter = new uint[3];


					for (ushort i = 0; i < 3; i++)
					{
						// Param CRC Failures						
						if (_engpclient.ReadAPParameter(mod.APIndex, 20069, i, ref dataBytes, ref errorDescription) != 0)
						{
							CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20069 (CRC Errors) at module with index '{mod.APIndex}': {errorDescription}");
							break;
						}

						// At least two bytes are needed for the CRC count. Shorter or null replies
						// are logged and the slot stays zero.
						if (dataBytes != null && dataBytes.Count() >= 2)
						{
							crcfailures[i] = BitConverter.ToUInt16(dataBytes, 0);

							if (dataBytes.Count() >= 12)
							{
								// ExtendedCRC is only ever set to true here. A module once flagged
								// keeps the flag through later restart reads, even if the reply
								// becomes short.
								mod.ExtendedCRC = true;
								decodeErrorCount[i] = BitConverter.ToUInt16(dataBytes, 2);
								protocolErrorCount[i] = BitConverter.ToUInt16(dataBytes, 4);
								invalidApSlots[i] = BitConverter.ToUInt16(dataBytes, 6);
								slotCounter[i] = BitConverter.ToUInt32(dataBytes, 8);
							}
						}
						else
						{
							CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20069 (CRC Errors). Output Data Length is < 2. Check module or ENGP implemenation.");
						}
					}

					mod.CRCFailures = crcfailures;

					// Same publishing rule as in ParameterUpdate: the extended counters are only
					// assigned when the 12-byte layout was seen.
					if (mod.ExtendedCRC)
					{
						mod.DecodeErrorCounter = decodeErrorCount;
						mod.ProtocolErrorCounter = protocolErrorCount;
						mod.InvalidApSlotCounter = invalidApSlots;
						mod.SlotCounter = slotCounter;
					}

					// Param Invalid AP Slot Counter (Invalid AP Event Counter)
					if ((!mod.ExtendedCRC) && mod.APIndex == _apindexmaster)
					{
						// The fallback applies only to the module whose index equals
						// _apindexmaster. ParameterUpdate instead selects modules by module code.
						for (ushort i = 0; i < 3; i++)
						{
							if (_engpclient.ReadAPParameter(mod.APIndex, 20070, i, ref dataBytes, ref errorDescription) != 0)
							{
								CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20070 (Invalid AP Slot Counter) at module with index '{mod.APIndex}': {errorDescription}");
								break;
							}

							// Only a reply of exactly two bytes is decoded, so a longer reply is
							// logged and its slot stays zero.
							if (dataBytes != null && dataBytes.Count() == 2)
							{
								invalidApSlots[i] = BitConverter.ToUInt16(dataBytes, 0);
							}
							else
							{
								CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20070 (Invalid AP Slot Counter). Output Data Length is 0. Check module or ENGP implemenation.");
							}
						}

						mod.InvalidApSlotCounter = invalidApSlots;
					}

					// Param UpTime
					if (_engpclient.ReadAPParameter(mod.APIndex, 20092, 0, ref dataBytes, ref errorDescription) != 0)
					{
						CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20092 (Uptime) at module with index '{mod.APIndex}': {errorDescription}");
					}
					else
					{
						if (dataBytes != null && dataBytes.Count() == 4)
						{
							// Same seconds-to-text conversion as in ParameterUpdate. For example
							// 3600 seconds gives "0d, 01:00:00".
							var timespan = TimeSpan.FromSeconds(Convert.ToDouble(BitConverter.ToUInt32(dataBytes, 0)));
							mod.Uptime = timespan.ToString(@"d'd, 'hh\:mm\:ss");
						}
						else
						{
							CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20092 (Uptime). Output Data Length is not 4. Check module or ENGP implemenation.");
						}
					}

					// Param IOLinkStatus / Param IOLinkBaudrate / Param IOLinkCycletime / Param IOLinkVendorId / Param IOLinkDeviceId
					List<IOLDevice> iolDevices = null;
					// Built only for modules whose new code marks them as IO-Link modules, or that
					// report IOLinkSupport. For all others the existing IOLDeviceList is left
					// untouched.
					if (APHelpers.IsIOLModule(mod.ModuleCode) || mod.IOLinkSupport)
					{
						iolDevices = new List<IOLDevice>();

						// Four ports are polled, using subindices 0..3 for ports 1..4.
						for (int pI = 0; pI < 4; pI++)
						{
							// Defaults that go into the device when a read fails or the SMI client
							// is off: zeros for numbers and "n/a" for the strings.
							byte iolmode = 0;
							byte iolstatus = 0;
							byte iolbaudrate = 0;
							string vendorName = "n/a";
							string productName = "n/a";
							string serialNumber = "n/a";
							string hwRevision = "n/a";
							string productKey = "n/a";
							ushort cycletime = 0;
							uint deviceid = 0;
							ushort vendorid = 0;
							// Each of these ENGP reads stands on its own. A failure is logged, the
							// value keeps its default, and the next parameter is still read.
							if (_engpclient.ReadAPParameter(mod.APIndex, 20071, (ushort)pI, ref dataBytes, ref errorDescription) != 0)
							{
								CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20071 at module with index '{mod.APIndex}': {errorDescription}");
							}
							else
							{
								if (dataBytes != null && dataBytes.Count() == 1)
								{
									iolmode = dataBytes[0];
								}
								else
								{
									CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20071. Output Data Length is 0. Check module or ENGP implemenation.");
								}
							}

							if (_engpclient.ReadAPParameter(mod.APIndex, 20074, (ushort)pI, ref dataBytes, ref errorDescription) != 0)
							{
								CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20074 at module with index '{mod.APIndex}': {errorDescription}");
							}
							else
							{
								if (dataBytes != null && dataBytes.Count() == 1)
								{
									iolstatus = dataBytes[0];
								}
								else
								{
									CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20074. Output Data Length is 0. Check module or ENGP implemenation.");
								}
							}

							if (_engpclient.ReadAPParameter(mod.APIndex, 20076, (ushort)pI, ref dataBytes, ref errorDescription) != 0)
							{
								CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20076 at module with index '{mod.APIndex}': {errorDescription}");
							}
							else
							{
								if (dataBytes != null && dataBytes.Count() == 1)
								{
									iolbaudrate = dataBytes[0];
								}
								else
								{
									CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20076. Output Data Length is 0. Check module or ENGP implemenation.");
								}
							}

							if (_engpclient.ReadAPParameter(mod.APIndex, 20078, (ushort)pI, ref dataBytes, ref errorDescription) != 0)
							{
								CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20078 at module with index '{mod.APIndex}': {errorDescription}");
							}
							else
							{
								if (dataBytes != null && dataBytes.Count() == 2)
								{
									vendorid = BitConverter.ToUInt16(dataBytes, 0);
								}
								else
								{
									CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20078. Output Data Length is 0. Check module or ENGP implemenation.");
								}
							}

							if (_engpclient.ReadAPParameter(mod.APIndex, 20079, (ushort)pI, ref dataBytes, ref errorDescription) != 0)
							{
								CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20079 at module with index '{mod.APIndex}': {errorDescription}");
							}
							else
							{
								if (dataBytes != null && dataBytes.Count() == 4)
								{
									deviceid = BitConverter.ToUInt32(dataBytes, 0);
								}
								else
								{
									CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20079. Output Data Length is 0. Check module or ENGP implemenation.");
								}
							}

							if (_engpclient.ReadAPParameter(mod.APIndex, 20077, (ushort)pI, ref dataBytes, ref errorDescription) != 0)
							{
								CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20077 at module with index '{mod.APIndex}': {errorDescription}");
							}
							else
							{
								if (dataBytes != null && dataBytes.Count() == 2)
								{
									cycletime = BitConverter.ToUInt16(dataBytes, 0);
								}
								else
								{
									CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20077. Output Data Length is 0. Check module or ENGP implemenation.");
								}
							}

							// An empty page is passed to the device when the SMI read is skipped
							// or fails.
							SMITCP_Handling.Direct_Parameter_Page ps = new SMITCP_Handling.Direct_Parameter_Page();
							if (isSMIComActivated)
							{
								// Identity data is only requested for ports whose status byte is 3
								// or 4. Other ports keep the "n/a" defaults.
								if (iolstatus == 4 || iolstatus == 3)
								{
									// The SMI client numbers ports from 1, hence pI + 1.
									if (SMIClient.ReadDirectParameterPage((uint)mod.APIndex, (byte)(pI + 1), ref ps, ref errorDescription) != 0)
									{
										CreateLogEntry(LogLevel.Error, "Failed to read direct parameter page of APModule/IOLDevice: " + mod.APIndex + @"/" + (pI + 1) + "." + errorDescription);
									}

									// Each successful ISDU read is decoded as UTF-8 into vendor
									// name, product name, serial number, hardware revision or
									// product key (indices 0x10, 0x12, 0x15, 0x16 and 0x17).
									// Failed reads are not logged and keep "n/a".
									if (SMIClient.ReadISDU((uint)mod.APIndex, (byte)(pI + 1), (ushort)0x10, 0, ref dataBytes, ref errorDescription) == 0)
									{
										vendorName = Encoding.UTF8.GetString(dataBytes);
									}

									if (SMIClient.ReadISDU((uint)mod.APIndex, (byte)(pI + 1), (ushort)0x12, 0, ref dataBytes, ref errorDescription) == 0)
									{
										productName = Encoding.UTF8.GetString(dataBytes);
									}

									if (SMIClient.ReadISDU((uint)mod.APIndex, (byte)(pI + 1), (ushort)0x15, 0, ref dataBytes, ref errorDescription) == 0)
									{
										serialNumber = Encoding.UTF8.GetString(dataBytes);
									}

									if (SMIClient.ReadISDU((uint)mod.APIndex, (byte)(pI + 1), (ushort)0x16, 0, ref dataBytes, ref errorDescription) == 0)
									{
										hwRevision = Encoding.UTF8.GetString(dataBytes);
									}

									if (SMIClient.ReadISDU((uint)mod.APIndex, (byte)(pI + 1), (ushort)0x17, 0, ref dataBytes, ref errorDescription) == 0)
									{
										productKey = Encoding.UTF8.GetString(dataBytes);
									}
								}
							}

							// Extended Port Status with masked port qualifier
							IOLPortStatusExtended portStatusExt = null;
							// Parameter 20777 is only read when a software revision was read for
							// this module and GenHelpers.IsVersionEqualLater accepts it against
							// "v1.5.5". Otherwise portStatusExt stays null.
							if (mod.SWRevision != "")
							{
								if (GenHelpers.IsVersionEqualLater(mod.SWRevision, "v1.5.5"))
								{
									if (ENGPClient.ReadAPParameter(mod.APIndex, 20777, (ushort)pI, ref dataBytes, ref errorDescription) != 0)
									{
										CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20777 at module with index '{mod.APIndex}': {errorDescription}");
									}
									else
									{
										// The reply length selects how many 32-bit fields exist:
										// 44 or more bytes fill eight fields (offsets 12 to 40),
										// 32 to 43 bytes fill five, and 28 to 31 bytes fill four.
										// The missing fields are passed as zero.
										if (dataBytes != null && dataBytes.Count() >= 28)
										{
											if (dataBytes.Count() >= 44)
											{
												portStatusExt = new IOLPortStatusExtended(
													dataBytes[0], dataBytes[1], dataBytes[2], dataBytes[3]
													, dataBytes[4], dataBytes[5], dataBytes[6], dataBytes[8]
													, dataBytes[9], dataBytes[10], dataBytes[11]
													, BitConverter.ToUInt32(dataBytes, 12)
													, BitConverter.ToUInt32(dataBytes, 16)
													, BitConverter.ToUInt32(dataBytes, 20)
													, BitConverter.ToUInt32(dataBytes, 24)
													, BitConverter.ToUInt32(dataBytes, 28)
													, BitConverter.ToUInt32(dataBytes, 32)
													, BitConverter.ToUInt32(dataBytes, 36)
													, BitConverter.ToUInt32(dataBytes, 40)
												);
											}
											else if (dataBytes.Count() >= 32)
											{
												// Example: a 32-byte reply supplies the fields at
												// offsets 12, 16, 20, 24 and 28. The last three
												// arguments are zero.
												portStatusExt = new IOLPortStatusExtended(
													dataBytes[0], dataBytes[1], dataBytes[2], dataBytes[3]
													, dataBytes[4], dataBytes[5], dataBytes[6], dataBytes[8]
													, dataBytes[9], dataBytes[10], dataBytes[11]
													, BitConverter.ToUInt32(dataBytes, 12)
													, BitConverter.ToUInt32(dataBytes, 16)
													, BitConverter.ToUInt32(dataBytes, 20)
													, BitConverter.ToUInt32(dataBytes, 24)
													, BitConverter.ToUInt32(dataBytes, 28)
													, 0, 0, 0
												);
											}
											else
											{
												portStatusExt = new IOLPortStatusExtended(
													dataBytes[0], dataBytes[1], dataBytes[2], dataBytes[3]
													, dataBytes[4], dataBytes[5], dataBytes[6], dataBytes[8]
													, dataBytes[9], dataBytes[10], dataBytes[11]
													, BitConverter.ToUInt32(dataBytes, 12)
													, BitConverter.ToUInt32(dataBytes, 16)
													, BitConverter.ToUInt32(dataBytes, 20)
													, BitConverter.ToUInt32(dataBytes, 24)
													, 0, 0, 0, 0
												);
											}
										}
										else
										{
											CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20777. Output Data Length is < 28. Check module or ENGP implemenation.");
										}
									}
								}
							}

							// The port number passed is pI + 1, which ParameterUpdate later turns
							// back into the subindex by subtracting one.
							iolDevices.Add(new IOLDevice((pI + 1), iolmode, iolstatus, iolbaudrate, vendorid, deviceid, cycletime
																										, ps, vendorName, "", productName, serialNumber, hwRevision, productKey
																										, portStatusExt, mod));
						}

						// Replaces the whole list, so ParameterUpdate updates these new device
						// objects from now on.
						mod.IOLDeviceList = iolDevices;
					}
				}
				catch (Exception) { }
			}

			// Both clients are closed after all modules are done. The SMI client is only closed if
			// it was opened successfully.
			ENGPClient.Close();
			if (isSMIComActivated)
			{
				SMIClient.Close();
			}
		}

		/// <summary>
		/// Stops live analysis and releases its timer, wait handle and ENGP connection. Any
		/// exception is swallowed, so the method never throws.
		/// </summary>
		private void ClearLiveAnalysisTimer()
		{
			try
			{
				// The button text and running flag are reset first, so the UI shows a stopped
				// state even if the cleanup below fails.
				APAnalysisStartButton = "Start Analysis";

				xAPAnalysisRunning = false;

				// Everything inside this block runs only while a timer exists. Setting evmTimer to
				// null makes repeated calls do nothing beyond the UI reset.
				if (evmTimer != null)
				{
					evmTimer.Enabled = false;
					evmTimer.Stop();
					// Waits up to two seconds for a running measurement to release the handle
					// before timer and handle are disposed. After the timeout the disposal goes
					// ahead anyway.
					_evm_measurement_semaphore.WaitOne(2000);
					evmTimer.Dispose();
					evmTimer = null;
					_evm_measurement_semaphore.Dispose();
					_evm_measurement_semaphore = null;
					// The ENGP connection is closed here as well, so ParameterUpdate returns early
					// until something reconnects the client.
					ENGPClient?.Close();
				}
			}
			catch { }
		}
	}
}
