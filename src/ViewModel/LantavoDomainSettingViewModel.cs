/*
 * Backs the domain settings editor used by user accounting, and also runs a separate flow that
 * joins the machine to a domain or takes it out of one. The base class holds the edited item. Its
 * values are copied in from the user accounting controller by UpdateFromUserAccountingController
 * and written back as a LantavoUserAccountingSetting by AddOrUpdateItemAsync. A handler on the
 * view model's own PropertyChanged recomputes which commands are enabled whenever their inputs
 * change; the constructor attaches it before the first import of domain information. Controller
 * event handlers hand their work to LantavoDispatcherHelper before they touch editor state, and
 * AdditionalCleanup detaches the three controller handlers.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Extensions;
using De.Lantavo.Common.Localization;
using Ninject;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;

namespace De.Lantavo.TrackSystem.ViewModel
{
	/// <summary>
	/// Tagged as part of the UserAdmin feature. Pairs a LantavoUiDomainSetting item with its editor
	/// entry through the controller-backed editor base class.
	/// </summary>
	[LantavoFeaturePart(new[] { LantavoFeatures.UserAdmin })]
	public class LantavoDomainSettingViewModel : LantavoControllerSettingEditorViewModelBase<LantavoUiDomainSetting, LantavoUiDomainSettingEditorEntry>
	{
		// Supplies domain information, the join and unjoin calls and the reboot request. Its
		// PropertyChanged drives ImportDomainInformation.
		private readonly ILantavoSettingController _settingController;
		// Read once in the constructor from the IP global properties, and null if that lookup
		// failed. Used as the DomainName shown while the machine is not joined.
		private readonly string _currentDomainName;
		// Set just before UpdateSettingAsync so the next DomainSettingsUpdated event clears the
		// edited password. That handler resets it.
		private bool _itemChanged = false;
		// Open-file dialog filter in "label|pattern" form, limiting the choice to .cer files.
		private const string CERTIFICATE_FILE_FILTER = "cer Files (*.cer)|*.cer";

		#region Public_Properties

		// The domain to join while not joined; the domain from DomainInformation while joined.
		// Changes recompute JoiningAndLeavingDomainApplyCommandEnabled.
		private string _domainName;
		public string DomainName
		{
			get
			{
				return _domainName;
			}
			set
			{
				if (_domainName != value)
				{
					_domainName = value;
					OnPropertyChanged();
				}
			}
		}

		// Always the inverse of DomainJoined, set by DomainJoinedChanged, so the domain name can
		// only be edited before joining.
		private bool _domainNameIsEnabled;
		public bool DomainNameIsEnabled
		{
			get
			{
				return _domainNameIsEnabled;
			}
			private set
			{
				if (_domainNameIsEnabled != value)
				{
					_domainNameIsEnabled = value;
					OnPropertyChanged();
				}
			}
		}

		// Credentials for the join or leave call. Both are cleared after a successful call, and
		// both must be non-blank for the apply command to be enabled.
		private string _domainControlUserName;
		public string DomainControlUserName
		{
			get
			{
				return _domainControlUserName;
			}
			set
			{
				if (_domainControlUserName != value)
				{
					_domainControlUserName = value;
					OnPropertyChanged();
				}
			}
		}

		private string _domainControlUserPassword;
		public string DomainControlUserPassword
		{
			get
			{
				return _domainControlUserPassword;
			}
			set
			{
				if (_domainControlUserPassword != value)
				{
					_domainControlUserPassword = value;
					OnPropertyChanged();
				}
			}
		}

		// Changed only by ImportDomainInformation. The apply command reads it to choose between
		// join and leave.
		private bool _domainJoined;
		public bool DomainJoined
		{
			get
			{
				return _domainJoined;
			}
			private set
			{
				if (_domainJoined != value)
				{
					_domainJoined = value;
					OnPropertyChanged();
				}
			}
		}

		// Read by the start command's CanExecute. It is IsBusy only while the join/leave message
		// is being sent.
		private LantavoIdleProgressState _joiningAndLeavingDomainStartCommandStatus;
		public LantavoIdleProgressState JoiningAndLeavingDomainStartCommandStatus
		{
			get
			{
				return _joiningAndLeavingDomainStartCommandStatus;
			}
			private set
			{
				if (_joiningAndLeavingDomainStartCommandStatus != value)
				{
					_joiningAndLeavingDomainStartCommandStatus = value;
					OnPropertyChanged();
				}
			}
		}

		// Outcome of the last join or leave attempt. The start command resets it to Unknown.
		private LantavoConnectionTestState _joiningAndLeavingDomainApplyCommandStatus;
		public LantavoConnectionTestState JoiningAndLeavingDomainApplyCommandStatus
		{
			get
			{
				return _joiningAndLeavingDomainApplyCommandStatus;
			}
			private set
			{
				if (_joiningAndLeavingDomainApplyCommandStatus != value)
				{
					_joiningAndLeavingDomainApplyCommandStatus = value;
					OnPropertyChanged();
				}
			}
		}

		// Result of the last connection test. A change to it triggers
		// CalculateCheckDomainConnectionCommandEnabled through This_PropertyChanged.
		private LantavoConnectionTestState _checkDomainConnectionCommandStatus;
		public LantavoConnectionTestState CheckDomainConnectionCommandStatus
		{
			get
			{
				return _checkDomainConnectionCommandStatus;
			}
			private set
			{
				if (_checkDomainConnectionCommandStatus != value)
				{
					_checkDomainConnectionCommandStatus = value;
					OnPropertyChanged();
				}
			}
		}

		// The controller's live DomainConnectionState, translated at construction and again on
		// each change.
		private LantavoConnectionTestState _domainConnectionStatus;
		public LantavoConnectionTestState DomainConnectionStatus
		{
			get
			{
				return _domainConnectionStatus;
			}
			private set
			{
				if (_domainConnectionStatus != value)
				{
					_domainConnectionStatus = value;
					OnPropertyChanged();
				}
			}
		}

		// Toggles SSL use on the given item. The busy flag is read by CanExecute so that a second
		// toggle cannot start while a dialog or a certificate install is still pending.
		private RelayCommand<LantavoUiDomainSetting> _toggleDomainUseSslCommand;
		public RelayCommand<LantavoUiDomainSetting> ToggleDomainUseSslCommand
		{
			get
			{
				return _toggleDomainUseSslCommand ?? (_toggleDomainUseSslCommand = new RelayCommand<LantavoUiDomainSetting>(
				async (entry) =>
				{
					// The flag is cleared in finally, so an exception cannot leave the command
					// blocked.
					_toggleDomainUseSslCommandBusy = true;
					try
					{
						using (new LantavoWaitCurser())
						{
							// A false result means the user cancelled or picked no file. It is
							// only traced.
							bool done = await ToggleDomainUseSslAsync(entry);
							if (!done)
							{
								LantavoTracer.TraceWarning("Toggle DomainUseSsl not successful");
							}
						}
					}
					catch (Exception ex)
					{
						LantavoTracer.TraceException(ex);
					}
					finally
					{
						_toggleDomainUseSslCommandBusy = false;
					}
				},
				(entry) =>
				{
					return !_toggleDomainUseSslCommandBusy;
				}));
			}
		}
		private bool _toggleDomainUseSslCommandBusy;

		private RelayCommand<Window> _joiningAndLeavingDomainApplyCommand;
		public RelayCommand<Window> JoiningAndLeavingDomainApplyCommand
		{
			get
			{
				// Has no CanExecute, so the enabled flag and a confirmation dialog are checked
				// inside the action instead.
				return _joiningAndLeavingDomainApplyCommand ?? (_joiningAndLeavingDomainApplyCommand = new RelayCommand<Window>(
					(w) =>
					{
						// Runs only if all inputs are present and the user accepts the reboot
						// warning. DomainJoined chooses the leave or the join message key, and
						// Environment.NewLine and DomainName are passed along with it.
						if (JoiningAndLeavingDomainApplyCommandEnabled &&
							LantavoXamlTools.ShowOkCancelMessageBox("_EditorString_JoiningLeavingDomainRebootTitle",
								DomainJoined ? "_EditorString_LeavingDomainRebootWarning" : "_EditorString_JoiningDomainRebootWarning",
								Environment.NewLine,
								DomainName))
						{
							JoiningAndLeavingDomainApplyCommandStatus = LantavoConnectionTestState.IsBusy;
							try
							{
								using (new LantavoWaitCurser())
								{
									bool joinLeaveSuccess = false;
									// The password goes into the setting through SetPassword
									// rather than being assigned directly.
									var settingSecureUser = LantavoSecureUserSetting.Create();
									settingSecureUser.UserName = DomainControlUserName;
									settingSecureUser.SetPassword(DomainControlUserPassword);

									// Leaving needs only the credentials; joining also passes the
									// target DomainName.
									if (DomainJoined)
									{
										LantavoTracer.TraceInfo($"{nameof(JoiningAndLeavingDomainApplyCommand)}: leave..");
										joinLeaveSuccess = _settingController.UnjoinDomainOrWorkgroup(settingSecureUser);
									}
									else
									{
										LantavoTracer.TraceInfo($"{nameof(JoiningAndLeavingDomainApplyCommand)}: join");
										joinLeaveSuccess = _settingController.JoinDomainOrWorkgroup(DomainName, settingSecureUser);
									}

									JoiningAndLeavingDomainApplyCommandStatus = joinLeaveSuccess ? LantavoConnectionTestState.IsOk : LantavoConnectionTestState.IsError;

									LantavoTracer.TraceInfo($"{nameof(JoiningAndLeavingDomainApplyCommand)}: {joinLeaveSuccess}");

									// On success the credentials are cleared, the window passed as
									// the command parameter is closed, and the reboot is
									// scheduled.
									if (joinLeaveSuccess)
									{
										DomainControlUserName = null;
										DomainControlUserPassword = null;
										w.Close();
										// The reboot task is not awaited here; it is handed to
										// WaitNot together with the command name.
										DoDelayedRebootPrinterAndCloseApplicationAsync().WaitNot(nameof(JoiningAndLeavingDomainApplyCommand));
									}
								}
							}
							catch (Exception ex)
							{
								LantavoTracer.TraceException(ex);
								// Any exception, including one from the controller, ends in
								// IsError instead of leaving IsBusy shown.
								JoiningAndLeavingDomainApplyCommandStatus = LantavoConnectionTestState.IsError;
							}
						}
					}));
			}
		}

		private bool _joiningAndLeavingDomainApplyCommandEnabled;
		public bool JoiningAndLeavingDomainApplyCommandEnabled
		{
			get
			{
				return _joiningAndLeavingDomainApplyCommandEnabled;
			}
			private set
			{
				if (_joiningAndLeavingDomainApplyCommandEnabled != value)
				{
					_joiningAndLeavingDomainApplyCommandEnabled = value;
					OnPropertyChanged();
				}
			}
		}

		// Example: if joined, with user "u" and password "p", the result is true even when
		// DomainName is blank. If not joined with the same credentials and a blank DomainName, the
		// result is false.
		private void CalculateJoiningAndLeavingDomainApplyCommandEnabled()
		{
			bool result = !string.IsNullOrWhiteSpace(DomainControlUserName) && !string.IsNullOrWhiteSpace(DomainControlUserPassword);
			if (!DomainJoined)
			{
				result = result && !string.IsNullOrWhiteSpace(DomainName);
			}
			JoiningAndLeavingDomainApplyCommandEnabled = result;
		}

		private RelayCommand _joiningAndLeavingDomainStartCommand;
		public RelayCommand JoiningAndLeavingDomainStartCommand
		{
			get
			{
				// Before the join/leave flow starts, other editors are asked through the messenger
				// whether they hold unsaved changes. It starts only when none report any.
				return _joiningAndLeavingDomainStartCommand ?? (_joiningAndLeavingDomainStartCommand = new RelayCommand(
					() =>
					{
						var message = new LantavoCheckDirtyIssuesMessageObject();
						// Recipients registered with this token mark HasDirtyIssues on the shared
						// message object. Send returns after they have run, so the flag is final
						// here.
						WeakReferenceMessenger.Default.Send<LantavoCheckDirtyIssuesMessageObject, string>(message, LantavoCheckDirtyIssuesMessageObject.Token);
						if (!message.HasDirtyIssues)
						{
							JoiningAndLeavingDomainApplyCommandStatus = LantavoConnectionTestState.Unknown;
							// Send is synchronous, so IsBusy lasts only while recipients of the
							// join/leave message run; finally restores CanStart even if one
							// throws.
							JoiningAndLeavingDomainStartCommandStatus = LantavoIdleProgressState.IsBusy;

							try
							{
								WeakReferenceMessenger.Default.Send(new LantavoJoiningAndLeavingDomainSettingMessageObject());
							}
							catch (Exception ex)
							{
								LantavoTracer.TraceException(ex);
							}
							finally
							{
								JoiningAndLeavingDomainStartCommandStatus = LantavoIdleProgressState.CanStart;
							}
						}
					},
					() =>
					{
						return JoiningAndLeavingDomainStartCommandStatus != LantavoIdleProgressState.IsBusy;
					}));
			}
		}

		private RelayCommand _checkDomainConnectionCommand;
		public RelayCommand CheckDomainConnectionCommand
		{
			get
			{
				return _checkDomainConnectionCommand ?? (_checkDomainConnectionCommand = new RelayCommand(
					async () =>
					{
						CheckDomainConnectionCommandStatus = LantavoConnectionTestState.IsBusy;
						try
						{
							using (new LantavoWaitCurser())
							{
								// Builds the test settings from the edited item, not from the
								// saved controller values, so edits can be tested before they are
								// saved.
								var domainSetting = LantavoDomainSetting.Create();
								domainSetting.ServerName = EditorEntry.Item.DomainServerName;
								domainSetting.SslUsage = NullableBooleanToLantavoSslUsage(EditorEntry.Item.DomainUseSsl);
								domainSetting.Container = EditorEntry.Item.DomainContainer;
								domainSetting.UserName = EditorEntry.Item.DomainUserName;
								domainSetting.SetPassword(EditorEntry.Item.DomainPassword);

								// ConfigureAwait(true) makes the status setters after the await
								// run on the captured context, which is where PropertyChanged is
								// raised.
								if (!await UserAccountingController.CheckDomainConnectionAsync(domainSetting).ConfigureAwait(true))
								{
									LantavoTracer.TraceWarning("Check Domain Connection-Settings not successful");
									CheckDomainConnectionCommandStatus = LantavoConnectionTestState.IsError;
								}
								else
								{
									CheckDomainConnectionCommandStatus = LantavoConnectionTestState.IsOk;
								}
							}
						}
						catch (Exception ex)
						{
							LantavoTracer.TraceException(ex);
							CheckDomainConnectionCommandStatus = LantavoConnectionTestState.IsError;
						}
					}));
			}
		}

		private bool _checkDomainConnectionCommandEnabled;
		public bool CheckDomainConnectionCommandEnabled
		{
			get
			{
				return _checkDomainConnectionCommandEnabled;
			}
			private set
			{
				if (_checkDomainConnectionCommandEnabled != value)
				{
					_checkDomainConnectionCommandEnabled = value;
					OnPropertyChanged();
				}
			}
		}

		// Disabled while a test is running or while no password is set. Otherwise it is enabled
		// unless any of the four connection fields fails validation; DomainUseSsl is not
		// validated.
		private void CalculateCheckDomainConnectionCommandEnabled()
		{
			if (CheckDomainConnectionCommandStatus != LantavoConnectionTestState.IsBusy)
			{
				if (EditorEntry?.Item.DomainPassword == null)
				{
					CheckDomainConnectionCommandEnabled = false;
				}
				else
				{
					CheckDomainConnectionCommandEnabled = !EditorEntry.HasAnyInvalidItemProperties(new[]
					{
						nameof(LantavoUiDomainSetting.DomainServerName), nameof(LantavoUiDomainSetting.DomainContainer),
						nameof(LantavoUiDomainSetting.DomainUserName), nameof(LantavoUiDomainSetting.DomainPassword)
					});
				}
			}
			else
			{
				CheckDomainConnectionCommandEnabled = false;
			}
		}
		#endregion

		// The order matters. _currentDomainName must exist before ImportDomainInformation reads
		// it, and DomainJoinedChanged runs explicitly because DomainJoined may stay at its default
		// false and raise no change.
		[Inject]
		public LantavoDomainSettingViewModel(ILantavoUserAccountingController userAccountingController, ILantavoSettingController settingController)
			: base(userAccountingController)
		{
			_settingController = settingController ?? throw new ArgumentNullException(nameof(settingController));

			// handle thread affine controller stuff in original synchronization context
			UserAccountingController.DomainAttributeToPropertyDictionaryUpdated += UserAccountingController_DomainAttributeToPropertyDictionaryUpdated;
			UserAccountingController.DomainSettingsUpdated += UserAccountingController_DomainSettingsUpdated;
			_settingController.PropertyChanged += SettingController_PropertyChanged;

			// Written to the backing fields directly, so no PropertyChanged is raised during
			// construction.
			_checkDomainConnectionCommandStatus = LantavoConnectionTestState.Unknown;
			_domainConnectionStatus = LantavoNewToolsPortable.ConnectionStateToConnectionTestStatus(UserAccountingController.DomainConnectionState);

			_currentDomainName = GetCurrentDomainName();

			// do this before the call to ImportDomainInformation()
			PropertyChanged += This_PropertyChanged;

			ImportDomainInformation();
			DomainJoinedChanged(); // notify about dependend possibly changed properties
		}

		// Copies the controller's current domain settings into item; a null item is ignored. Only
		// Mandatory maps to DomainUseSsl true, while Off and any unexpected value map to false,
		// and unexpected values are traced.
		protected override void UpdateFromUserAccountingController(LantavoUiDomainSetting item)
		{
			if (item == null)
			{
				return;
			}
			item.DomainServerPollingInterval = UserAccountingController.DomainServerPollingInterval;
			item.DomainServerName = UserAccountingController.DomainServerName;
			item.DomainContainer = UserAccountingController.DomainContainer;
			item.DomainUserName = UserAccountingController.DomainUserName;
			item.DomainPassword = UserAccountingController.DomainPassword;
			item.DomainAllowAuthenticateByCard = UserAccountingController.DomainAllowAuthenticateByCard;
			item.DomainUseSsl = UserAccountingController.DomainSslUsage == LantavoSslUsage.Mandatory;
			if (!(UserAccountingController.DomainSslUsage == LantavoSslUsage.Mandatory || UserAccountingController.DomainSslUsage == LantavoSslUsage.Off))
			{
				LantavoTracer.TraceWarning($"unexpected {nameof(UserAccountingController.DomainSslUsage)}: {UserAccountingController.DomainSslUsage}");
			}
			UpdateCardNumberFieldNameFromUserAccountingController(item);
			item.IsInDomain = IsInDomain();
		}

		protected override LantavoUiDomainSettingEditorEntry CreateEditorEntry(LantavoUiDomainSetting original)
		{
			// The entry gets ResetItem as a callback and is initialized before the base class
			// receives it.
			var result = new LantavoUiDomainSettingEditorEntry(original, ResetItem);
			result.Initialize();
			return result;
		}

		// Builds the full setting from the edited item. SSL maps null to null, true to Mandatory
		// and false to Off. A null item returns false without contacting the controller.
		protected override async Task<bool> AddOrUpdateItemAsync(LantavoUiDomainSetting item)
		{
			bool result;
			if (item != null)
			{
				var settingItem = new LantavoUserAccountingSetting
				{
					DomainServerPollingInterval = item.DomainServerPollingInterval,
					DomainServerName = item.DomainServerName,
					DomainContainer = item.DomainContainer,
					DomainUserName = item.DomainUserName,
					DomainPassword = item.DomainPassword,
					DomainAllowAuthenticateByCard = item.DomainAllowAuthenticateByCard,
					DomainSslUsage = item.DomainUseSsl == null ? null : item.DomainUseSsl.Value ? (LantavoSslUsage?)LantavoSslUsage.Mandatory : LantavoSslUsage.Off
				};

				// transmit everything as server needs to know what to delete
				settingItem.DomainAttributeToPropertyDictionary.MergeDictionaries(UserAccountingController.DomainAttributeToPropertyDictionary, (v1, v2) => v1 == v2);

				// overwrite CardNumber if needed
				if (item.DomainCardNumberFieldName != null)
				{
					// first delete entries according to LantavoDomainUserProperties.CardNumber
					foreach (string key in UserAccountingController.DomainAttributeToPropertyDictionary
						.Where((kv) => kv.Value == nameof(LantavoDomainUserProperties.CardNumber))
						.Select((kv) => kv.Key)
						.ToArray())
					{
						settingItem.DomainAttributeToPropertyDictionary.Remove(key);
					}

					// then add new entry if needed
					if (!string.IsNullOrEmpty(item.DomainCardNumberFieldName))
					{
						settingItem.DomainAttributeToPropertyDictionary[item.DomainCardNumberFieldName] = nameof(LantavoDomainUserProperties.CardNumber);
					}
				}

				settingItem.DomainAttributeToPropertyDictionaryIsValid = true;

				// Set before the await so a DomainSettingsUpdated raised by this update sees it.
				_itemChanged = true;
				result = await UserAccountingController.UpdateSettingAsync(settingItem).ConfigureAwait(true);
			}
			else
			{
				result = false;
			}

			return result;
		}

		// Any change to a connection field makes the last test result stale. The explicit
		// recalculation covers the case where the status was already Unknown and so raised no
		// change.
		protected override void HandleEditorEntryItemPropertyChanged(string propertyName)
		{
			base.HandleEditorEntryItemPropertyChanged(propertyName);

			if (propertyName == nameof(LantavoUiDomainSetting.DomainServerName) ||
				propertyName == nameof(LantavoUiDomainSetting.DomainContainer) ||
				propertyName == nameof(LantavoUiDomainSetting.DomainUserName) ||
				propertyName == nameof(LantavoUiDomainSetting.DomainPassword) ||
				propertyName == nameof(LantavoUiDomainSetting.DomainUseSsl))
			{
				CheckDomainConnectionCommandStatus = LantavoConnectionTestState.Unknown;
				CalculateCheckDomainConnectionCommandEnabled();
			}
		}

		protected override void HandleUserAccountingControllerPropertyChanged(string propertyName)
		{
			base.HandleUserAccountingControllerPropertyChanged(propertyName);

			if (propertyName == nameof(UserAccountingController.DomainConnectionState))
			{
				DomainConnectionStatus = LantavoNewToolsPortable.ConnectionStateToConnectionTestStatus(UserAccountingController.DomainConnectionState);
			}
		}

#pragma warning disable S2953
		// Detaches the handlers attached in the constructor, except This_PropertyChanged, which is
		// on this object itself, and then runs the base cleanup.
		protected override void AdditionalCleanup()
		{
			UserAccountingController.DomainAttributeToPropertyDictionaryUpdated -= UserAccountingController_DomainAttributeToPropertyDictionaryUpdated;
			UserAccountingController.DomainSettingsUpdated -= UserAccountingController_DomainSettingsUpdated;
			_settingController.PropertyChanged -= SettingController_PropertyChanged;

			base.AdditionalCleanup();
		}
#pragma warning restore S2953

		// Missing DomainInformation or an unknown IsInDomain both count as not in a domain.
		private bool IsInDomain()
		{
			bool result = false;
			LantavoDomainInformation information = _settingController.DomainInformation;
			if (information != null)
			{
				if (information.IsInDomain != null)
				{
					result = information.IsInDomain.Value;
				}
			}

			return result;
		}

		// Waits three seconds on the thread pool, requests the reboot with false, and then sends
		// an empty string to recipients registered for string messages.
		private async Task DoDelayedRebootPrinterAndCloseApplicationAsync()
		{
			await Task.Delay(3000).ConfigureAwait(false);
			_settingController.ServiceDoReboot(false);
			WeakReferenceMessenger.Default.Send<string>(string.Empty);
		}


		private void DomainJoinedChanged()
		{
			DomainNameIsEnabled = !DomainJoined;
		}

		// Only NetworkInformationException is caught and turned into null; other exceptions reach
		// the constructor.
		private static string GetCurrentDomainName()
		{
			try
			{
				return IPGlobalProperties.GetIPGlobalProperties().DomainName;
			}
			catch (NetworkInformationException ex)
			{
				LantavoTracer.TraceException(ex);
				return null;
			}
		}

		// Nothing changes when the information or its IsInDomain is missing. When not joined,
		// DomainName is reset to the name captured at construction, which overwrites any typed
		// value.
		private void ImportDomainInformation()
		{
			LantavoDomainInformation information = _settingController.DomainInformation;
			if (information != null)
			{
				if (information.IsInDomain != null)
				{
					if (information.IsInDomain.Value)
					{
						DomainJoined = true;
						DomainName = information.DomainName;
						return;
					}
					DomainJoined = false;
					DomainName = _currentDomainName;
				}
			}
		}
		// Takes the first attribute mapped to CardNumber, or an empty string when there is none.
		// In AddOrUpdateItemAsync the empty string means remove the mapping, whereas null means
		// keep it.
		private void UpdateCardNumberFieldNameFromUserAccountingController(LantavoUiDomainSetting item)
		{
			// get entry according to LantavoDomainUserProperties.CardNumber
			item.DomainCardNumberFieldName = UserAccountingController.DomainAttributeToPropertyDictionary
				.Where((kv) => kv.Value == nameof(LantavoDomainUserProperties.CardNumber))
				.Select((kv) => kv.Key)
				.FirstOrDefault() ?? string.Empty;
		}


		// An async void event handler, so exceptions are caught and traced here. Only a
		// DomainInformation change triggers a re-import, and that runs on the dispatcher.
		private async void SettingController_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
				{
					if (e.PropertyName == nameof(ILantavoSettingController.DomainInformation))
					{
						ImportDomainInformation();
					}
				}).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		// Routes changes of the view model's own properties to the recalculations that depend on
		// them.
		private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				switch (e.PropertyName)
				{
					case nameof(DomainJoined):
						DomainJoinedChanged();
						CalculateJoiningAndLeavingDomainApplyCommandEnabled();
						break;

					case nameof(CheckDomainConnectionCommandStatus):
						CalculateCheckDomainConnectionCommandEnabled();
						break;

					case nameof(DomainName):
					case nameof(DomainControlUserName):
					case nameof(DomainControlUserPassword):
						CalculateJoiningAndLeavingDomainApplyCommandEnabled();
						break;
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		// Refreshes the card number field on OriginalItem, not on the edited item.
		private async void UserAccountingController_DomainAttributeToPropertyDictionaryUpdated(object sender, EventArgs e)
		{
			try
			{
				await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
				{
					UpdateCardNumberFieldNameFromUserAccountingController(OriginalItem);
				}).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		// Acts only after this view model saved, clearing the edited password on the dispatcher.
		// The flag is reset only after that dispatch completes.
		private async void UserAccountingController_DomainSettingsUpdated(object sender, EventArgs e)
		{
			try
			{
				if (_itemChanged)
				{
					await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
					{
						if (EditorEntry?.Item != null)
						{
							EditorEntry.Item.DomainPassword = null;
						}
					}).ConfigureAwait(false);

					_itemChanged = false;
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		// Title under which this editor's unsaved changes are listed when dirty issues are
		// collected.
		public override string GetDirtyIssuesHeader()
		{
			return LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_Ldap");
		}

		// Only turning SSL on from false asks the user first. Yes installs a chosen certificate
		// and then enables SSL, No enables it without one, and Cancel leaves it unchanged and
		// returns false. True or null values are inverted directly, so null stays null, and a null
		// entry returns true.
		private async Task<bool> ToggleDomainUseSslAsync(LantavoUiDomainSetting entry)
		{
			bool result;
			if (entry != null)
			{
				if (entry.DomainUseSsl == false)
				{
					var messageBoxResult = LantavoXamlTools.ShowYesNoCancelMessageBox("_EditorString_SetDomainUseSslToTrueTitle", "_EditorString_SetDomainUseSslToTrueWarning2", Environment.NewLine);
					switch (messageBoxResult)
					{
						case MessageBoxResult.Yes:
							// show file selection dialog and import selected file
							string fileName = LantavoFileNameDialog.GetOpenFileName(LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_OpenFileDialog_Certificates_Title"), CERTIFICATE_FILE_FILTER, null);
							if (!string.IsNullOrEmpty(fileName))
							{
								await UserAccountingController.InstallCertificateAsync(fileName).ConfigureAwait(true);
								entry.DomainUseSsl = !entry.DomainUseSsl;
								result = true;
							}
							else
							{
								result = false;
							}
							break;
						case MessageBoxResult.No:
							entry.DomainUseSsl = !entry.DomainUseSsl;
							result = true;
							break;
						case MessageBoxResult.Cancel:
						default:
							result = false;
							break;
					}
				}
				else
				{
					entry.DomainUseSsl = !entry.DomainUseSsl;
					result = true;
				}
			}
			else
			{
				result = true;
			}

			return result;
		}

		// Maps null to WhatEver, true to Mandatory and false to Off. It is used only for the
		// connection test.
		private static LantavoSslUsage NullableBooleanToLantavoSslUsage(bool? value) => value == null ? LantavoSslUsage.WhatEver : value.Value ? LantavoSslUsage.Mandatory : LantavoSslUsage.Off;
	}
}
