/*
 * Runs the user administration editor by adapting the shared accounting-items editor base to
 * users. It supplies editor entries, sort keys, saving and deleting, import and export line
 * conversion, and a routine that blanks a user. The constructor subscribes four handlers to the
 * card reader, the accounting controller and localization, and AdditionalCleanup detaches the same
 * four, so the two lists must stay matched. Card data arrives two ways: a CardFound event stores
 * the id in CardReaderCardId through the dispatcher, while ReadCardNumberCommand writes a card
 * number straight into the chosen user. AvailableRoles mirrors the controller's roles except
 * "ServiceTechnician" and is re-sorted by localized name when the culture changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Ninject;
using CommunityToolkit.Mvvm.Input;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.LantavoServiceInterface;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.CardReader;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.TrackSystem.ViewModel
{
  /// <summary>
  /// Class for the accounting users view model.
  /// </summary>
  [LantavoFeaturePart(new[] { "UserAdmin" })]
  public class LantavoUsersViewModel : LantavoAccountingItemsEditorViewModelBase<LantavoUser, LantavoUserEditorEntry>
  {
    #region Fields

    private readonly ILantavoCardReaderProvider _cardReaderProvider;
    private readonly ILantavoSettingController   _settingController;

    private string                           _cardReaderCardId;

    private RelayCommand<LantavoUserEditorEntry> _readCardNumberCommand;

    #endregion

    #region Properties

    /// <summary>
    /// Holds the last read card reader card id.
    /// </summary>
    public string CardReaderCardId
    {
      get => _cardReaderCardId;
      set
      {
        // Change notification is raised only when the id really changes, so repeated reads of the
        // same card do not notify bindings again.
        if (_cardReaderCardId != value)
        {
          _cardReaderCardId = value;
          OnPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Gets the command to read a card id.
    /// </summary>
    public RelayCommand<LantavoUserEditorEntry> ReadCardNumberCommand =>
      _readCardNumberCommand ?? (_readCardNumberCommand = new RelayCommand<LantavoUserEditorEntry>(async entry =>
      {
        // The lambda is async void, so any failure during the read is traced here and the user's
        // card number is left unchanged.
        try
        {
          if (entry?.Item is LantavoUser user)
          {
            // Without a card reader setting, nothing is read and the card number stays as it was.
            if (_settingController?.Setting?.CardReaderSetting != null)
            {
              var cardReaderSetting = _settingController?.Setting?.CardReaderSetting;

              // Block data is read only for Mifare Classic 1k cards that have a key mode. Any
              // other card type, or a missing key mode, falls back to the current card id.
              if (cardReaderSetting != null && cardReaderSetting.CardType == LantavoCardType.MifareClassic1k)
              {
                if (cardReaderSetting.CardKeyMode != null)
                {
                  // ConfigureAwait(false) does not resume on the captured context, so the
                  // CardNumber assignment may run on a worker thread.
                  user.CardNumber = await _cardReaderProvider.ReadData(
                    cardReaderSetting.CardSector,
                    cardReaderSetting.CardBlockStartIndex,
                    cardReaderSetting.CardBlockEndIndex,
                    cardReaderSetting.CardKeyMode.Value,
                    cardReaderSetting.CardKeyA,
                    cardReaderSetting.CardKeyB).ConfigureAwait(false);
                }
                else
                {
                  user.CardNumber = _cardReaderProvider.ReadCurrentCardId();
                }
              }
              else
              {
                user.CardNumber = _cardReaderProvider.ReadCurrentCardId();
              }
            }
          }
        }
        catch (Exception ex)
        {
          LantavoTracer.TraceException(ex);
        }
      }));

    /// <summary>
    /// Gets the available roles.
    /// </summary>
    public ObservableCollection<LantavoRole> AvailableRoles { get; } = new ObservableCollection<LantavoRole>();

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="LantavoUsersViewModel"/> class.
    /// </summary>
    /// <param name="userAccountingController">User accounting controller</param>
    /// <param name="cardReaderProvider">Smart card reader controller</param>
    /// <param name="settingController">Setting controller</param>
    [Inject]
    public LantavoUsersViewModel(ILantavoUserAccountingController userAccountingController, ILantavoCardReaderProvider cardReaderProvider, ILantavoSettingController settingController) : base(userAccountingController, true)
    {
      // Both dependencies are required, because the subscriptions below and the card command use
      // them unconditionally.
      _cardReaderProvider = cardReaderProvider ?? throw new ArgumentNullException(nameof(cardReaderProvider));
      _settingController = settingController ?? throw new ArgumentNullException(nameof(settingController));

      // Each subscription made here is removed in AdditionalCleanup; adding one without removing
      // it there keeps this view model attached to the provider or static event.
      _cardReaderProvider.CardFound += CardReaderProvider_CardFound;

      UserAccountingController.AvailableRolesUpdatedSuccessfully += UserAccountingController_AvailableRolesUpdatedSuccessfully;

      LantavoLocalization.StaticPropertyChanged += Localization_StaticPropertyChanged;

      UserAccountingController.VisibleUsersUpdatedSuccessfully += UserAccountingController_VisibleUsersUpdatedSuccessfully;

      // Fills the role list at once rather than waiting for the first roles-updated event.
      UpdateAvailableRoles();
    }

    #endregion

    #region Methods

    /// <inheritdoc />
    protected override bool ToggleActivationInterceptor(LantavoUserEditorEntry entry)
    {
      // Show a warning when activating the guest user while secured print is enforced.
      if (entry.Item.Sid == ((ILantavoAuthenticationProvider)UserAccountingController).UserSidGuest &&
          !entry.Item.IsActive &&
          (UserAccountingController?.EnforceSecuredPrint).GetValueOrDefault() &&
          !LantavoXamlTools.ShowOkCancelMessageBox(
            "_EditorString_EnableGuestUserTitle",
            "_EditorString_EnableGuestUserWarning"))
      {
        // Cancel the user activation.
        return false;
      }

      // Every other toggle proceeds without asking, including deactivating the guest or activating
      // it while secured print is not enforced. A null controller's EnforceSecuredPrint counts as
      // false.
      return true;
    }

    /// <inheritdoc />
    protected override string SelectKey(LantavoUserEditorEntry entry)
    {
      if (entry == null)
      {
        // A null entry yields a null key.
        return default;
      }

      // Entries are keyed by the user's display name.
      return entry.Item.DisplayName;
    }

    /// <inheritdoc />
    protected override LantavoUserEditorEntry CreateEditorEntry(LantavoUser original)
    {
      // ResetItem is handed to the entry as its reset action, so Reset on the entry blanks the
      // wrapped user with the values set there.
      var editorEntry = new LantavoUserEditorEntry(original, ResetItem);

      editorEntry.Initialize();

      return editorEntry;
    }

    /// <inheritdoc />
    protected override async Task<IEnumerable<(int, bool)>> AddOrUpdateOrDeleteItemsAsync(IEnumerable<LantavoUser> itemsToBeSaved, IEnumerable<LantavoUser> itemsToBeDeleted)
    {
      IEnumerable<(int, bool)> result;

      try
      {
        // ConfigureAwait(true) resumes on the captured context, so the password clearing below
        // happens there.
        result = await UserAccountingController.SaveOrDeleteUsersAsync(itemsToBeSaved, itemsToBeDeleted).ConfigureAwait(true);

        if (result.Any() && itemsToBeSaved != null)
        {
          // Passwords are cleared only for saved users whose id has a true result. For example,
          // results (5, true) and (7, false) clear user 5's password and keep user 7's. A user
          // whose id is missing from the results gets the default tuple (0, false) and also keeps
          // it.
          foreach (var user in itemsToBeSaved.Where(x => result.FirstOrDefault(y => y.Item1 == x.Id).Item2))
          {
            user.Password = null;
          }
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
        // On any failure the caller receives an empty result, as if nothing had been saved.
        result = Enumerable.Empty<(int, bool)>();
      }

      return result;
    }

    /// <inheritdoc />
    protected override ObservableCollection<LantavoUser> ProvideVisibleItemsReference()
    {
      // Returns the controller's own collection, so the editor sees the same instance the
      // controller updates.
      return UserAccountingController.VisibleUsers;
    }

    /// <inheritdoc />
    protected override void AdditionalCleanup()
    {
      _cardReaderProvider.CardFound -= CardReaderProvider_CardFound;
      UserAccountingController.AvailableRolesUpdatedSuccessfully -= UserAccountingController_AvailableRolesUpdatedSuccessfully;
      LantavoLocalization.StaticPropertyChanged -= Localization_StaticPropertyChanged;
      UserAccountingController.VisibleUsersUpdatedSuccessfully -= UserAccountingController_VisibleUsersUpdatedSuccessfully;

      base.AdditionalCleanup();
    }

    /// <inheritdoc />
    protected override string ConvertToLine(LantavoUser item, char firstSeparator, char secondSeparator)
    {
      return LantavoImportExportTools.ConvertUserToLine(item, firstSeparator, secondSeparator);
    }

    /// <inheritdoc />
    protected override (LantavoUser Item, bool Succeeded) ConvertFromLine(string line, char firstSeparator, char secondSeparator)
    {
      // Role names resolve against the controller's full role list, not the filtered
      // AvailableRoles, so an imported "ServiceTechnician" role still resolves. An unknown name
      // gives null.
      return LantavoImportExportTools.ConvertUserFromLine(line, firstSeparator, secondSeparator, name => UserAccountingController.AvailableRoles.FirstOrDefault(x => x.DisplayName == name));
    }

    private void UpdateAvailableRoles()
    {
      // The list is rebuilt from the filtered roles first and sorted afterwards, because replacing
      // it does not keep any order.
      AvailableRoles.ReplaceCollection(UserAccountingController.AvailableRoles.Where(r => r.DisplayName != "ServiceTechnician"), false);
      ReorderAvailableRoles();
    }

    private void ReorderAvailableRoles()
    {
      // The sort key is the role's localized name in the current culture, falling back to its
      // DisplayName.
      AvailableRoles.ReorderCollection(r => LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringOrDisplayName(r.LocalizationKey, r.DisplayName), false, false);
    }

    private static void ResetItem(LantavoUser item)
    {
      // Text fields become empty strings rather than null, while Language becomes null and all
      // roles are removed.
      item.Password = string.Empty;
      item.DisplayName = string.Empty;
      item.LastName = string.Empty;
      item.FirstName = string.Empty;
      item.Email = string.Empty;
      item.CardNumber = string.Empty;
      item.AllowAuthenticateByCard = false;
      item.Language = null;
      item.Roles.Clear();
    }

    #region Event handlers

    private void UserAccountingController_AvailableRolesUpdatedSuccessfully(object sender, EventArgs e)
    {
      try
      {
        // The rebuild is queued on the dispatcher at normal priority, so AvailableRoles is changed
        // there and not on the raising thread.
        LantavoDispatcherHelper.RunNormalPriorityAsync(UpdateAvailableRoles);
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void UserAccountingController_VisibleUsersUpdatedSuccessfully(object sender, EventArgs e)
    {
      OnVisibleItemsReferenceUpdatedSuccessfully();
    }

    private void CardReaderProvider_CardFound(object sender, CardFoundEventArgs e)
    {
      try
      {
        // The id is copied before queueing. Empty ids are ignored, so the last non-empty id stays
        // in CardReaderCardId.
        var cardId = e.CardId;
        LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
        {
          if (!string.IsNullOrEmpty(cardId))
          {
            CardReaderCardId = cardId;
          }
        });
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void Localization_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // Only a culture change re-sorts the roles, and it runs on the thread raising the event,
        // unlike the dispatched role rebuild.
        if (e.PropertyName == nameof(LantavoLocalization.CurrentCulture))
        {
          ReorderAvailableRoles();
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    #endregion

    /// <inheritdoc/>
    public override string GetDirtyIssuesHeader()
    {
      // The header is looked up in the current culture each time it is requested.
      return LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_Users");
    }
    #endregion
  }
}
