using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace SelsaTo.CustomUI
{
	/// <summary>
	/// Root of a custom UI document; a tool's options XML holds one panel.
	/// </summary>
	[XmlType(Namespace="http://schemas.spaceclaim.com/customui")]
	[XmlRoot("customUI", Namespace="http://schemas.spaceclaim.com/customui", IsNullable=false)]
	[Serializable]
	[DesignerCategory("code")]
	public class CT_CustomUI
	{
		private CT_Panel panelField;

		public CT_Panel panel
		{
			get
			{
				return panelField;
			}
			set
			{
				panelField = value;
			}
		}

		/// <summary>
		/// A custom UI document showing the given panel.
		/// </summary>
		public static CT_CustomUI Create(CT_Panel panel)
		{
			return new CT_CustomUI { panel = panel };
		}
	}

	/// <summary>
	/// A panel of option groups, shown top to bottom.
	/// </summary>
	[XmlType(Namespace="http://schemas.spaceclaim.com/customui")]
	[Serializable]
	[DesignerCategory("code")]
	public class CT_Panel
	{
		private CT_Group[] groupField;

		[XmlElement("group")]
		public CT_Group[] group
		{
			get
			{
				return groupField;
			}
			set
			{
				groupField = value;
			}
		}

		public static CT_Panel Create(IEnumerable<CT_Group> groups)
		{
			return new CT_Panel { group = groups.ToArray() };
		}
	}

	/// <summary>
	/// A titled group of the panel. Its title is the text of its command.
	/// </summary>
	[XmlType(Namespace="http://schemas.spaceclaim.com/customui")]
	[Serializable]
	[DesignerCategory("code")]
	public class CT_Group
	{
		private string idField;

		private string commandField;

		private CT_ItemContainer[] containerField;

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

		[XmlElement("container")]
		public CT_ItemContainer[] container
		{
			get
			{
				return containerField;
			}
			set
			{
				containerField = value;
			}
		}

		/// <summary>
		/// A group named id holding the containers; its title is the command "id.Group".
		/// </summary>
		public static CT_Group CreateContainerGroup(string id, CT_ItemContainer[] containers)
		{
			return new CT_Group { id = id, command = id + ".Group", container = containers };
		}
	}

	/// <summary>
	/// A container of UI items: labels, text boxes and further containers, in order.
	/// </summary>
	[XmlType(Namespace="http://schemas.spaceclaim.com/customui")]
	[Serializable]
	[DesignerCategory("code")]
	public class CT_ItemContainer
	{
		private string idField;

		private object[] itemsField;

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

		[XmlElement("container", typeof(CT_ItemContainer))]
		[XmlElement("label", typeof(CT_Label))]
		[XmlElement("textBox", typeof(CT_Textbox))]
		public object[] Items
		{
			get
			{
				return itemsField;
			}
			set
			{
				itemsField = value;
			}
		}

		/// <summary>
		/// A container, named after id, holding label and text box rows.
		/// </summary>
		public static CT_ItemContainer CreateLabelTextBoxContainer(string id, IEnumerable<CT_ItemContainer> rows)
		{
			return new CT_ItemContainer { id = id + ".Container", Items = rows.ToArray<object>() };
		}

		/// <summary>
		/// A row with a label and a text box of the given width. The text box runs the command
		/// "id.name"; the label shows the command "label.Label", or "id.name.Label" when label is
		/// empty.
		/// </summary>
		public static CT_ItemContainer CreateLabelTextBox(string id, string name, int width, string label)
		{
			string command = id + "." + name;
			string labelCommand = (string.IsNullOrEmpty(label) ? command : label) + ".Label";
			return new CT_ItemContainer
			{
				id = command + ".Row",
				Items = new object[]
				{
					new CT_Label { command = labelCommand },
					new CT_Textbox { id = command, command = command, width = width, widthSpecified = true }
				}
			};
		}
	}

	/// <summary>
	/// A text that shows the text of its command.
	/// </summary>
	[XmlType(Namespace="http://schemas.spaceclaim.com/customui")]
	[Serializable]
	[DesignerCategory("code")]
	public class CT_Label
	{
		private string commandField;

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
	}

	/// <summary>
	/// A tab of the ribbon.
	/// </summary>
	[XmlType(Namespace="http://schemas.spaceclaim.com/customui")]
	[Serializable]
	[DesignerCategory("code")]
	public class CT_Tab
	{
	}

	/// <summary>
	/// A group of contextual ribbon tabs.
	/// </summary>
	[XmlType(Namespace="http://schemas.spaceclaim.com/customui")]
	[Serializable]
	[DesignerCategory("code")]
	public class CT_TabGroup
	{
	}

	/// <summary>
	/// The application menu of the ribbon.
	/// </summary>
	[XmlType(Namespace="http://schemas.spaceclaim.com/customui")]
	[Serializable]
	[DesignerCategory("code")]
	public class CT_Menu
	{
	}

	public static class Extensions
	{
		/// <summary>
		/// The XML text of a custom UI object in the custom UI namespace, without an XML
		/// declaration.
		/// </summary>
		public static string SerializeToString<T>(this T value)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces(new[] { new XmlQualifiedName("", "http://schemas.spaceclaim.com/customui") });
			XmlWriterSettings settings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true };
			using (StringWriter text = new StringWriter())
			{
				using (XmlWriter writer = XmlWriter.Create(text, settings))
				{
					serializer.Serialize(writer, value, namespaces);
				}
				return text.ToString();
			}
		}
	}
}
