/*
 * Extends RadioButton with four string-backed dependency properties that
 * GeneratedRadioButtonControl reads: a callstring used to match selections, a translation key for
 * its content, a unit type, and a vector-part flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace SelsaTo
{
	public class RadioButtonWithCallstring : RadioButton
	{

		public static readonly DependencyProperty CallstringProperty =
						DependencyProperty.Register("Callstring", typeof(string), typeof(RadioButtonWithCallstring),
				new PropertyMetadata(""));
		public static readonly DependencyProperty TranslationProperty =
						DependencyProperty.Register("Translation", typeof(string), typeof(RadioButtonWithCallstring),
				new PropertyMetadata(""));
		public static readonly DependencyProperty UnitTypeProperty =
						DependencyProperty.Register("UnitType", typeof(string), typeof(RadioButtonWithCallstring),
				new PropertyMetadata(""));
		/// <summary>
		/// VectorPart is registered as a string with default "false"; the CLR setter writes
		/// bool.TrueString or bool.FalseString rather than a bool.
		/// </summary>
		public static readonly DependencyProperty VectorPartProperty =
						DependencyProperty.Register("VectorPart", typeof(string), typeof(RadioButtonWithCallstring),
				new PropertyMetadata("false"));
				
		public RadioButtonWithCallstring()
			: base()
		{
		}

		public string Callstring
		{
			get { return (string)this.GetValue(RadioButtonWithCallstring.CallstringProperty); }
			set { this.SetValue(RadioButtonWithCallstring.CallstringProperty, value); }
		}

		public string Translation
		{
			get { return (string)this.GetValue(RadioButtonWithCallstring.TranslationProperty); }
			set { this.SetValue(RadioButtonWithCallstring.TranslationProperty, value); }
		}
		public string UnitType
		{
			get { return (string)this.GetValue(RadioButtonWithCallstring.UnitTypeProperty); }
			set { this.SetValue(RadioButtonWithCallstring.UnitTypeProperty, value); }
		}


		public bool VectorPart
		{
			get
			{
				// Accepts either a bool or a string. A string goes through bool.Parse, so "true"
				// or "False" parse in any letter case and other text throws. Any other type yields
				// false.
				object o = base.GetValue(RadioButtonWithCallstring.VectorPartProperty);
				if (o.GetType() == typeof(bool))
				{
					return (bool)o;
				}
				else if (o.GetType() == typeof(string))
				{
					return bool.Parse((string)o);
				}
				return false;
			}
			set { this.SetValue(RadioButtonWithCallstring.VectorPartProperty, value == true ? bool.TrueString : bool.FalseString); }
		}
	}
}
