using System.Drawing;
using System.Reflection;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Tests
{
    /// <summary>
    /// Runs a capsule's command code behind its licence gate: without a licence the host does not
    /// execute a gated command, so the tests call the code the gate guards.
    /// </summary>
    internal static class CapsuleGate
    {
        public static void Execute(CommandCapsule capsule)
        {
            typeof(CommandCapsule).GetMethod("OnExecute", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(capsule, new object[] { capsule.Command, null, Rectangle.Empty });
        }
    }
}
