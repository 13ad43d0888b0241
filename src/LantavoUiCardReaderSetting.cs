/*
 * Holds card reader parameters for a UI view: the readers the server reports, the reader it
 * detected, the selected reader name and the card type. It also holds a key mode, two key strings,
 * a sector, a block and a byte index range. Every setter returns early when the value is
 * unchanged, so PropertyChanged fires only on real changes. CopyContentFrom and ContentEquals let
 * the LantavoOriginalRelatedBase machinery copy one instance into another and test whether two
 * hold the same content.
 */
using System;
using System.Linq;
using De.Lantavo.Common;

namespace De.Lantavo.TrackSystem
{
    public class LantavoUiCardReaderSetting : LantavoOriginalRelatedBase<LantavoUiCardReaderSetting>
    {
        /// <summary>
        /// Get-only and created once, so bindings to this collection keep the same instance;
        /// CopyContentFrom refills it rather than replacing it.
        /// </summary>
        public LantavoObservableCollection<string> ServerAvailableCardReaders { get; } = new LantavoObservableCollection<string>();

        /// <summary>
        /// Kept as a string literal equal to the property name and passed explicitly to
        /// OnPropertyChanged, so renaming the property means changing this string too.
        /// </summary>
        public const string ServerDetectedCardReaderPropertyName = "ServerDetectedCardReader";
        private string _serverDetectedCardReader;
        public string ServerDetectedCardReader
        {
            get => _serverDetectedCardReader;
            set
            {
                if (value == _serverDetectedCardReader)
                    return;
                _serverDetectedCardReader = value;
                OnPropertyChanged(ServerDetectedCardReaderPropertyName);
            }
        }

        public const string ServerCardReaderNamePropertyName = "ServerCardReaderName";
        private string _serverCardReaderName;
        public string ServerCardReaderName
        {
            get => _serverCardReaderName;
            set
            {
                if (value == _serverCardReaderName)
                    return;
                _serverCardReaderName = value;
                OnPropertyChanged(ServerCardReaderNamePropertyName);
            }
        }

        public const string ServerCardTypePropertyName = "ServerCardType";
        private LantavoCardType _serverCardType;
        public LantavoCardType ServerCardType
        {
            get => _serverCardType;
            set
            {
                if (value == _serverCardType)
                    return;
                _serverCardType = value;
                OnPropertyChanged(ServerCardTypePropertyName);
            }
        }

        /// <summary>
        /// The key and card-layout setters below accept any value; no range or format check happens
        /// in this class, so for example ByteStartIndex may exceed ByteEndIndex.
        /// </summary>
        private LantavoCardKeyMode _keyMode;


        private int _sector;
        private int _block;
        private int _byteStartIndex;
        private int _byteEndIndex;
        private string _keyA;
        private string _keyB;

        public LantavoCardKeyMode KeyMode
        {
            get => _keyMode;
            set
            {
                if (_keyMode == value)
                    return;
                _keyMode = value;
                OnPropertyChanged();
            }
        }

        public int Sector
        {
            get => _sector;
            set
            {
                if (_sector == value)
                    return;
                _sector = value;
                OnPropertyChanged();
            }
        }

        public int Block
        {
            get => _block;
            set
            {
                if (_block == value)
                    return;
                _block = value;
                OnPropertyChanged();
            }
        }

        public int ByteStartIndex
        {
            get => _byteStartIndex;
            set
            {
                if (_byteStartIndex == value)
                    return;
                _byteStartIndex = value;
                OnPropertyChanged();
            }
        }

        public int ByteEndIndex
        {
            get => _byteEndIndex;
            set
            {
                if (_byteEndIndex == value)
                    return;
                _byteEndIndex = value;
                OnPropertyChanged();
            }
        }

        public string KeyA
        {
            get => _keyA;
            set
            {
                if (_keyA == value)
                    return;
                _keyA = value;
                OnPropertyChanged();
            }
        }

        public string KeyB
        {
            get => _keyB;
            set
            {
                if (_keyB == value)
                    return;
                _keyB = value;
                OnPropertyChanged();
            }
        }


        #region Overrides of LantavoOriginalRelatedBase<LantavoUiCardReaderSetting>

        /// <summary>
        /// The mode argument is not used, so full and partial copies behave the same.
        /// </summary>
        public override void CopyContentFrom(LantavoUiCardReaderSetting other, LantavoFullPartialMode mode)
        {
            // A null source leaves this instance untouched instead of throwing.
            if (other == null)
                return;

            ServerDetectedCardReader = other.ServerDetectedCardReader;
            // The list must be copied before the name below, because the name is looked up in the
            // freshly copied list.
            ServerAvailableCardReaders.ClearAndAdd(other.ServerAvailableCardReaders);
            // Takes the selected name only if it appears in the copied list, else null; e.g. a
            // list of "R1" and "R2" with the other name "R3" gives null, so the selection never
            // points at a reader outside the list.
            ServerCardReaderName = ServerAvailableCardReaders.FirstOrDefault(x => x == other.ServerCardReaderName);
            ServerCardType = other.ServerCardType;

            KeyMode = other.KeyMode;
            Sector = other.Sector;
            Block = other.Block;
            ByteEndIndex = other.ByteEndIndex;
            ByteStartIndex = other.ByteStartIndex;
            KeyA = other.KeyA;
            KeyB = other.KeyB;
            KeyMode = other.KeyMode;
        }

        public override bool ContentEquals(LantavoUiCardReaderSetting other, LantavoFullPartialMode mode)
        {
            // A null argument yields false; the reader list uses invariant-culture string
            // comparison, and the other members use ==, which for strings is an ordinal content
            // comparison.
            return other != null
                   && ServerDetectedCardReader == other.ServerDetectedCardReader
                   && ServerCardReaderName == other.ServerCardReaderName
                   && ServerAvailableCardReaders.ContentEquals(other.ServerAvailableCardReaders, StringComparer.InvariantCulture)
                   && ServerCardType == other.ServerCardType
                   && KeyMode == other.KeyMode
                   && Sector == other.Sector
                   && Block == other.Block
                   && ByteEndIndex == other.ByteEndIndex
                   && ByteStartIndex == other.ByteStartIndex
                   && KeyA == other.KeyA
                   && KeyB == other.KeyB
                   && KeyMode == other.KeyMode;
        }

        #endregion

    }
}
