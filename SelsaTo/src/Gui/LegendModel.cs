/*
 * Holds a list of legend entries and computes the size a legend panel needs from each entry's
 * layout offsets and measured label text. Width takes the widest entry plus 30, and Height takes
 * the lowest entry bottom plus 40.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;

namespace SelsaTo.Gui
{
	public class LegendModel
	{
		public double Width(Typeface typeface, double fontSize)
		{
			// With default offsets an entry needs 5 + 2 + 8 + 20 = 35 plus its label width; Max
			// throws InvalidOperationException when Legends is empty, and Height does too.
			var maxItem = Legends.Max( l => l.LabelLeftMargin + l.MarkerLeftMargin + l.MarkerRightPosition + l.ColorRectangleWidth + MeasureString(l.Label, typeface, fontSize).Width);
			return maxItem + 30;
		}

		public double Height
		{
			get
			{
				var maxLegend = Legends.Max(l => l.LegendTopPosition + l.ColorRectangleHeight);
				return maxLegend + 40;
			}
		}
		
		private Size MeasureString(string candidate, Typeface typeface, double fontSize)
		{
			// Null or empty labels add no text width.
			if (String.IsNullOrEmpty(candidate))
			{
				return new Size(0,0);
			}
			
			// Measured with a pixels-per-dip value of 1.
			var formattedText = new FormattedText(
				candidate,
				CultureInfo.CurrentCulture,
				FlowDirection.LeftToRight,
				typeface,
				fontSize,
				Brushes.Black,
				new NumberSubstitution(),
				1);

			return new Size(formattedText.Width, formattedText.Height);
		}

		public ObservableCollection<Legend> Legends { get; set; } = new ObservableCollection<Legend>();

		public LegendModel(IEnumerable<Legend> legends)
		{
			foreach (var legend in legends)
			{
				Legends.Add(legend);
			}
		}

		public LegendModel()
		{
		}

		public class Legend
		{
			public System.Drawing.Color Color { get; set; }
			public string Label { get; set; }
			public bool LabelVisible { get; set; }
			public bool MarkerVisible { get; set; }

			public int MarkerRightPosition => MarkerLeftMargin + MarkerLength;
			public int MarkerLength { get; set; } = 6;
			public int LegendTopPosition { get; set; }
			public int LegendLeftMargin { get; set; }
			public int LabelLeftMargin { get; set; } = 5;
			public int MarkerLeftMargin { get; set; } = 2;
			public int MarkerVerticalPosition { get; set; } = 5;
			public int ColorRectangleWidth { get; set; } = 20;
			public int ColorRectangleHeight { get; set; } = 10;
		}
	}
}
