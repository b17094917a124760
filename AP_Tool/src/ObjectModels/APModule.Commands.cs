/*
 * Commands and helpers of APModule that exchange data with an AP module through the ENGx client:
 * reading every parameter, forcing outputs, starting a firmware update and decoding process data
 * into channel values. Each method that talks to the device first opens the client with Init and
 * ends with Close. Between those calls it reads or writes AP parameters addressed by module index,
 * parameter number and instance. UpdateInputs and UpdateOutputs turn raw byte arrays into IOData
 * channel values with the same packing rules: each IOData starts at byte BitOffset/8, and its
 * channels follow one another at 1, 4, 8 or 16 bits per item.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

namespace AP_Tool.ObjectModels
{
    public partial class APModule : ObservableObject
    {
		//----------------------------------------COMMANDS-----------------------------------------
		#region COMMANDS
		[RelayCommand]
        public void ReadAllParas()
        {
            // Without a client nothing can be read, so the command only logs an error.
            if (_engx_client == null)
            {
                CreateLogEntry(LogLevel.Error, "No ENGx connection available.");
                return;
            }
            ENGPv2_Handling.CertificationInfo certInfo = new ENGPv2_Handling.CertificationInfo();
            try
            {
                //Read all para one time!
                string error = "";
                // Init must succeed before any ReadAPParam call, because each parameter read goes
                // through this same opened client.
                if (_engx_client.Init(apNetworkModelRef.DevMode, ref error, apNetworkModelRef.ENGTOption, ref certInfo) != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + error);
                    return;
                }
                // Walks every instance of every parameter so that each instance is read once. The
                // user's instance selection is saved first and restored afterwards.
                foreach (ParameterGroup paraGroup in Parameters)
                {
                    foreach (ParameterApdd para in paraGroup.Parameters)
                    {
                        ushort selectedInstance = para.SelectedInstance;
                        // If the saved selection is not a valid instance, the first instance is
                        // restored instead. With an empty Instances list, FirstOrDefault gives 0.
                        if (para.Instances.IndexOf(selectedInstance) == -1)
                            selectedInstance = para.Instances.FirstOrDefault();
                        foreach (ushort instance in para.Instances)
                        {
                            // ReadAPParam reads whichever instance is selected, so the selection
                            // is switched before each read.
                            para.SelectedInstance = instance;
                            para.ReadAPParam();
                        }
                        para.SelectedInstance = selectedInstance;
                    }
                }
            }
            catch { }
            // Runs after the try block, so the client is closed even when a read throws. An
            // exception only ends the remaining reads early.
            _engx_client.Close();
        }

        [RelayCommand]
        private void ForceOutputs()
        {
            ENGPv2_Handling.CertificationInfo certInfo = new ENGPv2_Handling.CertificationInfo();

            try
            {
                string error = "";
                // The null check comes first, so Init is never called on a missing client. The
                // short-circuit also sends a null client into the same error log.
                if (_engx_client == null || _engx_client.Init(apNetworkModelRef.DevMode, ref error, apNetworkModelRef.ENGTOption, ref certInfo) != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + error);
                    return;
                }
                // Reads instances 0 to 139 of parameters 20081 and 20082, changes them and writes
                // every instance back in the same order.
                if (ModuleCode == 142) //PDO Module        
                {
                    //Check PDO Bits
                    List<byte[]> outData = new List<byte[]>();
                    List<byte[]> INData = new List<byte[]>();
                    // Each instance i is read into list position i. The write loop below relies on
                    // this to pair outData[i] and INData[i] with instance i.
                    for (ushort i = 0; i < 140; i++)
                    {
                        byte[] tmpOutInstance = null;
                        byte[] tmpINInstance = null;
                        _engx_client.ReadAPParameter(APIndex, 20081, i, ref tmpOutInstance, ref error);
                        _engx_client.ReadAPParameter(APIndex, 20082, i, ref tmpINInstance, ref error);
                        outData.Add(tmpOutInstance);
                        INData.Add(tmpINInstance);
                    }
                    //for PDO Module (CPX-AP-I-xxx-PDO)
                    foreach (byte[] tmpData in outData)
                        for (int i = 0; i < tmpData.Length; i++)
                            if (EnableForceMode) tmpData[i] = 0xFF;
                            else tmpData[i] = 0x00;

                    // Only the IOData with Offset 0 is copied. Its channel i goes to instance i,
                    // and byte j of that channel goes to byte j of the instance's 20082 data. Any
                    // other Offset is ignored.
                    if (IODataOut != null)
                        foreach (IOData tmpIO in IODataOut)
                            if (tmpIO.Offset == 0)
                                for (int i = 0; i < tmpIO.Channels.Count; i++)
                                    for (int j = 0; j < tmpIO.Channels[i].Bytes.Count; j++)
                                        INData[i][j] = tmpIO.Channels[i].Bytes[j].ByteValue;

                    for (ushort i = 0; i < 140; i++)
                    {
                        _engx_client.WriteAPParameter(APIndex, 20081, i, outData[i], out error);
                        _engx_client.WriteAPParameter(APIndex, 20082, i, INData[i], out error);
                    }
                }
                else if (Helper.APHelpers.IsIOLModule(ModuleCode) || IOLinkSupport)
                {
                    //Check PDO Bits
                    List<byte[]> outData = new List<byte[]>();
                    List<byte[]> inData = new List<byte[]>();
                    // Same read–modify–write pattern as the branch above, but over instances 0 to
                    // 3 only.
                    for (ushort i = 0; i < 4; i++)
                    {
                        byte[] tmpOutInstance = null;
                        byte[] tmpInInstance = null;
                        _engx_client.ReadAPParameter(APIndex, 20081, i, ref tmpOutInstance, ref error);
                        _engx_client.ReadAPParameter(APIndex, 20082, i, ref tmpInInstance, ref error);
                        outData.Add(tmpOutInstance);
                        inData.Add(tmpInInstance);
                    }
                    //for IOL Module (CPX-AP-I-xxx-IOL)
                    foreach (byte[] tmpData in outData)
                        for (int i = 0; i < tmpData.Length; i++)
                            if (EnableForceMode) tmpData[i] = 0xFF;
                            else tmpData[i] = 0x00;

                    // The else binds to the Offset == 0 test. So Offset 0 copies every byte of
                    // channel i into instance i, and Offset 4 copies only byte 0 of channel i into
                    // byte 32 of instance i.
                    if (IODataOut != null)
                        foreach (IOData tmpIO in IODataOut)
                            if (tmpIO.Offset == 0)
                                for (int i = 0; i < tmpIO.Channels.Count; i++)
                                    for (int j = 0; j < tmpIO.Channels[i].Bytes.Count; j++)
                                        inData[i][j] = tmpIO.Channels[i].Bytes[j].ByteValue;
                            else if (tmpIO.Offset == 4)
                                for (int i = 0; i < tmpIO.Channels.Count; i++)
                                    inData[i][32] = tmpIO.Channels[i].Bytes[0].ByteValue;

                    for (ushort i = 0; i < 4; i++)
                    {
                        _engx_client.WriteAPParameter(APIndex, 20081, i, outData[i], out error);
                        _engx_client.WriteAPParameter(APIndex, 20082, i, inData[i], out error);
                    }
                }
                else
                {
                    // Modules that are neither of the above kinds use instance 0 of 20081 and
                    // 20082 only, and place channel values by each IOData's BitOffset.
                    byte[] forceOut = null;
                    byte[] procDataIn = null;
                    _engx_client.ReadAPParameter(APIndex, 20081, 0, ref forceOut, ref error);
                    _engx_client.ReadAPParameter(APIndex, 20082, 0, ref procDataIn, ref error);

                    // Every byte of the 20081 data becomes 0xFF when force mode is on, or 0x00
                    // when it is off. The same fill is used in all three branches.
                    for (int i = 0; i < forceOut.Length; i++)
                        if (EnableForceMode) forceOut[i] = 0xFF;
                        else forceOut[i] = 0x00;
                    if (IODataOut != null)
                    {
                        foreach (IOData tmpIO in IODataOut)
                        {
                            if ((tmpIO.Channels != null) && (tmpIO.Channels.Count > 0))
                            {
                                int byteCounter = 0;
                                bool Success = false;
                                // The packing is chosen from the first channel's width alone.
                                // Every channel of this IOData is assumed to have that width, and
                                // widths other than 1, 4, 8 or 16 write nothing.
                                switch (tmpIO.Channels[0].ChannelWidth)
                                {
                                    case 1:
                                        // Inside the switch, continue moves straight on to the
                                        // next IOData.
                                        if (tmpIO.Channels[0].Bools == null) continue;
                                        // The array is sized from the first channel's Bools count,
                                        // so every channel is assumed to hold the same number of
                                        // bools.
                                        bool[] boolValues = new bool[tmpIO.Channels.Count * tmpIO.Channels[0].Bools.Count];
                                        for (int i = 0; i < tmpIO.Channels.Count; i++)
                                            for (int j = 0; j < tmpIO.Channels[i].Bools.Count; j++)
                                                boolValues[byteCounter++] = tmpIO.Channels[i].Bools[j].BoolValue;

                                        // The bools are packed into bytes and copied starting at
                                        // byte BitOffset/8. Any part of BitOffset below a byte
                                        // boundary is dropped by the integer division.
                                        byte[] tmpByteValue = Helper.GenHelpers.encodebool(boolValues);
                                        for (int i = 0; i < tmpByteValue.Length; i++)
                                        {
                                            // Stops copying as soon as a byte would land past the
                                            // end of procDataIn. Bytes before that point are
                                            // already written.
                                            if ((i + (tmpIO.BitOffset / 8)) >= procDataIn.Length)
                                            {
                                                CreateLogEntry(LogLevel.Error, "Check implementation for force mode for module with modulecode: " + ModuleCode);
                                                break;
                                            }
                                            else procDataIn[i + (tmpIO.BitOffset / 8)] = tmpByteValue[i];
                                        }
                                        break;
                                    case 4:
                                        byteCounter = 0;
                                        Success = false;
                                        // Two 4-bit values share one byte. An even counter fills
                                        // the low nibble and an odd counter the high nibble, and
                                        // the other nibble is kept each time. Example: BitOffset 8
                                        // and byteCounter 3 give byte 3/2 + 1 = 2, high nibble.
                                        for (int i = 0; i < tmpIO.Channels.Count; i++)
                                        {
                                            for (int j = 0; j < tmpIO.Channels[i].Bytes.Count; j++)
                                            {
                                                if ((byteCounter / 2 + (tmpIO.BitOffset / 8)) >= procDataIn.Length)
                                                {
                                                    // Success is set when the target byte falls outside
                                                    // procDataIn. The check below then ends the channel
                                                    // loop as well.
                                                    Success = true;
                                                    CreateLogEntry(LogLevel.Error, "Check implementation for force mode for module with modulecode: " + ModuleCode);
                                                    break;
                                                }
                                                if (byteCounter % 2 == 0) procDataIn[byteCounter / 2 + (tmpIO.BitOffset / 8)] = (byte)((procDataIn[byteCounter / 2 + (tmpIO.BitOffset / 8)] & 0xF0) | (tmpIO.Channels[i].Bytes[j].ByteValue & 0x0F));
                                                else procDataIn[byteCounter / 2 + (tmpIO.BitOffset / 8)] = (byte)((procDataIn[byteCounter / 2 + (tmpIO.BitOffset / 8)] & 0x0F) | ((tmpIO.Channels[i].Bytes[j].ByteValue & 0x0F) << 4));
                                                ++byteCounter;
                                            }
                                            if (Success)
                                                break;
                                        }
                                        break;
                                    case 8:
                                        byteCounter = 0;
                                        Success = false;
                                        // One byte per value, written one after another from byte
                                        // BitOffset/8. Example: BitOffset 16 and byteCounter 2
                                        // give byte 4.
                                        for (int i = 0; i < tmpIO.Channels.Count; i++)
                                        {
                                            for (int j = 0; j < tmpIO.Channels[i].Bytes.Count; j++)
                                            {
                                                if ((byteCounter + (tmpIO.BitOffset / 8)) >= procDataIn.Length)
                                                {
                                                    Success = true;
                                                    CreateLogEntry(LogLevel.Error, "Check implementation for force mode for module with modulecode: " + ModuleCode);
                                                    break;
                                                }
                                                procDataIn[byteCounter + (tmpIO.BitOffset / 8)] = tmpIO.Channels[i].Bytes[j].ByteValue;
                                                ++byteCounter;
                                            }
                                            if (Success)
                                                break;
                                        }
                                        break;
                                    case 16:
                                        byteCounter = 0;
                                        Success = false;
                                        for (int i = 0; i < tmpIO.Channels.Count; i++)
                                        {
                                            for (int j = 0; j < tmpIO.Channels[i].Words.Count; j++)
                                            {
                                                // A word needs two bytes, so the check is made on
                                                // the second byte. byteCounter counts bytes here and
                                                // grows by 2 per word.
                                                if ((byteCounter + 1 + (tmpIO.BitOffset / 8)) >= procDataIn.Length)
                                                {
                                                    Success = true;
                                                    CreateLogEntry(LogLevel.Error, "Check implementation for force mode for module with modulecode: " + ModuleCode);
                                                    break;
                                                }
                                                // Low byte first, then high byte.
                                                procDataIn[byteCounter + (tmpIO.BitOffset / 8)] = (byte)(tmpIO.Channels[i].Words[j].WordValue & 0xFF);
                                                procDataIn[byteCounter + (tmpIO.BitOffset / 8) + 1] = (byte)((tmpIO.Channels[i].Words[j].WordValue >> 8) & 0xFF);
                                                byteCounter += 2;
                                            }
                                            if (Success) break;
                                        }
                                        break;
                                    default: break;
                                }
                            }
                        }
                    }
                    // Both buffers go back to instance 0. The result codes returned in error are
                    // not checked.
                    _engx_client.WriteAPParameter(APIndex, 20082, 0, procDataIn, out error);
                    _engx_client.WriteAPParameter(APIndex, 20081, 0, forceOut, out error);
                }
            }
            catch { }
            _engx_client.Close();
        }

        [RelayCommand]
        private void UpdateFirmware()
        {
            // A running online session is switched off and given 300 ms before the update starts.
            if (apNetworkModelRef.Online)
            {
                apNetworkModelRef.Online = false;
                Thread.Sleep(300);
            }
            // Marks this module as the selected item in the network model before the worker
            // starts.
            apNetworkModelRef.SelectedItem = this;
            Thread worker = null;
            // UseEngt values below 2 run UpdateFirmwareWorker, and any higher value runs
            // UpdateFirmwareENGT. Both run on this new thread, not on the caller's.
            if (apNetworkModelRef.UseEngt < 2) worker = new Thread(UpdateFirmwareWorker);
            else worker = new Thread(UpdateFirmwareENGT);
            worker.IsBackground = true;
            worker.Name = "FWUpdate";
            worker.Priority = ThreadPriority.Highest;
            // The apartment state must be set before Start. A background thread does not keep the
            // process alive once the foreground threads end.
            worker.SetApartmentState(ApartmentState.STA);
            worker.Start();
        }
		#endregion

		//--------------------------------------------FUNCTIONS-----------------------------------------
		#region FUNCTIONS
		public void UpdateInputs(byte[] tmpInputData)
		{
			//get device specific input data
			try
			{
				// If the module has no input layout, the data is ignored.
				if (IODataIn == null) return;
				foreach (IOData tmpIO in IODataIn)
				{
					// The counter restarts for each IOData and runs on across all of its channels.
					// It counts items, not bytes: bits for width 1, nibbles for width 4, bytes for
					// width 8 and words for width 16.
					uint byteCounter = 0;
					foreach (Channel chan in tmpIO.Channels)
					{
						switch (chan.ChannelWidth)
						{
							case 1:
								if (chan.Bools != null)
									for (int i = 0; i < chan.Bools.Count; i++)
									{
										// Bit byteCounter of this IOData sits in byte BitOffset/8
										// + byteCounter/8 at bit byteCounter%8. Example: BitOffset
										// 16 and byteCounter 10 give byte 3, bit 2. Bits past the
										// end of the data leave their value unchanged.
										if (tmpInputData.Length > ((tmpIO.BitOffset / 8) + (byteCounter / 8)))
											chan.Bools[i].BoolValue = Convert.ToBoolean(tmpInputData[(tmpIO.BitOffset / 8) +
																		(byteCounter / 8)] & (0x01 << (int)(byteCounter % 8)));
										++byteCounter;
									}
								break;
							case 4:
								for (int i = 0; i < chan.Bytes.Count; i++)
								{
									if (tmpInputData.Length > ((tmpIO.BitOffset / 8) + (byteCounter / 2)))
									{
										// An even nibble index takes the low 4 bits of the byte,
										// an odd one the high 4 bits.
										if (byteCounter % 2 == 0)
											chan.Bytes[i].ByteValue = (byte)(tmpInputData[(tmpIO.BitOffset / 8) + (byteCounter / 2)] & 0x0F);
										else
											chan.Bytes[i].ByteValue = (byte)((tmpInputData[(tmpIO.BitOffset / 8) + (byteCounter / 2)]) >> 4);
									}
									++byteCounter;
								}
								break;
							case 8:
								for (int i = 0; i < chan.Bytes.Count; i++)
								{
									if (tmpInputData.Length > ((tmpIO.BitOffset / 8) + byteCounter))
										chan.Bytes[i].ByteValue = tmpInputData[(tmpIO.BitOffset / 8) + byteCounter];
									++byteCounter;
								}
								break;
							case 16:
								for (int i = 0; i < chan.Words.Count; i++)
								{
									// The word starts at byte BitOffset/8 + 2·byteCounter and is
									// read as a signed 16-bit value in the machine's byte order.
									// If an exception is thrown, the catch below ends the whole
									// update silently.
									if (tmpInputData.Length > ((tmpIO.BitOffset / 8) + (byteCounter * 2))) chan.Words[i].WordValue = BitConverter.ToInt16(tmpInputData, ((int)tmpIO.BitOffset / 8) + ((int)byteCounter * 2));
									++byteCounter;
								}
								break;
							default: break;
						}
					}
				}
			}
			catch
			{

			}
		}
		/// <summary>
		/// Reads the module's output data (parameter 20096) from the master, using this module's
		/// APIndex as the instance, and decodes it with UpdateOutputs.
		/// </summary>
		private void ReadOutputs()
		{
			if (_engx_client == null)
			{
				CreateLogEntry(LogLevel.Error, "No ENGx connection available.");
				return;
			}
			string error;
			ENGPv2_Handling.CertificationInfo certInfo = new ENGPv2_Handling.CertificationInfo();
			try
			{
				error = "";
				// When apNetworkModelRef is null, Init is skipped. The read below then throws, and
				// the catch handles it.
				if (apNetworkModelRef != null && _engx_client.Init(apNetworkModelRef.DevMode, ref error, apNetworkModelRef.ENGTOption, ref certInfo) != 0)
				{
					CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + error);
					return;
				}
				byte[] outdata = null;
				if (_engx_client.ReadAPParameter(apNetworkModelRef.APIndexMaster, 20096, APIndex, ref outdata, ref error) == 0)
					UpdateOutputs(outdata);
			}
			catch { }
			_engx_client.Close();
		}
		/// <summary>
		/// Decodes data into the IODataOutPLC channels with exactly the same packing as
		/// UpdateInputs.
		/// </summary>
		public void UpdateOutputs(byte[] tmpOutputData)
		{
			try
			{
				foreach (IOData tmpIO in IODataOutPLC)
				{
					uint byteCounter = 0;
					foreach (Channel chan in tmpIO.Channels)
					{
						switch (chan.ChannelWidth)
						{
							case 1:
								{
									if (chan.Bools != null)
										for (int i = 0; i < chan.Bools.Count; i++)
										{
											if (tmpOutputData.Length > ((tmpIO.BitOffset / 8) + (byteCounter / 8)))
												chan.Bools[i].BoolValue = Convert.ToBoolean(tmpOutputData[(tmpIO.BitOffset / 8) +
																			(byteCounter / 8)] & (0x01 << (int)(byteCounter % 8)));
											++byteCounter;
										}
									break;
								}
							case 4:
								{
									for (int i = 0; i < chan.Bytes.Count; i++)
									{
										if (tmpOutputData.Length > ((tmpIO.BitOffset / 8) + (byteCounter / 2)))
										{
											if (byteCounter % 2 == 0)
												chan.Bytes[i].ByteValue = (byte)(tmpOutputData[(tmpIO.BitOffset / 8) + (byteCounter / 2)] & 0x0F);
											else
												chan.Bytes[i].ByteValue = (byte)((tmpOutputData[(tmpIO.BitOffset / 8) + (byteCounter / 2)]) >> 4);
										}
										++byteCounter;
									}
									break;
								}
							case 8:
								{
									for (int i = 0; i < chan.Bytes.Count; i++)
									{
										if (tmpOutputData.Length > ((tmpIO.BitOffset / 8) + byteCounter))
											chan.Bytes[i].ByteValue = tmpOutputData[(tmpIO.BitOffset / 8) + byteCounter];
										++byteCounter;
									}
									break;
								}
							case 16:
								{
									for (int i = 0; i < chan.Words.Count; i++)
									{
										if (tmpOutputData.Length > ((tmpIO.BitOffset / 8) + (byteCounter * 2))) chan.Words[i].WordValue = BitConverter.ToInt16(tmpOutputData, ((int)tmpIO.BitOffset / 8) + ((int)byteCounter * 2));
										++byteCounter;
									}
									break;
								}
							default: break;
						}
					}
				}
			}
			catch
			{

			}
		}
		/// <summary>
		/// Polls the master once for this module's input data (20098) and output data (20096). Each
		/// result is stored and decoded, but only when the system state is 3 or higher.
		/// </summary>
		private void ProcessDataUpdate()
		{
			string error = "";
			if (_engx_client == null) return;
			byte[] value = null;
			ENGPv2_Handling.CertificationInfo certInfo = new ENGPv2_Handling.CertificationInfo();

			try
			{
				// Uses the Init overload without DevMode. A failed Init returns silently, without
				// a log entry or Close.
				if (_engx_client.Init(ref error, ApNetworkModelRef.ENGTOption, ref certInfo) != 0) return;
				// The initial 3 is only a starting value. The state used is the one set by a
				// successful GetAPSystemState call.
				ushort systemState = 3;
				if (_engx_client.GetAPSystemState(0, ref systemState, ref error) != 0)
				{
					CreateLogEntry(LogLevel.Error, "Failed to get system state: " + error);
				}
				else if (systemState >= 3)
				{
					if (_engx_client.ReadAPParameter(apNetworkModelRef.APIndexMaster, 20098, APIndex, ref value, ref error) != 0)
					{
						CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20098: " + error);
					}
					else if (value != null)
					{
						// A new array is stored, so ProcessDataIn does not share the buffer that
						// is passed again into the next read.
						byte[] procData = new byte[value.Length];
						Array.Copy(value, procData, value.Length);
						ProcessDataIn = procData;
						UpdateInputs(procData);
					}
					// The same value variable is passed again. A failed input read does not stop
					// the output read.
					if (_engx_client.ReadAPParameter(apNetworkModelRef.APIndexMaster, 20096, APIndex, ref value, ref error) != 0)
					{
						CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20096: " + error);
					}
					else if (value != null)
					{
						byte[] procData = new byte[value.Length];
						Array.Copy(value, procData, value.Length);
						ProcessDataOut = procData;
						UpdateOutputs(procData);
					}
				}
				else
				{
					// Below state 3 no process data is read. The log gives the state number.
					CreateLogEntry(LogLevel.Warning, string.Format("System state is in state {0}: Not able to exchange process data (in case of EtherCAT, please connect to a plc!).", systemState));
				}
			}
			catch (Exception ex) { CreateLogEntry(LogLevel.Error, "Exception occured: " + ex.Message); }
			_engx_client.Close();
		}

		public void UpdateProfinet(string ip, StringBuilder fwPath, out bool xFailed)
        {
            // The helper does the update and returns a status text. The text is logged as Error
            // when xFailed is set and as Info otherwise.
            Helper.GenHelpers.UpdateProfinet(ip, fwPath, out xFailed, out string Message);
            if (xFailed) CreateLogEntry(LogLevel.Error, Message);
            else CreateLogEntry(LogLevel.Info, Message);
        }
		#endregion
	}
}
