// Stands in for the CAD host's API: namespaces and types that the add-in only names in using lines or using
// aliases. Each namespace holds one empty marker type so that the using lines compile.

namespace SpaceClaim.Api.V251.Scripting
{
    /// <summary>Marks a host namespace the add-in only names in using lines.</summary>
    public static class ScriptingNamespace
    {
    }
}

namespace SpaceClaim.Api.V251.UI
{
    /// <summary>Marks a host namespace the add-in only names in using lines.</summary>
    public static class UINamespace
    {
    }
}

namespace SpaceClaim.Api.V251.Enums
{
    /// <summary>Marks a host namespace the add-in only names in using lines.</summary>
    public static class EnumsNamespace
    {
    }
}

namespace SpaceClaim.Api.V251.Captions
{
    /// <summary>Marks a host namespace the add-in only names in using lines.</summary>
    public static class CaptionsNamespace
    {
    }
}

namespace SpaceClaim.Api.V251.Attributes
{
    /// <summary>Marks a host namespace the add-in only names in using lines.</summary>
    public static class AttributesNamespace
    {
    }
}

namespace SpaceClaim.Api.V251.Attributes.Standard
{
    /// <summary>Marks a host namespace the add-in only names in using lines.</summary>
    public static class StandardAttributesNamespace
    {
    }
}

namespace SpaceClaim.Api.V251.Commands
{
    /// <summary>Marks a host namespace the add-in only names in using lines.</summary>
    public static class CommandsNamespace
    {
    }
}

namespace SpaceClaim.Api.V251.Commands.Dynamics
{
    /// <summary>Marks a host namespace the add-in only names in using lines.</summary>
    public static class DynamicsCommandsNamespace
    {
    }
}

namespace SpaceClaim.Api.V251.CommandLine
{
    /// <summary>Marks a host namespace the add-in only names in using lines.</summary>
    public static class CommandLineNamespace
    {
    }
}

namespace SpaceClaim.Api.V251.CustomObjects
{
    /// <summary>Marks a host namespace the add-in only names in using lines.</summary>
    public static class CustomObjectsNamespace
    {
    }
}

namespace SpaceClaim.Api.V251.EventAPI
{
    /// <summary>Marks a host namespace the add-in only names in using lines.</summary>
    public static class EventApiNamespace
    {
    }
}

namespace SpaceClaim.Api.V251.Exceptions
{
    /// <summary>Marks a host namespace the add-in only names in using lines.</summary>
    public static class ExceptionsNamespace
    {
    }
}

namespace SpaceClaim.Api.V251.Extensions
{
    /// <summary>Marks a host namespace the add-in only names in using lines.</summary>
    public static class ExtensionsNamespace
    {
    }
}

namespace SpaceClaim.Api.V251.Extensions.Display
{
    /// <summary>Marks a host namespace the add-in only names in using lines.</summary>
    public static class DisplayExtensionsNamespace
    {
    }
}

namespace SpaceClaim.Api.V251.Interaction
{
    /// <summary>Marks a host namespace the add-in only names in using lines.</summary>
    public static class InteractionNamespace
    {
    }
}

namespace SpaceClaim.Api.V251.Interop
{
    /// <summary>Marks a host namespace the add-in only names in using lines.</summary>
    public static class InteropNamespace
    {
    }
}

namespace SpaceClaim.Api.V251.Extensibility.Environments.Configuration
{
    /// <summary>Marks a host namespace the add-in only names in using lines.</summary>
    public static class ConfigurationNamespace
    {
    }
}

namespace SpaceClaim.Api.V251.Extensibility.Options
{
    /// <summary>Marks a host namespace the add-in only names in using lines.</summary>
    public static class OptionsNamespace
    {
    }
}

namespace SpaceClaim.AddInLibrary.Extensions
{
    /// <summary>Marks a host namespace the add-in only names in using lines.</summary>
    public static class AddInLibraryExtensionsNamespace
    {
    }
}

namespace SpaceClaim.UI.V251
{
    /// <summary>Marks a host namespace the add-in only names in using lines.</summary>
    public static class UserInterfaceNamespace
    {
    }
}

namespace SpaceClaim.Script
{
    /// <summary>Marks a host namespace the add-in only names in using lines.</summary>
    public static class ScriptNamespace
    {
    }
}

namespace SpaceClaim.AddInLibrary
{
    /// <summary>Stands for a host type the add-in only names in a using alias.</summary>
    public static class Service
    {
    }
}

namespace SpaceClaim.Api.V251
{
    /// <summary>Stands for a host type the add-in only names in a using alias.</summary>
    public static class Group
    {
    }

    /// <summary>Stands for a host type the add-in only names in a using alias.</summary>
    public static class Aggregate
    {
    }

    /// <summary>Stands for a host type the add-in only names in a using alias.</summary>
    public static class Identifiables
    {
    }
}
