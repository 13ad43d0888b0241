using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using De.Lantavo.Common;

namespace De.Lantavo.CardReader
{
    /// <summary>
    /// Reads card ids and card data from a local card reader and reports cards laid on it.
    /// </summary>
    public interface ILantavoCardReaderProvider : INotifyPropertyChanged
    {
        /// <summary>
        /// Names of the readers found by the last <see cref="Initialize"/>.
        /// </summary>
        List<string> AvailableReaders { get; }

        /// <summary>
        /// Name of the reader in use, or null when there is none.
        /// </summary>
        string CurrentReader { get; }

        bool CardReaderOnline { get; }

        /// <summary>
        /// Chooses the reader (null: the first one holding a card, else the first one) and watches it
        /// for cards.
        /// </summary>
        void Initialize( string readerName, LantavoCardType cardType );

        /// <summary>
        /// Id of the card on the reader as hex text, or null when no card can be read.
        /// </summary>
        string ReadCurrentCardId();

        /// <summary>
        /// Bytes <paramref name="startIndex"/> to <paramref name="endIndex"/> (both counted inside the
        /// sector, 16 per block) of a MIFARE Classic 1K sector as text, or null when they can't be read.
        /// </summary>
        Task<string> ReadData( int sector, int startIndex, int endIndex, LantavoCardKeyMode keyMode, string keyA, string keyB );

        /// <summary>
        /// Raised for each card newly laid on the current reader.
        /// </summary>
        event EventHandler<CardFoundEventArgs> CardFound;
    }
}
