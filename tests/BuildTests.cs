using Caldafen.PCSDK;
using Xunit;

public class BuildTests
{
    [Fact]
    public void PublicSurfaceIsInOneAssembly()
    {
        Assert.Same(typeof(Base).Assembly, typeof(View).Assembly);
    }
}
