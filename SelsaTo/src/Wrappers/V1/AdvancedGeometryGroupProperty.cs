/*
 * Lists the collision groups of a selected design body under the physical options category.
 * GetValueInternal maps the body to its mesh, looks up the matching dynamics geometry in the
 * active simulation and formats the names of its valid groups. GetEditorControl builds a
 * GroupControlWrapper over the geometry group manager and the geometries in the active window's
 * selection. SetValue reports success without changing anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpaceClaim.Api.V251;
using SelsaTo.Properties;
using System.Windows.Forms;

namespace SelsaTo.Wrappers.V1
{
    public class AdvancedGeometryGroupProperty : AdvancedCollisionGroupProperty
    {
        public AdvancedGeometryGroupProperty() :
            base(() => Resources.PhysicalOptions, () => Resources.CollisionGroupsText) { }

        public override string GetValueInternal(IDocObject obj)
        {
            if (obj is IDesignBody)
            {
                // Null when no simulation is active or it has no document, which leaves the value
                // empty.
                var dobj = SimulationController.ActiveSimulationOrNull?.Document?.LoadDynamicsObjects();
                DesignBodyMesh bodyMesh = (obj as IDesignBody).ToDesignBodyMesh();
                if (bodyMesh == null)
                {
                    bodyMesh = (obj as IDesignMesh).ToDesignBodyMesh();
                }

                if (dobj != null && bodyMesh != null && bodyMesh.Parent != null)
                {
                    var geometry = dobj.GetGeometryFromDesignBodyMesh(new DesignBodyKey(bodyMesh));
                    if (geometry.IsValid())
                    {
                        // Invalid groups are dropped before wrapping, and any null wrapper is
                        // skipped by formatGroupstoString.
                        var collisionGroups = geometry.CollisionGroups.Where(x => x.IsValid()).Select(x => DynamicsCustomWrapper<GroupWrapper>.TryGetWrapper(x, false)).ToList();
                        return formatGroupstoString(collisionGroups);
                    }
                }
            }

            return null;
        }

        public override bool SetValue(IDocObject obj, string value)
        {
            return true;
        }

        public override Control GetEditorControl(IPropertyEditorContext context)
        {
            var dobj = SimulationController.ActiveSimulationOrNull?.Document?.LoadDynamicsObjects();
            if (dobj == null)
            {
                return null;
            }

            IList<ICustomObject> geometries = StructureUtils.LoadDynamicsObjectsSelection(Window.ActiveWindow).GeometriesWithGeometriesFromDesignObjects.Select(x => x.Subject).ToList<ICustomObject>();
            // With no geometries in the selection, no editor is offered.
            if (geometries.Count() > 0)
            {
                return new GroupControlWrapper(dobj.GeomGroupManager, geometries);
            }

            return null;
        }
    }
}
