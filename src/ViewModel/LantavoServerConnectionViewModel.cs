/*
 * Keeps the client's local offline connection entry in line with whether a named global mutex
 * exists. The check runs once in the constructor and then every 60 seconds on a DispatcherTimer.
 * It has three outcomes: no mutex, a mutex while an active connection setting is present, and a
 * mutex without one. Each outcome calls PrepareLocalOfflineConnection with null, false or true.
 * Cleanup stops the timer before the base cleanup runs.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using Ninject;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;

namespace De.Lantavo.TrackSystem.ViewModel
{
	/// <summary>
	/// The connection view model for Track client
	/// </summary>
	[LantavoFeaturePart("Activated")]
	public class LantavoServerConnectionViewModel : LantavoServerConnectionViewModelBase<LantavoTrackClientSetting>
	{
		#region private Fields

		private readonly DispatcherTimer _updateStandaloneConnectionTimer;

		#endregion

		#region Creation and Destruction

		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoServerConnectionViewModel"/> class
		/// </summary>
		[Inject]
		public LantavoServerConnectionViewModel(ILantavoClientSettingController<LantavoTrackClientSetting> clientSettingController, ILantavoConnectionController connectionController) :
			base(clientSettingController, connectionController)
		{
			CheckDirtyIssues = true;

			// The ticks run on the dispatcher of the thread that builds this view model.
			_updateStandaloneConnectionTimer = new DispatcherTimer(TimeSpan.FromSeconds(60), DispatcherPriority.Normal, UpdateStandaloneConnectionTimer_Elapsed, Dispatcher.CurrentDispatcher);
			_updateStandaloneConnectionTimer.Start();

			// Checks right away instead of waiting for the first 60-second tick.
			UpdateStandaloneConnection();
		}

		/// <summary>
		/// Stops the polling, so the dispatcher no longer keeps this view model alive.
		/// </summary>
		public override void Cleanup()
		{
			_updateStandaloneConnectionTimer.Stop();
			base.Cleanup();
		}

		#endregion

		#region Event-Handling

		private void UpdateStandaloneConnectionTimer_Elapsed(object sender, EventArgs e)
		{
			try
			{
				// The trace keeps a failing check from escaping through the dispatcher's tick
				// handler.
				UpdateStandaloneConnection();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		#endregion

		#region private Methods

		private void UpdateStandaloneConnection()
		{
			Mutex lantavoOfflineServerMutex = null;
			try
			{
				// Only tests whether the mutex exists; it is neither waited on nor acquired.
				if (!Mutex.TryOpenExisting("Global\\LantavoOfflineServer(Standalone)", out lantavoOfflineServerMutex))
				{
					ClientSettingController.ClientSetting.PrepareLocalOfflineConnection("<Standalone: ImagePro>", null);
					return;
				}

				if (ClientSettingController.ClientSetting.ActiveConnectionSetting != null)
				{
					ClientSettingController.ClientSetting.PrepareLocalOfflineConnection("<Standalone: ImagePro>", false);
					return;
				}

				ClientSettingController.ClientSetting.PrepareLocalOfflineConnection("<Standalone: ImagePro>", true);
			}
			finally
			{
				// Releases the opened handle on every path, including both early returns.
				lantavoOfflineServerMutex?.Dispose();
			}
		}
        #endregion
    }
}
