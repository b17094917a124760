using System.Reflection;
using AP_Tool.ObjectModels;
using ENGPv2_Handling;

namespace AP_Tool.Tests;

public class GoldenDeviceTests
{
    // The AP golden device reads its outputs with the CI command "output read" and shows them in rows of 8.
    [Fact]
    public void OutputsBeyondTheLastFullRowAreShown()
    {
        var client = DispatchProxy.Create<ENG_Interface, OutputReadClient>();
        var device = new GoldenDeviceAP(client, 1);

        device.RefreshOutputs();

        Assert.Equal("1 2 3 4 5 6 7 8\n9 10 11 12", device.OutputValuesText);
    }

    // An ENG client whose device answers "output read" with twelve bytes; every other call succeeds.
    public class OutputReadClient : DispatchProxy
    {
        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            if (method!.Name == "CISend" && (string)args![1]! == "output read")
                args[2] = "01 02 03 04 05 06 07 08 09 0A 0B 0C";
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}
