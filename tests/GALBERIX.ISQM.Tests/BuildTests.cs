using Xunit;

namespace GALBERIX.ISQM.Tests
{
    // Placeholder until the jobs' tests arrive (issue 8): proves the solution builds and the runner runs.
    public class BuildTests
    {
        [Fact]
        public void CoreAndDomainAssembliesLoad()
        {
            Assert.NotNull(typeof(GALBERIX.ISQM.Core.Services.Cache.Cache).Assembly);
        }
    }
}
