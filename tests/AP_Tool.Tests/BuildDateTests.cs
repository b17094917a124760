using AP_Tool.Helper;

public class BuildDateTests
{
    // The About view and the permission notice shown at start read the build date from the
    // assembly's resources.
    [Fact]
    public void TheBuildDateResourceIsADate()
    {
        Assert.True(GenericHelpers.GetBuildDateTime(typeof(GenericHelpers).Assembly).Year > 2000);
    }
}
