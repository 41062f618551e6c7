/*
 * Keeps the color legend in step with material coloring. When the shared toggle event reports that
 * material coloring was switched on, it reads the active simulation's per-material colors and
 * replaces Legends with one entry per material. Entries are sorted by name, the default material
 * goes last, and each is placed 14 units below the one before.
 */
using SpaceClaim.Api.V251;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using static SelsaTo.Gui.LegendModel;

namespace SelsaTo.Extensibility
{
    public class ColorByMaterialCapsule : ColorByTypeCapsule
    {
        private static string CommandName = "SelsaTo.ColorByMaterial";

        public ColorByMaterialCapsule() :
            base(CommandName, () => Properties.Resources.ColorByMaterialText,
                () => Properties.Resources.ColorByMaterialHint, ColorByType.MATERIAL)
        {
            // The handler is attached to a static event, which holds a reference to this instance;
            // no code here detaches it.
            ToggleColorByCapsule.ToggleColor += Toggle;
        }

        private void Toggle(object sender, ToggleColorByCapsule.ToggleEventArgs e)
        {
            // Switching material coloring off does nothing here, so the last legend list stays as
            // it was.
            if (e.ColorByType == ColorByType.MATERIAL && e.NewState)
                UpdateMaterialLegend();
        }

        private void UpdateMaterialLegend()
        {
            var sim = SimulationController.ActiveSimulationOrNull;
            if (sim == null)
                return;

            var dynamicObjects = StructureUtils.LoadDynamicsObjects(sim.Document);
            if (dynamicObjects == null)
                return;
            var dict = RenderOverAllObjectsUtils.GetMaterialColorDictionary(sim, dynamicObjects);
            var materialNames = dict.Keys.ToList();
            // The sort uses the default string comparer, so names come out in culture-aware
            // alphabetical order.
            materialNames.Sort();

            // The name reported for a null material is moved from its sorted place to the end. For
            // example, sorted [Aluminium, Default, Steel] becomes [Aluminium, Steel, Default].
            if (materialNames.IndexOf(Material.NameOrDefaultMaterialName(null)) >= 0)
            {
                materialNames.Remove(Material.NameOrDefaultMaterialName(null));
                materialNames.Add(Material.NameOrDefaultMaterialName(null));
            }

            var margin = 14;

            List<Legend> newList = new List<Legend>();

            foreach (var materialName in materialNames)
                newList.Add(new Legend { Color = dict[materialName], LabelVisible = true, Label = materialName, LegendTopPosition = margin*newList.Count });

            Legends = newList;
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            base.OnExecute(command, context, buttonRect);
        }
    }
}
