namespace SelsaTo.Gui
{
	using System.Windows.Controls;
	
	/// <summary>
	/// Interaction logic for GranularColorView.xaml
	/// </summary>
	public partial class GranularColorView : UserControl
	{
		/// <summary>
		/// Loads the XAML layout; the data context comes from outside.
		/// </summary>
		public GranularColorView()
		{
			this.InitializeComponent();
		}
	}
}
