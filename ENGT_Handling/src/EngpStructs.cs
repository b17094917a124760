/*
 * Holds two value types: a payload record with session, type, bytes and a validity flag, and a set
 * of unmanaged buffers for certificate issuer, subject and error text.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks.Dataflow;
using System.Collections.Immutable;

namespace ENGT_Handling
{
    struct engp_payload_struct
    {
        public ushort session;
        public ushort payload_type;
        public byte[] data;
        public bool valid;
        public engp_payload_struct(ushort _session, ushort _payload_type, byte[] _data, bool _valid)
        {
            session = _session;
            payload_type = _payload_type;
            data = _data;
            valid = _valid;
        }
    }
    struct certificate_info_struct
    {
        public IntPtr CertificateIssuer;
        public IntPtr CertificateSubject;
        public int VerifyCertError;
        public IntPtr VerifyCertErrorString;
        /// <summary>
        /// Allocates three separate buffers of buffer_size bytes each, and the caller owns them and
        /// must free each with Marshal.FreeHGlobal. A default-constructed instance has zero
        /// pointers instead.
        /// </summary>
        public certificate_info_struct(int buffer_size)
        {
            CertificateIssuer = Marshal.AllocHGlobal(buffer_size);
            CertificateSubject = Marshal.AllocHGlobal(buffer_size);
            VerifyCertError = 0;
            VerifyCertErrorString = Marshal.AllocHGlobal(buffer_size);
        }
    }
}
