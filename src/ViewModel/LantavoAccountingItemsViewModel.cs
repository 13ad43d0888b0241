/*
 * Concrete editor for the accounting items of one LantavoAccountingFieldContainer. The container
 * supplies the visible item collection, the tag id used when saving through the user accounting
 * controller, the restriction and the display name. Its ItemsUpdatedSuccessfully event is
 * forwarded to the base class and unsubscribed in AdditionalCleanup. Deactivating the last active
 * item of a container whose restriction needs active items first asks the user to confirm, and
 * import and export convert items to and from text lines through LantavoImportExportTools.
 */
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace De.Lantavo.TrackSystem.ViewModel
{
    [LantavoFeaturePart("Accounting")]
    public class LantavoAccountingItemsViewModel : LantavoAccountingItemsEditorViewModelBase<LantavoAccountingItem, LantavoAccountingItemEditorEntry>
    {
        public LantavoAccountingFieldContainer Container { get; }

        public LantavoAccountingItemsViewModel(ILantavoUserAccountingController userAccountingController, LantavoAccountingFieldContainer container)
            : base(userAccountingController, true)
        {
            // A null container is rejected at construction, since the overrides and event handling
            // below read it without checks.
            Container = container ?? throw new ArgumentNullException(nameof(container));
            Container.ItemsUpdatedSuccessfully += ThisContainer_ItemsUpdatedSuccessfully;
        }

        private void ThisContainer_ItemsUpdatedSuccessfully(object sender, EventArgs e)
        {
            OnVisibleItemsReferenceUpdatedSuccessfully();
        }

        #region ToggleActivation Interceptor Overrides

        /// <summary>
        /// Returns false for null and new entries, so only stored items reach the toggle; e.g.
        /// deactivating the single active item under OnlyActive shows an OK/Cancel box and its
        /// answer decides.
        /// </summary>
        protected override bool ToggleActivationInterceptor(LantavoAccountingItemEditorEntry entry)
        {
            if (entry != null)
            {
                if (entry.IsNew)
                {
                    return false;
                }
                if (entry.Original.IsActive)
                {
                    // The count is taken over the edited copies in Item, so a result of one or
                    // less means no other entry is currently marked active.
                    if (EditorEntries.Count(x => x.Item.IsActive) <= 1)
                    {
                        if (RestrictionNeedsActiveItems())
                        {
                            // Localized names of the container's restriction and of the Active
                            // value are inserted into the warning text.
                            var restrictionType = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForEnum(Container.Restriction, LantavoLocalizationPurpose.Display, LantavoLocalizationContext.None);
                            var accountingFieldUsageType = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForEnum(LantavoAccountingFieldRestriction.Active, LantavoLocalizationPurpose.Display, LantavoLocalizationContext.None);
                            return LantavoXamlTools.ShowOkCancelMessageBox("_EditorString_DeactivateLastActiveItemTitle", "_EditorString_DeactivateLastActiveItemWarning", Environment.NewLine, Container.DisplayName, restrictionType, accountingFieldUsageType);
                        }
                    }
                }
                return true;
            }
            return false;
        }

        #endregion ToggleActivation Interceptor Overrides

        #region LantavoItemsEditorViewModelBase Overrides

        protected override string SelectKey(LantavoAccountingItemEditorEntry entry)
        {
            // Entries are keyed by display name; a null entry yields a null key.
            return entry?.Item.DisplayName;
        }

        protected override LantavoAccountingItemEditorEntry CreateEditorEntry(LantavoAccountingItem original)
        {
            // ResetItem is handed to the entry as its reset action, and the entry is initialized
            // before the base class sees it.
            var res = new LantavoAccountingItemEditorEntry(original, ResetItem);
            res.Initialize();
            return res;
        }

        protected override async Task<IEnumerable<(int, bool)>> AddOrUpdateOrDeleteItemsAsync(IEnumerable<LantavoAccountingItem> itemsToBeSaved, IEnumerable<LantavoAccountingItem> itemsToBeDeleted)
        {
            try
            {
                // Saves and deletes go out in one call scoped to the container's TagId.
                var res = await UserAccountingController.SaveOrDeleteAccountingItemsAsync(itemsToBeSaved, itemsToBeDeleted, Container.TagId).ConfigureAwait(true);
                // After any non-empty result, every saved item's in-memory password is cleared,
                // whether or not that item's own save succeeded.
                if (res.Any() && itemsToBeSaved != null)
                {
                    foreach (var item in itemsToBeSaved)
                    {
                        item.Password = null;
                    }
                }
                return res;
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
                // Failures are traced and turned into an empty result rather than thrown to the
                // caller.
                return Enumerable.Empty<(int, bool)>();
            }
        }

        protected override ObservableCollection<LantavoAccountingItem> ProvideVisibleItemsReference()
        {
            // The container's own collection is used as the visible list, so changes made to it
            // appear in the editor directly.
            return Container.Items;
        }

        #endregion LantavoItemsEditorViewModelBase Overrides

        #region  ImportExportViewModelBase Overrides

        protected override string ConvertToLine(LantavoAccountingItem item, char firstSeparator, char secondSeparator)
        {
            return LantavoImportExportTools.ConvertAccountingItemToLine(item, firstSeparator, secondSeparator);
        }

        protected override (LantavoAccountingItem, bool) ConvertFromLine(string line, char firstSeparator, char secondSeparator)
        {
            return LantavoImportExportTools.ConvertAccountingItemFromLine(line, firstSeparator, secondSeparator);
        }

        #endregion  ImportExportViewModelBase Overrides

        protected override void AdditionalCleanup()
        {
            Container.ItemsUpdatedSuccessfully -= ThisContainer_ItemsUpdatedSuccessfully;
            base.AdditionalCleanup();
        }

        private bool RestrictionNeedsActiveItems()
        {
            // Only ActiveOrExempt and OnlyActive require active items; every other restriction
            // allows all items to be inactive.
            switch (Container.Restriction)
            {
                case LantavoAccountingFieldRestriction.ActiveOrExempt:
                case LantavoAccountingFieldRestriction.OnlyActive:
                    return true;

                default:
                    return false;
            }
        }

        private static void ResetItem(LantavoAccountingItem item)
        {
            // Clears both password and display name to empty strings.
            item.Password = string.Empty;
            item.DisplayName = string.Empty;
        }

        public override string GetDirtyIssuesHeader()
        {
            // Dirty-issue messages are headed with the container's display name.
            return Container.DisplayName;
        }
    }
}
