/*
 * Shows, in a modeless window, the particle distributions found in the active simulation's
 * document and, for the selected one, the particle models in its probability table. A single
 * static instance is reused by the launch method. Picking a distribution in the left list puts its
 * subject into SpaceClaim's active selection, and the model overview reads its distribution back
 * from that selection, so the two panes are linked through the host selection. Changes to the
 * document run as named tasks through SpaceClaimUtils, and the lists are rebuilt afterwards; the
 * same rebuild runs when the active simulation changes or the session rolls. Key handlers track
 * Ctrl to give copy and paste for distributions and models, and pass other keys on to host
 * commands.
 */
using Newtonsoft.Json.Serialization;
using SpaceClaim.Api.V251;
using SelsaTo.Wrappers.V1;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using System.Data.SqlTypes;

namespace SelsaTo
{
    /// <summary>
    /// The form subscribes to two static events in its constructor and removes those handlers in
    /// Dispose, so the host's events reference the form until it is disposed.
    /// </summary>
    public class ParticleDistributionEditor : Form
    {
        #region Private members

        /// <summary>
        /// Set by a Control key-down in either list and cleared by a Control key-up in either list;
        /// C and V act as copy and paste only while it is true, and both lists share it.
        /// </summary>
        private bool m_ctrlPressed;
        /// <summary>
        /// Distribution stored by Ctrl+C in the distribution list; PasteDistribution reads its name
        /// and models only when pasting. Both copy fields are set to null before every copy, so at
        /// most one of them holds a value afterwards.
        /// </summary>
        private ParticleDistributionWrapper m_copiedDistributionWrapper;
        /// <summary>
        /// Model stored by Ctrl+C in the model overview; it is cleared together with the
        /// distribution field before each copy.
        /// </summary>
        private ParticleModelWrapper m_copiedDistributionModelWrapper;
        /// <summary>
        /// The one editor reused by LaunchParticleDistriubtionEditor; the field keeps its value
        /// after the form closes, which is why HasOpenEditor also checks IsDisposed and Visible.
        /// </summary>
        private static ParticleDistributionEditor m_currentEditor;
        #endregion

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button ButtonEditModel;
        private System.Windows.Forms.Button ButtonRemoveModel;
        private System.Windows.Forms.Button ButtonAddModel;
        private System.Windows.Forms.Button ButtonRenameDistribution;
        private System.Windows.Forms.Button ButtonRemoveDistribution;
        private System.Windows.Forms.Button ButtonAddDistributionModel;
        private System.Windows.Forms.GroupBox ModelOverviewBox;
        private System.Windows.Forms.ListView DistributionModelsListView;
        private System.Windows.Forms.ColumnHeader columnHeaderModelName;
        private System.Windows.Forms.ColumnHeader columnHeaderDiameter;
        private System.Windows.Forms.ColumnHeader columnHeaderMaterial;
        private System.Windows.Forms.ColumnHeader columnHeaderModelDensity;
        private System.Windows.Forms.ColumnHeader columnHeaderMass;
        private System.Windows.Forms.ColumnHeader columnHeaderWeight;
        private System.Windows.Forms.ColumnHeader columnHeaderQuota;
        private System.Windows.Forms.GroupBox DistributionBox;
        private System.Windows.Forms.ListView DistributionListView;

        /// <summary>
        /// Requires an active window with a document, because it reads ActiveWindow.Document at
        /// once. The icon is made from a clone of the resource bitmap with white turned
        /// transparent, then converted through an icon handle. The two event subscriptions made
        /// here are removed again in Dispose.
        /// </summary>
        public ParticleDistributionEditor()
        {
            var units = SpaceClaim.Api.V251.Window.ActiveWindow.Document.Units;

            var bmp = Properties.Resources.ParticleEditor16x16.Clone() as Bitmap;
            bmp.MakeTransparent(Color.White);
            var icon = System.Drawing.Icon.FromHandle(bmp.GetHicon());
            this.Icon = icon;
            InitializeComponent();

            SimulationController.ActiveSimulationControllerChanged += SimulationController_ActiveSimulationControllerChanged;
            SpaceClaim.Api.V251.Application.SessionRolled += Application_SessionRolled;
        }

        /// <summary>
        /// Escape closes the form from any control inside it; the key is still passed to the base
        /// processing afterwards.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                this.Close();
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }
        /// <summary>
        /// A new editor is created when HasOpenEditor is false, meaning the field is null, disposed
        /// or hidden; otherwise the open one is reused and only moved to loc. StartPosition must be
        /// Manual for Location to apply. Showing it with the SpaceClaim main window as owner keeps
        /// the editor tied to that window without blocking it.
        /// </summary>
        public static void LaunchParticleDistriubtionEditor(System.Drawing.Point loc)
        {
            if (!HasOpenEditor())
            {
                m_currentEditor = new ParticleDistributionEditor();
            }

            m_currentEditor.StartPosition = FormStartPosition.Manual;
            m_currentEditor.Location = loc;
            if(!m_currentEditor.Visible)
            {
                IWin32Window mainWindow = SpaceClaim.Api.V251.Application.MainWindow;
                m_currentEditor.Show(mainWindow);
            }
        }

