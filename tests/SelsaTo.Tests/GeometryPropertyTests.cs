using System.Linq;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// Geometry entries of the property grid: a boolean entry takes only the true and false
    /// texts, and without a licence no entry shows a value.
    /// </summary>
    [Collection("WinForms")]
    public class GeometryPropertyTests : SimulatedDocument.WindowTests
    {
        private class Collide : CollideProperty
        {
            public bool Set(GeometryWrapper wrapper, string value) => SetDynamicsValue(wrapper, value, null);
        }

        [Fact]
        public void CollisionsAreSwitchedOffByTheFalseTextOnly()
        {
            Document document = SimulatedDocument.Create(1);
            GeometryWrapper geometry = document.LoadDynamicsObjects().Geometries.Single();

            Assert.False(new Collide().Set(geometry, "no"));
            Assert.True(new Collide().Set(geometry, Properties.Resources.FalseString));

            Assert.False(document.LoadDynamicsObjects().Geometries.Single().CollisionEnabled);
        }

        [Fact]
        public void WithoutALicenceTheGridShowsNoValue()
        {
            Document document = SimulatedDocument.Create(1);
            IDesignBody body = document.MainPart.Components[0].Content.Bodies.Single();

            Assert.Null(new CollideProperty().GetValue(body));
        }
    }
}
