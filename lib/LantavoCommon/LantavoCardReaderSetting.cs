using De.Lantavo.Common.Model;

namespace De.Lantavo.Common
{
    /// <summary>
    /// How an update of the card reader setting is merged into the server's.
    /// </summary>
    public enum LantavoCardReaderSettingMergeMode
    {
        Full
    }

    /// <summary>
    /// The server's card reader setting: which reader and card type it uses and, for MIFARE Classic
    /// cards, where and with which key the card number is read.
    /// </summary>
    public class LantavoCardReaderSetting : LantavoModelBase
    {
        private string _cardReaderName;
        private LantavoCardType _cardType;
        private string _detectedCardReader;
        private int _cardSector;
        private int _cardBlockStartIndex;
        private int _cardBlockEndIndex;
        private string _cardKeyA;
        private string _cardKeyB;
        private LantavoCardKeyMode? _cardKeyMode;
        private LantavoObservableCollection<string> _availableCardReaders = new LantavoObservableCollection<string>();

        /// <summary>
        /// Null selects the reader automatically.
        /// </summary>
        public string CardReaderName
        {
            get { return _cardReaderName; }
            set { SetField( ref _cardReaderName, value ); }
        }

        public LantavoCardType CardType
        {
            get { return _cardType; }
            set { SetField( ref _cardType, value ); }
        }

        public string DetectedCardReader
        {
            get { return _detectedCardReader; }
            set { SetField( ref _detectedCardReader, value ); }
        }

        public int CardSector
        {
            get { return _cardSector; }
            set { SetField( ref _cardSector, value ); }
        }

        /// <summary>
        /// Byte offset within the sector: block * 16 + byte.
        /// </summary>
        public int CardBlockStartIndex
        {
            get { return _cardBlockStartIndex; }
            set { SetField( ref _cardBlockStartIndex, value ); }
        }

        public int CardBlockEndIndex
        {
            get { return _cardBlockEndIndex; }
            set { SetField( ref _cardBlockEndIndex, value ); }
        }

        public string CardKeyA
        {
            get { return _cardKeyA; }
            set { SetField( ref _cardKeyA, value ); }
        }

        public string CardKeyB
        {
            get { return _cardKeyB; }
            set { SetField( ref _cardKeyB, value ); }
        }

        /// <summary>
        /// Null reads only the card id, not the sector data.
        /// </summary>
        public LantavoCardKeyMode? CardKeyMode
        {
            get { return _cardKeyMode; }
            set { SetField( ref _cardKeyMode, value ); }
        }

        /// <summary>
        /// Names of the readers attached to the server.
        /// </summary>
        public LantavoObservableCollection<string> AvailableCardReaders
        {
            get { return _availableCardReaders; }
            set { SetField( ref _availableCardReaders, value ); }
        }
    }
}