        /// <summary>
        /// Sets up both list views, fills the distribution list and selects its first entry.
        /// Selecting that entry raises SelectedIndexChanged, which puts the distribution into the
        /// host selection and fills the model overview. The overview box stays disabled until a
        /// distribution is found in that selection.
        /// </summary>
        private void ParticleDistributionEditor_Load(object sender, EventArgs e)
        {

            DistributionModelsListView.View = View.Details;
            DistributionModelsListView.LabelEdit = false;
            DistributionModelsListView.MultiSelect = false;
            DistributionModelsListView.HideSelection = false;
            DistributionModelsListView.FullRowSelect = true;

            ModelOverviewBox.Enabled = false;
            // These display indices follow the order in which CreateParticleModelListViewItem adds
            // sub-items: name, diameter, material, density, mass, weight, quota.
            this.columnHeaderModelName.DisplayIndex= 0;
            this.columnHeaderDiameter.DisplayIndex = 1;
            this.columnHeaderMaterial.DisplayIndex = 2;
            this.columnHeaderModelDensity.DisplayIndex = 3;
            this.columnHeaderMass.DisplayIndex = 4;
            this.columnHeaderWeight.DisplayIndex = 5;
            this.columnHeaderQuota.DisplayIndex = 6;
            this.DistributionListView.View = View.List;
            // Only the distribution list allows label editing; StartDistributionRename depends on
            // it, and AfterLabelEdit writes the new name to the document.
            this.DistributionListView.LabelEdit = true;
            this.DistributionListView.MultiSelect = false;
            this.DistributionListView.HideSelection = false;
            DistributionListView.AfterLabelEdit += AfterLabelEdit;

            DistributionModelsListView.DoubleBuffered(true);
            DistributionListView.DoubleBuffered(true);
            SynchDistributionsWithList();
            ForceDistributionSelection();
            this.FormClosing += ParticleEditor_FormClosing;
        }

        /// <summary>
        /// On closing, the form looks up the host command named Select and runs it.
        /// </summary>
        private void ParticleEditor_FormClosing(object sender, FormClosingEventArgs args)
        {
            SpaceClaim.Api.V251.Command.GetCommand("Select").Execute();
        }

