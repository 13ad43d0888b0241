using System;

namespace De.Lantavo.CardReader
{
    /// <summary>
    /// Id of a card that was laid on the reader.
    /// </summary>
    public class CardFoundEventArgs : EventArgs
    {
        public CardFoundEventArgs( string cardId )
        {
            CardId = cardId;
        }

        public string CardId { get; }
    }
}
