/*
 * Shows an emitter's collision groups as text in a property row and builds a group editor for the
 * emitters in the active window's selection. Both the displayed value and the editor come from the
 * active simulation's dynamics objects. Setting a value through the row changes nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpaceClaim.Api.V251;
using SelsaTo.Properties;
using System.Windows.Forms;

namespace SelsaTo.Wrappers.V1
{
    internal class AdvancedEmitterGroupProperty : AdvancedCollisionGroupProperty
    {
        public AdvancedEmitterGroupProperty() :
            base(() => Resources.EmitterOptions, () => Resources.CollisionGroupPropertiesText) { }

        public override string GetValueInternal(IDocObject obj)
        {
            // Objects that are not emitters give no value, so the row stays blank for them.
            EmitterWrapper emitter = DynamicsCustomWrapper<EmitterWrapper>.TryGetWrapper(obj, false);
            if (emitter != null)
            {
                // Invalid groups are dropped before the wrapper lookup, but a null from the lookup
                // stays in the list and goes to the formatter.
                var collisionGroups = emitter.CollisionGroups.Where(x => x.IsValid()).Select(x => DynamicsCustomWrapper<GroupWrapper>.TryGetWrapper(x, false)).ToList();
                return formatGroupstoString(collisionGroups);                
            }

            return null;
        }

        public override bool SetValue(IDocObject obj, string value)
        {
            // Reports success without changing the object.
            return true;
        }

        public override Control GetEditorControl(IPropertyEditorContext context)
        {
            // With no active simulation or document this is null, and no editor is offered.
            var dobj = SimulationController.ActiveSimulationOrNull?.Document?.LoadDynamicsObjects();
            if (dobj == null)
            {
                return null;
            }

            // Only emitters in the active window's selection are edited; with none selected no
            // editor is offered.
            IList<ICustomObject> emitters = StructureUtils.LoadDynamicsObjectsSelection(Window.ActiveWindow).Emitters.Select(x => x.Subject).ToList<ICustomObject>();
            if (emitters.Count() > 0)
            {
                // The editor is given the geometry group manager, even though its subjects are
                // emitters.
                return new GroupControlWrapper(dobj.GeomGroupManager, emitters);
            }

            return null;
        }
    }
}
