using System.Windows;
using De.Lantavo.Client.Common.Views;

namespace De.Lantavo.TrackSystem.Views
{
	/// <summary>
	///   UI window class for the domain joining and leaving settings.
	/// </summary>
	/// <remarks>
	///   This class is sterile, e.g. it doesn't have any code besides the InitializeComponent() call.
	/// </remarks>
	public sealed partial class LantavoJoiningAndLeavingDomainSettingWindow : LantavoWindow
	{
		/// <summary>
		/// The constructor is private, so other classes cannot create this window with new.
		/// </summary>
		private LantavoJoiningAndLeavingDomainSettingWindow()
		{
			InitializeComponent();
		}
	}
}
