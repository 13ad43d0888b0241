using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace De.Lantavo.TrackSystem.Tests
{
    [Collection( "Jobs" )]
    public class SmokeJobTests
    {
        private readonly LantavoJobFixture _fixture;

        public SmokeJobTests( LantavoJobFixture fixture )
        {
            _fixture = fixture;
        }

        [Fact]
        public void UsersViewModelShowsTheServersUsers()
        {
            var vm = LantavoTrackViewModelLocator.UsersViewModelStatic;
            Assert.Contains( vm.EditorEntries, e => e.Item.DisplayName == "Administrator" );
        }
    }
}