        /// <summary>
        /// Selects the first distribution if there is one; an empty list is left with no selection.
        /// </summary>
        private void ForceDistributionSelection()
        {
            if(DistributionListView.Items.Count > 0)
            {
                DistributionListView.Items[0].Selected = true;
            }
        }
        /// <summary>
        /// Clears the distribution list and refills it from the active simulation's document,
        /// giving each item the wrapper as Tag and its name as Text. With no active simulation it
        /// returns before clearing, so the old entries stay. Clearing removes the current
        /// selection, so callers restore a selection afterwards with SetDistributionSelection or
        /// ForceDistributionSelection. Dictionary.Add throws ArgumentException if the document
        /// yields an equal wrapper twice.
        /// </summary>
        private void SynchDistributionsWithList()
        {
            
            SimulationController controller = SimulationController.ActiveSimulationOrNull;
            if (controller == null) return;

            Dictionary<ParticleDistributionWrapper, string> dict = new Dictionary<ParticleDistributionWrapper, string>();

            StructureUtils.GetParticleDistributionsFromDocument(controller.Document).ForEach((x) => dict.Add(x, x.Name));

            DistributionListView.Items.Clear();

            if (dict.Count > 0)
            {
                foreach (var kvp in dict)
                {
                    ListViewItem lvi = new ListViewItem();
                    lvi.Tag = kvp.Key;
                    lvi.Text = kvp.Value;
                    DistributionListView.Items.Add(lvi);
                }
            }
        }
        /// <summary>
        /// Succeeds only when the active window's single selection is a custom object that
        /// TryGetWrapper accepts as a particle model; in every other case it returns false and sets
        /// the out value to null.
        /// </summary>
        private bool GetParticleModel(out ParticleModelWrapper particleModel)
        {
            particleModel = null;
            Window window = SpaceClaim.Api.V251.Window.ActiveWindow;
            if(window != null)
            {
                if(window.ActiveContext.SingleSelection is SpaceClaim.Api.V251.CustomObject obj)
                {
                    particleModel = ParticleModelWrapper.TryGetWrapper(obj);
                }
            }
            return particleModel != null;
        }
        /// <summary>
        /// Takes the model from the Tag of the first selected overview row; because MultiSelect is
        /// off, at most one row is selected.
        /// </summary>
        private bool GetParticleModelFromSelectedOverView(out ParticleModelWrapper particleModel)
        {
            particleModel = null;
            if(DistributionModelsListView.SelectedItems.Count > 0)
            {
                ListViewItem item = DistributionModelsListView.SelectedItems[0];
                if(item != null)
                {
                    particleModel = item.Tag as ParticleModelWrapper;
                }
            }
            return particleModel != null;
        }
        /// <summary>
        /// The edit is always cancelled at the end, so the list view drops the typed text, and the
        /// shown name comes from the rebuilt list, which reads names back from the document. A null
        /// label (the user cancelled) or an empty label leaves the name unchanged; any other label
        /// is applied in a named task before the refresh.
        /// </summary>
        private void AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            var clickedItem = (sender as ListView).Items[e.Item];
            var dist = clickedItem.Tag as ParticleDistributionWrapper;
            if(dist != null)
            {
                if(e.Label != null && e.Label != "")
                {
                    SpaceClaimUtils.ExecuteTask("Renaming Particle Distribution", new Task(() => dist.Name = e.Label));
                }
            }
            UpdateParticleModelOverview();
            SynchDistributionsWithList();
            e.CancelEdit = true;
        }

        /// <summary>
        /// Each name is checked against every distribution in the document; the lambdas capture
        /// name, so each check sees the current candidate. For the default prefix isUniqueName
        /// starts false, so a suffix is always added, beginning at the list count: with 3 items it
        /// tries ParticleDistribution3, then ParticleDistribution4, and so on. Any other prefix is
        /// returned unchanged if free; otherwise suffixes start at the count, for example Sand_copy
        /// taken with 2 items gives Sand_copy2 if that is free.
        /// </summary>
        private string GenerateDistributionName(string prefix = "ParticleDistribution")
        {
            DynamicsObjects dynamicsObjects = StructureUtils.LoadDynamicsObjects(SimulationController.ActiveSimulationOrNull.Document);

            int iter = DistributionListView.Items.Count;
            string name = prefix;

            bool isUniqueName = name != "ParticleDistribution" ? (dynamicsObjects.ParticleDistributions.TrueForAll((x) => x.Name != name)) : false;
            while (!isUniqueName)
            {
                name = prefix + iter.ToString();
                if (dynamicsObjects.ParticleDistributions.TrueForAll((x) => x.Name != name))
                {
                    isUniqueName = true;
                }
                iter++;
            }
            return name;
        }

        /// <summary>
        /// True only while an editor exists, is not disposed and is visible.
        /// </summary>
        public static bool HasOpenEditor()
        {
            return m_currentEditor != null && !m_currentEditor.IsDisposed && m_currentEditor.Visible;
        }

        /// <summary>
        /// Works like GetParticleModel but looks for a distribution, and returns false at once
        /// without an active simulation. The overview and every model action use this method, so
        /// they follow the host selection, not the list selection.
        /// </summary>
        private bool GetParticleDistributionWrapper(out ParticleDistributionWrapper dist)
        {
            dist = null;
            Window window = SpaceClaim.Api.V251.Window.ActiveWindow;
            SimulationController controller = SimulationController.ActiveSimulationOrNull;
            if (controller == null) return false;
            if ((window != null) && (controller != null))
            {
                if (window.ActiveContext.SingleSelection is SpaceClaim.Api.V251.CustomObject obj)
                {
                    dist = ParticleDistributionWrapper.TryGetWrapper(obj);
                }
            }
            return dist != null;
        }


        /// <summary>
        /// Compares each item's Tag with ww using ==. Selecting a match raises
        /// SelectedIndexChanged, which updates the host selection and refreshes the overview.
        /// </summary>
        private void SetDistributionSelection(ParticleDistributionWrapper ww)
        {
            foreach (ListViewItem item in DistributionListView.Items)
            {
                if ((item.Tag as ParticleDistributionWrapper) == ww)
                {
                    item.Selected = true;
                }
            }
        }

        /// <summary>
        /// Creates an empty distribution with the mass-based probability quantity under the main
        /// part, inside a named task. ww is assigned inside the task delegate, so selecting it
        /// afterwards relies on ExecuteTask having run the task before it returns.
        /// </summary>
        private void ButtonAddDistributionModel_Click(object sender, EventArgs e)
        {
            SimulationController controller = SimulationController.ActiveSimulationOrNull;
            if (controller == null) return;

            DynamicsObjects dynamicsObjects = StructureUtils.LoadDynamicsObjects(controller.Document);

            string name = GenerateDistributionName("ParticleDistribution");

            ParticleDistributionWrapper ww = null;

            SpaceClaimUtils.ExecuteTask("Create new distribution", new Task(() =>
            ww = ParticleDistributionWrapper.Create(controller.Document.MainPart, name, ParticleDistributionWrapper.ProbabilityQualtity.QUANTITY_MASS)));

            SynchDistributionsWithList();
            SetDistributionSelection(ww);
        }
        /// <summary>
        /// Builds one overview row with sub-items in column order. ParticleRadius is stored in
        /// diameter and shown doubled in document distance units, so a radius of 0.5 mm is shown as
        /// 1 mm. Mass is granular density times CalculateParticleVolume of that same radius value.
        /// Quota is a fraction shown as a percentage: 0.125 becomes 12.50%. A model without a
        /// material shows the default material name from the resources. Without an active
        /// simulation it returns null after part of the item has been filled.
        /// </summary>
        private ListViewItem CreateParticleModelListViewItem(ParticleModelWrapper model, double quota)
        {
            ListViewItem lvi = new ListViewItem();

            lvi.Tag = model;
            lvi.Text = model.Name;

            SimulationController controller = SimulationController.ActiveSimulationOrNull;
            if (controller == null) return null;
            DistanceMeasurementUnit dmu = new DistanceMeasurementUnit(controller.Document.Units);
            double diameter = model.ParticleRadius;
            lvi.SubItems.Add(dmu.Format(2 * diameter));

            string matName = model.Material != null ? model.Material.Name : Properties.Resources.DefaultMaterialName;
            lvi.SubItems.Add(matName);

            SelsaTo.Material modelMaterial = new SelsaTo.Material(model.Material);

            double density = SelsaTo.MaterialManager.TryGetGranularDensity(modelMaterial);
            DensityTonMeasurementUnit densityUnit = new DensityTonMeasurementUnit();
            string densityStr = densityUnit.Format(density);
            lvi.SubItems.Add(densityStr);

            double mass = density * GranularPropertyUtils.CalculateParticleVolume(diameter);
            string massStr = controller.Document.Units.Mass.Format(mass);
            lvi.SubItems.Add(massStr);

            lvi.SubItems.Add(model.Weight.ToString());
            lvi.SubItems.Add((100*quota).ToString("0.00") + "%");
            return lvi;
        }
        /// <summary>
        /// Clears the overview and refills it from the probability table of the distribution in the
        /// host selection, one row per model with the table value as its quota. The box is enabled
        /// only when such a distribution is found, so the model list is disabled otherwise. Without
        /// an active simulation it returns before clearing, so the old rows stay.
        /// </summary>
        public void UpdateParticleModelOverview()
        {
            SimulationController controller = SimulationController.ActiveSimulationOrNull;
            if (controller == null) return;

            Window window = SpaceClaim.Api.V251.Window.ActiveWindow;
            DistributionModelsListView.Items.Clear();
            if ((window != null) && (controller != null))
            {
                ParticleDistributionWrapper dist = null;
                if (GetParticleDistributionWrapper(out dist))
                {
                    ModelOverviewBox.Enabled = true;
                    foreach (KeyValuePair<ParticleModelWrapper, double> item in dist.ProbabillityTable)
                    {
                        DistributionModelsListView.Items.Add(CreateParticleModelListViewItem(item.Key, dist.ProbabillityTable[item.Key]));
                    }
                }
                else
                {
                    ModelOverviewBox.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Puts the list selection into the host by making the distribution's Subject the single
        /// active selection; GetParticleDistributionWrapper and the overview then read it from
        /// there. When no item is selected, the host selection is set to null.
        /// </summary>
        private void ParticleDistributionSelectionChanged()
        {
            SpaceClaim.Api.V251.Window window = SpaceClaim.Api.V251.Window.ActiveWindow;

            if(DistributionListView.SelectedItems.Count > 0)
            {
                ParticleDistributionWrapper dist = DistributionListView.SelectedItems[0].Tag as ParticleDistributionWrapper;
          
                if(window != null && window != null && dist != null)
                {
                    window.ActiveContext.Selection = new IDocObject[] { dist.Subject };
                }
            }
            else
            {
                window.ActiveContext.Selection = null;
            }

            // Runs after the host selection is updated, because the overview reads its
            // distribution from that selection.
            UpdateParticleModelOverview();
        }

        private void DistributionListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ParticleDistributionSelectionChanged();
        }

        private void DistributionModelsListView_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Removes the model from every distribution in the document before deleting it, so no
        /// probability table still holds it when it is gone; only the Delete call runs as a named
        /// task. With no overview row selected it just refreshes the overview.
        /// </summary>
        private void RemoveSelectedParticleModel()
        {
            SimulationController controller = SimulationController.ActiveSimulationOrNull;
            if (controller == null) return;

            if (GetParticleModelFromSelectedOverView(out ParticleModelWrapper particleModel))
            {
                var particleDistributionWrappers = StructureUtils.GetParticleDistributionsFromDocument(controller.Document);
                particleDistributionWrappers.ForEach(x => x.RemoveParticleModel(particleModel));

                SpaceClaimUtils.ExecuteTask("Delete Particle Model", new Task(() => particleModel.Delete()));
            }

            UpdateParticleModelOverview();
        }
        private void ButtonRemoveModel_Click(object sender, EventArgs e)
        {
            RemoveSelectedParticleModel();
        }

        /// <summary>
        /// The hit test finds the row under the cursor, so a double click on empty space does
        /// nothing. The editor opens at the cursor, converted to screen coordinates.
        /// </summary>
        private void DistributionModelsListView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            var hitTest = DistributionModelsListView.HitTest(e.Location);
            var x = hitTest.Item;
            if (x != null)
            {
                ParticleModelWrapper model = x.Tag as ParticleModelWrapper;
                BeginModelEdit(model, DistributionModelsListView.PointToScreen(e.Location));
            }
        }

        /// <summary>
        /// Opens the model form for the distribution in the host selection, with null as the model,
        /// placed at the button's bottom-left corner in screen coordinates.
        /// </summary>
        private void ButtonAddModel_Click(object sender, EventArgs e)
        {
            if (GetParticleDistributionWrapper(out ParticleDistributionWrapper distWrapper))
            {
                Point p = ButtonAddModel.PointToScreen(new Point(0, ButtonAddModel.Height));
                EditParticleModel.LaunchModelEditingForm(this, distWrapper, null, p);
            }
            UpdateParticleModelOverview();
        }

        private void ButtonEditModel_Click(object sender, EventArgs e)
        {
            if (GetParticleModelFromSelectedOverView(out ParticleModelWrapper model))
            {
                Point p = ButtonEditModel.PointToScreen(new Point(0, ButtonEditModel.Height));
                BeginModelEdit(model, p);
            }
        }

        /// <summary>
        /// Opens the form only when the distribution in the host selection contains the model, so a
        /// row left over from another distribution cannot be edited against the wrong parent.
        /// </summary>
        private void BeginModelEdit(ParticleModelWrapper wrapper, Point p)
        {
            if (GetParticleDistributionWrapper(out ParticleDistributionWrapper distWrapper))
            {
                if (distWrapper.ParticleModels.Contains(wrapper))
                {
                    EditParticleModel.LaunchModelEditingForm(this, distWrapper, wrapper, p);
                }
            }
        }
        private void ButtonRemoveDistribution_Click(object sender, EventArgs e)
        {
            RemoveSelectedDistribution();
        }

        /// <summary>
        /// In one named task, deletes each of the distribution's models, clears it, then deletes
        /// the distribution itself; the list and overview are rebuilt afterwards.
        /// </summary>
        private void RemoveSelectedDistribution()
        {
            ParticleDistributionWrapper distWrapper = null;
            if (GetParticleDistributionWrapper(out distWrapper))
            {
                SpaceClaimUtils.ExecuteTask("Deleting Particle Distribution", new Task(() =>
                {
                    distWrapper.ParticleModels.ForEach(x => x.Delete());
                    distWrapper.Clear();
                    distWrapper.Delete();
                }));
            }
            SynchDistributionsWithList();
            UpdateParticleModelOverview();
        }

        private void ButtonRenameDistribution_Click(object sender, EventArgs e)
        {
            StartDistributionRename();
        }

        /// <summary>
        /// BeginEdit works only because Load enabled LabelEdit; the result comes back through
        /// AfterLabelEdit. The selected row is focused so the edit opens on it.
        /// </summary>
        private void StartDistributionRename()
        {
            if ( DistributionListView.SelectedItems.Count > 0)
            {
                ListViewItem lvi = DistributionListView.SelectedItems[0];
                if (lvi != null)
                {
                    string selected = lvi.Text;
                    lvi.Focused = true;
                    lvi.BeginEdit();
                }
            }
        }

        /// <summary>
        /// The out argument writes the field directly: it ends up as the distribution in the host
        /// selection, or null when there is none.
        /// </summary>
        private void CopyDistribution()
        {
            GetParticleDistributionWrapper(out m_copiedDistributionWrapper);
        }
        /// <summary>
        /// Creates a distribution named from the copied one plus _copy (Sand gives Sand_copy, or a
        /// numbered form if that is taken). It then appends one task per copied model that creates
        /// a new model with the same name, radius, weight and material and adds it to ww. ww is set
        /// inside the first task, so the appended tasks rely on it having run first. Each lambda
        /// captures its own foreach variable.
        /// </summary>
        private void PasteDistribution()
        {
            if(m_copiedDistributionWrapper.IsValid())
            {
                SimulationController controller = SimulationController.ActiveSimulationOrNull;
                if (controller == null) return;

                DynamicsObjects dynamicsObjects = StructureUtils.LoadDynamicsObjects(controller.Document);

                string name = GenerateDistributionName(m_copiedDistributionWrapper.Name + "_copy");

                ParticleDistributionWrapper ww = null;

                SpaceClaimUtils.ExecuteTask("Create new distribution", new Task(() =>
                ww = ParticleDistributionWrapper.Create(controller.Document.MainPart, name, ParticleDistributionWrapper.ProbabilityQualtity.QUANTITY_MASS)));

                foreach (var model in m_copiedDistributionWrapper.ParticleModels)
                {
                    SpaceClaimUtils.AppendTask(new Task(() =>
                    {
                        ParticleModelWrapper newModel = ParticleModelWrapper.Create(controller.Document.MainPart, model.Name, model.ParticleRadius, model.Weight, model.Material);
                        ww.AddOrUpdateParticleModel(newModel);
                    }));
                }

                UpdateParticleModelOverview();
                SynchDistributionsWithList();
                SetDistributionSelection(ww);
            }
   
        }

        private void CopyDistributionModel()
        {
            GetParticleModelFromSelectedOverView(out m_copiedDistributionModelWrapper);
        }

        /// <summary>
        /// Adds to the distribution in the host selection a new model with the copied model's
        /// radius, weight and material, created and added in one named task, and then rebuilds both
        /// lists.
        /// </summary>
        private void PasteDistributionModel()
        {
            GetParticleDistributionWrapper(out ParticleDistributionWrapper parentDistributionWrapper);

            if (m_copiedDistributionModelWrapper.IsValid() && parentDistributionWrapper.IsValid())
            {
                SimulationController controller = SimulationController.ActiveSimulationOrNull;
                if (controller == null) return;

                DynamicsObjects dynamicsObjects = StructureUtils.LoadDynamicsObjects(controller.Document);

                string name = GenerateDistributionName(m_copiedDistributionModelWrapper.Name + "_copy");

                SpaceClaimUtils.ExecuteTask("Create New Particle Model", new Task(() =>
                {
                    ParticleModelWrapper newModel = ParticleModelWrapper.Create(parentDistributionWrapper.Subject.Document.MainPart, name, m_copiedDistributionModelWrapper.ParticleRadius,m_copiedDistributionModelWrapper.Weight, m_copiedDistributionModelWrapper.Material);
                    parentDistributionWrapper.AddOrUpdateParticleModel(newModel);
                }));
                UpdateParticleModelOverview();
                SynchDistributionsWithList();

            }
        }
        #region HotKeyHandling

        /// <summary>
        /// Releasing Control clears the flag that both lists share.
        /// </summary>
        private void DistributionListView_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.ControlKey)
            {
                m_ctrlPressed = false;
            }
        }

        /// <summary>
        /// F2 renames, Delete removes, and Ctrl+C or Ctrl+V copies or pastes the selected
        /// distribution. The Control key arrives as its own KeyDown, so the flag records it for the
        /// later C or V. Copying clears both copy fields first, so only the kind copied last can be
        /// pasted. Keys not handled here go to host commands.
        /// </summary>
        private void DistributionListView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F2)
            {
                StartDistributionRename();
                return;
            }
            else if (e.KeyCode == Keys.Delete)
            {
                RemoveSelectedDistribution();
                return;
            }
            else if (e.KeyCode == Keys.ControlKey)
            {
                m_ctrlPressed = true;
                return;
            }
            else if (e.KeyCode == Keys.C && m_ctrlPressed)
            {
                m_copiedDistributionModelWrapper = null;
                m_copiedDistributionWrapper = null;
                CopyDistribution();
                return;
            }
            else if (e.KeyCode == Keys.V && m_ctrlPressed)
            {
                PasteDistribution();
                return;
            }
            else
            {
                SendKeyEventToCommands(e);
            }
        }

        private void DistributionModelsListView_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.ControlKey)
            {
                m_ctrlPressed = false;
            }
        }

        /// <summary>
        /// Uses the same scheme as the distribution list but acts on particle models, and has no F2
        /// rename.
        /// </summary>
        private void DistributionModelsListView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                RemoveSelectedParticleModel();
                return;
            }
            else if (e.KeyCode == Keys.ControlKey)
            {
                m_ctrlPressed = true;
                return;
            }
            else if (e.KeyCode == Keys.C && m_ctrlPressed)
            {
                m_copiedDistributionModelWrapper = null;
                m_copiedDistributionWrapper = null;
                CopyDistributionModel();
                return;
            }
            else if (e.KeyCode == Keys.V && m_ctrlPressed)
            {
                PasteDistributionModel();
                return;
            }
            else
            {
                SendKeyEventToCommands(e);
            }
        }

        /// <summary>
        /// Looks up a host command bound to the key combination and runs it if there is one, then
        /// rebuilds both lists in case the command changed the document or the selection.
        /// </summary>
        private void SendKeyEventToCommands(KeyEventArgs e)
        {
            SpaceClaim.Api.V251.Command command = SpaceClaim.Api.V251.Command.GetCommand(e.KeyData);
            if (command != null)
            {
                command.Execute();
            }
            SynchDistributionsWithList();
            UpdateParticleModelOverview();
        }
        #endregion

        #region EventHandling

        /// <summary>
        /// The distribution list and overview are rebuilt for the new simulation's document, and
        /// the first distribution is selected.
        /// </summary>
        private void SimulationController_ActiveSimulationControllerChanged(object sender, EventArgs e)
        {
            SynchDistributionsWithList();
            UpdateParticleModelOverview();
            ForceDistributionSelection();
        }
        /// <summary>
        /// After the host rolls the session, the list, overview and first-item selection are
        /// refreshed the same way as after a simulation change.
        /// </summary>
        private void Application_SessionRolled(object sender, EventArgs e)
        {
            SynchDistributionsWithList();
            UpdateParticleModelOverview();
            ForceDistributionSelection();
        }
        #endregion

        // WS_EX_COMPOSITED to reduce flicker
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x02000000;
                return cp;
            }
        }

        /// <summary>
        /// Removes the handlers from the static events before disposing, so those events no longer
        /// call into a disposed form; after that the designer components are disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                SimulationController.ActiveSimulationControllerChanged -= SimulationController_ActiveSimulationControllerChanged;
                SpaceClaim.Api.V251.Application.SessionRolled -= Application_SessionRolled;
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: two group boxes holding the lists, six buttons anchored to the bottom
        /// left, and the wiring for clicks, keys, selection changes, the overview double click and
        /// Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.ButtonEditModel = new System.Windows.Forms.Button();
            this.ButtonRemoveModel = new System.Windows.Forms.Button();
            this.ButtonAddModel = new System.Windows.Forms.Button();
            this.ButtonRenameDistribution = new System.Windows.Forms.Button();
            this.ButtonRemoveDistribution = new System.Windows.Forms.Button();
            this.ButtonAddDistributionModel = new System.Windows.Forms.Button();
            this.ModelOverviewBox = new System.Windows.Forms.GroupBox();
            this.DistributionModelsListView = new System.Windows.Forms.ListView();
            this.columnHeaderModelName = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderDiameter = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderMaterial = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderModelDensity = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderMass = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderWeight = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderQuota = new System.Windows.Forms.ColumnHeader();
            this.DistributionBox = new System.Windows.Forms.GroupBox();
            this.DistributionListView = new System.Windows.Forms.ListView();
            this.ModelOverviewBox.SuspendLayout();
            this.DistributionBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // ButtonEditModel
            // 
            this.ButtonEditModel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.ButtonEditModel.Location = new System.Drawing.Point(486, 291);
            this.ButtonEditModel.Name = "ButtonEditModel";
            this.ButtonEditModel.Size = new System.Drawing.Size(75, 23);
            this.ButtonEditModel.TabIndex = 15;
            this.ButtonEditModel.Text = "Edit Model";
            this.ButtonEditModel.UseVisualStyleBackColor = true;
            this.ButtonEditModel.Click += new System.EventHandler(this.ButtonEditModel_Click);
            // 
            // ButtonRemoveModel
            // 
            this.ButtonRemoveModel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.ButtonRemoveModel.Location = new System.Drawing.Point(389, 291);
            this.ButtonRemoveModel.Name = "ButtonRemoveModel";
            this.ButtonRemoveModel.Size = new System.Drawing.Size(91, 23);
            this.ButtonRemoveModel.TabIndex = 14;
            this.ButtonRemoveModel.Text = "Remove Model";
            this.ButtonRemoveModel.UseVisualStyleBackColor = true;
            this.ButtonRemoveModel.Click += new System.EventHandler(this.ButtonRemoveModel_Click);
            // 
            // ButtonAddModel
            // 
            this.ButtonAddModel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.ButtonAddModel.Location = new System.Drawing.Point(294, 291);
            this.ButtonAddModel.Name = "ButtonAddModel";
            this.ButtonAddModel.Size = new System.Drawing.Size(89, 23);
            this.ButtonAddModel.TabIndex = 13;
            this.ButtonAddModel.Text = "Add Model";
            this.ButtonAddModel.UseVisualStyleBackColor = true;
            this.ButtonAddModel.Click += new System.EventHandler(this.ButtonAddModel_Click);
            // 
            // ButtonRenameDistribution
            // 
            this.ButtonRenameDistribution.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.ButtonRenameDistribution.Location = new System.Drawing.Point(180, 291);
            this.ButtonRenameDistribution.Name = "ButtonRenameDistribution";
            this.ButtonRenameDistribution.Size = new System.Drawing.Size(75, 23);
            this.ButtonRenameDistribution.TabIndex = 12;
            this.ButtonRenameDistribution.Text = "Rename";
            this.ButtonRenameDistribution.UseVisualStyleBackColor = true;
            this.ButtonRenameDistribution.Click += new System.EventHandler(this.ButtonRenameDistribution_Click);
            // 
            // ButtonRemoveDistribution
            // 
            this.ButtonRemoveDistribution.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.ButtonRemoveDistribution.Location = new System.Drawing.Point(99, 291);
            this.ButtonRemoveDistribution.Name = "ButtonRemoveDistribution";
            this.ButtonRemoveDistribution.Size = new System.Drawing.Size(75, 23);
            this.ButtonRemoveDistribution.TabIndex = 11;
            this.ButtonRemoveDistribution.Text = "Remove";
            this.ButtonRemoveDistribution.UseVisualStyleBackColor = true;
            this.ButtonRemoveDistribution.Click += new System.EventHandler(this.ButtonRemoveDistribution_Click);
            // 
            // ButtonAddDistributionModel
            // 
            this.ButtonAddDistributionModel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.ButtonAddDistributionModel.Location = new System.Drawing.Point(18, 291);
            this.ButtonAddDistributionModel.Name = "ButtonAddDistributionModel";
            this.ButtonAddDistributionModel.Size = new System.Drawing.Size(75, 23);
            this.ButtonAddDistributionModel.TabIndex = 10;
            this.ButtonAddDistributionModel.Text = "Add";
            this.ButtonAddDistributionModel.UseVisualStyleBackColor = true;
            this.ButtonAddDistributionModel.Click += new System.EventHandler(this.ButtonAddDistributionModel_Click);
            // 
            // ModelOverviewBox
            // 
            this.ModelOverviewBox.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
            this.ModelOverviewBox.Controls.Add(this.DistributionModelsListView);
            this.ModelOverviewBox.Location = new System.Drawing.Point(287, 12);
            this.ModelOverviewBox.Name = "ModelOverviewBox";
            this.ModelOverviewBox.Size = new System.Drawing.Size(751, 272);
            this.ModelOverviewBox.TabIndex = 9;
            this.ModelOverviewBox.TabStop = false;
            this.ModelOverviewBox.Text = "Distribution Particle Models";
            // 
            // DistributionModelsListView
            // 
            this.DistributionModelsListView.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
            this.DistributionModelsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderModelName,
            this.columnHeaderDiameter,
            this.columnHeaderMaterial,
            this.columnHeaderModelDensity,
            this.columnHeaderMass,
            this.columnHeaderWeight,
            this.columnHeaderQuota});
            this.DistributionModelsListView.Location = new System.Drawing.Point(7, 19);
            this.DistributionModelsListView.Name = "DistributionModelsListView";
            this.DistributionModelsListView.Size = new System.Drawing.Size(738, 245);
            this.DistributionModelsListView.TabIndex = 0;
            this.DistributionModelsListView.UseCompatibleStateImageBehavior = false;
            this.DistributionModelsListView.SelectedIndexChanged += new System.EventHandler(this.DistributionModelsListView_SelectedIndexChanged);
            this.DistributionModelsListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DistributionModelsListView_KeyDown);
            this.DistributionModelsListView.KeyUp += new System.Windows.Forms.KeyEventHandler(this.DistributionModelsListView_KeyUp);
            this.DistributionModelsListView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.DistributionModelsListView_MouseDoubleClick);
            // 
            // columnHeaderModelName
            // 
            this.columnHeaderModelName.Text = "Model Name";
            this.columnHeaderModelName.Width = 100;
            // 
            // columnHeaderDiameter
            // 
            this.columnHeaderDiameter.Text = "Particle Diameter";
            this.columnHeaderDiameter.Width = 100;
            // 
            // columnHeaderMaterial
            // 
            this.columnHeaderMaterial.Text = "Material";
            this.columnHeaderMaterial.Width = 120;
            // 
            // columnHeaderModelDensity
            // 
            this.columnHeaderModelDensity.Text = "Material Density";
            this.columnHeaderModelDensity.Width = 100;
            // 
            // columnHeaderMass
            // 
            this.columnHeaderMass.Text = "Particle Mass";
            this.columnHeaderMass.Width = 80;
            // 
            // columnHeaderWeight
            // 
            this.columnHeaderWeight.Text = "Model Weight";
            this.columnHeaderWeight.Width = 100;
            // 
            // columnHeaderQuota
            // 
            this.columnHeaderQuota.Text = "Mass Quota";
            this.columnHeaderQuota.Width = 80;
            // 
            // DistributionBox
            // 
            this.DistributionBox.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left);
            this.DistributionBox.Controls.Add(this.DistributionListView);
            this.DistributionBox.Location = new System.Drawing.Point(12, 12);
            this.DistributionBox.Name = "DistributionBox";
            this.DistributionBox.Size = new System.Drawing.Size(243, 272);
            this.DistributionBox.TabIndex = 8;
            this.DistributionBox.TabStop = false;
            this.DistributionBox.Text = "Distributions";
            // 
            // DistributionListView
            // 
            this.DistributionListView.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
            this.DistributionListView.Location = new System.Drawing.Point(6, 19);
            this.DistributionListView.Name = "DistributionListView";
            this.DistributionListView.Size = new System.Drawing.Size(231, 245);
            this.DistributionListView.TabIndex = 0;
            this.DistributionListView.UseCompatibleStateImageBehavior = false;
            this.DistributionListView.SelectedIndexChanged += new System.EventHandler(this.DistributionListBox_SelectedIndexChanged);
            this.DistributionListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DistributionListView_KeyDown);
            this.DistributionListView.KeyUp += new System.Windows.Forms.KeyEventHandler(this.DistributionListView_KeyUp);
            // 
            // ParticleDistributionEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1060, 326);
            this.Controls.Add(this.ButtonEditModel);
            this.Controls.Add(this.ButtonRemoveModel);
            this.Controls.Add(this.ButtonAddModel);
            this.Controls.Add(this.ButtonRenameDistribution);
            this.Controls.Add(this.ButtonRemoveDistribution);
            this.Controls.Add(this.ButtonAddDistributionModel);
            this.Controls.Add(this.ModelOverviewBox);
            this.Controls.Add(this.DistributionBox);
            this.DoubleBuffered = true;
            this.Name = "ParticleDistributionEditor";
            this.Text = "Particle Editor";
            this.Load += new System.EventHandler(this.ParticleDistributionEditor_Load);
            this.ModelOverviewBox.ResumeLayout(false);
            this.DistributionBox.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
