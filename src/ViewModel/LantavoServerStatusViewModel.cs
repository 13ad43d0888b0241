/*
 * Gives a view the connection controller's status text and its logged-on flag. ServerStatusText is
 * rebuilt on each read by formatting the controller's (key, argument) tuple in the current
 * culture. It is announced again after any static localization change and whenever the controller
 * reports a new tuple. Changes to the controller's IsLoggedOn are passed on the same way. Both
 * controller notifications are raised again through the dispatcher helper, and Cleanup detaches
 * both handlers.
 */
using System;
using System.ComponentModel;
using Ninject;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.TrackSystem.ViewModel
{
	/// <summary>
	/// The ViewModel for server status.
	/// </summary>
	[LantavoFeaturePart("CadClient")]
	public class LantavoServerStatusViewModel:LantavoControlViewModel
	{
		#region private Fields

		private readonly ILantavoConnectionController _connectionController;
		
		#endregion

		#region Properties

		/// <summary>
		/// Gets the display text for the server status.
		/// </summary>
		public string ServerStatusText
		{
			get
			{
                // The tuple is read once, so the null check and the formatting use the same value;
                // null gives an empty string.
                var statusTuple = _connectionController.ServerStatusTextTuple;
                return statusTuple != null ? LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForFormatKey(statusTuple.Item1, statusTuple.Item2) : string.Empty;
            }
		}

        /// <summary>
        /// Has no backing field; every read goes to the controller.
        /// </summary>
        public bool IsLoggedOn => _connectionController.IsLoggedOn;

		#endregion

		#region Creation and Cleanup

		/// <summary>
		/// Initializes a new instance of <see cref="LantavoServerStatusViewModel" />
		/// </summary>
		[Inject]
		public LantavoServerStatusViewModel(ILantavoConnectionController connectionController)
		{
			// The controller is required because both properties and the handlers read it.
			_connectionController = connectionController ?? throw new ArgumentNullException(nameof(connectionController));
			_connectionController.PropertyChanged += ConnectionController_PropertyChanged;
			LantavoLocalization.StaticPropertyChanged += Localization_StaticPropertyChanged;
		}

		#endregion

		#region Event-Handling

		private void Localization_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				// Fires for any static localization property, not only the culture.
				OnPropertyChanged(nameof(ServerStatusText));
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
            }
        }

        private void ConnectionController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // nameof yields the bare member name, which is what the controller puts in
                    // PropertyName; other property names are ignored.
                    case nameof(_connectionController.ServerStatusTextTuple):
                        // The notification is posted through the dispatcher helper; the string
                        // passed along names this handler and the property.
                        LantavoDispatcherHelper.RunNormalPriorityAsync(() => OnPropertyChanged(nameof(ServerStatusText))).WaitNot($"{nameof(LantavoServerStatusViewModel)}.{nameof(ConnectionController_PropertyChanged)}({nameof(ServerStatusText)})");
                        break;
                    case nameof(_connectionController.IsLoggedOn):
                        LantavoDispatcherHelper.RunNormalPriorityAsync(() => OnPropertyChanged(nameof(IsLoggedOn))).WaitNot($"{nameof(LantavoServerStatusViewModel)}.{nameof(ConnectionController_PropertyChanged)}({nameof(IsLoggedOn)})");
                        break;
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
            // Both handlers must come off, or the controller and the static event keep this
            // instance alive.
            _connectionController.PropertyChanged -= ConnectionController_PropertyChanged;
			LantavoLocalization.StaticPropertyChanged -= Localization_StaticPropertyChanged;
			base.Cleanup();
		}
		#endregion
	}
}
