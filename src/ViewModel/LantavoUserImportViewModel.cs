/*
 * Offers directory users for import. The LDAP command searches for user objects and builds a user
 * from each result's account name, mail and name. Each user gets the role named "User" and starts
 * inactive, and the list is sent through the weak-reference messenger. Users holds the candidates,
 * and a handler on each user's IsActive recomputes SaveUsersCommandEnabled. The save command
 * stores the active users through the controller, closes the window and traces a warning if any
 * result reports failure.
 */
using System;
using System.Collections.ObjectModel;
using System.DirectoryServices;
using System.Linq;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Ninject;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.TrackSystem.ViewModel
{
	/// <summary>
	/// ViewModel for handling the imports of users.
	/// </summary>
	[LantavoFeaturePart("UserAdmin")]
	public class LantavoUserImportViewModel:LantavoWindowViewModel
	{
		#region private Fields

		private readonly ILantavoUserAccountingController _userAccountingController;
		private RelayCommand<string> _importFromLdapCommand;
		private RelayCommand _saveUsersCommand;
		/// <summary>
		/// Set only through SaveUsersCommandEnabled, which notifies on change.
		/// </summary>
		private bool _saveUsersCommandEnabled;
		/// <summary>
		/// True while a save runs; CalculateSaveUsersCommandEnabled reads it.
		/// </summary>
		private bool _saveUsersCommandBusy;
		private RelayCommand _cancelCommand;

		#endregion
      
		#region Properties

		/// <summary>
		/// Gets the command for importing users from the LDAP directory.
		/// </summary>
		public RelayCommand<string> ImportFromLdapCommand
		{
			// The command parameter is not used by the import.
			get { return _importFromLdapCommand ?? (_importFromLdapCommand = new RelayCommand<string>(navigationPath =>
			{
				try
				{
					ImportFromLdap();
				}
				catch (Exception ex)
				{
					LantavoTracer.TraceException(ex);
				}
			})); }
		}

		/// <summary>
		/// Gets the command for saving the users.
		/// </summary>
		public RelayCommand SaveUsersCommand
		{
			get { return _saveUsersCommand ?? (_saveUsersCommand = new RelayCommand(async () =>
			{
                _saveUsersCommandBusy = true;
                try
				{
					// A warning is traced if any result reports failure; an empty result traces
					// nothing. ConfigureAwait(true) resumes on the captured context, so the
					// finally block runs there.
					if ((await SaveUsersAsync().ConfigureAwait(true)).Any(x => !x.succeeded))
					{
						LantavoTracer.TraceWarning("Save entries activated not successful");
					}
				}
				catch (Exception ex)
				{
					LantavoTracer.TraceException(ex);
				}
				finally
				{
					_saveUsersCommandBusy = false;
				}
			})); }
		}

		/// <summary>
		/// Gets a value indicating whether the save command is enabled.
		/// </summary>
		public bool SaveUsersCommandEnabled
		{
			get { return _saveUsersCommandEnabled; }
			private set
			{
				// Raises PropertyChanged only when the value actually changes.
				if (_saveUsersCommandEnabled != value)
				{
					_saveUsersCommandEnabled = value;
					OnPropertyChanged();
				}
			}
		}

        /// <summary>
        /// calculates if save command is enabled
        /// </summary>
        private void CalculateSaveUsersCommandEnabled()
        {          
            // Example: three users with none active gives false; activating one while no save runs
            // gives true.
            SaveUsersCommandEnabled = Users.Any(x => x.IsActive) && !_saveUsersCommandBusy;
        }

		/// <summary>
		/// Gets the command for cancelling the user import.
		/// </summary>
		public RelayCommand CancelCommand
		{
			// Cancelling only closes the window.
			get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(RequestClose)); }
		}

		/// <summary>
		/// The collection of users that can be imported.
		/// </summary>
		public ObservableCollection<LantavoUser> Users { get; } = new ObservableCollection<LantavoUser>();
        
        #endregion

		#region Creation and Cleanup

		/// <summary>
		/// Initializes a new instance of <see cref="LantavoUserImportViewModel"/>
		/// </summary>
		[Inject]
		public LantavoUserImportViewModel(ILantavoUserAccountingController userAccountingController) : base(topMost:false)
		{
			_userAccountingController = userAccountingController ?? throw new ArgumentNullException(nameof(userAccountingController));
			// Watching the collection lets each added user's IsActive changes reach the save
			// state.
			Users.CollectionChanged += Users_CollectionChanged;
		}

		#endregion
        
		#region private methods

		private Task<IEnumerable<(int userId, bool succeeded)>> SaveUsersAsync()
		{
			try
			{
				// The active users are copied into a list before the window is asked to close.
				var usersToSave = Users.Where(x => x.IsActive).ToList();
				return _userAccountingController.SaveOrDeleteUsersAsync(usersToSave, null);
			}
			finally
			{
				// Runs as soon as the save call hands back its task, before that task completes,
				// and also if building the list throws.
				RequestClose();
			}
		}

		private void ImportFromLdap()
		{
            var filterAttribute = string.Empty;
			var verifiedUsers = new List<LantavoUser>();
			using (var directorySearcher = new DirectorySearcher(""))
			{
				try
				{
					// The filter combines the userAccountControl condition with
					// objectCategory=user; any extra attribute would be appended as one more
					// condition in the same AND.
					if (string.IsNullOrEmpty(filterAttribute))
						directorySearcher.Filter = "(&(!(userAccountControl:1.2.840.113556.1.4.803:=2))(objectCategory=user))";
					else
						directorySearcher.Filter =
							"(&(!(userAccountControl:1.2.840.113556.1.4.803:=2))(objectCategory=user)" + '(' + filterAttribute + "))";
					// The result collection is disposed when the try block ends.
					using var directorySearchResults = directorySearcher.FindAll();

					foreach (SearchResult directorySearchResult in directorySearchResults)
					{
						// Looked up for each result; if no role is named "User", First throws and
						// the outer catch ends the whole import before anything is sent.
						var defaultRole = _userAccountingController.AvailableRoles.First(x => x.DisplayName=="User");
						directorySearcher.SearchScope = SearchScope.Subtree;
						if (directorySearchResult != null)
						{
							var resultPropCollection = directorySearchResult.Properties;
							var loadedUser = new LantavoUser();
							
							// Only these three attribute names are read; all others are skipped.
							foreach (string property in resultPropCollection.PropertyNames)
							{
								switch (property)
								{
									case "samaccountname":
										try
										{
											// Takes the first value only; each attribute has its
											// own try, so one bad value does not drop the user.
											loadedUser.DisplayName = resultPropCollection[property][0].ToString();
										}
										catch (Exception ex)
										{
											LantavoTracer.TraceException(ex);
										}
										break;
									case "mail":
										try
										{
											loadedUser.Email = resultPropCollection[property][0].ToString();
										}
										catch (Exception ex)
										{
											LantavoTracer.TraceException(ex);
										}
										break;
									case "name":
										try
										{
											// The last word becomes the last name, and the
											// remaining words are joined with commas. Example: "A
											// B C" gives LastName "C" and FirstName "A,B".
											var splittedname = resultPropCollection[property][0].ToString().Split(' ')
												.ToList();
											if (splittedname.Count > 0)
											{
												loadedUser.LastName = splittedname.Last();
												splittedname.Remove(splittedname.Last());
												loadedUser.FirstName = string.Join(",", splittedname);
											}
										}
										catch (Exception ex)
										{
											LantavoTracer.TraceException(ex);
										}
										break;
								}
							}

							// New users start inactive, so saving stays disabled until one is
							// activated.
							loadedUser.Roles.Add(defaultRole);
							loadedUser.IsActive = false;
							// Users without an account name are dropped.
							if(!string.IsNullOrWhiteSpace(loadedUser.DisplayName))
								verifiedUsers.Add(loadedUser);
						}
					}

					if (verifiedUsers.Any())
					{
						// The list is sent with its declared type IEnumerable<LantavoUser>, so a
						// receiver must register for that type; nothing is sent when no user
						// qualifies.
						WeakReferenceMessenger.Default.Send<IEnumerable<LantavoUser>>(verifiedUsers);
					}
				}
				catch (Exception ex)
				{
					LantavoTracer.TraceException(ex);
				}
			}
		}
        #endregion

        #region Event-Handling

        private void Users_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                switch (e.Action)
                {
                    // Add, Remove and Replace carry their items, so old items are detached and new
                    // ones attached. Move keeps the same items and needs nothing.
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Replace:
                        if (e.OldItems != null)
                            foreach (LantavoUser item in e.OldItems)
                                item.PropertyChanged -= User_PropertyChanged;
                        if (e.NewItems != null)
                            foreach (LantavoUser item in e.NewItems)
                                item.PropertyChanged += User_PropertyChanged;
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        // Reset carries no old items, so their handlers cannot be removed; the
                        // case is only traced.
                        LantavoTracer.TraceWarning("The collection was reset without being able to unregister the event-handler.");
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void User_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only IsActive affects whether saving is enabled.
                if (e.PropertyName == nameof(LantavoUser.IsActive))
                {
                    CalculateSaveUsersCommandEnabled();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

		/// <inheritdoc />
        public override void Cleanup()
        {
            base.Cleanup();
		}

		#endregion
	}
}
