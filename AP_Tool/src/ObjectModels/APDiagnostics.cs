/*
 * Plain containers for a diagnostic frame: a version, a time stamp quality, a time stamp and two
 * entry lists, one for each entry layout. The v1 entry adds flags and a raw argument byte list to
 * the fields of the older entry. Each list in an entry is paired with a count field. Nothing here
 * ties the two together, so code that fills an entry must keep the count and the list length
 * equal.
 */
using AP_Tool.ViewModels;
using System;
using System.Collections.Generic;

namespace AP_Tool.ObjectModels
{
    public struct APDiagnosticFrame
    {
        public byte Version;
        public byte TimestampQuality;
        public ulong Timestamp;
        /// <summary>
        /// Both lists are reference fields, so in a default frame both are null until code assigns
        /// them.
        /// </summary>
        public List<APDiagnosticEntry> DiagnosticEntries;
        public List<APDiagnosticEntry_v1> DiagnosticEntries_v1;
    }

    public struct APDiagnosticEntry
    {
        public uint ID;
        public byte Status;

        public bool ModuleDiagnostic;
        public ushort SubmoduleCount;
        public List<ushort> Submodules;

        public ushort InputChannelCount;
        public List<ushort> InputChannels;

        public ushort OutputChannelCount;
        public List<ushort> OutputChannels;
    }

    public struct APDiagnosticEntry_v1
    {
        public uint ID;
        public byte Status;
        public byte Flags;

        public ushort ArgumentsCount;
        public List<byte> Arguments;

        public bool ModuleDiagnostic;
        public ushort SubmoduleCount;
        public List<ushort> Submodules;

        public ushort InputChannelCount;
        public List<ushort> InputChannels;

        public ushort OutputChannelCount;
        public List<ushort> OutputChannels;
    }
}
