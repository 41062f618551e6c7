using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Modeler;

namespace SelsaTo.Tests
{
    /// <summary>
    /// Builds the document content the tests work on, as the user does.
    /// </summary>
    internal static class TestParts
    {
        /// <summary>A component of the main part holding one solid.</summary>
        public static Component CreateComponent(Document document, string name, Body body)
        {
            Part template = Part.Create(document, name);
            DesignBody.Create(template, name, body);
            return Component.Create(document.MainPart, template);
        }
    }
}
