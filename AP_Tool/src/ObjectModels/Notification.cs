/*
 * Port names and a packed notification frame, whose nested OriginT holds four 16-bit words.
 */
using System;
using System.Runtime.InteropServices;
namespace AP_Tool.ObjectModels
{
    /// <summary>
    /// IN is 0, OUT is 1 and T is 2.
    /// </summary>
    public enum APPort { IN, OUT, T };

    #region Notification

    /// <summary>
    /// Marshaled size is 8 (time stamp) + 8 (origin) + 4 + 4 + eight single bytes = 32 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct APNotificationFrame
    {
        public ulong Timestamp;
        public OriginT Origin;
        public uint DiagnosticId;
        public uint ArgumentsTotalLength;

        public byte Version;
        public byte TimeStampQuality;
        public byte NotificationType;
        public byte flags;
        public byte ack_type;
        public byte severity;
        public byte fault_reaction;
        public byte restart_behaviour;
    }

    public struct OriginT
    {
        public ushort Module;
        public ushort SubModule;
        public ushort Channel;
        public ushort Type;
    }

    #endregion
}
