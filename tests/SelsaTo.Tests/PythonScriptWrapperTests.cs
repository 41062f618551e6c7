using System.Linq;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// "Create script" adds a simulation script holding the template to the document, each under
    /// a default name of its own.
    /// </summary>
    [Collection("WinForms")]
    public class PythonScriptWrapperTests
    {
        [Fact]
        public void CreatedScriptsHoldTheSimulationTemplateUnderNamesOfTheirOwn()
        {
            Document document = Document.Create();
            PythonScriptWrapper.Create(document.MainPart, false);
            PythonScriptWrapper.Create(document.MainPart, false);

            PythonScriptWrapper[] scripts = StructureUtils.LoadDynamicsObjects(document).PythonScripts.ToArray();
            Assert.Equal(2, scripts.Length);
            Assert.NotEqual(scripts[0].Name, scripts[1].Name);
            Assert.All(scripts, script =>
            {
                Assert.StartsWith(Properties.Resources.DefaultScriptName, script.Name);
                Assert.False(script.ReadOnly);
                Assert.Equal(SimulationController.DEFAULT_SIMULATION_PYTHON_SCRIPT, script.Script);
            });
        }
    }
}
