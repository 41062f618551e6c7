using System;

/// <summary>
/// Names the add-in an assembly holds, with its author, contact and version.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
public sealed class PluginAttribute : Attribute
{
    /// <summary>
    /// name is the name of the add-in.
    /// </summary>
    public PluginAttribute(string name)
    {
    }

    public string Author { get; set; }

    public string Email { get; set; }

    /// <summary>
    /// Version of the add-in as "major.minor.build.revision".
    /// </summary>
    public string PlugInVersion { get; set; }
}
