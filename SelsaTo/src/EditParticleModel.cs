/*
 * A modeless dialog that edits one particle model of a particle distribution, or creates one when
 * it is given none. The constructor fills the fields from the model, or from defaults, and lays
 * them out in a two-column table above OK and Cancel buttons. OK checks the diameter and the name,
 * then writes all values inside one host task and adds or updates the model in the distribution.
 * It then asks the owning editor to refresh its overview and closes. The form keeps the unit it
 * was built with, so the diameter is parsed in the same unit it was shown in.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SpaceClaim.Api.V251;
using SelsaTo.Properties;
using SelsaTo.Wrappers.V1;

namespace SelsaTo
{
    /// <summary>
    /// Edits one particle model of a particle distribution: its name, diameter, material and
    /// weight. Without a model, OK creates a new one in the distribution.
    /// </summary>
    public class EditParticleModel : Form
    {
        private readonly ParticleDistributionEditor m_owner;
        private readonly ParticleDistributionWrapper m_distribution;
        private readonly ParticleModelWrapper m_model;
        private readonly DistanceMeasurementUnit m_diameterUnit;
        private readonly TextBox m_nameTextBox;
        private readonly TextBox m_diameterTextBox;
        private readonly ComboBox m_materialComboBox;
        private readonly NumericUpDown m_weightUpDown;

        private EditParticleModel(ParticleDistributionEditor owner, ParticleDistributionWrapper distribution, ParticleModelWrapper model)
        {
            m_owner = owner;
            m_distribution = distribution;
            m_model = model;
            Document document = distribution.Subject.Document;
            // The unit comes from the document's units, so the diameter is shown and parsed in the
            // user's length unit.
            m_diameterUnit = new DistanceMeasurementUnit(document.Units);

            Text = Resources.OpenParticleEditorText;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            m_nameTextBox = new TextBox { Width = 160, Text = model != null ? model.Name : "defaultmodel" };
            // The model keeps a radius and the form shows a diameter. The default diameter is
            // halved here and doubled again in the text box below.
            double radius = model != null ? model.ParticleRadius : ParticleSystemWrapper.DEFAULT_PARTICLE_DIAMETER / 2;
            m_diameterTextBox = new TextBox { Width = 160, Text = m_diameterUnit.Format(2 * radius) };
            m_materialComboBox = new ComboBox { Width = 160, DropDownStyle = ComboBoxStyle.DropDownList };
            // The default entry comes first, then the document's materials sorted by name.
            m_materialComboBox.Items.Add(Resources.DefaultMaterialName);
            foreach (string name in document.Materials.Keys.OrderBy(name => name))
            {
                m_materialComboBox.Items.Add(name);
            }
            DocumentMaterial material = model?.Material;
            // A model without a material, or with one whose name is not in the list, shows the
            // default entry.
            m_materialComboBox.SelectedItem = material != null && m_materialComboBox.Items.Contains(material.Name) ? material.Name : Resources.DefaultMaterialName;
            // Minimum and Maximum are set before Value in this initializer. A NumericUpDown
            // rejects a value outside its current range, and its default maximum is 100.
            m_weightUpDown = new NumericUpDown
            {
                Width = 160,
                Minimum = 0,
                Maximum = decimal.MaxValue,
                DecimalPlaces = 2,
                Value = (decimal)(model != null ? model.Weight : ParticleModelWrapper.DEFAULT_MODEL_WEIGHT)
            };

            TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill };
            AddRow(table, Resources.NameText, m_nameTextBox);
            AddRow(table, Resources.ParticleDiameterText, m_diameterTextBox);
            AddRow(table, Resources.ParticleMaterialText, m_materialComboBox);
            AddRow(table, "Model Weight", m_weightUpDown);

            Button okButton = new Button { Text = Resources.OkText, AutoSize = true };
            okButton.Click += OkButton_Click;
            Button cancelButton = new Button { Text = Resources.CancelText, AutoSize = true };
            cancelButton.Click += (sender, e) => Close();
            // With right-to-left flow, Cancel, added first, sits at the right edge and OK sits to
            // its left.
            FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom };
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(okButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;

            Controls.Add(table);
            Controls.Add(buttons);
        }

        /// <summary>
        /// Opens the form at the given screen location to edit the model, or to add a new model to
        /// the distribution when model is null.
        /// </summary>
        public static void LaunchModelEditingForm(ParticleDistributionEditor owner, ParticleDistributionWrapper distribution, ParticleModelWrapper model, Point location)
        {
            EditParticleModel form = new EditParticleModel(owner, distribution, model);
            form.StartPosition = FormStartPosition.Manual;
            form.Location = location;
            // Show opens the form modeless and owned by the editor, so this call returns at once
            // while the form stays open.
            form.Show(owner);
        }

        private static void AddRow(TableLayoutPanel table, string label, Control control)
        {
            table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(control);
        }

        /// <summary>
        /// A diameter that does not parse or is not positive keeps the form open.
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e)
        {
            double diameter;
            // The diameter is checked before the name. Each failure focuses the field at fault and
            // returns without closing the form.
            if (!m_diameterUnit.TryParse(m_diameterTextBox.Text, out diameter) || diameter <= 0)
            {
                m_diameterTextBox.Focus();
                m_diameterTextBox.SelectAll();
                return;
            }
            string name = m_nameTextBox.Text.Trim();
            if (name.Length == 0)
            {
                m_nameTextBox.Focus();
                return;
            }
            Document document = m_distribution.Subject.Document;
            DocumentMaterial material;
            // When no material has the selected name, as with the default entry, TryGetValue
            // leaves material null and the model gets no material.
            document.Materials.TryGetValue((string)m_materialComboBox.SelectedItem, out material);
            double weight = (double)m_weightUpDown.Value;

            // All values were read from the controls above. The task creates or updates the model,
            // storing half the diameter as its radius, and then registers the model with the
            // distribution.
            SpaceClaimUtils.ExecuteTask(Resources.OpenParticleEditorText, new Task(() =>
            {
                ParticleModelWrapper model = m_model;
                if (model == null)
                {
                    model = ParticleModelWrapper.Create(document.MainPart, name, diameter / 2, weight, material);
                }
                else
                {
                    model.Name = name;
                    model.ParticleRadius = diameter / 2;
                    model.Material = material;
                    model.Weight = weight;
                }
                m_distribution.AddOrUpdateParticleModel(model);
            }));

            // The owning editor may have been closed while this modeless form was open, so a
            // disposed editor is not refreshed.
            if (!m_owner.IsDisposed)
            {
                m_owner.UpdateParticleModelOverview();
            }
            Close();
        }
    }
}
