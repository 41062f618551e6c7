using System;

/// <summary>
/// Names the add-in an assembly holds, with its author, contact and version.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
public sealed class PluginAttribute : Attribute
{
    private readonly string m_name;

    public PluginAttribute(string name)
    {
        m_name = name;
    }

    /// <summary>
    /// Name of the add-in.
    /// </summary>
    public string Name => m_name;

    public string Author { get; set; }

    public string Email { get; set; }

    /// <summary>
    /// Version of the add-in as "major.minor.build.revision".
    /// </summary>
    public string PlugInVersion { get; set; }
}
