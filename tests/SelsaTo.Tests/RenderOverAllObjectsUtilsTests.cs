/*
 * Checks GetColorFromMaterial, which takes a material, a render style, a colour map and a counter
 * passed by reference. The map and the counter are shared across the calls. Because of that, a
 * second call for steel gives the colour steel got first, and rubber gets another one.
 */
using System.Collections.Generic;
using System.Drawing;
using SelsaTo.Extensibility;
using SpaceClaim.Api.V251;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// Colouring by material: each material keeps one colour of its own, and bodies without a
    /// material are gray.
    /// </summary>
    public class RenderOverAllObjectsUtilsTests
    {
        [Fact]
        public void EveryMaterialKeepsItsOwnColour()
        {
            Document document = Document.Create();
            var steel = new Material(DocumentMaterial.Create(document, "Steel", 7800));
            var rubber = new Material(DocumentMaterial.Create(document, "Rubber", 1100));
            var colours = new Dictionary<Material, uint>();
            // The counter is passed by ref to every call, so all four calls share it together with
            // the dictionary.
            uint used = 0;

            Color steelColour = RenderOverAllObjectsUtils.GetColorFromMaterial(steel, new RenderOverAllObjectsUtils.RenderStyle(), colours, ref used);
            Color rubberColour = RenderOverAllObjectsUtils.GetColorFromMaterial(rubber, new RenderOverAllObjectsUtils.RenderStyle(), colours, ref used);

            Assert.NotEqual(steelColour, rubberColour);
            Assert.Equal(steelColour, RenderOverAllObjectsUtils.GetColorFromMaterial(steel, new RenderOverAllObjectsUtils.RenderStyle(), colours, ref used));
            Assert.Equal(Color.Gray, RenderOverAllObjectsUtils.GetColorFromMaterial(null, new RenderOverAllObjectsUtils.RenderStyle(), colours, ref used));
        }
    }
}
