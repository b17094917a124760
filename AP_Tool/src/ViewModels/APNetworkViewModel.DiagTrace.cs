/*
 * Reads a diagnosis trace from the AP master, or from target 0 when asked for localhost, through
 * the ENGP client and turns it into lists of APDiagnosticTraceEntry for the view model. Parameter
 * 20192 is first read at instance 0 to learn the entry count, then at instances 1..N. Each raw
 * frame is split into a 32-byte header mapped onto APNotificationFrame and a tail of additional
 * info. UpdateDiagTrace can read entries in parallel and split them at a marker entry into a
 * current trace and a history trace, and for some older masters it fetches history through CISend
 * text commands instead. ShowDiagTrace is the bound command that calls UpdateDiagTrace and pushes
 * the results into the displayed collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using System.Windows;
using System.Net.NetworkInformation;
using static System.Collections.Specialized.BitVector32;
using CommunityToolkit.Mvvm.Messaging;
using SMITCP_Handling;
using AP_Tool.Views;
using Zallevia.CustomControls;

namespace AP_Tool.ViewModels
{
    public partial class APNetworkViewModel : ObservableObject
    {
        //*************************************************
        // PUBLIC METHODS
        //*************************************************
        public void UpdateDiagTraceAsync(bool localhost, out List<APDiagnosticTraceEntry> diagTrace)
        {
            // Runs synchronously on the caller's thread and fills diagTrace in entry order,
            // stopping early on cancellation or once a marker diagnostic id is parsed. A failed
            // read adds nothing, a response shorter than 32 bytes adds an empty
            // APDiagnosticTraceEntry, and a parse exception is logged and skipped, so list
            // positions need not match entry numbers.
            SystemReachable = !SystemReachable;
            // Assigned before the try so the out parameter holds an empty list on every early
            // return below.
            diagTrace = new List<APDiagnosticTraceEntry>();

            try
            {
                string msg = "";
                byte[] rData = null; ;
                // Parameter target is 0 when localhost is true, otherwise the master index
                // _apindexmaster.
                ushort tmpID = 0;
                if (!localhost)
                {
                    tmpID = _apindexmaster;
                }

                // A non-zero result means failure, with msg holding the reason; this exit comes
                // before any read, so no Close is issued on it.
                if (ENGPClient.Init(DevMode, ref msg, ENGTOption, ref certificationInfo) != 0)
                {
                    SystemReachable = false;
                    CreateLogEntry(LogLevel.Error, $"Failed to connect to USB adapter/AP master: {msg}");
                    CreateLogEntry(LogLevel.Info, "Diagnosis trace is not up to date!");
                    return;
                }

                SystemReachable = true;

                //Get diag no. of entries using param instance 0
                if (_engpclient.ReadAPParameter(tmpID, 20192, 0, ref rData, ref msg) != 0)
                {
                    // The early returns below leave the method before the Close call at its end,
                    // so each one closes the client itself first.
                    _engpclient.Close();
                    CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20192: {msg}");
                    return;
                }

                // Instance 0 must hold exactly a 2-byte entry count; any other size aborts before
                // any entry is read.
                if (rData.Count() != 2)
                {
                    _engpclient.Close();
                    CreateLogEntry(LogLevel.Error, "Size of Instance 0 of param 20192 not equal to 2 bytes.");
                    return;
                }


                //Detect No of entries
                ushort noOfEntries = BitConverter.ToUInt16(rData, 0);

                //start update Diag trace until param update process has been canceled
                for (int i = 1; i <= noOfEntries; i++)
                {
                    // Cancellation is only checked when tokenSourceUpdateAPSystem exists, and only
                    // between reads, so a read already in progress always completes.
                    if (tokenSourceUpdateAPSystem != null)
                    {
                        if (tokenSourceUpdateAPSystem.Token.IsCancellationRequested) break;
                    }

                    //Get entry
                    if (_engpclient.ReadAPParameter(tmpID, 20192, (ushort)i, ref rData, ref msg) == 0)
                    {   //Read APParm entry was successfull
                        if (rData.Count() >= 32) //minimum is timestamp(8)+notid(4)+srcid(4)+idx(2)+subidx(2)+domain(1)+sev(1)+off(2)+len(2)+txtcode(6) = 32 byte, everything must be fine
                        {
                            try
                            {
                                byte[] tmp_add_info = null;
                                //Convert byte array to usable data
                                APNotificationFrame tmp = new APNotificationFrame();

                                // Bytes past the 32-byte header become additional info; e.g. a
                                // 40-byte response gives an 8-byte array copied from offset 32,
                                // while exactly 32 bytes leaves it null.
                                if (rData.Count() - 32 > 0)
                                {
                                    //Extract additional info from frame
                                    tmp_add_info = new byte[rData.Count() - 32];
                                    Array.Copy(rData, 32, tmp_add_info, 0, rData.Count() - 32);
                                }
                                else
                                {
                                    tmp_add_info = null;
                                }

                                // The whole response, tail included, is passed to
                                // ByteArrayToStructure, which fills the frame from its leading
                                // bytes.
                                tmp = (APNotificationFrame)GenHelpers.ByteArrayToStructure(rData, tmp);
                                // The loop counter is stored as the entry number; ParentModel's
                                // diagnostic id table is passed when a parent exists, otherwise
                                // null.
                                diagTrace.Add(new APDiagnosticTraceEntry(i, tmp, tmp_add_info, ParentModel != null ? ParentModel.APDiagnosticIds : null));

                                //check if reset or diag buffer full
                                if (tmp.DiagnosticId == 0xb000140 || tmp.DiagnosticId == 0xd0101dd)
                                {
                                    // The marker entry itself stays as the last list element;
                                    // instances after it are not read.
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A parse failure drops only this entry and the loop goes on with
                                // the next instance.
                                CreateLogEntry(LogLevel.Error, $"Failed to parse diagnosis trace entry. {ex.Message}");
                            }
                        }
                        else
                        {
                            diagTrace.Add(new APDiagnosticTraceEntry());
                        }
                    }
                }

                //Calc relative timestamps
                for (int i = diagTrace.Count - 2; i >= 0; i--)
                {
                    // Each entry except the last gets the gap to the following entry as a TimeSpan
                    // in the invariant "c" format; e.g. if entry i is 3.5 s later than entry i+1
                    // it reads "00:00:03.5000000".
                    diagTrace[i].TimestampRelativePrevious = (diagTrace[i].TimestampOriginal - diagTrace[i + 1].TimestampOriginal).ToString("c");
                }
            }
            catch (Exception ex)
            {
                CreateLogEntry(LogLevel.Error, $"Exception occured at {GenHelpers.GetCurrentMethod()}: {ex.Message}");
            }

            // Reached after normal completion and after any exception caught above, but not after
            // the early returns.
            ENGPClient.Close();
        }

        public void UpdateDiagTrace(bool localhost, out List<APDiagnosticTraceEntry> diagTrace, out List<APDiagnosticTraceEntry> historyTrace, bool updateHistoryTrace)
        {
            // Fills diagTrace and historyTrace from parameter 20192, either with up to six
            // concurrent reads when ENGxParallel is set or one by one. For masters matched by the
            // module-code and revision checks below, a marker entry divides the buffer: entries up
            // to and including it form diagTrace and later ones historyTrace. When
            // updateHistoryTrace is false, entries past a known marker are left unread: the
            // sequential branch stops, and parallel tasks that see the marker already recorded
            // store empty entries. diagTrace is then renumbered, and for some older masters
            // historyTrace is filled from text commands.
            diagTrace = new List<APDiagnosticTraceEntry>();
            historyTrace = new List<APDiagnosticTraceEntry>();
            SystemReachable = !SystemReachable;
            // Null when no APList entry has APIndex equal to APIndexMaster; then no split and no
            // text-command history take place, and all entries land in diagTrace.
            APModule APMasterModule = APList.Where(e => e.APIndex == APIndexMaster).FirstOrDefault();

            try
            {
                string msg = "";
                byte[] rData = null;
                ushort tmpID = 0;
                if (!localhost)
                {
                    tmpID = _apindexmaster;
                }

                if (ENGPClient.Init(DevMode, ref msg, ENGTOption, ref certificationInfo) != 0)
                {
                    SystemReachable = false;
                    CreateLogEntry(LogLevel.Error, $"Failed to connect to USB adapter/AP master: {msg}");
                    CreateLogEntry(LogLevel.Info, "Diagnosis trace is not up to date!");
                    return;
                }

                SystemReachable = true;

                //Get diag no. of entries using param instance 0
                if (_engpclient.ReadAPParameter(tmpID, 20192, 0, ref rData, ref msg) != 0)
                {
                    // As in the sequential reader, these exits close the client themselves because
                    // the Close at the end of the method is not reached.
                    _engpclient.Close();
                    CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20192: {msg}");
                    return;
                }

                if (rData.Count() != 2)
                {
                    _engpclient.Close();
                    CreateLogEntry(LogLevel.Error, "Size of Instance 0 of param 20192 not equal to 2 bytes.");
                    return;
                }

                // Used only by the sequential branch: once set, later entries go to historyTrace
                // instead of diagTrace.
                bool switchToHistory = false;
                //Detect No of entries
                ushort noOfEntries = BitConverter.ToUInt16(rData, 0);

                if (ENGxParallel)
                {
                    var tasks = new List<System.Threading.Tasks.Task>();
                    
                    // At most six reads run at once: the loop blocks in Wait before starting each
                    // task, and every task releases its slot in its finally block.
                    SemaphoreSlim concurrencySemaphore = new SemaphoreSlim(6);

                    // Each task writes only its own slot, entry number minus one, so results stay
                    // in entry order whichever read finishes first.
                    APDiagnosticTraceEntry[] tmpDiagArray = new APDiagnosticTraceEntry[noOfEntries];

                    // Starts at the entry count, meaning no split, and is lowered by tasks to the
                    // smallest entry number holding a marker on a matching master; it becomes the
                    // split point after all tasks end.
                    int xPosHistory = noOfEntries;

                    //start read all Diag entries
                    for (int i = 1; i <= noOfEntries; i++)
                    {
                        concurrencySemaphore.Wait();
                        // The copy gives each task its own entry number; the for variable i is a
                        // single variable shared by all closures and would have moved on by the
                        // time a task runs.
                        int end = i;
                        System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                int _end = end;

                                // An entry is read when history is wanted or its number is not
                                // past the lowest marker recorded so far; otherwise an empty entry
                                // is stored. Because tasks run concurrently, entries started
                                // before the marker was parsed are still read.
                                if (xPosHistory <= 0 || _end <= xPosHistory || updateHistoryTrace)
                                {
                                    // A buffer local to the task, so concurrent reads do not share
                                    // the outer rData.
                                    byte[] rData = null;
                                    //Get entry
                                    if (_engpclient.ReadAPParameter(tmpID, 20192, (ushort)_end, ref rData, ref msg) == 0)
                                    {   //Read APParm entry was successfull
                                        if (rData.Count() >= 32) //minimum is timestamp(8)+notid(4)+srcid(4)+idx(2)+subidx(2)+domain(1)+sev(1)+off(2)+len(2)+txtcode(6) = 32 byte, everything must be fine
                                        {
                                            try
                                            {
                                                byte[] tmp_add_info = null;
                                                //Convert byte array to usable data
                                                APNotificationFrame tmp = new APNotificationFrame();

                                                if (rData.Count() - 32 > 0)
                                                {
                                                    //Extract additional info from frame
                                                    tmp_add_info = new byte[rData.Count() - 32];
                                                    Array.Copy(rData, 32, tmp_add_info, 0, rData.Count() - 32);
                                                }
                                                else
                                                {
                                                    tmp_add_info = null;
                                                }

                                                tmp = (APNotificationFrame)GenHelpers.ByteArrayToStructure(rData, tmp);

                                                tmpDiagArray[_end - 1] = new APDiagnosticTraceEntry(_end, tmp, tmp_add_info, ParentModel != null ? ParentModel.APDiagnosticIds : null);

                                                //check if reset or diag buffer full
                                                if (tmp.DiagnosticId == 0xb000140 || tmp.DiagnosticId == 0xd0101dd)
                                                {
                                                    if (APMasterModule != null)
                                                    {
                                                        // The marker sets a split point only for the listed
                                                        // module codes from the given software revision on,
                                                        // or for any master module code outside the listed
                                                        // set, with revisions compared by
                                                        // GenHelpers.IsVersionEqualLater.
                                                        if (((APMasterModule.ModuleCode.Equals(8323) || APMasterModule.ModuleCode.Equals(12421)) && GenHelpers.IsVersionEqualLater(APMasterModule.SWRevision, "v1.4.42"))
                                                            || ((APMasterModule.ModuleCode.Equals(8324) || APMasterModule.ModuleCode.Equals(8325) || APMasterModule.ModuleCode.Equals(12422)) && GenHelpers.IsVersionEqualLater(APMasterModule.SWRevision, "v1.5.41"))
                                                            || ((APMasterModule.ModuleCode.Equals(8321) || APMasterModule.ModuleCode.Equals(12417) || APMasterModule.ModuleCode.Equals(12418) || APMasterModule.ModuleCode.Equals(12419)) && GenHelpers.IsVersionEqualLater(APMasterModule.SWRevision, "v1.4.23"))
                                                            || ((APHelpers.IsAPMasterModule(APMasterModule.ModuleCode) && !(new List<int>() { 8321, 8322, 8323, 8324, 8325, 12417, 12418, 12419, 12421, 12422 }.Contains(APMasterModule.ModuleCode)))))
                                                        {
                                                            // Math.Min keeps the earliest marker when several
                                                            // tasks find one; e.g. markers at entries 7 and 4
                                                            // leave xPosHistory at 4.
                                                            xPosHistory = Math.Min(_end, xPosHistory);
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                CreateLogEntry(LogLevel.Error, $"Failed to parse diagnosis trace entry. {ex.Message}");
                                            }
                                        }
                                        else
                                        {
                                            tmpDiagArray[_end - 1] = new APDiagnosticTraceEntry();
                                        }
                                    }
                                    else
                                    {   //read APParm entry was not successful
                                        // A failed read still fills its slot with an empty entry,
                                        // so later slots keep their positions for the split.
                                        CreateLogEntry(LogLevel.Warning, "Failed to read diagnosis trace entry " + _end.ToString());
                                        tmpDiagArray[_end - 1] = new APDiagnosticTraceEntry();
                                    }
                                }
                                else
                                {
                                    tmpDiagArray[_end - 1] = new APDiagnosticTraceEntry();
                                }
                            }
                            catch (Exception)
                            {
                                //do nothing
                            }
                            finally
                            {
                                try
                                {
                                    // The release runs even when the read or the parse throws, so
                                    // the launching loop's Wait never loses a slot to a failed
                                    // task.
                                    concurrencySemaphore.Release();
                                }
                                catch (Exception)
                                {
                                    //do nothing
                                }
                            }
                        });
                        tasks.Add(task);
                    }
                    //wait for all tasks to finish
                    try
                    {
                        // WaitAll gives all tasks 10 seconds in total; on timeout the number of
                        // unfinished tasks is logged and processing continues with whatever slots
                        // are filled so far.
                        if (!System.Threading.Tasks.Task.WaitAll(tasks.ToArray(), 10000))
                        {
                            var notCompleted = tasks.Where(t => !t.IsCompleted);
                            CreateLogEntry(LogLevel.Error, $"UpdateDiagTrace task not finished. Missing tasks: {notCompleted.Count()}");
                        }
                    }
                    catch (AggregateException ex)
                    {
                        CreateLogEntry(LogLevel.Error, "Task exception for UpdateDiagTrace: " + ex.Message);
                    }


                    //replace entries that are empty with empty entry
                    for (int c = 0; c < tmpDiagArray.Length; c++)
                    {
                        // Slots stay null when parsing threw or a task had not finished, so they
                        // become empty entries before the array is split or copied.
                        if (tmpDiagArray[c] == null)
                        {
                            tmpDiagArray[c] = new APDiagnosticTraceEntry();
                        }
                    }
                    
                    //split the trace array
                    if (APMasterModule != null)
                    {
                        // Splitting applies to these module codes, to the listed ones only from a
                        // software revision on, and to master modules outside the listed set; any
                        // other master returns the whole array as diagTrace.
                        if (APMasterModule.ModuleCode.Equals(8323) || APMasterModule.ModuleCode.Equals(8324)
                        || APMasterModule.ModuleCode.Equals(8325) || APMasterModule.ModuleCode.Equals(8326)
                        || APMasterModule.ModuleCode.Equals(12421) || APMasterModule.ModuleCode.Equals(12422)
                        || ((APMasterModule.ModuleCode.Equals(8321) || APMasterModule.ModuleCode.Equals(12417) || APMasterModule.ModuleCode.Equals(12418) || APMasterModule.ModuleCode.Equals(12419)) && GenHelpers.IsVersionEqualLater(APMasterModule.SWRevision, "v1.4.23"))
                        || ((APHelpers.IsAPMasterModule(APMasterModule.ModuleCode) && !(new List<int>() { 8321, 8322, 8323, 8324, 8325, 12417, 12418, 12419, 12421, 12422 }.Contains(APMasterModule.ModuleCode)))))
                        {
                            // Example: 10 entries with the earliest marker at entry 4 give
                            // xPosHistory 4, so diagTrace holds entries 1 to 4, marker included,
                            // and historyTrace entries 5 to 10. With no marker, xPosHistory stays
                            // at the count and historyTrace is empty.
                            diagTrace = new ArraySegment<APDiagnosticTraceEntry>(tmpDiagArray, 0, xPosHistory).ToList();
                            historyTrace = new ArraySegment<APDiagnosticTraceEntry>(tmpDiagArray, xPosHistory, tmpDiagArray.Length - xPosHistory).ToList();
                        }
                        else
                        {
                            diagTrace = tmpDiagArray.ToList();
                        }
                    }
                    else
                    {
                        diagTrace = tmpDiagArray.ToList();
                    }
                }
                else
                {
                    //start update Diag trace
                    for (int i = 1; i <= noOfEntries; i++)
                    {
                        //Get entry
                        if (_engpclient.ReadAPParameter(tmpID, 20192, (ushort)i, ref rData, ref msg) == 0)
                        {   //Read APParm entry was successfull
                            if (rData.Count() >= 32) //minimum is timestamp(8)+notid(4)+srcid(4)+idx(2)+subidx(2)+domain(1)+sev(1)+off(2)+len(2)+txtcode(6) = 32 byte, everything must be fine
                            {
                                try
                                {
                                    byte[] tmp_add_info = null;
                                    //Convert byte array to usable data
                                    APNotificationFrame tmp = new APNotificationFrame();

                                    if (rData.Count() - 32 > 0)
                                    {
                                        //Extract additional info from frame
                                        tmp_add_info = new byte[rData.Count() - 32];
                                        Array.Copy(rData, 32, tmp_add_info, 0, rData.Count() - 32);
                                    }
                                    else
                                    {
                                        tmp_add_info = null;
                                    }

                                    tmp = (APNotificationFrame)GenHelpers.ByteArrayToStructure(rData, tmp);
                                    // The entry is added before switchToHistory can be set below,
                                    // so the marker itself ends in diagTrace and only later
                                    // entries go to historyTrace.
                                    if (switchToHistory)
                                    {
                                        historyTrace.Add(new APDiagnosticTraceEntry(i, tmp, tmp_add_info, ParentModel != null ? ParentModel.APDiagnosticIds : null));
                                    }
                                    else
                                    {
                                        diagTrace.Add(new APDiagnosticTraceEntry(i, tmp, tmp_add_info, ParentModel != null ? ParentModel.APDiagnosticIds : null));
                                    }

                                    //check if reset or diag buffer full
                                    if (tmp.DiagnosticId == 0xb000140 || tmp.DiagnosticId == 0xd0101dd)
                                    {
                                        if (APMasterModule != null)
                                        {
                                            if (APMasterModule.ModuleCode.Equals(8323) || APMasterModule.ModuleCode.Equals(8324)
                                            || APMasterModule.ModuleCode.Equals(8325) || APMasterModule.ModuleCode.Equals(8326)
                                            || APMasterModule.ModuleCode.Equals(12421) || APMasterModule.ModuleCode.Equals(12422)
                                            || ((APMasterModule.ModuleCode.Equals(8321) || APMasterModule.ModuleCode.Equals(12417) || APMasterModule.ModuleCode.Equals(12418) || APMasterModule.ModuleCode.Equals(12419)) && GenHelpers.IsVersionEqualLater(APMasterModule.SWRevision, "v1.4.23"))
                                            || ((APHelpers.IsAPMasterModule(APMasterModule.ModuleCode) && !(new List<int>() { 8321, 8322, 8323, 8324, 8325, 12417, 12418, 12419, 12421, 12422 }.Contains(APMasterModule.ModuleCode)))))
                                            {
                                                // With updateHistoryTrace false the loop stops at
                                                // the marker, leaving historyTrace empty.
                                                if (updateHistoryTrace)
                                                {
                                                    switchToHistory = true;
                                                }
                                                else
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    CreateLogEntry(LogLevel.Error, $"Failed to parse diagnosis trace entry. {ex.Message}");
                                }
                            }
                            else
                            {
                                // Short responses follow the same routing, so their placeholders
                                // land in whichever list is being filled; in this branch a failed
                                // read adds nothing to either list.
                                if (switchToHistory)
                                {
                                    historyTrace.Add(new APDiagnosticTraceEntry());
                                }
                                else
                                {
                                    diagTrace.Add(new APDiagnosticTraceEntry());
                                }
                            }
                        }
                    }
                }

                //Calc relative timestamps
                for (int i = diagTrace.Count - 2; i >= 0; i--)
                {
                    // Computed after the split, so the last diagTrace entry gets no gap to the
                    // first historyTrace entry.
                    diagTrace[i].TimestampRelativePrevious = (diagTrace[i].TimestampOriginal - diagTrace[i + 1].TimestampOriginal).ToString("c");
                }
                // diagTrace is renumbered 1..Count whatever the source numbers were; historyTrace
                // entries keep the numbers they were given when added.
                for (int i = 0; i < diagTrace.Count; i++)
                {
                    diagTrace[i].Entry = i + 1;
                }

                if(APMasterModule != null && updateHistoryTrace)
                {
                    // Text-command history is used only for these four module codes on a software
                    // revision below the threshold, which are exactly the ones whose parameter
                    // buffer is not split above.
                    if(APMasterModule.ModuleCode == 8321 || APMasterModule.ModuleCode == 12417 || APMasterModule.ModuleCode == 12418 || APMasterModule.ModuleCode == 12419)
                    {
                        if (!GenHelpers.IsVersionEqualLater(APMasterModule.SWRevision, "v1.4.23"))
                        {
                            ushort histItems = 0;
                            string payload = "";

                            // "SDC" yields the number of history items; the reply is stripped of
                            // \x01, '=' and '\0' at both ends before parsing, and a failed send or
                            // parse only logs an error.
                            if (ENGPClient.CISend(APMasterModule.APIndex, "SDC", ref payload, 5, (GenHelpers.IsVersionEqualLater(APMasterModule.SWRevision, "v1.4.23")), ref msg) == 0 && ushort.TryParse(payload.Trim(new char[] { '\x01', '=', '\0' }), out histItems))
                            {
                                // Numbers history entries consecutively, counting only those that
                                // are kept.
                                ushort n = 1;
                                // Items are requested in batches of up to ten "SDT=<n>;" commands
                                // per send, the inner loop stopping before histItems; e.g. with
                                // histItems 25 the batches cover 1–10, 11–20 and 21–24.
                                for (int i = 1; i < histItems; i += 10)
                                {
                                    string send_str = "";
                                    for (int n2 = i; n2 < Math.Min(i + 10, histItems); n2++)
                                    {
                                        send_str += $"SDT={n2.ToString()};";
                                    }

                                    if (ENGPClient.CISend(APMasterModule.APIndex, send_str, ref payload, 0, false, ref msg) == 0)
                                    {
                                        // The reply is split on '=' and each piece on spaces;
                                        // pieces with more than four tokens whose third and fourth
                                        // tokens parse as 6 and 1 carry a notification, and their
                                        // remaining tokens are joined into one string for
                                        // conversion.
                                        string[] entries = payload.Split('=');

                                        for (int k = 0; k < entries.Length; k++)
                                        {
                                            // A failure on one piece skips only that piece;
                                            // unparsable id or idx tokens stay 0, so such a piece
                                            // is ignored too.
                                            try
                                            {
                                                string[] tmpArr = entries[k].Split(' ');
                                                if (tmpArr != null)
                                                {
                                                    if (tmpArr.Length > 4)
                                                    {
                                                        ushort id = 0;
                                                        ushort idx = 0;
                                                        ushort.TryParse(tmpArr[2], out id);
                                                        ushort.TryParse(tmpArr[3], out idx);

                                                        if (id == 6 && idx == 1)
                                                        {
                                                            string payloadSegment = "";
                                                            for (int j = 4; j < tmpArr.Length; j++)
                                                            {
                                                                payloadSegment += tmpArr[j];
                                                            }

                                                            APNotificationFrame tmp = new APNotificationFrame();
                                                            byte[] tmp_add_info = null;
                                                            // The converted bytes carry 4 leading bytes before
                                                            // the 32-byte frame, so the frame is mapped after
                                                            // skipping them and additional info starts at offset
                                                            // 36; e.g. 44 bytes give 8 bytes of additional info.
                                                            byte[] notificationPayload = GenericHelpers.StringToByteArray(payloadSegment);

                                                            if (notificationPayload.Count() - 36 > 0)
                                                            {
                                                                //Extract additional info from frame
                                                                tmp_add_info = new byte[notificationPayload.Count() - 36];
                                                                Array.Copy(notificationPayload, 36, tmp_add_info, 0, notificationPayload.Count() - 36);
                                                            }
                                                            else
                                                            {
                                                                tmp_add_info = null;
                                                            }

                                                            tmp = (APNotificationFrame)GenHelpers.ByteArrayToStructure(notificationPayload.Skip(4).ToArray(), tmp);
                                                            // Frames with DiagnosticId 0 are dropped and do not
                                                            // advance n.
                                                            if (tmp.DiagnosticId > 0)
                                                            {
                                                                historyTrace.Add(new APDiagnosticTraceEntry((int)n, tmp, tmp_add_info, ParentModel != null ? ParentModel.APDiagnosticIds : null));
                                                                n++;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                //do nothing
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // i is the first item number of the failed batch; the
                                        // remaining batches are still requested.
                                        CreateLogEntry(LogLevel.Error, "Failed to get diag history item " + i.ToString());
                                    }
                                }
                            }
                            else
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to get number of diag history items.");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CreateLogEntry(LogLevel.Error, $"Exception occured at {GenHelpers.GetCurrentMethod()}: {ex.Message}");
            }

            // Runs after normal completion and after any caught exception, but not after the early
            // returns above.
            ENGPClient.Close();
        }

        /// <summary>
        /// [RelayCommand] lets the CommunityToolkit source generator expose this method as
        /// ShowDiagTraceCommand for binding. Each accepted call flips xShowDiagTrace, and the trace
        /// is read only when flipping from hidden to shown outside offline mode, so a second call
        /// only hides it. While CRCLog or HealthAnalysisStatus is set, the call returns without
        /// flipping.
        /// </summary>
        [RelayCommand]
        public void ShowDiagTrace()
        {
            if (CRCLog || HealthAnalysisStatus)
            {
                CreateLogEntry(LogLevel.Info, "Logging process running. Not showing diagnosis trace...");
                return;
            }
            else if (!xShowDiagTrace && !xOfflineMode)
            {
                List<APDiagnosticTraceEntry> diagTrace = null;
                List<APDiagnosticTraceEntry> historyTrace = null;

                // _slow_mode is passed as the localhost flag, so it decides whether parameters are
                // read at target 0 or at _apindexmaster; ShowHistoryTrace decides whether history
                // is read.
                UpdateDiagTrace(_slow_mode, out diagTrace, out historyTrace, ShowHistoryTrace);
                //Refresh List
                if (diagTrace != null)
                {
                    // The collections are replaced by new instances rather than edited;
                    // DiagnosisHistoryTrace is refreshed only when ShowHistoryTrace is set and
                    // otherwise keeps its previous contents.
                    DiagnosisTrace = new ObservableCollection<APDiagnosticTraceEntry>(diagTrace);
                }

                if (ShowHistoryTrace)
                {
                    if (historyTrace != null)
                    {
                        DiagnosisHistoryTrace = new ObservableCollection<APDiagnosticTraceEntry>(historyTrace);
                    }
                }
            }

            xShowDiagTrace = !xShowDiagTrace;
        }

        public void ShowCCLinkMapping()
        {
            // Only sets the flag; this method never sets it back to false.
            CCLinkMappingOpen = true;
        }
    }
}
