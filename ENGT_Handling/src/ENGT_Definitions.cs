/*
 * Defines ENGT payload type codes and status codes as enums. Payload types are 16-bit, with
 * request and response codes paired on consecutive values.
 */
namespace ENGT_Handling
{
    enum engt_payload_types : ushort
    {
        ENGT_PAYLOAD_NONE = 0x0000,
        ENGT_PAYLOAD_ENGP_REQUEST = 0x0001,
        ENGT_PAYLOAD_ENGP_RESPONSE = 0x0002,
        ENGT_PAYLOAD_CI_REQUEST = 0x0003,
        ENGT_PAYLOAD_CI_RESPONSE = 0x0004,
        ENGT_PAYLOAD_ENGT_VERSION_REQUEST = 0x00FD,
        ENGT_PAYLOAD_ENGT_VERSION_RESPONSE = 0x00FE,
        ENGT_PAYLOAD_STATUS = 0x00FF,
    }
    /// <summary>
    /// Zero is OK; every other code has the 0x8000 bit set.
    /// </summary>
    enum engt_error_codes : int
    {
        ENGT_STATUS_OK = 0x0000,
        ENGT_STATUS_MORE_SECTIONS = 0x8011,
        ENGT_STATUS_RECEIVED_REQUEST = 0x8021,
        ENGT_STATUS_RECEIVED_RESPONSE = 0x8022,
        ENGT_STATUS_FRAME_WAS_ROUTED = 0x8023,
        ENGT_STATUS_RECEIVED_STATUS = 0x8024,
    }
}
