[assembly: Plugin("DraneMex",
	Author = "Example Vendor",
	Email = "support@vendor.example",
	PlugInVersion = "2.9.5.0")]

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SelsaTo.Tests")]
