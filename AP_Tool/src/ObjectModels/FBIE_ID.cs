/*
 * Fieldbus and interface identifiers numbered implicitly from reserved at 0, so PROFINET is 1.
 */
using SLMP_Client;

namespace AP_Tool.ObjectModels
{
    public enum FBIE_ID
    {
        reserved,
        PROFINET,
        EtherNet_IP,
        EtherCAT,
        PowerLink,
        Sercos_III,
        PROFIBUS,
        CANOpen,
        DeviceNET,
        CC_Link,
        CC_IE,
        ZalleviaCPXCBUS,
        CIP,
        HARTProtocol,
        Interbus,
        IO_Link,
        Modbus,
        OPC,
        OPCUA,
        AS_i,
        I_Port,
        ZalleviaAP,
        ZalleviaMPASCBUS,
        ZalleviaVTSACBUS,
        /// <summary>
        /// Value 24. Inserting a member above shifts every later value.
        /// </summary>
        ZalleviaVTUXAP
    }
}
