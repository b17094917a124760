namespace SMITCP_Handling {
public class SMIClient {
    public static int Port { get; set; } = 7080;

    public SMIClient(string ipAddress) { }

    public int Init(bool devMode, out string error) { error = ""; return (int)SMI_Error_Code.SMI_RESULT_NOT_SUPPORTED; }

    public void Close() { }

    public bool Connected() { return false; }

    public void SetMaximumParallelAccess(int count) { }

    public int ReadISDU(uint apIndex, byte port, ushort index, byte subIndex, ref byte[] data, ref string error) { return (int)SMI_Error_Code.SMI_RESULT_NOT_SUPPORTED; }

    public int WriteISDU(uint apIndex, byte port, ushort index, byte subIndex, byte[] data, ref string error) { return (int)SMI_Error_Code.SMI_RESULT_NOT_SUPPORTED; }

    public int ReadDirectParameterPage(uint apIndex, byte port, ref Direct_Parameter_Page page, ref string error) { return (int)SMI_Error_Code.SMI_RESULT_NOT_SUPPORTED; }

    public int ReadPortConfiguration(uint apIndex, byte port, ref SMI_Standard_Port_Configuration configuration, ref string error) { return (int)SMI_Error_Code.SMI_RESULT_NOT_SUPPORTED; }

    public int WritePortConfiguration(uint apIndex, byte port, SMI_Standard_Port_Configuration configuration, ref string error) { return (int)SMI_Error_Code.SMI_RESULT_NOT_SUPPORTED; }
}
}
