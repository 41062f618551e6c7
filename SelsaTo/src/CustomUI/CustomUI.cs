using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace SelsaTo.CustomUI
{
	[XmlType(Namespace="http://schemas.spaceclaim.com/customui")]
	[Serializable]
	[DesignerCategory("code")]
	[DebuggerStepThrough]
	[GeneratedCode("xsd", "4.0.30319.33440")]
	public class CT_SpinBox
	{
		private string idField;

		private int widthField;

		private bool widthFieldSpecified;

		private int heightField;

		private bool heightFieldSpecified;

		private double minimumValueField;

		private bool minimumValueFieldSpecified;

		private double maximumValueField;

		private bool maximumValueFieldSpecified;

		private double incrementField;

		private bool incrementFieldSpecified;

		private int decimalPlacesField;

		private bool decimalPlacesFieldSpecified;

		private string commandField;

		private string commandAttributesField;

		[XmlAttribute]
		public string id
		{
			get
			{
				return idField;
			}
			set
			{
				idField = value;
			}
		}

		[XmlAttribute]
		public int width
		{
			get
			{
				return widthField;
			}
			set
			{
				widthField = value;
			}
		}

		[XmlIgnore]
		public bool widthSpecified
		{
			get
			{
				return widthFieldSpecified;
			}
			set
			{
				widthFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public int height
		{
			get
			{
				return heightField;
			}
			set
			{
				heightField = value;
			}
		}

		[XmlIgnore]
		public bool heightSpecified
		{
			get
			{
				return heightFieldSpecified;
			}
			set
			{
				heightFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public double minimumValue
		{
			get
			{
				return minimumValueField;
			}
			set
			{
				minimumValueField = value;
			}
		}

		[XmlIgnore]
		public bool minimumValueSpecified
		{
			get
			{
				return minimumValueFieldSpecified;
			}
			set
			{
				minimumValueFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public double maximumValue
		{
			get
			{
				return maximumValueField;
			}
			set
			{
				maximumValueField = value;
			}
		}

		[XmlIgnore]
		public bool maximumValueSpecified
		{
			get
			{
				return maximumValueFieldSpecified;
			}
			set
			{
				maximumValueFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public double increment
		{
			get
			{
				return incrementField;
			}
			set
			{
				incrementField = value;
			}
		}

		[XmlIgnore]
		public bool incrementSpecified
		{
			get
			{
				return incrementFieldSpecified;
			}
			set
			{
				incrementFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public int decimalPlaces
		{
			get
			{
				return decimalPlacesField;
			}
			set
			{
				decimalPlacesField = value;
			}
		}

		[XmlIgnore]
		public bool decimalPlacesSpecified
		{
			get
			{
				return decimalPlacesFieldSpecified;
			}
			set
			{
				decimalPlacesFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string command
		{
			get
			{
				return commandField;
			}
			set
			{
				commandField = value;
			}
		}

		[XmlAttribute]
		public string commandAttributes
		{
			get
			{
				return commandAttributesField;
			}
			set
			{
				commandAttributesField = value;
			}
		}
	}
	[XmlType(Namespace="http://schemas.spaceclaim.com/customui")]
	[Serializable]
	[DesignerCategory("code")]
	[DebuggerStepThrough]
	[GeneratedCode("xsd", "4.0.30319.33440")]
	public class CT_Textbox
	{
		private string idField;

		private int widthField;

		private bool widthFieldSpecified;

		private int heightField;

		private bool heightFieldSpecified;

		private bool multilineField;

		private bool multilineFieldSpecified;

		private string commandField;

		private string commandAttributesField;

		[XmlAttribute]
		public string id
		{
			get
			{
				return idField;
			}
			set
			{
				idField = value;
			}
		}

		[XmlAttribute]
		public int width
		{
			get
			{
				return widthField;
			}
			set
			{
				widthField = value;
			}
		}

		[XmlIgnore]
		public bool widthSpecified
		{
			get
			{
				return widthFieldSpecified;
			}
			set
			{
				widthFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public int height
		{
			get
			{
				return heightField;
			}
			set
			{
				heightField = value;
			}
		}

		[XmlIgnore]
		public bool heightSpecified
		{
			get
			{
				return heightFieldSpecified;
			}
			set
			{
				heightFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public bool multiline
		{
			get
			{
				return multilineField;
			}
			set
			{
				multilineField = value;
			}
		}

		[XmlIgnore]
		public bool multilineSpecified
		{
			get
			{
				return multilineFieldSpecified;
			}
			set
			{
				multilineFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string command
		{
			get
			{
				return commandField;
			}
			set
			{
				commandField = value;
			}
		}

		[XmlAttribute]
		public string commandAttributes
		{
			get
			{
				return commandAttributesField;
			}
			set
			{
				commandAttributesField = value;
			}
		}
	}
	[XmlType(Namespace="http://schemas.spaceclaim.com/customui")]
	[DesignerCategory("code")]
	[DebuggerStepThrough]
	[Serializable]
	[GeneratedCode("xsd", "4.0.30319.33440")]
	public class CT_Ribbon
	{
		private CT_TabGroup[] tabGroupsField;

		private CT_Tab[] tabsField;

		private CT_Menu menuField;

		private bool startFromScratchField;

		private bool startFromScratchFieldSpecified;

		[XmlArrayItem("tabGroup", IsNullable = false)]
		public CT_TabGroup[] tabGroups
		{
			get
			{
				return tabGroupsField;
			}
			set
			{
				tabGroupsField = value;
			}
		}

		[XmlArrayItem("tab", IsNullable = false)]
		public CT_Tab[] tabs
		{
			get
			{
				return tabsField;
			}
			set
			{
				tabsField = value;
			}
		}

		public CT_Menu menu
		{
			get
			{
				return menuField;
			}
			set
			{
				menuField = value;
			}
		}

		[XmlAttribute]
		public bool startFromScratch
		{
			get
			{
				return startFromScratchField;
			}
			set
			{
				startFromScratchField = value;
			}
		}

		[XmlIgnore]
		public bool startFromScratchSpecified
		{
			get
			{
				return startFromScratchFieldSpecified;
			}
			set
			{
				startFromScratchFieldSpecified = value;
			}
		}
	}
}
