using System;
using System.Runtime.Serialization;
using System.Security;
using De.Lantavo.Client.Common;
using De.Lantavo.Common;

namespace De.Lantavo.TrackSystem
{
    /// <summary>
    /// Einstellungen des Accounting-Centers.
    /// </summary>
    [DataContract]
    public class LantavoTrackClientSetting : LantavoWpfClientSettingBase
    {
        public LantavoTrackClientSetting()
        {
            // The list is created eagerly, so it is never null before deserialization. Note that
            // data-contract deserialization skips constructors and assigns the list through the
            // private setter.
            AvailableCardReaders = new LantavoObservableCollection<String>();
        }

        /// <summary>
        /// Name des Propertys <see cref="CardReaderName"/>.
        /// </summary>
        public const string CardReaderNamePropertyName = nameof(CardReaderName);

        /// <summary>
        /// Persisted through its DataMember attribute; the selected reader is stored by name only.
        /// </summary>
        private string _cardReaderName;

        /// <summary>
        /// Name des verwendeten Kartenlesegeräts.
        /// </summary>
        [DataMember]
        public string CardReaderName
        {
            get => _cardReaderName;
            set
            {
                if (value == _cardReaderName)
                    return;
                _cardReaderName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Name des Propertys <see cref="AvailableCardReaders"/>.
        /// </summary>
        public const string AvailableCardReadersPropertyName = nameof(AvailableCardReaders);

        private LantavoObservableCollection<String> _availableCardReaders;

        /// <summary>
        /// Die auf der Client-Maschine verfügbaren Kartelesegeräte.
        /// </summary>
        [DataMember]
        public LantavoObservableCollection<String> AvailableCardReaders
        {
            get => _availableCardReaders;
            private set
            {
                if (value == _availableCardReaders)
                    return;
                _availableCardReaders = value;
                OnPropertyChanged();
            }
        }
        #region Overrides of LantavoWpfClientSettingBase

        /// <summary>
        /// Stellt die clientprojektspezifischen Initialisierungsparameter zur Verfügung.
        /// Implementing classes will simply construct and return an instance of LantavoClientSettingStaticData
        /// with appropriate constructor parameters according to the kind of project being developed.
        /// </summary>
        public override LantavoClientSettingStaticData GetExternalInitializationData()
        {
            // Settings are stored per user under ApplicationData, in the named folder and file.
            return new LantavoClientSettingStaticData(
                LantavoClientTypes.Ts4,
                Environment.SpecialFolder.ApplicationData,
                "DORRELOR AccountingCenter",
                "DORRELOR_AccountingCenter.dat",
                false,
                null,
                ccs =>
                {
                    ccs.ClientConnectionType = LantavoClientConnectionType.Local;
                    ccs.UseSecuredConnection = false;
                    ccs.UseClientCredentialTypeWindows = false;
                }
            );
        }

        #endregion
    }
}
