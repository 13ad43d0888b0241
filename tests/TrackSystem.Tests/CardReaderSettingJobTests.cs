using System;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.TrackSystem.ViewModel;
using Ninject;
using Xunit;

namespace De.Lantavo.TrackSystem.Tests
{
    /// <summary>
    /// The card reader setting and the card reads of the settings and users view models, with the
    /// card stand-in on pcscd's virtual reader (byte at address a holds a % 256).
    /// </summary>
    [Collection( "Jobs" )]
    public class CardReaderSettingJobTests
    {
        private const string KeyA = "A0A1A2A3A4A5";
        private const string KeyB = "B0B1B2B3B4B5";
        private const string CardId = "04A1B2C3";
        private readonly CardReaderFixture _fixture;

        public CardReaderSettingJobTests( LantavoJobFixture fixture )
        {
            _fixture = fixture.CardReader;
        }

        private static LantavoCardReaderSettingViewModel Vm => LantavoTrackViewModelLocator.CardReaderSettingViewModelStatic;

        private static LantavoCardReaderSetting Stored => LantavoTrackViewModelLocator.Kernel.Get<ILantavoSettingController>().Setting.CardReaderSetting;

        /// <summary>
        /// Saves sector 1, block 2, bytes 3 to 7 with key A; each test saves another card type than
        /// the one before, so the wait sees this save.
        /// </summary>
        private static async Task Save( LantavoCardType cardType )
        {
            var item = Vm.EditorEntry.Item;
            item.ServerCardType = cardType;
            item.Sector = 1;
            item.Block = 2;
            item.ByteStartIndex = 3;
            item.ByteEndIndex = 7;
            item.KeyMode = LantavoCardKeyMode.KeyA;
            item.KeyA = KeyA;
            item.KeyB = KeyB;
            Vm.SaveEntryCommand.Execute( null );
            await UsersJobTests.Until( () => Stored.CardType == cardType && !Vm.EditorEntry.IsEdited );
        }

        private IDisposable PresentCard() => _fixture.PresentCard( CardId, "--key-a", KeyA, "--key-b", KeyB );

        [Fact]
        public async Task SavesTheServerSettingAndTestReadsItsBytes()
        {
            await Save( LantavoCardType.SchmidtDecimal_Schmidt );
            Assert.Equal( ( 1, 35, 39, LantavoCardKeyMode.KeyA, KeyA ), ( Stored.CardSector, Stored.CardBlockStartIndex, Stored.CardBlockEndIndex, Stored.CardKeyMode, Stored.CardKeyA ) );
            using ( PresentCard() )
            {
                Vm.ReadTestCardCommand.Execute( null );
                await UsersJobTests.Until( () => Vm.ScanCardResult == "cdefg" );
            }
        }

        /// <summary>
        /// The program's provider watches the reader from the start, without the setting screen.
        /// </summary>
        [Fact]
        public async Task ACardFoundOnTheReaderIsReadAsTheIdOrForClassic1kTheKeyedBytesIntoTheUser()
        {
            var users = LantavoTrackViewModelLocator.UsersViewModelStatic;
            users.CreateNewEntryCommand.Execute( null );
            var entry = users.EditorEntries.Last( e => e.IsNew );
            users.CardReaderCardId = null;
            try
            {
                using ( PresentCard() )
                {
                    await UsersJobTests.Until( () => users.CardReaderCardId == CardId );
                    await Save( LantavoCardType.Mifare );
                    users.ReadCardNumberCommand.Execute( entry );
                    await UsersJobTests.Until( () => entry.Item.CardNumber == CardId );
                    await Save( LantavoCardType.MifareClassic1k );
                    users.ReadCardNumberCommand.Execute( entry );
                    await UsersJobTests.Until( () => entry.Item.CardNumber == "cdefg" );
                }
            }
            finally
            {
                users.ResetDirtyIssues();
            }
        }
    }
}
