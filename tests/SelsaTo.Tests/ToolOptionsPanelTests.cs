using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using SelsaTo.Extensibility;
using SpaceClaim.Api.V251.Extensibility;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// A tool's options panel names only commands the add-in registers, so every control and
    /// label on it has a command behind it.
    /// </summary>
    public class ToolOptionsPanelTests
    {
        /// <summary>
        /// The names the add-in gives its commands: those its capsules pass to their constructors
        /// and those the two managers give the label and group capsules they create inline. They
        /// are read from the compiled code, as the managers themselves need WPF, which Mono lacks.
        /// </summary>
        private static HashSet<string> RegisteredNames()
        {
            Assembly addIn = typeof(ConstraintTool).Assembly;
            Type[] types;
            try
            {
                types = addIn.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            var methods = types.Where(IsCapsule)
                .SelectMany(t => t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Cast<MethodBase>())
                .Concat(new MethodBase[] { typeof(ModificationManager).GetMethod("Initialize"), typeof(GranularModificationManager).TypeInitializer });

            var names = new HashSet<string>();
            foreach (MethodBase method in methods)
            {
                byte[] il = method.GetMethodBody()?.GetILAsByteArray() ?? new byte[0];
                // ldstr (0x72) takes a user string token, whose top byte is 0x70.
                for (int i = 0; i + 4 < il.Length; i++)
                {
                    try
                    {
                        if (il[i] == 0x72 && il[i + 4] == 0x70)
                        {
                            names.Add(method.Module.ResolveString(BitConverter.ToInt32(il, i + 1)));
                        }
                    }
                    catch (ArgumentException)
                    {
                        // Operand bytes that only look like an ldstr.
                    }
                }
            }
            return names;
        }

        /// <summary>
        /// Types that build on WPF cannot be loaded under Mono; they are no option capsules.
        /// </summary>
        private static bool IsCapsule(Type type)
        {
            try
            {
                return typeof(CommandCapsule).IsAssignableFrom(type);
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        [Fact]
        public void PanelsNameOnlyRegisteredCommands()
        {
            HashSet<string> registered = RegisteredNames();
            string[] panels =
            {
                "ConstraintToolOptionsHinge", "ConstraintToolOptionsPrismatic", "Constraint2DOFToolOptions",
                "ConstraintLockToolOptions", "ConstraintBallToolOptions", "ConstraintSpringToolOptions",
                "ConveyorBeltToolOptions", "DetectConstraintsOptions", "EmitterToolOptions"
            };
            foreach (string resource in panels)
            {
                XDocument panel = XDocument.Parse(Properties.Resources.ResourceManager.GetString(resource));
                List<string> commands = panel.Descendants().Select(e => (string)e.Attribute("command")).Where(c => c != null).ToList();

                Assert.NotEmpty(commands);
                Assert.Empty(commands.Except(registered));
            }
        }
    }
}
