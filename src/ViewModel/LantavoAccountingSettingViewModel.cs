/*
 * Backs the accounting settings editor. It mirrors the user accounting controller's flags, its
 * accounting fields and the role that forces paused submission into a LantavoUiAccountingSetting,
 * and writes edits back through both controllers. The constructor wraps each current accounting
 * field in a LantavoAccountingFieldContainerWrapper and subscribes to field, role and setting
 * changes, and each such change refreshes OriginalItem through UpdateFromUserAccountingController.
 * Collection and role changes are first queued on the dispatcher. The first two wrappers are
 * exposed as fixed slots that fall back to placeholder wrappers when fewer fields exist, and
 * AdditionalCleanup detaches the subscriptions and cleans up the wrappers.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using Ninject;
using De.Lantavo.Client.XamlTools.ViewModels;

namespace De.Lantavo.TrackSystem.ViewModel
{
	[LantavoFeaturePart(new[] { "Accounting" })]
    public class LantavoAccountingSettingViewModel : LantavoControllerSettingEditorViewModelBase<LantavoUiAccountingSetting, LantavoUiAccountingSettingEditorEntry>
    {
        #region private fields

        // Placeholder wrappers for slots 1 and 2, built once in the constructor around empty
        // containers with a localized header; the slot getters return them while the matching real
        // slot is null, and AdditionalCleanup cleans them up.
        private readonly LantavoAccountingFieldContainerWrapper _FirstAccountingFieldContainerWrapperFallback;
        private readonly LantavoAccountingFieldContainerWrapper _SecondAccountingFieldContainerWrapperFallback;
		private readonly ILantavoSettingController _settingController;
        
        // Set only by HandleAccountingFieldsChanged, to the first and second entries of
        // FieldContainerWrappers or to null when there are too few.
        private LantavoAccountingFieldContainerWrapper _firstAccountingFieldContainerWrapper;
		private LantavoAccountingFieldContainerWrapper _secondAccountingFieldContainerWrapper;
        private RelayCommand<LantavoUiAccountingSetting> _toggleEnforceSecuredPrintCommand;

        #endregion

        #region public properties

        public LantavoAccountingFieldContainerWrapper FirstAccountingFieldContainerWrapper
        {
            // Never null after construction: with no first field, the slot-1 fallback is returned
            // instead.
            get { return _firstAccountingFieldContainerWrapper ?? _FirstAccountingFieldContainerWrapperFallback; }
            private set
            {
                // Notifies only on a real change; switching to null also notifies, and the getter
                // then yields the fallback.
                if (_firstAccountingFieldContainerWrapper != value)
                {
                    _firstAccountingFieldContainerWrapper = value;
                    OnPropertyChanged(nameof(LantavoAccountingSettingViewModel.FirstAccountingFieldContainerWrapper));
                }
            }
        }

		public LantavoAccountingFieldContainerWrapper SecondAccountingFieldContainerWrapper
        {
            // Same rule as the first slot: the slot-2 fallback stands in until at least two fields
            // are wrapped.
            get { return _secondAccountingFieldContainerWrapper ?? _SecondAccountingFieldContainerWrapperFallback; }
            private set
            {
                if (_secondAccountingFieldContainerWrapper != value)
                {
                    _secondAccountingFieldContainerWrapper = value;
                    OnPropertyChanged(nameof(LantavoAccountingSettingViewModel.SecondAccountingFieldContainerWrapper));
                }
            }
        }

		// Roles offered for forcing paused submission; filled by UpdateAvailableRoles and matched
		// to the stored setting by DisplayName.
		public ObservableCollection<LantavoRole> AvailableRoles { get; } = new ObservableCollection<LantavoRole>();

        #endregion

        #region commands

	    // One wrapper per subscribed accounting field, in the order HandleAccountingFieldsChanged
	    // added them; its first two entries feed the slot properties.
	    public ObservableCollection<LantavoAccountingFieldContainerWrapper> FieldContainerWrappers { get; }


	    // Hides the base command with a lazily created one; a declined toggle is only traced as a
	    // warning, and exceptions are traced instead of reaching the view.
	    public new RelayCommand<LantavoUiAccountingSetting> ToggleEnforceSecuredPrintCommand
	    {
		    get
		    {
			    return _toggleEnforceSecuredPrintCommand ??
			           (_toggleEnforceSecuredPrintCommand = new RelayCommand<LantavoUiAccountingSetting>(entry =>
			           {
				           try
				           {
					           if (!ToggleEnforceSecuredPrint(entry))
					           {
						           LantavoTracer.TraceWarning("Toggle EnforceSecuredPrint not successful");
					           }
				           }
				           catch (Exception e)
				           {
					           LantavoTracer.TraceException(e);
				           }
			           }));
		    }
	    }

	    #endregion

        #region constructor

        [Inject]
        public LantavoAccountingSettingViewModel(ILantavoUserAccountingController userAccountingController, ILantavoSettingController settingController) :
            base(userAccountingController)
        {
            // Required because the role that forces paused submission is read from and written to
            // this controller's Setting.
            _settingController = settingController ?? throw new ArgumentNullException(nameof(settingController));
            _settingController.Setting.PropertyChanged += Setting_PropertyChanged;

            // The fallbacks exist before any field is handled, so both slot getters already have
            // something to return.
            _FirstAccountingFieldContainerWrapperFallback = CreateAccountingFieldContainerWrapperFallback(1);
	        _SecondAccountingFieldContainerWrapperFallback = CreateAccountingFieldContainerWrapperFallback(2);

	        FieldContainerWrappers = new ObservableCollection<LantavoAccountingFieldContainerWrapper>();

	        UserAccountingController.AccountingFields.CollectionChanged += UserAccountingControllerAccountingFields_CollectionChanged;
			UserAccountingController.AvailableRolesUpdatedSuccessfully += UserAccountingController_AvailableRolesUpdatedSuccessfully;

			// Treats the fields present at construction as newly added, so each gets a wrapper and
			// a PropertyChanged subscription, and both slots are set.
			HandleAccountingFieldsChanged(null, UserAccountingController.AccountingFields);

			UpdateAvailableRoles();
        }

        #endregion

        #region overrides of LantavoControllerSettingEditorViewModelBase<LantavoUiAccountingSetting,LantavoUiAccountingSettingEditorEntry>

        // Refreshes an item from the controllers: the flags are copied, the role is looked up by
        // display name (a name matching no available role gives null), and the field containers
        // are synced.
        protected override void UpdateFromUserAccountingController(LantavoUiAccountingSetting item)
        {
            if(item == null)
            {
                return;
            }

            item.EnforceSecuredPrint = UserAccountingController.EnforceSecuredPrint;
            item.ClearAccountingAfterSubmitPrint = UserAccountingController.ClearAccountingAfterSubmitPrint;
            item.ClearAccountingAfterSubmitCopy = UserAccountingController.ClearAccountingAfterSubmitCopy;
            item.ClearAccountingAfterSubmitScan = UserAccountingController.ClearAccountingAfterSubmitScan;
			
			item.SelectedSubmitPausedRole = AvailableRoles.FirstOrDefault(x => x.DisplayName == _settingController.Setting.RoleToForceSubmitPaused);

			// Fields are numbered from 1 by position, e.g. the third field gets specifier 3; the
			// comparer pairs containers by specifier, and the delegate copies content into the
			// paired one.
			item.AccountingFieldContainers.UpdateFrom(
                 UserAccountingController.AccountingFields
                    .Select((x, i) => new LantavoUiAccountingFieldContainer(x, i + 1)), 
				LantavoUiAccountingFieldContainer.SpecifierComparer,
				(to, from) =>
				{
                    to.CopyContentFrom(from);
				});
        }

        protected override LantavoUiAccountingSettingEditorEntry CreateEditorEntry(LantavoUiAccountingSetting original)
        {
            // The entry receives ResetItem, and Initialize is called before the entry is returned.
            var result = new LantavoUiAccountingSettingEditorEntry(original, ResetItem);
            result.Initialize();

            return result;
        }

        // The returned task reflects only the accounting update; the setting controller is updated
        // synchronously in between, and its outcome is not part of the result. A null item yields
        // a completed false task.
        protected override Task<bool> AddOrUpdateItemAsync(LantavoUiAccountingSetting item)
        {
            if (item != null)
            {
                var setting = new LantavoUserAccountingSetting()
                {
                    EnforceSecuredPrint = item.EnforceSecuredPrint,
                    ClearAccountingAfterSubmitPrint = item.ClearAccountingAfterSubmitPrint,
                    ClearAccountingAfterSubmitCopy = item.ClearAccountingAfterSubmitCopy,
                    ClearAccountingAfterSubmitScan = item.ClearAccountingAfterSubmitScan,
                };

                // Restrictions and names are keyed by TagId, so if two containers share a TagId
                // only the later one's values remain.
                foreach (var container in item.AccountingFieldContainers)
                {
                    setting.FieldRestriction[container.TagId] = container.Restriction;
                    setting.FieldNames[container.TagId] = container.DisplayName;
                }

                Task<bool> updateTask = UserAccountingController.UpdateSettingAsync(setting);

				// With no role selected, the stored role name is cleared to an empty string.
				_settingController.Setting.RoleToForceSubmitPaused = item.SelectedSubmitPausedRole?.DisplayName ?? string.Empty;

				_settingController.UpdateSetting(_settingController.Setting);

				return updateTask;
            }

            return Task.FromResult(false);
        }

        // The fallbacks are cleaned directly because they never enter FieldContainerWrappers.
        // Passing every wrapped container as old then removes and cleans their wrappers and drops
        // their PropertyChanged subscriptions.
        protected override void AdditionalCleanup()
        {
            _FirstAccountingFieldContainerWrapperFallback.Cleanup();
            _SecondAccountingFieldContainerWrapperFallback.Cleanup();
            
			_settingController.Setting.PropertyChanged -= Setting_PropertyChanged;
	        UserAccountingController.AvailableRolesUpdatedSuccessfully -= UserAccountingController_AvailableRolesUpdatedSuccessfully;
			UserAccountingController.AccountingFields.CollectionChanged -= UserAccountingControllerAccountingFields_CollectionChanged;

			HandleAccountingFieldsChanged(FieldContainerWrappers.Select(w => w.Container).ToArray(), null);

            base.AdditionalCleanup();
        }

        #endregion

		// Sorts roles by the text GetLocalizedStringOrDisplayName returns for their localization
		// key and display name in the current culture.
		private void ReorderAvailableRoles()
        {
	        AvailableRoles.ReorderCollection(
		        r => LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringOrDisplayName(r.LocalizationKey, r.DisplayName),
		        false,
		        false);
        }

		private void UpdateAvailableRoles()
		{
			// Copies the controller's roles except the one whose DisplayName is
			// "ServiceTechnician", so it never appears as a choice.
			AvailableRoles.ReplaceCollection(UserAccountingController.AvailableRoles.Where(r => r.DisplayName != "ServiceTechnician"), false);

			ReorderAvailableRoles();
		}

	    // Returns false only when enabling is declined in the confirmation box; a null entry
	    // changes nothing and counts as success. The box appears only when switching on while a
	    // guest user is active; e.g. false with a guest active and the box returning true gives
	    // true and returns true.
	    private bool ToggleEnforceSecuredPrint(LantavoUiAccountingSetting entry)
	    {
		    if (entry != null)
			{
				var toggleValue = !entry.EnforceSecuredPrint;

				if (toggleValue == false || !UserAccountingController.GuestUserIsActive ||
				    LantavoXamlTools.ShowOkCancelMessageBox("_EditorString_SetEnforceSecuredPrintToTrueTitle",
					    "_EditorString_SetEnforceSecuredPrintToTrueWarning"))
			    {
					entry.EnforceSecuredPrint = !entry.EnforceSecuredPrint;
				    return true;
			    }

			    return false;
		    }

		    return true;
	    }

        // Keeps FieldContainerWrappers in step with the controller: old containers lose their
        // subscription and wrapper, new ones gain both, and then both slots are reassigned. Either
        // argument may be null. A new wrapper's number is the container's 0-based index in
        // AccountingFields plus one, taken when it is handled.
        private void HandleAccountingFieldsChanged(
            System.Collections.Generic.IEnumerable<LantavoAccountingFieldContainer> oldContainers,
            System.Collections.Generic.IEnumerable<LantavoAccountingFieldContainer> newContainers)
        {
            if (oldContainers != null)
            {
                foreach (var container in oldContainers)
                {
                    container.PropertyChanged -= AccountingFieldContainer_PropertyChanged;

					// ToArray copies the matches so that wrappers can be removed from the
					// collection inside the loop.
					foreach (var wrapper in FieldContainerWrappers.Where(x => x.Container == container).ToArray())
                    {
						FieldContainerWrappers.Remove(wrapper);
                        wrapper.Cleanup();
                    }
                }
            }

            if (newContainers != null)
            {
                foreach (var container in newContainers)
                {
                    container.PropertyChanged += AccountingFieldContainer_PropertyChanged;

					var wrapper = new LantavoAccountingFieldContainerWrapper(container,
						UserAccountingController.AccountingFields.IndexOf(container) + 1, true);

					FieldContainerWrappers.Add(wrapper);
                }
            }

            // A slot without a wrapper goes back to its fallback.
            if (FieldContainerWrappers.Count > 0)
            {
                FirstAccountingFieldContainerWrapper = FieldContainerWrappers[0];
            }
            else
            {
                FirstAccountingFieldContainerWrapper = null;
            }
            if (FieldContainerWrappers.Count > 1)
            {
                SecondAccountingFieldContainerWrapper = FieldContainerWrappers[1];
            }
            else
            {
                SecondAccountingFieldContainerWrapper = null;
            }
        }

        // Builds a placeholder around an empty container whose DisplayName is the localized header
        // formatted with the slot number.
        private static LantavoAccountingFieldContainerWrapper CreateAccountingFieldContainerWrapperFallback(int specifier)
        {
            var displayName = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForFormatKey(
				"_EditorString_AccountingFieldHeaderName",
				specifier);

            return new LantavoAccountingFieldContainerWrapper(new LantavoAccountingFieldContainer()
				{
					DisplayName = displayName
				}, specifier, false);
        }

        // Only a change of RoleToForceSubmitPaused matters here; it refreshes OriginalItem so that
        // the selected role follows the stored name.
        private void Setting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "RoleToForceSubmitPaused")
                {
                    UpdateFromUserAccountingController(OriginalItem);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        // Runs on the dispatcher. After AvailableRoles is replaced, both the editor entry's
        // selection and the original item are matched again by display name, so they refer to
        // entries of the refreshed list. Exceptions thrown inside the queued work are not caught
        // by this try.
        private void UserAccountingController_AvailableRolesUpdatedSuccessfully(object sender, EventArgs e)
        {
	        try
	        {
		        LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
		        {
					UpdateAvailableRoles();

					EditorEntry.Item.SelectedSubmitPausedRole = AvailableRoles.FirstOrDefault(x => x.DisplayName == _settingController.Setting.RoleToForceSubmitPaused);
					
					UpdateFromUserAccountingController(OriginalItem);
				});
	        }
	        catch (Exception ex)
	        {
		        LantavoTracer.TraceException(ex);
	        }
        }

        private void UserAccountingControllerAccountingFields_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Handled on the dispatcher because FieldContainerWrappers is bound to the view;
                // exceptions inside the queued work are not caught by this try. The fields are
                // taken now, as a reset leaves them, so later changes come with their own events.
                var fields = UserAccountingController.AccountingFields.ToArray();
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    switch (e.Action)
                    {
                        // Old and new items are filtered to containers, and either side is null
                        // when the event carries none.
                        case NotifyCollectionChangedAction.Add:
                        case NotifyCollectionChangedAction.Remove:
                        case NotifyCollectionChangedAction.Replace:
                            HandleAccountingFieldsChanged(
                                e.OldItems?.OfType<LantavoAccountingFieldContainer>(),
								e.NewItems?.OfType<LantavoAccountingFieldContainer>());
                            break;
						// A reset carries no old items, so every current wrapper is dropped and
						// the fields still present get new ones.
						case NotifyCollectionChangedAction.Reset:
	                        HandleAccountingFieldsChanged(
		                        FieldContainerWrappers.Select(w => w.Container).ToArray(),
								fields);
				            break;
						// A move changes no membership, so the wrappers and their numbers are left
						// as they are.
						case NotifyCollectionChangedAction.Move:
                        default:
                            break;
					}
                });
            }
            catch(Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        // Any property change on any wrapped field container refreshes OriginalItem, because field
        // names and restrictions are copied from the controller.
        private void AccountingFieldContainer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                UpdateFromUserAccountingController(OriginalItem);
            }
            catch(Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        // Returns the localized text for the accounting database settings key as this editor's
        // dirty-issues header.
        public override string GetDirtyIssuesHeader()
        {
            return LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_AccountingDatabaseSettings");
        }
    }

}
