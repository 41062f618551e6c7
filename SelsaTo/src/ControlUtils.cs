/*
 * Inverts booleans for bindings and scans a control's visual tree to wire up generated radio
 * buttons. Once its template is applied, GeneratedRadioButtonControl uses ControlUtils to collect
 * every RadioButtonWithCallstring and TextBlock beneath it. It hooks each button's Click and
 * replaces button content and caption text with names from CallTree.GetNameFromCallString. Callers
 * then select a button by callstring or read the checked one, and each click is re-raised as the
 * bubbling RadioButtonChanged routed event. SelectRadioButton and GetRadioButton work on the
 * button list built in OnApplyTemplate.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace SelsaTo
{
	/// <summary>
	/// Negation is its own inverse, so Convert and ConvertBack do the same thing; a value that is
	/// not a bool makes the cast throw.
	/// </summary>
	[ValueConversion(typeof(bool), typeof(bool))]
	public class InvertBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return !(bool)value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return !(bool)value;
		}

	}


	public class ControlUtils
	{

		/// <summary>
		/// Depth-first walk that adds a child only when its runtime type equals T exactly, so
		/// subclasses of T are skipped, but it still descends into every child.
		/// </summary>
		private static void RecursiveVisualChildFinder<T>(DependencyObject rootObject, ICollection<T> items) where T : DependencyObject
		{
			int count = VisualTreeHelper.GetChildrenCount(rootObject);
			for (int i = 0; i < count; i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(rootObject, i);
				if (child != null)
				{

					if (child.GetType() == typeof(T))
					{
						items.Add(child as T);
					}
					RecursiveVisualChildFinder(child, items);
				}
			}
		}

		public static ICollection<T> RecursiveVisualChildFinder<T>(DependencyObject rootObject) where T : DependencyObject
		{
			List<T> items = new List<T>();
			RecursiveVisualChildFinder<T>(rootObject, items);

			return items;
		}
	}

	public class GeneratedRadioButtonControl : UserControl
	{
		/// <summary>
		/// Translates names and captions.
		/// </summary>
		private static string Translate(string source)
		{
			return CallTree.GetNameFromCallString(source);
		}

		private ICollection<RadioButtonWithCallstring> m_radioButtons;

		public GeneratedRadioButtonControl()
			: base()
		{

		}

		/// <summary>
		/// Find controls
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Handlers from the previous scan are detached before rescanning, so a re-applied
			// template does not subscribe the same button twice.
			if (m_radioButtons != null)
			{
				foreach (RadioButtonWithCallstring b in m_radioButtons)
				{
					b.Click -= rb_Click;
				}
			}

			m_radioButtons = SelsaTo.ControlUtils.RecursiveVisualChildFinder<RadioButtonWithCallstring>(this);
			ICollection<TextBlock> m_Captions = SelsaTo.ControlUtils.RecursiveVisualChildFinder<TextBlock>(this);

			if (m_radioButtons != null)
			{
				foreach (RadioButtonWithCallstring b in m_radioButtons)
				{
					b.Click += rb_Click;
					// Content is taken from the Translation property, not from whatever content
					// the button already had.
					b.Content = Translate(b.Translation);

				}
			}
			if (m_Captions != null)
			{
				foreach (TextBlock tb in m_Captions)
				{
					tb.Text = Translate(tb.Text);
				}
			}
		}

		public class ButtonInfo
		{
			public string Unit;
			public bool VectorPart;
		}

		public ButtonInfo SelectRadioButton(string callstring)
		{

			if (m_radioButtons != null)
			{
				// Clears each button it visits and returns on the first whose callstring, after
				// RemoveFirstElement, equals the argument; buttons after the match keep their
				// state.
				foreach (RadioButtonWithCallstring b in m_radioButtons)
				{
					b.IsChecked = false;
					if (SelsaTo.Wrappers.V1.PlotWrapper.RemoveFirstElement(b.Callstring) == callstring)
					{
						b.IsChecked = true;
						return new ButtonInfo
						{
							Unit = b.UnitType,
							VectorPart = b.VectorPart
						};
					}
				}
			}
			// Returned when no button matches or when OnApplyTemplate has not run yet.
			return new ButtonInfo
			{
				Unit = "",
				VectorPart = false
			};
		}


		/// <summary>
		/// Returns the first checked button in tree order, or null.
		/// </summary>
		public RadioButtonWithCallstring GetRadioButton()
		{
			if (m_radioButtons != null)
			{
				foreach (RadioButtonWithCallstring b in m_radioButtons)
				{
					if (b.IsChecked.HasValue)
					{
						if (b.IsChecked.Value == true)
						{
							return b;
						}
					}

				}
			}
			return null;
		}

		/// <summary>
		/// Register change event
		/// </summary>
		public static readonly RoutedEvent RadioButtonChangedEvent = EventManager.RegisterRoutedEvent("RadioButtonChanged",
			RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GeneratedRadioButtonControl));
		private void rb_Click(object sender, RoutedEventArgs e)
		{
			RaiseRadioButtonChangedEvent(sender);
		}

		public event RoutedEventHandler RadioButtonChanged
		{
			add { AddHandler(RadioButtonChangedEvent, value); }
			remove { RemoveHandler(RadioButtonChangedEvent, value); }
		}

		void RaiseRadioButtonChangedEvent(object sender)
		{
			// The clicked radio button becomes the event source, and the event bubbles up from
			// this control.
			RoutedEventArgs newEventArgs = new RoutedEventArgs(GeneratedRadioButtonControl.RadioButtonChangedEvent, sender);
			RaiseEvent(newEventArgs);
		}
	}
}
