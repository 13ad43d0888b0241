/*
 * Drives the card reader provider through the fixture's virtual card. Each theory case lays on a
 * card whose keys are KeyA and KeyB, then asks for bytes of sector 1 with a chosen key mode and
 * key pair, and expects either those bytes as text or null. The last test checks that with no card
 * present, neither the card id nor any data is read.
 */
using System.Threading.Tasks;
using De.Lantavo.CardReader;
using De.Lantavo.Common;
using Xunit;

namespace De.Lantavo.TrackSystem.Tests
{
    /// <summary>
    /// The card reader provider against pcscd's virtual reader and the card stand-in, whose memory
    /// byte at address a holds a % 256 (sector 1 starts at address 64).
    /// </summary>
    [Collection( "Jobs" )]
    public class CardReaderTests
    {
        private const string KeyA = "A0A1A2A3A4A5";
        private const string KeyB = "B0B1B2B3B4B5";
        private const string Wrong = "FFFFFFFFFFFF";
        private readonly CardReaderFixture _fixture;

        public CardReaderTests( LantavoJobFixture fixture )
        {
            _fixture = fixture.CardReader;
        }

        private ILantavoCardReaderProvider Provider => _fixture.Provider;

        [Theory]
        [InlineData( LantavoCardKeyMode.KeyB, Wrong, KeyB, 14, 18, "NOPQR" )]
        [InlineData( LantavoCardKeyMode.BothKeys, Wrong, KeyB, 0, 1, "@A" )]
        [InlineData( LantavoCardKeyMode.KeyA, Wrong, KeyB, 0, 1, null )]
        [InlineData( LantavoCardKeyMode.BothKeys, Wrong, Wrong, 0, 1, null )]
        public async Task ReadsTheSectorBytesAskedForWithTheRightKeyOnly( LantavoCardKeyMode keyMode, string keyA, string keyB, int startIndex, int endIndex, string expected )
        {
            using ( _fixture.PresentCard( "04A1B2C3", "--key-a", KeyA, "--key-b", KeyB ) )
            {
                Assert.Equal( expected, await Provider.ReadData( 1, startIndex, endIndex, keyMode, keyA, keyB ) );
            }
        }

        [Fact]
        public async Task WithoutACardNothingIsRead()
        {
            Assert.Null( Provider.ReadCurrentCardId() );
            Assert.Null( await Provider.ReadData( 1, 0, 15, LantavoCardKeyMode.KeyA, Wrong, Wrong ) );
        }
    }
}
