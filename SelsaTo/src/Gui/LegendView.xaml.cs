using System.Windows;

namespace SelsaTo.Gui
{
	using System.Windows.Controls;
	
	/// <summary>
	/// Interaction logic for LegendView.xaml
	/// </summary>
	public partial class LegendView : UserControl
	{
		/// <summary>
		/// Loads the XAML layout; the data context comes from outside.
		/// </summary>
		public LegendView()
		{
			InitializeComponent();
		}
	}
}
