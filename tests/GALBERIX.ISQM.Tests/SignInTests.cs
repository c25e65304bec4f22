using System.Threading.Tasks;
using Xunit;

namespace GALBERIX.ISQM.Tests
{
    public class SignInTests : IClassFixture<IsqmFactory>
    {
        private readonly IsqmFactory _factory;

        public SignInTests(IsqmFactory factory) => _factory = factory;

        [Fact]
        public async Task FirstUserBecomesAdministratorAndSecondDoesNot()
        {
            var ada = await _factory.SignIn("Ada");
            Assert.Equal("ApplicationAdministrator", (string)(await ada.GetJson("/GetCurrentUser"))["role"]);

            var ben = await _factory.SignIn("Ben");
            Assert.Equal("Reader", (string)(await ben.GetJson("/GetCurrentUser"))["role"]);
        }
    }
}
