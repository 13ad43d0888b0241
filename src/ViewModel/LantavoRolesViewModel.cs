/*
 * Lets the user edit roles. The base editor works on the controller's role collection, with editor
 * entries built here. Saving and deleting go through the controller, and roles are converted to
 * and from text lines for import and export. A separate list holds the features a role may be
 * given: only those that are reassignable and active, sorted by their localized name. The select
 * and deselect commands and the reset of a role all draw on that list. Controller events and
 * culture changes refresh or re-sort it and the entries, and AdditionalCleanup removes the same
 * three handlers the constructor adds.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Input;
using Ninject;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;

namespace De.Lantavo.TrackSystem.ViewModel
{
	/// <summary>
	/// ViewModel for handling the roles.
	/// </summary>
	[LantavoFeaturePart("UserAdmin")]
	public class LantavoRolesViewModel:LantavoAccountingItemsEditorViewModelBase<LantavoRole, LantavoRoleEditorEntry>
	{
		#region private Fields

		/// <summary>
		/// Created lazily on the first read of SelectAllFeaturesCommand and reused after that.
		/// </summary>
		private RelayCommand<LantavoRole> _selectAllFeaturesCommand;

		private RelayCommand<LantavoRole> _deselectAllFeaturesCommand;

		#endregion                

        #region Properties

        /// <summary>
        /// Gets the command that can select all features for a role.
        /// </summary>
        public RelayCommand<LantavoRole> SelectAllFeaturesCommand
		{
			get { return _selectAllFeaturesCommand ?? (_selectAllFeaturesCommand = new RelayCommand<LantavoRole>(role =>
			{
				try
				{
					// A null role or a role without a feature list is ignored. Example: offered
					// {A, B} and role {B, Activated} gives {A, B, Activated}; B appears once
					// because the role's own B is filtered out by key.
					if (role?.Features != null)
					{
						// Features that are not offered, such as "Activated", stay as they are.
						role.Features.ClearAndAdd(AvailableFeatures.Concat(role.Features.Where(f => AvailableFeatures.All(a => a.Key != f.Key))));
					}
				}
				catch (Exception ex)
				{
					LantavoTracer.TraceException(ex);
				}
			})); }
		}

		/// <summary>
		/// Gets the command that can deselect all features for a role.
		/// </summary>
		public RelayCommand<LantavoRole> DeselectAllFeaturesCommand
		{
			get { return _deselectAllFeaturesCommand ?? (_deselectAllFeaturesCommand = new RelayCommand<LantavoRole>(role =>
			{
				try
				{
					if (role?.Features != null)
					{
						// Keeps only the features whose key matches no offered feature. Example:
						// offered {A, B} and role {A, Activated} gives {Activated}.
						role.Features.ClearAndAdd(role.Features.Where(f => AvailableFeatures.All(a => a.Key != f.Key)));
					}
				}
				catch (Exception ex)
				{
					LantavoTracer.TraceException(ex);
				}
			})); }
		}

		/// <summary>
		/// Gets the collection of available features.
		/// </summary>
		public ObservableCollection<LantavoFeature> AvailableFeatures { get; } = new ObservableCollection<LantavoFeature>();

		#endregion

        #region Creation and Cleanup

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoRolesViewModel"/> class.
        /// </summary>
        [Inject]
		public LantavoRolesViewModel(ILantavoUserAccountingController userAccountingController) :
			base(userAccountingController, true)
		{
			// The handlers are attached before the first load, so a feature update raised after
			// construction is not missed.
			UserAccountingController.AvailableFeaturesUpdatedSuccessfully += UserAccountingController_AvailableFeaturesUpdatedSuccessfully;
			LantavoLocalization.StaticPropertyChanged += Localization_StaticPropertyChanged;
			UserAccountingController.AvailableRolesUpdatedSuccessfully += UserAccountingController_AvailableRolesUpdatedSuccessfully;
			UpdateAvailableFeatures();

			// Sorts the entries once so the initial list follows the current culture, as a culture
			// change does later.
			ReorderEditorEntries();
		}

		#endregion

        #region Overrides of LantavoAccountingItemsEditorViewModelBase

        /// <summary>
        /// Returns the role's localized name for the current culture, falling back to its
        /// DisplayName; a null entry yields null.
        /// </summary>
        protected override string SelectKey(LantavoRoleEditorEntry entry)
		{
			return entry != null ? LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringOrDisplayName(entry.Item.LocalizationKey, entry.Item.DisplayName) : null;
		}

		/// <inheritdoc />
		protected override LantavoRoleEditorEntry CreateEditorEntry(LantavoRole original)
		{
			// The entry receives ResetItem, so resetting it draws on the offered feature list;
			// Initialize runs before the entry is handed out.
			var result = new LantavoRoleEditorEntry(original, ResetItem);
			result.Initialize();

			return result;
		}

		/// <inheritdoc />
		protected override Task<IEnumerable<(int Id, bool Saved)>> AddOrUpdateOrDeleteItemsAsync(
			IEnumerable<LantavoRole> itemsToBeSaved, IEnumerable<LantavoRole> itemsToBeDeleted)
		{
			try
			{
				// Only an exception thrown while starting the call is caught here; an exception
				// inside the returned task reaches whoever awaits it.
				return UserAccountingController.SaveOrDeleteRolesAsync(itemsToBeSaved, itemsToBeDeleted);
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
				// On a synchronous failure the caller gets an empty result instead of an
				// exception.
				return Task.FromResult(Enumerable.Empty<(int itemId, bool succeeded)>());
			}
		}

		/// <inheritdoc />
		protected override ObservableCollection<LantavoRole> ProvideVisibleItemsReference()
		{
			return UserAccountingController.AvailableRoles;
		}

		/// <inheritdoc />
		protected override IEnumerable<LantavoRole> FilterVisibleItemsForUpdate(ObservableCollection<LantavoRole> visibleItems)
		{
			// Roles whose DisplayName is "ServiceTechnician" are left out; null input gives null.
			return visibleItems?.Where(r => r.DisplayName != "ServiceTechnician");
		}

		#endregion
        
		/// <inheritdoc />
		protected override void AdditionalCleanup()
		{
			// Without this, the static localization event would keep holding this instance.
			UserAccountingController.AvailableFeaturesUpdatedSuccessfully -= UserAccountingController_AvailableFeaturesUpdatedSuccessfully;
			LantavoLocalization.StaticPropertyChanged -= Localization_StaticPropertyChanged;
			UserAccountingController.AvailableRolesUpdatedSuccessfully -= UserAccountingController_AvailableRolesUpdatedSuccessfully;
			base.AdditionalCleanup();
		}

		#region Overrides of LantavoImportExportViewModelBase

		/// <inheritdoc />
		protected override string ConvertToLine(LantavoRole item, char firstSeparator, char secondSeparator)
		{
			return LantavoImportExportTools.ConvertRoleToLine(item, firstSeparator, secondSeparator);
		}

		/// <inheritdoc />
		protected override (LantavoRole, bool) ConvertFromLine(string line, char firstSeparator, char secondSeparator)
		{
			// Feature names in the line are matched by DisplayName against the controller's full
			// list, not only the offered features; an unknown name resolves to null.
			return LantavoImportExportTools.ConvertRoleFromLine(
				line,
				firstSeparator,
				secondSeparator,
				name => UserAccountingController.AvailableFeatures.FirstOrDefault(x => x.DisplayName == name));
		}

		#endregion

		#region private Methods

		private void UpdateAvailableFeatures()
		{
			// Only features that are both reassignable and active are offered for selection.
			AvailableFeatures.ReplaceCollection(UserAccountingController.AvailableFeatures.Where(f => f.IsReassignable && f.IsActive), false);
			ReorderAvailableFeatures();
		}

		private void ReorderAvailableFeatures()
		{
			// Sorted by localized name, falling back to DisplayName, so a culture change calls
			// this again.
			AvailableFeatures.ReorderCollection(f => LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringOrDisplayName(f.LocalizationKey, f.DisplayName), false, false);
		}

		/// <summary>
		/// A reset role gets an empty name, every offered feature and the controller's feature
		/// keyed "Activated". First throws if that key is missing.
		/// </summary>
		private void ResetItem(LantavoRole item)
		{
			item.DisplayName = string.Empty;
			item.Features.ClearAndAdd(AvailableFeatures);
			item.Features.Add(UserAccountingController.AvailableFeatures.First(f => f.Key == "Activated"));
		}

		#endregion

		#region Event-Handling

		private void UserAccountingController_AvailableRolesUpdatedSuccessfully(object sender, EventArgs e)
		{
			OnVisibleItemsReferenceUpdatedSuccessfully();
		}

		private void UserAccountingController_AvailableFeaturesUpdatedSuccessfully(object sender, EventArgs e)
		{
			try
			{
				// The refresh is handed to the dispatcher helper and not awaited, so the catch
				// only sees errors raised while scheduling it.
				LantavoDispatcherHelper.RunNormalPriorityAsync(UpdateAvailableFeatures);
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
				// Other static localization properties are ignored; only a culture change re-sorts
				// both lists.
				if (e.PropertyName == nameof(LantavoLocalization.CurrentCulture))
				{
					ReorderAvailableFeatures();
					ReorderEditorEntries();
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		#endregion

		/// <inheritdoc />
		public override string GetDirtyIssuesHeader()
		{
			// The header text is looked up in the current culture on each call.
			return LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_Roles");
		}
	}
}
