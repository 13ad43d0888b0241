/*
 * Edits a mapping from directory group names to roles and saves it as one setting. The controller
 * reports the groups, the group-to-role dictionary and the available roles. UpdateGroups builds
 * one pair per group and matches its role name against AvailableRoles, so the roles have to be
 * refreshed before the groups. Controller events hand these rebuilds to the dispatcher, and a
 * culture change only re-sorts the roles. On save, every editor entry is folded into one
 * LantavoUserAccountingSetting, and the save command stays disabled while it runs or while
 * CanSaveEntries reports nothing to save.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.TrackSystem.ViewModel
{
    [LantavoFeaturePart("UserAdmin")]
    public class LantavoGroupsViewModel : LantavoItemsEditorViewModelBase<LantavoUiGroupRolePair, LantavoUiGroupRolePairEditorEntry, object>
    {
        /// <summary>
        /// Created on the first get and then reused, so every binding sees the same command
        /// instance.
        /// </summary>
        private RelayCommand _saveEntriesCommand;
        public RelayCommand SaveEntriesCommand
        {
            get
            {
                // The busy flag is set before the await and cleared in finally, and
                // CalculateSaveEntriesCommandEnabled runs each time, so the command shows as
                // disabled for the whole save, even when it throws.
                return _saveEntriesCommand ??= new RelayCommand( async () =>
                {
                    _saveEntriesCommandBusy = true;
                    CalculateSaveEntriesCommandEnabled();
                    try
                    {
                        // Declared with using inside the try, so the wait cursor is disposed when
                        // the try block is left, before finally re-enables the command.
                        using var waitCurser = new LantavoWaitCurser();

                        // A null result and any tuple whose second value is false are treated
                        // alike: a warning is traced and nothing is thrown to the caller.
                        var saveResults = await SaveEntriesAsync(false, null).ConfigureAwait(true);
                        if(saveResults==null || saveResults.Any(x=>!x.Item2))
                        {
                            LantavoTracer.TraceWarning("Saving Entries not successful");
                        }
                    }
                    catch(Exception ex)
                    {
                        // The lambda is async void, so no caller could observe an exception that
                        // escaped it; it is traced here instead.
                        LantavoTracer.TraceException(ex);
                    }
                    finally
                    {
                        _saveEntriesCommandBusy= false;
                        CalculateSaveEntriesCommandEnabled();
                    }

                });
            }
        }

        private bool _saveEntriesCommandEnabled;
        /// <summary>
        /// PropertyChanged is raised only when the value actually flips, so repeated recalculations
        /// do not spam bindings.
        /// </summary>
        public bool SaveEntriesCommandEnabled
        {
            get
            {
                return _saveEntriesCommandEnabled;
            }
            private set
            {
                if (_saveEntriesCommandEnabled != value)
                {
                    _saveEntriesCommandEnabled = value;
                    OnPropertyChanged(nameof(SaveEntriesCommandEnabled));
                }
            }
        }

        /// <summary>
        /// Stays true from the start of a save until its finally block, and is ANDed into
        /// SaveEntriesCommandEnabled.
        /// </summary>
        private bool _saveEntriesCommandBusy;

        private void CalculateSaveEntriesCommandEnabled()
        {
            // For example, CanSaveEntries returning true while a save is running still yields
            // false.
            SaveEntriesCommandEnabled = CanSaveEntries(false, null) && !_saveEntriesCommandBusy;
        }

        /// <summary>
        /// Returned by ProvideVisibleItemsReference as the base class's visible list and kept in
        /// sync by UpdateGroups.
        /// </summary>
        public ObservableCollection<LantavoUiGroupRolePair> GroupRolePairs { get; } = new ObservableCollection<LantavoUiGroupRolePair>();
        public ObservableCollection<string> GroupNames { get; } = new ObservableCollection<string>();
        /// <summary>
        /// Holds the controller's roles minus ServiceTechnician, sorted by localized name.
        /// </summary>
        public ObservableCollection<LantavoRole> AvailableRoles { get; } = new ObservableCollection<LantavoRole>();

        [Inject]
        public LantavoGroupsViewModel(ILantavoUserAccountingController userAccountingController) : base(userAccountingController, isImportExportAllowed: false)
        {
            // All subscriptions are made before UpdateAvailableRoles, which also builds the first
            // pairs, so they resolve their roles from the start.
            UserAccountingController.DomainGroupToRoleDictionaryUpdated += UserAccountingController_DomainGroupToRoleDictionaryUpdated;
            UserAccountingController.DomainGroupsUpdated += UserAccountingController_DomainGroupsUpdated;
            UserAccountingController.AvailableRolesUpdatedSuccessfully += UserAccountingController_AvailableRolesUpdatedSuccessfully;
            LantavoLocalization.StaticPropertyChanged += Localization_StaticPropertyChanged;
            UpdateAvailableRoles();
        }

        protected override string SelectKey(LantavoUiGroupRolePairEditorEntry entry)
        {
            // The group name is the entry key, and a null entry gives a null key.
            return entry?.Item.GroupName;
        }

        protected override LantavoUiGroupRolePairEditorEntry CreateEditorEntry(LantavoUiGroupRolePair original)
        {
            // ResetItem is handed to the entry as a callback that blanks the name, role and
            // alternate name of a pair.
            var entry = new LantavoUiGroupRolePairEditorEntry(original, ResetItem);
            entry.Initialize();
            return entry;
        }

        protected override async System.Threading.Tasks.Task<IEnumerable<(int Id, bool Saved)>> AddOrUpdateOrDeleteItemsAsync(IEnumerable<LantavoUiGroupRolePair> itemsToBeSaved, IEnumerable<LantavoUiGroupRolePair> itemsToBeDeleted)
        {
            List<(int TableId, bool Success)> result = new();

            // Failures are traced, not thrown, so an exception yields an empty result list instead
            // of a (0, false) tuple.
            try
            {
                var setting = new LantavoUserAccountingSetting();

                // The dictionary is rebuilt from all editor entries. A group whose resolved role
                // is null or whitespace is left out entirely.
                foreach (var item in EditorEntries.Select(x => x.Item))
                {
                    var role = item.ResolveRoleName();
                    if (!string.IsNullOrWhiteSpace(role))
                    {
                        // The indexer overwrites instead of throwing, so if two entries share a
                        // group name, the later entry's role wins.
                        setting.DomainGroupToRoleDictionary[item.GroupName] = role;
                    }
                }

                setting.DomainGroupToRoleDictionaryIsValid = true;

                // Everything after this await only touches the local list, so it does not need the
                // captured context.
                var success = await UserAccountingController.UpdateSettingAsync(setting).ConfigureAwait(false);
                // The whole mapping is saved as one setting, so a single tuple with id 0 stands
                // for it.
                result.Add((0, success));
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            return result;
        }
        protected override ObservableCollection<LantavoUiGroupRolePair> ProvideVisibleItemsReference()
        {
            return GroupRolePairs;
        }

        /// <summary>
        /// Sealed and false for every pair, so groups can only be remapped, never removed, here or
        /// in a subclass.
        /// </summary>
        protected sealed override bool CanDeleteItem(LantavoUiGroupRolePair item)
        {
            return false;
        }

        protected override void HandleEntryPropertyChanged(string propertyName, LantavoUiGroupRolePairEditorEntry entry)
        {
            base.HandleEntryPropertyChanged(propertyName, entry);

            switch (propertyName)
            {
                case nameof(ILantavoEditorEntry.IsEdited):
                    // Editing or un-editing any entry can change what CanSaveEntries returns, so
                    // the command state is recomputed.
                    CalculateSaveEntriesCommandEnabled();
                    break;
                default:
                    break;
            }
        }

        protected override void AdditionalCleanup()
        {
            // Mirrors the constructor's subscriptions. The localization event is static and would
            // otherwise keep this instance alive.
            UserAccountingController.DomainGroupToRoleDictionaryUpdated -= UserAccountingController_DomainGroupToRoleDictionaryUpdated;
            UserAccountingController.DomainGroupsUpdated -= UserAccountingController_DomainGroupsUpdated;
            UserAccountingController.AvailableRolesUpdatedSuccessfully -= UserAccountingController_AvailableRolesUpdatedSuccessfully;
            LantavoLocalization.StaticPropertyChanged -= Localization_StaticPropertyChanged;
            base.AdditionalCleanup();
        }

        private static void ResetItem(LantavoUiGroupRolePair item)
        {
            item.GroupName = string.Empty;
            item.Role = null;
            item.AlternateRoleName = null;
        }

        private void UpdateAvailableRoles()
        {
            // ServiceTechnician is never offered as a choice, even when the controller lists it.
            AvailableRoles.ReplaceCollection(UserAccountingController.AvailableRoles.Where(r => r.DisplayName != "ServiceTechnician"));
            ReorderAvailableRoles();
            // The pairs resolve their roles from AvailableRoles.
            UpdateGroups();
        }

        private void ReorderAvailableRoles()
        {
            // The sort key is the role's localized string for the current culture, falling back to
            // its display name.
            AvailableRoles.ReorderCollection(r => LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringOrDisplayName(r.LocalizationKey, r.DisplayName));
        }

        private void UpdateGroups()
        {
            GroupNames.ReplaceCollection(UserAccountingController.DomainGroups);
            GroupNames.ReorderCollection();

            var newItems = GroupNames.Select(key =>
            {
                // TryGetValue leaves role null for a group with no mapping.
                UserAccountingController.DomainGroupToRoleDictionary.TryGetValue(key, out var role);
                var roleItem = AvailableRoles.SingleOnlyOrDefault(r => r.DisplayName == role);
                // AlternateRoleName keeps the raw role name even when no available role matches,
                // for example a group mapped to the filtered-out ServiceTechnician.
                return new LantavoUiGroupRolePair { GroupName = key, Role = roleItem, AlternateRoleName = role };
            });

            // Pairs are matched by GroupNameComparer, and matched pairs take the new content
            // through CopyContentFrom in full mode.
            GroupRolePairs.UpdateFrom(newItems, LantavoUiGroupRolePair.GroupNameComparer, (to, from) =>
            {
                to.CopyContentFrom(from, LantavoFullPartialMode.Full);
            });

            // Tells the base class that the visible list changed.
            OnVisibleItemsReferenceUpdatedSuccessfully();
        }

        private void UserAccountingController_DomainGroupToRoleDictionaryUpdated(object sender, EventArgs e)
        {
            try
            {
                // Dictionary and group changes both lead to the same full rebuild, handed to the
                // dispatcher instead of run on the raising thread.
                LantavoDispatcherHelper.RunNormalPriorityAsync(() => UpdateGroups());
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void UserAccountingController_DomainGroupsUpdated(object sender, EventArgs e)
        {
            try
            {
                LantavoDispatcherHelper.RunNormalPriorityAsync(() => UpdateGroups());
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void UserAccountingController_AvailableRolesUpdatedSuccessfully(object sender, EventArgs e)
        {
            try
            {
                // A role change goes through UpdateAvailableRoles, which also rebuilds the groups
                // against the new roles.
                LantavoDispatcherHelper.RunNormalPriorityAsync(() => UpdateAvailableRoles());
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void Localization_StaticPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Only a culture change matters, and only the roles are re-sorted, since their
                // sort key is the localized name.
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

        public override string GetDirtyIssuesHeader()
        {
            // The header comes from the current culture, so it follows language switches.
            return LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_LdapRoleMapping");
        }
    }
}
