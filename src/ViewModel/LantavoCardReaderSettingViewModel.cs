/*
 * Edits the server's card reader settings and the local client's card reader choice, and can
 * test-read a card. Server values are copied from the setting controller's CardReaderSetting into
 * a LantavoUiCardReaderSetting by UpdateFromUserAccountingController. They are written back by
 * AddOrUpdateItemAsync, which joins block and byte positions into absolute byte indices. The local
 * reader name is kept in the client setting and, with the edited card type, is passed to
 * Initialize on the card reader provider. The provider's reader list and detected reader are
 * mirrored through its change events. Every handler the constructor subscribes is removed again in
 * AdditionalCleanup.
 */
#region Usings

using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Common.Model;
using Ninject;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using System.Windows;
using System.Windows.Interop;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.CardReader;
using System.ComponentModel;

#endregion Usings

namespace De.Lantavo.TrackSystem.ViewModel
{
    /// <summary>
    /// Settings editor whose item is a LantavoUiCardReaderSetting. OriginalItem holds the server
    /// values, and EditorEntry.Item holds the user's unsaved edits.
    /// </summary>
    [LantavoFeaturePart("UserAdmin")]
    public class LantavoCardReaderSettingViewModel
        : LantavoControllerSettingEditorViewModelBase<LantavoUiCardReaderSetting, LantavoUiCardReaderSettingEditorEntry>
    {
        #region Fields

        /// <summary>
        /// Source of the server-side CardReaderSetting, which is both read and observed for
        /// changes, and the target of saves.
        /// </summary>
        private readonly ILantavoSettingController _settingController;
        /// <summary>
        /// Holds the per-client setting in which the local card reader name is stored.
        /// </summary>
        private readonly ILantavoClientSettingController<LantavoTrackClientSetting> _clientSettingController;
        /// <summary>
        /// Local card reader hardware access: the reader list, the current reader, the online flag,
        /// Initialize and ReadData.
        /// </summary>
        private readonly ILantavoCardReaderProvider _cardReaderProvider;

        #endregion Fields

        #region Properties

        private RelayCommand _readTestCardCommand;

        /// <summary>
        /// Kartennummer einlesen
        /// </summary>
        public RelayCommand ReadTestCardCommand
        {
            get
            {
                // The command is created on first access and cached, so bindings always get the
                // same instance.
                return _readTestCardCommand ?? (_readTestCardCommand = new RelayCommand(async () =>
                {
                    try
                    {
                        // The test read runs only for the SchmidtDecimal_Schmidt card type. For
                        // every other type, or when no editor entry exists, the command does
                        // nothing and the result is left as it was.
                        if (EditorEntry?.Item?.ServerCardType != LantavoCardType.SchmidtDecimal_Schmidt)
                        {
                            return;
                        }

                        // The button is disabled during the read and re-enabled in finally, so a
                        // failed read never leaves it disabled.
                        TestScanButtonEnabled = false;
                        ScanCardResult = string.Empty;

                        // The read uses the saved OriginalItem values, not the edited ones.
                        // Absolute byte positions are Block times 16 plus the offset, so Block 2
                        // with ByteStartIndex 5 and ByteEndIndex 10 reads bytes 37 to 42.
                        // ConfigureAwait(true) resumes on the captured context, so the bound
                        // properties are set there.
                        ScanCardResult = await _cardReaderProvider.ReadData(
                            OriginalItem.Sector, 
                            OriginalItem.Block * 16 + OriginalItem.ByteStartIndex,
                            OriginalItem.Block * 16 + OriginalItem.ByteEndIndex,
                            OriginalItem.KeyMode,
                            OriginalItem.KeyA,
                            OriginalItem.KeyB)
                            .ConfigureAwait(true);
                    }
                    catch (Exception ex)
                    {
                        // A failed read is only traced. ScanCardResult keeps the empty string set
                        // before the call.
                        LantavoTracer.TraceException(ex);
                    }
                    finally
                    {
                        TestScanButtonEnabled = true;
                    }
                }));
            }
        }

        /// <summary>
        /// Choices offered for the server card type. The constructor fills them in a fixed order.
        /// </summary>
        public ObservableCollection<LantavoCardType> CardTypes { get; } = new ObservableCollection<LantavoCardType>();

        private RelayCommand _setServerCardReaderToAutomaticCommand;
        public RelayCommand SetServerCardReaderToAutomaticCommand
        {
            get
            {
                // Clearing ServerCardReaderName on the edited item selects no specific server
                // reader. The null is sent as CardReaderName when the settings are saved.
                return _setServerCardReaderToAutomaticCommand ?? (_setServerCardReaderToAutomaticCommand = new RelayCommand(async () =>
                {
                    try
                    {
                        EditorEntry.Item.ServerCardReaderName = null;
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                    }
                }));
            }
        }

        private RelayCommand _setLocalCardReaderToAutomaticCommand;
        public RelayCommand SetLocalCardReaderToAutomaticCommand
        {
            get
            {
                return _setLocalCardReaderToAutomaticCommand ?? (_setLocalCardReaderToAutomaticCommand = new RelayCommand(async () =>
                {
                    try
                    {
                        // Going through the property setter raises PropertyChanged, so
                        // This_PropertyChanged stores null in the client setting and reinitializes
                        // the provider with a null name.
                        LocalCardReaderName = null;
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                    }
                }));
            }
        }

        private bool _testScanButtonEnabled = true;
        public bool TestScanButtonEnabled
        {
            get { return _testScanButtonEnabled; }
            private set
            {
                // Change notification is raised only on a real change, so repeated enable or
                // disable calls do not refresh the UI.
                if (_testScanButtonEnabled != value)
                {

                    _testScanButtonEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Property name string passed to OnPropertyChanged, exposed so other code can match it in
        /// change events.
        /// </summary>
        public const string LocalDetectedCardReaderPropertyName = "LocalDetectedCardReader";
        private string _localDetectedCardReader;
        public string LocalDetectedCardReader
        {
            get { return _localDetectedCardReader; }
            set
            {
                if (value != _localDetectedCardReader)
                {
                    _localDetectedCardReader = value;
                    OnPropertyChanged(LocalDetectedCardReaderPropertyName);
                }
            }
        }

        private string _localCardReaderName;
        public string LocalCardReaderName
        {
            get { return _localCardReaderName; }
            set
            {
                // This_PropertyChanged listens for changes of this property to persist the name
                // and reinitialize the provider, and an unchanged value skips both.
                if (value != _localCardReaderName)
                {
                    _localCardReaderName = value;
                    OnPropertyChanged();
                }
            }
        }

        private List<string> _localAvailableCardReaders = new List<string>();

        public List<string> LocalAvailableCardReaders
        {
            get { return _localAvailableCardReaders; }
            private set 
            { 
                // Compares by reference, so a new list with the same contents still notifies,
                // while changes made inside the current list do not.
                if (!ReferenceEquals(_localAvailableCardReaders,value))
                {
                    _localAvailableCardReaders = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Property name string used for this property's change notification.
        /// </summary>
        public const string IsLocalCardReaderOnlinePropertyName = "IsLocalCardReaderOnline";
        private bool _isLocalCardReaderOnline;
        /// <summary>
        /// The online flag is read from the provider only once, in the constructor, and is not
        /// updated by CardReaderProvider_PropertyChanged.
        /// </summary>
        public bool IsLocalCardReaderOnline
        {
            get { return _isLocalCardReaderOnline; }
            set
            {
                if (value != _isLocalCardReaderOnline)
                {
                    _isLocalCardReaderOnline = value;
                    OnPropertyChanged(IsLocalCardReaderOnlinePropertyName);
                }
            }
        }

        private string _scanCardResult;
        public string ScanCardResult
        {
            get { return _scanCardResult; }
            private set
            {
                // Setting an empty string before each read makes a repeated identical result raise
                // a change notification again.
                if (_scanCardResult != value)
                {
                    _scanCardResult = value;
                    OnPropertyChanged();
                }
            }
        }
        #endregion Properties

        #region Construction

        [Inject]
        public LantavoCardReaderSettingViewModel(
            ILantavoUserAccountingController userAccountingController,
            ILantavoSettingController settingController,
            ILantavoClientSettingController<LantavoTrackClientSetting> clientSettingController,
            ILantavoCardReaderProvider cardReaderProvider)
            : base(userAccountingController)
        {
            _settingController = settingController ?? throw new ArgumentNullException(nameof(settingController));
            _clientSettingController = clientSettingController ?? throw new ArgumentNullException(nameof(clientSettingController));
            _cardReaderProvider = cardReaderProvider ?? throw new ArgumentNullException(nameof(cardReaderProvider));

            // The subscriptions made here must match the unsubscriptions in AdditionalCleanup, or
            // the handlers keep this view model reachable after cleanup.
            _settingController.Setting.CardReaderSetting.PropertyChanged += CardReaderSetting_PropertyChanged;
            _cardReaderProvider.PropertyChanged += CardReaderProvider_PropertyChanged;

            PropertyChanged += This_PropertyChanged;

            // Card types listed for selection. A type not added here cannot be chosen in the
            // editor.
            CardTypes.Add(LantavoCardType.StandardSqlite);
            CardTypes.Add(LantavoCardType.Mifare);
            CardTypes.Add(LantavoCardType.IS911);
            CardTypes.Add(LantavoCardType.Siemens);
            CardTypes.Add(LantavoCardType.DirectSelect_Siedle);
            CardTypes.Add(LantavoCardType.KeysIndividual_Siedle);
            CardTypes.Add(LantavoCardType.KeysInverted_KIAG);
            CardTypes.Add(LantavoCardType.KeysMock_CardLink);
            CardTypes.Add(LantavoCardType.EtfelDecimal_Siedle);
            CardTypes.Add(LantavoCardType.SchmidtDecimal_Schmidt);

            // This_PropertyChanged is subscribed above, so this assignment also writes the name back
            // and may reinitialize the provider.
            LocalCardReaderName = _clientSettingController.ClientSetting.CardReaderName;

            // A null reader list from the provider is ignored, and the property keeps its initial
            // empty list.
            var availableReaders = _cardReaderProvider.AvailableReaders;
            if (availableReaders != null)
            {
                LocalAvailableCardReaders = availableReaders;
            }
            if (EditorEntry?.Item != null)
            {
                // The provider is initialized only if an editor entry already exists, and it uses
                // the reader name stored in the client setting.
                _cardReaderProvider.Initialize(_clientSettingController.ClientSetting.CardReaderName, EditorEntry.Item.ServerCardType);
            }
            IsLocalCardReaderOnline = _cardReaderProvider.CardReaderOnline;
            LocalDetectedCardReader = _cardReaderProvider.CurrentReader;
        }

        private async void CardReaderProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Provider events may arrive on any thread, so the update goes through the
                // dispatcher helper. The async void handler must catch its own exceptions, because
                // nothing awaits it.
                await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    switch (e.PropertyName)
                    {
                        case nameof(_cardReaderProvider.CurrentReader):
                            {
                                LocalDetectedCardReader = _cardReaderProvider.CurrentReader;
                                break;
                            }
                        case nameof(_cardReaderProvider.AvailableReaders):
                            {
                                LocalAvailableCardReaders = _cardReaderProvider.AvailableReaders;
                                break;
                            }

                        // Only CurrentReader and AvailableReaders are mirrored, and every other
                        // provider property is ignored.
                        default:
                            break;
                    }
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private async void CardReaderSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    // Any change to the server card reader setting refreshes OriginalItem from it.
                    // A null OriginalItem is skipped by UpdateFromUserAccountingController.
                    UpdateFromUserAccountingController(OriginalItem);

                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void This_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Only a change to the local reader name is handled here, and every other property
                // of this view model is ignored.
                if (e.PropertyName == nameof(LocalCardReaderName))
                {
                    _clientSettingController.ClientSetting.CardReaderName = LocalCardReaderName;
                    if (EditorEntry?.Item != null)
                    {
                        // The provider is reinitialized with the new name only when an edited item
                        // exists to supply the card type.
                        _cardReaderProvider.Initialize(LocalCardReaderName, EditorEntry.Item.ServerCardType);
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        protected override void UpdateFromUserAccountingController(LantavoUiCardReaderSetting item)
        {
            // Nothing is updated when no item has been created yet.
            if (item == null)
            {
                return;
            }

            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                // The reader list has to be replaced first, because the name lookup on the next
                // line searches it.
                item.ServerAvailableCardReaders.ClearAndAdd(_settingController.Setting.CardReaderSetting.AvailableCardReaders);

                // The server reader name is kept only if it appears in the available list, and
                // otherwise becomes null. For example, the name "B" with available readers "A" and
                // "B" gives "B", while "C" gives null.
                item.ServerCardReaderName = item.ServerAvailableCardReaders.FirstOrDefault(x => x == _settingController.Setting.CardReaderSetting.CardReaderName);
                item.ServerCardType = _settingController.Setting.CardReaderSetting.CardType;
                item.ServerDetectedCardReader = _settingController.Setting.CardReaderSetting.DetectedCardReader;

                // A missing key mode from the server is shown as KeyA.
                item.KeyMode = _settingController.Setting.CardReaderSetting.CardKeyMode ?? LantavoCardKeyMode.KeyA;
                item.KeyA = _settingController.Setting.CardReaderSetting.CardKeyA;
                item.KeyB = _settingController.Setting.CardReaderSetting.CardKeyB;

                item.Sector = _settingController.Setting.CardReaderSetting.CardSector;
                // The absolute start index is split into a 16-byte block and an offset. For
                // example, 37 gives Block 2 and ByteStartIndex 5.
                item.Block = _settingController.Setting.CardReaderSetting.CardBlockStartIndex / 16;
                item.ByteStartIndex = _settingController.Setting.CardReaderSetting.CardBlockStartIndex % 16;
                // Only the position within its 16-byte block is kept for the end index, so 42
                // gives 10. On save this offset is paired with the start's block.
                item.ByteEndIndex = _settingController.Setting.CardReaderSetting.CardBlockEndIndex % 16;
            }).WaitNot(nameof(UpdateFromUserAccountingController));
            
        }

        protected override LantavoUiCardReaderSettingEditorEntry CreateEditorEntry(LantavoUiCardReaderSetting original)
        {
            // ResetItem is passed to the entry, so resetting it refills the item from the current
            // server settings.
            var entry = new LantavoUiCardReaderSettingEditorEntry(original, ResetItem);
            entry.Initialize();
            return entry;
        }

        protected override async Task<bool> AddOrUpdateItemAsync(LantavoUiCardReaderSetting item)
        {
            if (item == null)
            {
                // A null item returns false, so nothing is sent.
                return false;
            }

            // Every field is taken from the edited item, and block and offset are joined back into
            // absolute indices. For example, Block 2 with offsets 5 and 10 gives 37 and 42.
            var setting = new LantavoCardReaderSetting
            {
                CardReaderName = item.ServerCardReaderName,
                CardType = item.ServerCardType,
                DetectedCardReader = item.ServerDetectedCardReader,
                CardSector = item.Sector,
                CardBlockStartIndex = item.Block * 16 + item.ByteStartIndex,
                CardBlockEndIndex = item.Block * 16 + item.ByteEndIndex,
                CardKeyA = item.KeyA,
                CardKeyB = item.KeyB,
                CardKeyMode = item.KeyMode
            };
            setting.AvailableCardReaders.ClearAndAdd(item.ServerAvailableCardReaders);

            // Sent with merge mode Full, and the controller's result is returned as the success of
            // the save.
            return await _settingController.UpdateCardReaderSettingAsync(setting, LantavoCardReaderSettingMergeMode.Full).ConfigureAwait(true);
        }

        protected override void HandleEditorEntryItemPropertyChanged(string propertyName)
        {
            base.HandleEditorEntryItemPropertyChanged(propertyName);
            // A change of the edited card type reinitializes the provider with the stored local
            // reader name, so test reads and detection follow the new type.
            if (propertyName == nameof(EditorEntry.Item.ServerCardType))
            {
                if (EditorEntry?.Item != null)
                {
                    _cardReaderProvider.Initialize(_clientSettingController.ClientSetting.CardReaderName, EditorEntry.Item.ServerCardType);
                }
            }
            // The save command state is recalculated after every item property change, not only
            // card type changes.
            CalculateSaveEntryCommandEnabled();
        }

        protected override void HandleUserAccountingControllerPropertyChanged(string propertyName)
        {
            base.HandleUserAccountingControllerPropertyChanged(propertyName);
        }

        protected override void AdditionalCleanup()
        {
            PropertyChanged -= This_PropertyChanged;
            // Removes the handlers registered in the constructor. The base cleanup afterwards
            // removes the user accounting subscription.
            _cardReaderProvider.PropertyChanged -= CardReaderProvider_PropertyChanged;
            _settingController.Setting.CardReaderSetting.PropertyChanged -= CardReaderSetting_PropertyChanged;
            base.AdditionalCleanup();
        }

        #endregion Construction
    }
}
