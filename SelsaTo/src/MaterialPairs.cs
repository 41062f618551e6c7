using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SelsaTo.Wrappers.V1;
using SelsaTo.Utils;
using SelsaTo.Utils.Physics;
using SelsaTo.Extensibility;
using Interval = SelsaTo.Utils.Physics.Interval;
using Application = SpaceClaim.Api.V251.Application;
using Point = System.Drawing.Point;

namespace SelsaTo
{
  /// <summary>
  /// Dialog for adjusting contact interaction properties between two materials
  /// </summary>
  public partial class MaterialPairs : Form
  {
    /// <summary>
    /// Delimiter used to separate the two materials passed to the selection command
    /// </summary>
    public static readonly char DELIMITER = '¬';

#pragma warning disable SA1308 // Variable names should not be prefixed
    /// <summary>
    /// Used materials in the simulation.
    /// </summary>
    private static IDictionary<string, Material> s_usedMaterials = new Dictionary<string, Material>();

    /// <summary>
    /// Index selected for Material A in the dialog
    /// </summary>
    private static int s_indexA = -1;

    /// <summary>
    /// Index selected for Material B in the dialog
    /// </summary>
    private static int s_indexB = -1;

    /// <summary>
    /// Wether the current Simulation RenderRigidBodies setting should be reset afterwards.
    /// </summary>
    private static bool s_lastRenderRigidBodies;

    /// <summary>
    /// Wether the current Simulation ColorByType setting should be reset afterwards.
    /// </summary>
    private static ColorByType s_lastColorByType;

    /// <summary>
    /// SimulationController for the form.
    /// </summary>
    private static SimulationController s_simulationController = null;

    /// <summary>
    /// SpaceClaim command used when a material pair has been selected.
    /// </summary>
    private static Command m_selectionCommand = Command.Create("SelsaTo.MaterialPairs.Selection");

    /// <summary>
    /// SpaceClaim command used when a material pair restitution has been changed.
    /// </summary>
    private static Command m_restitutionCommand = Command.Create("SelsaTo.MaterialPairs.Restitution");

    /// <summary>
    /// SpaceClaim command used when a material pair friction has been changed.
    /// </summary>
    private static Command m_frictionCommand = Command.Create("SelsaTo.MaterialPairs.Friction");

    /// <summary>
    /// SpaceClaim command used when a material pair Young's Modulus has been changed.
    /// </summary>
    private static Command m_youngsModulusCommand = Command.Create("SelsaTo.MaterialPairs.YoungsModulus");

    /// <summary>
    /// SpaceClaim command used when a material pair damping has been changed.
    /// </summary>
    private static Command m_dampingCommand = Command.Create("SelsaTo.MaterialPairs.Damping");

    /// <summary>
    /// SpaceClaim command used when a material pair calculure damping checkbox has been changed.
    /// </summary>
    private static Command m_calculateDampingCommand = Command.Create("SelsaTo.MaterialPairs.CalculateDamping");

    /// <summary>
    /// SpaceClaim command used when a material pair adhesion has been changed.
    /// </summary>
    private static Command m_adhesionCommand = Command.Create("SelsaTo.MaterialPairs.Adhesion");

    /// <summary>
    /// SpaceClaim command used when a material pair adhesive overlap has been changed.
    /// </summary>
    private static Command m_adhesiveOverlapCommand = Command.Create("SelsaTo.MaterialPairs.AdhesiveOverlap");

    /// <summary>
    /// SpaceClaim command used when a material pair solve type has been changed.
    /// </summary>
    private static Command m_solveTypeCommand = Command.Create("SelsaTo.MaterialPairs.SolveType");

    /// <summary>
    /// SpaceClaim command used when a material pair direct solve checkbox has been changed.
    /// </summary>
    private static Command m_directSolveCommand = Command.Create("SelsaTo.MaterialPairs.DirectSolve");

    /// <summary>
    /// SpaceClaim command used when a material pair maximum elasticity rest length has been changed.
    /// </summary>
    private static Command m_maxElasticityRestLengthCommand = Command.Create("SelsaTo.MaterialPairs.MaxElasticityRestLength");

    /// <summary>
    /// SpaceClaim command used when a material pair rolling resistance has been changed.
    /// </summary>
    private static Command m_rollingResistanceCommand = Command.Create("SelsaTo.MaterialPairs.RollingResistance");

    /// <summary>
    /// SpaceClaim command used when a material pair twisting resistance has been changed.
    /// </summary>
    private static Command m_twistingResistanceCommand = Command.Create("SelsaTo.MaterialPairs.TwistingResistance");

    /// <summary>
    /// Unit used for the restitution textbox.
    /// </summary>
    private INumericPresentation RestitutionUnit;

    /// <summary>
    /// Unit used for the friction textbox.
    /// </summary>
    private INumericPresentation FrictionUnit;

    /// <summary>
    /// Unit used for the Young's Modulus textbox.
    /// </summary>
    private INumericPresentation YoungsModulusUnit;

    /// <summary>
    /// Unit used for the damping textbox.
    /// </summary>
    private INumericPresentation DampingUnit;

    /// <summary>
    /// Unit used for the adhesion textbox.
    /// </summary>
    private INumericPresentation AdhesionUnit;

    /// <summary>
    /// Unit used for the adhesive overlap textbox.
    /// </summary>
    private INumericPresentation AdhesiveOverlapUnit;

    /// <summary>
    /// Unit used for the penetration depth textbox.
    /// </summary>
    private INumericPresentation PenetrationDepthUnit;

    /// <summary>
    /// Unit used for the elasticity rest length textbox.
    /// </summary>
    private INumericPresentation ElasticityRestLengthUnit;

    /// <summary>
    /// Unit used for the rolling resistance textbox.
    /// </summary>
    private INumericPresentation RollingResistanceUnit;

    /// <summary>
    /// Unit used for the twisting resistance textbox.
    /// </summary>
    private INumericPresentation TwistingResistanceUnit;

#pragma warning restore SA1308 // Variable names should not be prefixed

    /// <summary>
    /// Initializes a new instance of the <see cref="MaterialPairs"/> class.
    /// </summary>
    public MaterialPairs()
    {
      Units units = Window.ActiveWindow.Document.Units;
      // Restitution, friction, and the rolling and twisting coefficients have no unit, so they use
      // the system presentation.
      RestitutionUnit = MeasurementUnit.System;
      FrictionUnit = MeasurementUnit.System;
      YoungsModulusUnit = new PressureMeasurementUnit(units);
      DampingUnit = new TimeMeasurementUnit(units, false);
      AdhesionUnit = new ForceMeasurementUnit(units);
      AdhesiveOverlapUnit = new DistanceMeasurementUnit(units);
      PenetrationDepthUnit = new DistanceMeasurementUnit(units);
      ElasticityRestLengthUnit = new DistanceMeasurementUnit(units);
      TwistingResistanceUnit = MeasurementUnit.System;
      RollingResistanceUnit = MeasurementUnit.System;

      InitializeComponent();

      // Initialize UI translation string
      MaterialA.Text = Properties.Resources.MaterialPairsMaterialAText;
      MaterialB.Text = Properties.Resources.MaterialPairsMaterialBText;
      DirectSolverLable.Text = Properties.Resources.MaterialPairsDirectSolverText;
      SolveTypeLabel.Text = Properties.Resources.MaterialPairsSolveTypeText;
      AdhesiveOverlapLabel.Text = Properties.Resources.MaterialPairsAdhesiveOverlapText;
      ResetToDefaultButton.Text = Properties.Resources.ResetToDefaultText;
      AdhesionLabel.Text = Properties.Resources.MaterialPairsAdhesionText;
      RestitutionLabel.Text = Properties.Resources.MaterialPairsRestitutionText;
      YoungsModulusLabel.Text = Properties.Resources.MaterialPairsYoungsModulusText;
      FrictionLabel.Text = Properties.Resources.MaterialPairsFrictionText;
      InteractionPropertiesLabel.Text = Properties.Resources.MaterialPairsInteractionPropertiesText;
      MaximumRestElasticityText.Text = Properties.Resources.MaximumRestElasticityText;

      // The swatches use the same colors the viewport uses to highlight materials A and B.
      MaterialAColor.BackColor = RenderOverAllObjectsUtils.MATERIAL_A_COLOR;
      MaterialBColor.BackColor = RenderOverAllObjectsUtils.MATERIAL_B_COLOR;

      // The commands are static and shared by every dialog instance, so each construction adds
      // handlers again. FormClosing removes them so a closed dialog no longer reacts.
      m_selectionCommand.Executing += selectionCommand_Executing;
      m_restitutionCommand.Executing += restitutionCommand_Executing;
      m_frictionCommand.Executing += frictionCommand_Executing;
      m_youngsModulusCommand.Executing += youngsModulusCommand_Executing;
      m_dampingCommand.Executing += dampingCommand_Executing;
      m_calculateDampingCommand.Executing += calculateDampingCommand_Executing;
      m_adhesionCommand.Executing += adhesionCommand_Executing;
      m_adhesiveOverlapCommand.Executing += adhesiveOverlapCommand_Executing;
      m_solveTypeCommand.Executing += solveTypeCommand_Executing;
      m_directSolveCommand.Executing += directSolveCommand_Executing;
      m_maxElasticityRestLengthCommand.Executing += maxElasticityRestLengthCommand_Executing;
      m_rollingResistanceCommand.Executing += RollingResistanceCommand_Executing;
      m_twistingResistanceCommand.Executing += TwistingResistanceCommand_Executing;

      // Commands should not need to be rolled to be undone
      m_selectionCommand.IsWriteBlock = false;
      m_restitutionCommand.IsWriteBlock = false;
      m_frictionCommand.IsWriteBlock = false;
      m_youngsModulusCommand.IsWriteBlock = false;
      m_dampingCommand.IsWriteBlock = false;
      m_calculateDampingCommand.IsWriteBlock = false;
      m_adhesionCommand.IsWriteBlock = false;
      m_adhesiveOverlapCommand.IsWriteBlock = false;
      m_solveTypeCommand.IsWriteBlock = false;
      m_directSolveCommand.IsWriteBlock = false;
      m_maxElasticityRestLengthCommand.IsWriteBlock = false;
      m_rollingResistanceCommand.IsWriteBlock = false;
      m_twistingResistanceCommand.IsWriteBlock = false;

      Dictionary<string, agx.FrictionModel.SolveType> list = new Dictionary<string, agx.FrictionModel.SolveType>
      {
        { Properties.Resources.MaterialPairsIterativeText, agx.FrictionModel.SolveType.ITERATIVE },
        { Properties.Resources.MaterialPairsSplitText, agx.FrictionModel.SolveType.SPLIT },
      };

      // The direct solver is offered only with the developer license. The solve type handler
      // enforces the same rule.
      if (LicenseControl.IsDeveloperEnabled)
      {
        list.Add(Properties.Resources.MaterialPairsDirectText, agx.FrictionModel.SolveType.DIRECT);
      }

      // Items is cleared first to drop the designer's fixed strings before binding the dictionary.
      SolveTypeComboBox.Items.Clear();

      // Each entry displays its localized text and yields the SolveType as its value.
      SolveTypeComboBox.DataSource = new BindingSource(list, null);
      SolveTypeComboBox.DisplayMember = "Key";
      SolveTypeComboBox.ValueMember = "Value";

      // Help text
      toolTip.SetToolTip(RestitutionLabel, Properties.Resources.RestitutionHint);
      toolTip.SetToolTip(RestitutionTextBox, Properties.Resources.RestitutionHint);
      toolTip.SetToolTip(FrictionLabel, Properties.Resources.FrictionHint);
      toolTip.SetToolTip(FrictionTextBox, Properties.Resources.FrictionHint);
      toolTip.SetToolTip(YoungsModulusLabel, Properties.Resources.YoungsModulusHint);
      toolTip.SetToolTip(YoungsModulusTextBox, Properties.Resources.YoungsModulusHint);
      toolTip.SetToolTip(DampingLabel, Properties.Resources.DampingHint);
      toolTip.SetToolTip(DampingTextBox, Properties.Resources.DampingHint);
      toolTip.SetToolTip(CalculateDampingCheckbox, Properties.Resources.CalculateDampingHint);
      toolTip.SetToolTip(CalculateDampingLabel, Properties.Resources.CalculateDampingHint);
      toolTip.SetToolTip(SolveTypeLabel, Properties.Resources.SolveTypeHint);
      toolTip.SetToolTip(SolveTypeComboBox, Properties.Resources.SolveTypeHint);
      toolTip.SetToolTip(DirectSolverLable, Properties.Resources.DirectSolveHint);
      toolTip.SetToolTip(DirectSolverCheckBox, Properties.Resources.DirectSolveHint);
      toolTip.SetToolTip(MaximumRestElasticityText, Properties.Resources.MaximumRestElasticityHint);
      toolTip.SetToolTip(MaximumRestElasticityTextBox, Properties.Resources.MaximumRestElasticityHint);
      toolTip.SetToolTip(RollingResistanceLabel, Properties.Resources.RollingResistanceHint);
      toolTip.SetToolTip(RollingResistanceTextBox, Properties.Resources.RollingResistanceHint);
      toolTip.SetToolTip(TwistingResistanceLabel, Properties.Resources.TwistingResistanceHint);
      toolTip.SetToolTip(TwistingResistanceTextBox, Properties.Resources.TwistingResistanceHint);
      toolTip.SetToolTip(ResetToDefaultButton, Properties.Resources.ResetToDefaultHint);

      // Text box events
      RestitutionTextBox.Leave += TextBoxLeave;
      RestitutionTextBox.KeyDown += TextBoxKeyDown;
      FrictionTextBox.Leave += TextBoxLeave;
      FrictionTextBox.KeyDown += TextBoxKeyDown;
      YoungsModulusTextBox.Leave += TextBoxLeave;
      YoungsModulusTextBox.KeyDown += TextBoxKeyDown;
      DampingTextBox.Leave += TextBoxLeave;
      DampingTextBox.KeyDown += TextBoxKeyDown;
      AdhesionTextBox.Leave += TextBoxLeave;
      AdhesionTextBox.KeyDown += TextBoxKeyDown;
      AdhesiveOverlapTextBox.Leave += TextBoxLeave;
      AdhesiveOverlapTextBox.KeyDown += TextBoxKeyDown;
      MaximumRestElasticityTextBox.Leave += TextBoxLeave;
      MaximumRestElasticityTextBox.KeyDown += TextBoxKeyDown;
    }

    /// <summary>
    /// Gets the window creation parameters, drawn composited to reduce flicker.
    /// </summary>
    protected override CreateParams CreateParams
    {
      get
      {
        CreateParams createParams = base.CreateParams;
        // 0x02000000 is WS_EX_COMPOSITED. It paints the window and its children bottom to top with
        // double buffering.
        createParams.ExStyle |= 0x02000000;
        return createParams;
      }
    }

    /// <summary>
    /// Update the UI based on the two materials.
    /// </summary>
    private void MaterialPairSelected()
    {
      Material materialA = MaterialAList.SelectedValue as Material;
      Material materialB = MaterialBList.SelectedValue as Material;
      SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
      Window activeWindow = Window.ActiveWindow;

      // A deleted material is treated like no selection, so no pair is built from it.
      if (materialA != null && materialA.IsDeleted)
      {
        materialA = null;
      }

      if (materialB != null && materialB.IsDeleted)
      {
        materialB = null;
      }

      // Without a window or an active simulation, nothing is created and the fields keep their old
      // values.
      if (activeWindow != null && simulationController != null)
      {
        // Create wrapper for material pair if they don't exist
        MaterialPairWrapper.GetOrCreate(activeWindow.Document.MainPart, materialA, materialB);

        // The names are joined as "A¬B". A null or deleted material contributes an empty name, so
        // one side can be empty.
        m_selectionCommand.ExecuteWithData(Material.NameOrEmptyString(materialA) + DELIMITER + Material.NameOrEmptyString(materialB));
      }
    }

    /// <summary>
    /// Executed when escape is seen.
    /// </summary>
    /// <param name="msg">Windows message.</param>
    /// <param name="keyData">Key data.</param>
    /// <returns>True if message is already processed, false otherwise.</returns>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
      // Escape closes the dialog. The key is still passed to the base class below.
      if (keyData == Keys.Escape)
      {
        Close();
      }

      // While the dialog has focus, Ctrl shortcuts still run the matching application command.
      if (keyData.HasFlag(Keys.Control))
      {
        Command command = Command.GetCommand(keyData);

        if (command != null)
        {
          command.Execute();
        }
      }

      // The base result is returned, so shortcuts handled above are not marked as consumed.
      return base.ProcessCmdKey(ref msg, keyData);
    }

    /// <summary>
    /// Executed when the dialog is loaded.
    /// </summary>
    /// <param name="sender">Caller.</param>
    /// <param name="e">Event arguments.</param>
    private void MaterialPairs_Load(object sender, EventArgs e)
    {
      // The dictionary is static, so it is cleared first. Without an active main part the lists
      // then stay empty instead of showing the materials of an earlier document.
      s_usedMaterials.Clear();

      if (SpaceClaimUtils.ActiveMainPart != null)
      {
        // This replaces the shared dictionary. Both lists bind to the new one below.
        s_usedMaterials = MaterialManager.LoadMaterials(Window.ActiveWindow?.Document);
      }

      // Items is cleared first to drop the sample names added by the designer before binding.
      MaterialAList.Items.Clear();
      MaterialAList.DataSource = new BindingSource(s_usedMaterials, null);
      MaterialAList.DisplayMember = "Key";
      MaterialAList.ValueMember = "Value";

      MaterialBList.Items.Clear();
      MaterialBList.DataSource = new BindingSource(s_usedMaterials, null);
      MaterialBList.DisplayMember = "Key";
      MaterialBList.ValueMember = "Value";

      SimulationController simulationController = SimulationController.ActiveSimulationOrNull;

      if (simulationController != null)
      {
        // Use structure utils to wrap the active simulation if it isn't already
        DynamicsObjects dynamicsObjects = StructureUtils.LoadDynamicsObjects(simulationController.Document);

        // The render settings are saved in statics and restored on closing, so the dialog's
        // temporary coloring does not persist.
        s_lastRenderRigidBodies = simulationController.RenderRigidBodies;
        s_lastColorByType = simulationController.ColorByType;

        // Coloring by material makes bodies use the same colors as the A and B swatches.
        simulationController.ColorByType = ColorByType.MATERIAL;
        simulationController.RenderRigidBodies = dynamicsObjects.SimWrapper.AutoColorMaterialPairs;
        // Starting the simulation closes the dialog through BeforePlay.
        simulationController.BeforePlay += BeforePlay;

        // The controller is kept so closing restores settings on this same controller, even if
        // another one has become active by then.
        s_simulationController = simulationController;
      }

      Window window = Window.ActiveWindow;

      if (window != null)
      {
        window.SelectionChanged += SelectionChanged;
      }

      Application.SessionRolled += SessionRolled;
      SimulationController.ActiveSimulationControllerChanged += ActiveSimulationControllerChanged;

      // Update material pairs from selection
      SetMaterialsFromSelection();

      // Used to position all controls expect the restitution
      int moveVertial = 0;

      // Make sure the wrapper is set on the simulation before the MaterialPair.GetOrCreate is called
      StructureUtils.LoadActiveSimulationWrapper();

      // Without a developer or granular license, the granular-only properties are hidden.
      if (!LicenseControl.IsDeveloperEnabled &&
        !LicenseControl.IsGranularEnabled)
      {
        AdhesionLabel.Hide();
        AdhesionTextBox.Hide();
        AdhesiveOverlapLabel.Hide();
        AdhesiveOverlapTextBox.Hide();
        RollingResistanceLabel.Hide();
        RollingResistanceTextBox.Hide();
        TwistingResistanceLabel.Hide();
        TwistingResistanceTextBox.Hide();
        DampingLabel.Hide();
        DampingTextBox.Hide();
        CalculateDampingLabel.Hide();
        CalculateDampingCheckbox.Hide();

        // The hidden rows take about 100 pixels. The controls below them move up by this much.
        moveVertial += 100;
      }

      if (moveVertial != 0)
      {
        MoveControlVertically(TwistingResistanceLabel, moveVertial);
        MoveControlVertically(TwistingResistanceTextBox, moveVertial);
        MoveControlVertically(DirectSolverLable, moveVertial);
        MoveControlVertically(DirectSolverCheckBox, moveVertial);
        MoveControlVertically(SolveTypeLabel, moveVertial);
        MoveControlVertically(SolveTypeComboBox, moveVertial);
        MoveControlVertically(MaximumRestElasticityText, moveVertial);
        MoveControlVertically(MaximumRestElasticityTextBox, moveVertial);

        // The pane, lists and form shrink by 150 in total, and the reset button moves up by the
        // same 150. For example, panels 367 high become 217.
        moveVertial += 50;

        ShrinkControl(this, moveVertial);
        ShrinkControl(InteractionPropertiesPane, moveVertial);
        ShrinkControl(MaterialAPanel, moveVertial);
        ShrinkControl(MaterialBPanel, moveVertial);
        ShrinkControl(MaterialAList, moveVertial);
        ShrinkControl(MaterialBList, moveVertial);
        MoveControlVertically(ResetToDefaultButton, moveVertial);
      }

      bool enable = simulationController != null;
      // Every editable control is enabled first. The damping controls are then disabled again
      // below when the pair calculates its damping, so this order must stay.
      SetEnableOnAllControls(enable);

      // The damping field is read-only while the pair computes its damping.
      if (GetMaterialPairWrapper(out MaterialPairWrapper materialPair) && materialPair != null)
      {
        DampingLabel.Enabled = !materialPair.CalculateDamping;
        DampingTextBox.Enabled = !materialPair.CalculateDamping;
      }
    }

    /// <summary>
    /// Set the enable state of all controls in the window.
    /// </summary>
    /// <param name="enable">True to enable all controls, false to disable all.</param>
    private void SetEnableOnAllControls(bool enable)
    {
      // This collects only text boxes, combo boxes, check boxes and buttons at any depth. The
      // material list boxes and labels are never included, so the lists stay enabled.
      var controlsToModify = FindAllChildrenByType<Control>(this).OfType<TextBox>().Cast<Control>().ToList();
      controlsToModify.AddRange(FindAllChildrenByType<ComboBox>(this).ToList());
      controlsToModify.AddRange(FindAllChildrenByType<CheckBox>(this).ToList());
      controlsToModify.AddRange(FindAllChildrenByType<Button>(this).ToList());

      controlsToModify.ForEach((control) =>
      {
        control.Enabled = enable;
      });

      if (GetMaterialPairWrapper(out MaterialPairWrapper materialPair))
      {
        // Direct solve overrides the solve type, so the combo box stays disabled whenever the pair
        // uses it, even when everything else is enabled.
        SolveTypeComboBox.Enabled = enable && !materialPair.DirectSolve;
      }
    }

    /// <summary>
    /// Update material pairs from selection.
    /// </summary>
    private void SetMaterialsFromSelection()
    {
      HashSet<Material> selection = new HashSet<Material>();
      Window window = Window.ActiveWindow;

      if (window != null)
      {
        foreach (IDocObject docObject in window.ActiveContext.Selection)
        {
          // A selected object, or its nearest design body mesh ancestor, supplies the material. A
          // component adds the materials found above and below it in the structure.
          DesignBodyMesh designBodyMesh = docObject.ToDesignBodyMesh();

          if (designBodyMesh == null)
          {
            designBodyMesh = docObject.GetAncestorDesignBodyMesh();
          }

          if (designBodyMesh != null)
          {
            selection.Add(MaterialManager.GetMaterialFromDesignBodyMesh(designBodyMesh));
          }

          if (docObject is IComponent component)
          {
            MaterialManager.GetMaterialFromComponentUpAndDown(component, selection);
          }

          ParticleSystemWrapper particleSystemWrapper = ParticleSystemWrapper.TryGetWrapper(docObject, false);

          if (particleSystemWrapper.IsValid())
          {
            selection.Add(new Material(particleSystemWrapper.Material));
          }
        }

        // Cables do not appear through the selection loop above, so their materials are added
        // separately.
        var selectedCables = StructureUtils.LoadDynamicsObjectsSelection(window).Cables;

        foreach (CableWrapper cableWrapper in selectedCables)
        {
          selection.Add(cableWrapper.Material);
        }

        if (selection.Count == 1)
        {
          // A single selected material pairs that material with itself. IndexOf returns -1 when
          // the material is not in the list. The next steps turn that into no selection and then
          // into the first entry. With three or more materials the previous indices are kept.
          s_indexA = s_indexB = s_usedMaterials.Values.ToList().IndexOf(selection.ToList()[0]);
        }

        if (selection.Count == 2)
        {
          s_indexA = s_usedMaterials.Values.ToList().IndexOf(selection.ToList()[0]);
          s_indexB = s_usedMaterials.Values.ToList().IndexOf(selection.ToList()[1]);
        }
      }

      // The indices are static and may come from an earlier opening with a different material
      // list. The Count check skips an index past the end. An index of -1 clears the selection,
      // and the fallback below then picks the first entry.
      if (MaterialAList.Items.Count > s_indexA && MaterialAList.Enabled)
      {
        MaterialAList.SelectedIndex = s_indexA;
      }

      if (MaterialBList.Items.Count > s_indexB && MaterialBList.Enabled)
      {
        MaterialBList.SelectedIndex = s_indexB;
      }

      // After an unmatched or stale index, this makes both lists always show a material whenever
      // they hold any.
      if (MaterialAList.SelectedIndex == -1 && MaterialAList.Enabled)
      {
        MaterialAList.SelectedIndex = 0;
      }

      if (MaterialBList.SelectedIndex == -1 && MaterialBList.Enabled)
      {
        MaterialBList.SelectedIndex = 0;
      }
    }

    /// <summary>
    /// Moves the control vertically.
    /// </summary>
    /// <param name="control">what the function should be applied to.</param>
    /// <param name="shrinkHeight">how much the heights will be shrunk by.</param>
    private void MoveControlVertically(Control control, int shrinkHeight)
    {
      Point controlLocation = control.Location;
      // A positive amount moves the control up.
      controlLocation.Y -= shrinkHeight;
      control.Location = controlLocation;
    }

    /// <summary>
    /// Shrinks the provided control.
    /// </summary>
    /// <param name="control">what the function should be applied to.</param>
    /// <param name="shrinkHeight">how much the height will be shrunk by.</param>
    private void ShrinkControl(Control control, int shrinkHeight)
    {
      Size controlSize = control.Size;
      // A positive amount reduces the height.
      controlSize.Height -= shrinkHeight;
      control.Size = controlSize;
    }

    /// <summary>
    /// Executed when the form is closing.
    /// </summary>
    /// <param name="sender">Caller.</param>
    /// <param name="e">Forum closing event arguments.</param>
    private void MaterialPairs_FormClosing(object sender, FormClosingEventArgs e)
    {
      // This must run before the Executing handlers are removed below. Without those handlers, the
      // property commands would do nothing, and edits not yet committed by Leave or Return would
      // be lost.
      UpdateProperties();

      m_selectionCommand.Executing -= selectionCommand_Executing;
      m_restitutionCommand.Executing -= restitutionCommand_Executing;
      m_frictionCommand.Executing -= frictionCommand_Executing;
      m_youngsModulusCommand.Executing -= youngsModulusCommand_Executing;
      m_dampingCommand.Executing -= dampingCommand_Executing;
      m_calculateDampingCommand.Executing -= calculateDampingCommand_Executing;
      m_adhesionCommand.Executing -= adhesionCommand_Executing;
      m_adhesiveOverlapCommand.Executing -= adhesiveOverlapCommand_Executing;
      m_solveTypeCommand.Executing -= solveTypeCommand_Executing;
      m_rollingResistanceCommand.Executing -= RollingResistanceCommand_Executing;
      m_twistingResistanceCommand.Executing -= TwistingResistanceCommand_Executing;
      m_directSolveCommand.Executing -= directSolveCommand_Executing;
      m_maxElasticityRestLengthCommand.Executing -= maxElasticityRestLengthCommand_Executing;

      // Once this is cleared, GetMaterialPairWrapper returns false. Any later execution of these
      // commands then leaves every pair untouched.
      MaterialPairWrapper.SelectedMaterialPairWrapper = null;

      SimulationController simulationController = s_simulationController;
      if (simulationController != null)
      {
        simulationController.RenderRigidBodies = s_lastRenderRigidBodies;
        simulationController.ColorByType = s_lastColorByType;
        simulationController.BeforePlay -= BeforePlay;
      }

      // The selection is kept in statics and restored the next time the dialog opens.
      s_indexA = MaterialAList.SelectedIndex;
      s_indexB = MaterialBList.SelectedIndex;

      Window window = Window.ActiveWindow;
      if (window != null)
      {
        // This unsubscribes from the window active now. A window that was active when the dialog
        // loaded but is no longer active keeps the handler.
        window.SelectionChanged -= SelectionChanged;
      }

      Application.SessionRolled -= SessionRolled;
      SimulationController.ActiveSimulationControllerChanged -= ActiveSimulationControllerChanged;

      SpaceClaimUtils.AppendTask(new Task(() =>
      {
        // No need to execute AfterTransaction() as there are no wrappers anymore
      }), false);
    }

    /// <summary>
    /// Executed when a new selection has been made.
    /// </summary>
    /// <param name="sender">Caller.</param>
    /// <param name="e">Event arguments.</param>
    private void SelectionChanged(object sender, EventArgs e)
    {
      SetMaterialsFromSelection();
    }

    /// <summary>
    /// Executed when a session is rolled back or forwards.
    /// </summary>
    /// <param name="sender">Caller.</param>
    /// <param name="e">Event arguments.</param>
    private void SessionRolled(object sender, EventArgs e)
    {
      // Undo and redo can change the stored values or remove the simulation, so the fields are
      // reloaded or the dialog is closed.
      SimulationControllerUpdated();
    }

    /// <summary>
    /// Executed when the active simulation controller changes.
    /// </summary>
    /// <param name="sender">Caller.</param>
    /// <param name="e">Event arguments.</param>
    private void ActiveSimulationControllerChanged(object sender, EventArgs e)
    {
      // The saved render settings and the BeforePlay subscription belong to the previous
      // controller, so the dialog closes instead of switching.
      Close();
    }

    /// <summary>
    /// Executed when the active simulation has been updated.
    /// </summary>
    private void SimulationControllerUpdated()
    {
      bool isSimulationActive = SimulationController.ActiveSimulationOrNull != null;

      SetEnableOnAllControls(isSimulationActive);

      if (isSimulationActive)
      {
        MaterialPairSelected();
      }
      else
      {
        // Without an active simulation there is no pair to edit.
        Close();
      }
    }

    /// <summary>
    /// Executed when the simulation has been started and the active simulation has been updated.
    /// </summary>
    /// <param name="sender">Caller.</param>
    /// <param name="e">Event arguments.</param>
    private void BeforePlay(object sender, EventArgs e)
    {
      Close();
    }

    /// <summary>
    /// Executed then the selection of material A changes.
    /// </summary>
    /// <param name="sender">Caller.</param>
    /// <param name="e">Event arguments.</param>
    private void MaterialAList_SelectedIndexChanged(object sender, EventArgs e)
    {
      MaterialPairSelected();
    }

    /// <summary>
    /// Executed when the selection of materila B changes.
    /// </summary>
    /// <param name="sender">Caller.</param>
    /// <param name="e">Event arguments.</param>
    private void MaterialBList_SelectedIndexChanged(object sender, EventArgs e)
    {
      MaterialPairSelected();
    }

    /// <summary>
    /// Create enumerable of all children of a specific type.
    /// </summary>
    /// <typeparam name="T">Type to look for.</typeparam>
    /// <param name="control">Start control.</param>
    /// <returns>Enumerable with all children of a specific type.</returns>
    private static IEnumerable<T> FindAllChildrenByType<T>(Control control)
    {
      // This searches depth first. The direct matches of each control come before those of its
      // descendants.
      IEnumerable<Control> controls = control.Controls.Cast<Control>();

      return controls.OfType<T>()
              .Concat(controls.SelectMany(ctrl => FindAllChildrenByType<T>(ctrl)));
    }

    /// <summary>
    /// Executed when the reset to defult button is pressed.
    /// </summary>
    /// <param name="sender">Caller.</param>
    /// <param name="e">Event arguments.</param>
    private void ResetToDefault_Click(object sender, EventArgs e)
    {
      if (GetMaterialPairWrapper(out MaterialPairWrapper materialPair))
      {
        // These are the default values, formatted in each field's unit. They are parsed back
        // through the same unit when the commands run. For example, 2e11 is a pressure, 0.0225 a
        // time, and 0.01 a distance.
        RestitutionTextBox.Text = RestitutionUnit.Format(0.2);
        FrictionTextBox.Text = FrictionUnit.Format(0.15);
        YoungsModulusTextBox.Text = YoungsModulusUnit.Format(2e11);
        DampingTextBox.Text = DampingUnit.Format(0.0225);
        // Setting these controls raises their own change handlers right away, and those already
        // run the calculate damping and solve type commands. UpdateProperties then sends the rest.
        CalculateDampingCheckbox.Checked = true;
        AdhesionTextBox.Text = AdhesionUnit.Format(0.0);
        AdhesiveOverlapTextBox.Text = AdhesiveOverlapUnit.Format(0.0);
        RollingResistanceTextBox.Text = RollingResistanceUnit.Format(0.2);
        TwistingResistanceTextBox.Text = TwistingResistanceUnit.Format(0.001);

        SolveTypeComboBox.SelectedValue = agx.FrictionModel.SolveType.SPLIT;
        DirectSolverCheckBox.Checked = false;
        SolveTypeComboBox.Enabled = true;
        MaximumRestElasticityTextBox.Text = ElasticityRestLengthUnit.Format(0.01);

        // All property commands run inside one task labelled as a reset.
        SpaceClaimUtils.ExecuteTask(Properties.Resources.ResetMaterialPairText, new Task(() =>
        {
          UpdateProperties();
        }), false);
      }
    }

    /// <summary>
    /// Updates all material pair porperties based on the textboxes.
    /// </summary>
    private void UpdateProperties()
    {
      m_restitutionCommand.ExecuteWithData(RestitutionTextBox.Text);
      m_frictionCommand.ExecuteWithData(FrictionTextBox.Text);
      m_youngsModulusCommand.ExecuteWithData(YoungsModulusTextBox.Text);
      m_calculateDampingCommand.ExecuteWithData(CalculateDampingCheckbox.Checked.ToString());
      m_adhesionCommand.ExecuteWithData(AdhesionTextBox.Text);
      m_adhesiveOverlapCommand.ExecuteWithData(AdhesiveOverlapTextBox.Text);
      // The enum name is sent, for example "ST_SPLIT". The solve type handler matches it against
      // SolveType.ToString().
      if (SolveTypeComboBox.SelectedValue != null)
      {
        m_solveTypeCommand.ExecuteWithData(SolveTypeComboBox.SelectedValue.ToString());
      }
      m_directSolveCommand.ExecuteWithData(DirectSolverCheckBox.Checked.ToString());
      m_maxElasticityRestLengthCommand.ExecuteWithData(MaximumRestElasticityTextBox.Text);
      m_rollingResistanceCommand.ExecuteWithData(RollingResistanceTextBox.Text);
      m_twistingResistanceCommand.ExecuteWithData(TwistingResistanceTextBox.Text);

      // Damping is written only when it is not calculated. Otherwise the computed figure shown in
      // the box would be stored as the pair's own damping.
      if (GetMaterialPairWrapper(out MaterialPairWrapper materialPair) && !materialPair.CalculateDamping)
      {
        m_dampingCommand.ExecuteWithData(DampingTextBox.Text);
      }
    }

    /// <summary>
    /// Executed when a value textbox loses focus.
    /// </summary>
    /// <param name="sender">Text box with a new value.</param>
    /// <param name="e">Event arguments.</param>
    private void TextBoxLeave(object sender, EventArgs e)
    {
      if (sender is TextBox textBox)
      {
        TextBoxSetValue(textBox);
      }
    }

    /// <summary>
    /// Set the value of a textbox.
    /// </summary>
    /// <param name="sender">Caller.</param>
    /// <param name="e">Event arguments.</param>
    private void TextBoxKeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.Return && sender is TextBox textBox)
      {
        TextBoxSetValue(textBox);
        // The text is selected after commit so typing replaces the committed value.
        textBox.SelectAll();
        // This keeps the Return key from being passed on to the text box.
        e.SuppressKeyPress = true;
      }
    }

    /// <summary>
    /// Set the value of a textbox.
    /// </summary>
    /// <param name="textBox">Text box that did change.</param>
    private void TextBoxSetValue(TextBox textBox)
    {
      Command commandToExecute = null;

      // The rolling and twisting boxes are not routed here. Their designer Leave handlers send
      // their own commands, and Return does nothing in them.
      if (textBox == RestitutionTextBox)
      {
        commandToExecute = m_restitutionCommand;
      }
      else if (textBox == FrictionTextBox)
      {
        commandToExecute = m_frictionCommand;
      }
      else if (textBox == YoungsModulusTextBox)
      {
        commandToExecute = m_youngsModulusCommand;
      }
      else if (textBox == DampingTextBox)
      {
        commandToExecute = m_dampingCommand;
      }
      else if (textBox == AdhesionTextBox)
      {
        commandToExecute = m_adhesionCommand;
      }
      else if (textBox == AdhesiveOverlapTextBox)
      {
        commandToExecute = m_adhesiveOverlapCommand;
      }
      else if (textBox == MaximumRestElasticityTextBox)
      {
        commandToExecute = m_maxElasticityRestLengthCommand;
      }

      if (commandToExecute != null)
      {
        commandToExecute.ExecuteWithData(textBox.Text);
      }
    }

    /// <summary>
    /// Command executing when a selection was made.
    /// </summary>
    /// <param name="sender">Command.</param>
    /// <param name="e">Command executing arguments.</param>
    private void selectionCommand_Executing(object sender, CommandExecutingEventArgs e)
    {
      IPart part = SpaceClaimUtils.ActiveMainPart;
      SimulationController simulationController = SimulationController.ActiveSimulationOrNull;

      if (part != null && simulationController != null)
      {
        // Data with anything other than exactly two parts is ignored.
        string[] materials = e.Context.Data.Split(DELIMITER);

        if (materials.Length == 2)
        {
          string materialAName = materials[0];
          string materialBName = materials[1];
          Material materialA = null;
          Material materialB = null;

          IDictionary<string, Material> materialPairsInSimulation = MaterialManager.LoadMaterials(simulationController.Document);

          // A name that is not found in the simulation, including an empty one, gives a null
          // material for that side of the pair.
          if (!materialPairsInSimulation.TryGetValue(materialAName, out materialA))
          {
            materialA = null;
          }

          if (!materialPairsInSimulation.TryGetValue(materialBName, out materialB))
          {
            materialB = null;
          }

          // Create wrapper for material pair if they don't exist
          MaterialPairWrapper materialPair = MaterialPairWrapper.GetOrCreate(part.Master, materialA, materialB);
          // All property handlers act on this wrapper, through GetMaterialPairWrapper.
          MaterialPairWrapper.SelectedMaterialPairWrapper = materialPair;

          // Update UI
          RestitutionTextBox.Text = RestitutionUnit.Format(materialPair.Restitution);
          FrictionTextBox.Text = FrictionUnit.Format(materialPair.Friction);
          YoungsModulusTextBox.Text = YoungsModulusUnit.Format(materialPair.YoungsModulus);
          CalculateDampingCheckbox.Checked = materialPair.CalculateDamping;
          AdhesionTextBox.Text = AdhesionUnit.Format(materialPair.Adhesion);
          AdhesiveOverlapTextBox.Text = AdhesiveOverlapUnit.Format(materialPair.AdhesiveOverlap);
          RollingResistanceTextBox.Text = RollingResistanceUnit.Format(materialPair.RollingResistanceCoefficient);
          TwistingResistanceTextBox.Text = TwistingResistanceUnit.Format(materialPair.TwistingResistanceCoefficient);

          DirectSolverCheckBox.Checked = materialPair.DirectSolve;
          SolveTypeComboBox.SelectedValue = materialPair.SolveType;
          SolveTypeComboBox.Enabled = !materialPair.DirectSolve;
          MaximumRestElasticityTextBox.Text = ElasticityRestLengthUnit.Format(materialPair.MaxElasticRestLength);

          DynamicsObjects dynamicsObjects = StructureUtils.LoadDynamicsObjects(simulationController.Document);

          // The computed damping is evaluated from all dynamics objects of the simulation.
          if (materialPair.CalculateDamping)
          {
            DampingTextBox.Text = DampingUnit.Format(MaterialManager.CalculateDamping(dynamicsObjects));
          }
          else
          {
            DampingTextBox.Text = DampingUnit.Format(materialPair.Damping);
          }

          // The damping field accepts input only when the pair stores its own damping.
          DampingTextBox.Enabled = !materialPair.CalculateDamping;
          DampingLabel.Enabled = !materialPair.CalculateDamping;

          // The fields are pushed back through the commands right after being loaded. Because they
          // match the stored values, SetProperty creates no tasks, but it still sets the bold or
          // regular font for each box.
          UpdateProperties();

          // Update rendering to reflect possibly new materials
          simulationController.UpdateRendering(StructureUtils.LoadActiveDynamicsObjects(), false);

          // Trying to refresh the render to display the correct colors
          SpaceClaimUtils.BeginInvoke(new Action(() =>
          {
            SpaceClaimUtils.AppendTask(new Task(() =>
            {
              // No need to execute AfterTransaction() as there are no wrappers anymore
            }), false);
          }));
        }
      }
    }

    /// <summary>
    /// Command executing when the restitution has been changed.
    /// </summary>
    /// <param name="sender">Command.</param>
    /// <param name="e">Event arguments.</param>
    private void restitutionCommand_Executing(object sender, CommandExecutingEventArgs e)
    {
      if (GetMaterialPairWrapper(out MaterialPairWrapper materialPair))
      {
        SetProperty(e.Context.Data, Properties.Resources.ChangeMaterialPairRestitutionText, RestitutionTextBox, () => materialPair.Restitution, (value) => materialPair.Restitution = value, () => materialPair.HasDefaultRestitution, null, Interval.RestitutionInterval);
      }
    }

    /// <summary>
    /// Command executing when the friction has been changed.
    /// </summary>
    /// <param name="sender">Command.</param>
    /// <param name="e">Event arguments.</param>
    private void frictionCommand_Executing(object sender, CommandExecutingEventArgs e)
    {
      if (GetMaterialPairWrapper(out MaterialPairWrapper materialPair))
      {
        SetProperty(e.Context.Data, Properties.Resources.ChangeMaterialPairFrictionText, FrictionTextBox, () => materialPair.Friction, (value) => materialPair.Friction = value, () => materialPair.HasDefaultFriction, null, Interval.FrictionInterval);
      }
    }

    /// <summary>
    /// Command executing when the Young's Modulus has been changed.
    /// </summary>
    /// <param name="sender">Command.</param>
    /// <param name="e">Event arguments.</param>
    private void youngsModulusCommand_Executing(object sender, CommandExecutingEventArgs e)
    {
      if (GetMaterialPairWrapper(out MaterialPairWrapper materialPair))
      {
        SetProperty(e.Context.Data, Properties.Resources.ChangeMaterialPairYoungsModulusText, YoungsModulusTextBox, () => materialPair.YoungsModulus, (value) => materialPair.YoungsModulus = value, () => materialPair.HasDefaultYoungsModulus, YoungsModulusUnit, Interval.YoungsModulusInterval);
      }
    }

    /// <summary>
    /// Command executing when the damping has been changed.
    /// </summary>
    /// <param name="sender">Command.</param>
    /// <param name="e">Event arguments.</param>
    private void dampingCommand_Executing(object sender, CommandExecutingEventArgs e)
    {
      if (GetMaterialPairWrapper(out MaterialPairWrapper materialPair))
      {
        SetProperty(e.Context.Data, Properties.Resources.ChangeMaterialPairDampingText, DampingTextBox, () => materialPair.Damping, (value) => materialPair.Damping = value, () => materialPair.HasDefaultDamping, DampingUnit, Interval.DampingInterval);
      }
    }

    /// <summary>
    /// Command executing when the adhesion has been changed.
    /// </summary>
    /// <param name="sender">Command.</param>
    /// <param name="e">Event arguments.</param>
    private void adhesionCommand_Executing(object sender, CommandExecutingEventArgs e)
    {
      if (GetMaterialPairWrapper(out MaterialPairWrapper materialPair))
      {
        SetProperty(e.Context.Data, Properties.Resources.ChangeMaterialPairAdhesionText, AdhesionTextBox, () => materialPair.Adhesion, (value) => materialPair.Adhesion = value, () => materialPair.HasDefaultAdhesion, AdhesionUnit, Interval.AdhesionInterval);
      }
    }

    /// <summary>
    /// Command executing when the adhesive overlap has been changed.
    /// </summary>
    /// <param name="sender">Command.</param>
    /// <param name="e">Event arguments.</param>
    private void adhesiveOverlapCommand_Executing(object sender, CommandExecutingEventArgs e)
    {
      if (GetMaterialPairWrapper(out MaterialPairWrapper materialPair))
      {
        SetProperty(e.Context.Data, Properties.Resources.ChangeMaterialPairAdhesiveOverlapText, AdhesiveOverlapTextBox, () => materialPair.AdhesiveOverlap, (value) => materialPair.AdhesiveOverlap = value, () => materialPair.HasDefaultAdhesiveOverlap, AdhesiveOverlapUnit, Interval.AdhesiveOverlapInterval);
      }
    }
    #region ElasticityRestLength

    /// <summary>
    /// Command executing when the maximum elasticity rest length has been changed.
    /// </summary>
    /// <param name="sender">Command.</param>
    /// <param name="e">Event arguments.</param>
    private void maxElasticityRestLengthCommand_Executing(object sender, CommandExecutingEventArgs e)
    {
      // The minimum is adjusted only when SetProperty reports a change. The maximum must be at
      // least 0.0001, inclusive, and has no upper bound.
      if (GetMaterialPairWrapper(out MaterialPairWrapper materialPair) &&
        SetProperty(
          text: e.Context.Data,
          undoText: Properties.Resources.ChangeMaterialPairMaxElasticityRestLengthText,
          textBox: MaximumRestElasticityTextBox,
          getProperty: () => materialPair.MaxElasticRestLength,
          setProperty: (value) => materialPair.MaxElasticRestLength = value,
          getHasDefaultProperty: () => materialPair.HasDefaultMaxElasticityRestLength,
          unit: ElasticityRestLengthUnit,
          interval: new Interval(0.0001, double.PositiveInfinity, true, false)))
      {
        // Changing Min after all other properties are changed to allow more user freedom.
        SpaceClaimUtils.AppendTask(new Task(() =>
        {
          // The lower bound follows the new maximum but never exceeds 0.001. For example, a
          // maximum of 0.01 gives min(0.001, 0.001) = 0.001, a maximum of 0.005 gives 0.0005, and
          // a maximum of 1 gives 0.001. This task is appended, so it runs after the task that
          // writes the maximum and reads the updated value.
          materialPair.MinElasticRestLength = Math.Min(0.001, 0.1 * materialPair.MaxElasticRestLength);
        }), false);
      }
    }
    #endregion

    #region Solve Type and Direct Solve
    /// <summary>
    /// Executed when the solve type has changes to a new value.
    /// </summary>
    /// <param name="sender">Caller.</param>
    /// <param name="e">Event arguments.</param>
    private void SolveTypeComboBox_SelectedValueChanged(object sender, EventArgs e)
    {
      // Make sure this callback is not a result of the UI being initialized
      if (Created && SolveTypeComboBox.SelectedValue != null)
      {
        // Binding the DataSource in the constructor raises this event before the form is created.
        // The Created check keeps that initial binding from running a command.
        m_solveTypeCommand.ExecuteWithData(SolveTypeComboBox.SelectedValue.ToString());
      }
    }
    #endregion

    #region Rolling and Twisting Resistance
    /// <summary>
    /// Check if the text box RollingResistanceTextBox has lost focus.
    /// </summary>
    /// <param name="sender">rolling resistance text box.</param>
    /// <param name="e">empty event args.</param>
    private void RollingResistanceTextBox_Leave(object sender, EventArgs e)
    {
      // This commits on focus loss only. The designer wires this handler in place of the shared
      // Leave and KeyDown handlers.
      m_rollingResistanceCommand.ExecuteWithData(RollingResistanceTextBox.Text);
    }

    /// <summary>
    /// Updates the rolling resistance coefficient.
    /// </summary>
    /// <param name="sender">m_rollingResistanceCommand.</param>
    /// <param name="e">empty event args.</param>
    private void RollingResistanceCommand_Executing(object sender, CommandExecutingEventArgs e)
    {
      if (GetMaterialPairWrapper(out MaterialPairWrapper materialPair))
      {
        SetProperty(e.Context.Data, Properties.Resources.ChangeMaterialPairRestitutionText, RollingResistanceTextBox, () => materialPair.RollingResistanceCoefficient, (value) => materialPair.RollingResistanceCoefficient = value, () => materialPair.HasDefaultRollingResistanceCoefficient, RollingResistanceUnit, Interval.RollingResistanceInterval);
      }
    }

    /// <summary>
    /// Check if the text box TwistingResistanceTextBox has lost focus.
    /// </summary>
    /// <param name="sender">twisting resistance text box.</param>
    /// <param name="e">empty event args.</param>
    private void TwistingResistanceTextBox_Leave(object sender, EventArgs e)
    {
      // This commits on focus loss only. The designer wires this handler in place of the shared
      // Leave and KeyDown handlers.
      m_twistingResistanceCommand.ExecuteWithData(TwistingResistanceTextBox.Text);
    }

    /// <summary>
    /// Updates the twisting resistance coefficient.
    /// </summary>
    /// <param name="sender">m_twistingResistanceCommand.</param>
    /// <param name="e">empty event args.</param>
    private void TwistingResistanceCommand_Executing(object sender, CommandExecutingEventArgs e)
    {
      if (GetMaterialPairWrapper(out MaterialPairWrapper materialPair))
      {
        SetProperty(e.Context.Data, Properties.Resources.ChangeMaterialPairRestitutionText, TwistingResistanceTextBox, () => materialPair.TwistingResistanceCoefficient, (value) => materialPair.TwistingResistanceCoefficient = value, () => materialPair.HasDefaultTwistingResistanceCoefficient, TwistingResistanceUnit, Interval.TwistingResistanceInterval);
      }
    }

    /// <summary>
    /// Handles the solve type command.
    /// </summary>
    /// <param name="sender">Command.</param>
    /// <param name="e">Event args.</param>
    private void solveTypeCommand_Executing(object sender, CommandExecutingEventArgs e)
    {
      if (GetMaterialPairWrapper(out MaterialPairWrapper materialPair))
      {
        agx.FrictionModel.SolveType newSolveType;
        // Direct is accepted only with the developer license, matching the combo box entries built
        // in the constructor.
        if (LicenseControl.IsDeveloperEnabled && e.Context.Data == agx.FrictionModel.SolveType.DIRECT.ToString())
        {
          newSolveType = agx.FrictionModel.SolveType.DIRECT;
        }
        else if (e.Context.Data == agx.FrictionModel.SolveType.ITERATIVE.ToString())
        {
          newSolveType = agx.FrictionModel.SolveType.ITERATIVE;
        }
        else if (e.Context.Data == agx.FrictionModel.SolveType.SPLIT.ToString())
        {
          newSolveType = agx.FrictionModel.SolveType.SPLIT;
        }
        else
        {
          // Any other text maps to NOT_DEFINED, and that value is written when it differs from the
          // current one.
          newSolveType = agx.FrictionModel.SolveType.NOT_DEFINED;
        }

        if (materialPair.SolveType != newSolveType)
        {
          // A task runs only on a real change, so re-sending the current value adds no undo entry.
          // The font is refreshed either way.
          SpaceClaimUtils.ExecuteTask(Properties.Resources.ChangeMaterialPairSolveTypeText, new Task(() => materialPair.SolveType = newSolveType), false);
        }

        if (materialPair.HasDefaultSolveType)
        {
          SolveTypeComboBox.Font = new Font(SolveTypeComboBox.Font, FontStyle.Regular);
        }
        else
        {
          SolveTypeComboBox.Font = new Font(SolveTypeComboBox.Font, FontStyle.Bold);
        }
      }
    }

    #endregion

    #region Direct Solve
    /// <summary>
    /// Should be executed when the state of the direct solve checkbox has changed.
    /// </summary>
    /// <param name="sender">DirectSolverCheckBox.</param>
    /// <param name="e">Event arguments.</param>
    private void DirectSolverCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      // Make sure this callback is not a result of the UI being initialized
      if (Created)
      {
        m_directSolveCommand.ExecuteWithData(DirectSolverCheckBox.Checked.ToString());
      }
    }

    #endregion
    #region CalculateDamping
    /// <summary>
    /// Executed when the state of the calculate damping check box has changed.
    /// This will make the Damping textbox unchangable. If checkbox is unchecked Damping textbox will be changeable.
    /// </summary>
    /// <param name="sender">CalculateDampingCheckbox.</param>
    /// <param name="e">Empty event args.</param>
    private void CalculateDampingCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      // Make sure this callback is not a result of the UI being initialized
      if (Created)
      {
        // Only the command is guarded by Created. The damping fields below refresh on every
        // change, including initialization.
        m_calculateDampingCommand.ExecuteWithData(CalculateDampingCheckbox.Checked.ToString());
      }

      if (GetMaterialPairWrapper(out MaterialPairWrapper materialPair))
      {
        DampingLabel.Enabled = !materialPair.CalculateDamping;
        DampingTextBox.Enabled = !materialPair.CalculateDamping;

        if (materialPair.CalculateDamping)
        {
          // While damping is calculated, the box shows the value computed for the whole
          // simulation, not the pair's stored damping.
          DampingTextBox.Text = DampingUnit.Format(MaterialManager.CalculateDamping(StructureUtils.LoadDynamicsObjects(SimulationController.ActiveSimulationOrNull.Document)));
        }
        else
        {
          DampingTextBox.Text = DampingUnit.Format(materialPair.Damping);
        }
      }
    }

    /// <summary>
    /// Executed when the direct solve command is executing.
    /// </summary>
    /// <param name="sender">Command.</param>
    /// <param name="e">Event arguments.</param>
    private void directSolveCommand_Executing(object sender, CommandExecutingEventArgs e)
    {
      if (GetMaterialPairWrapper(out MaterialPairWrapper materialPair))
      {
        // The data comes from bool.ToString(), so only "True" turns direct solve on. Any other
        // text turns it off.
        bool directSolve = e.Context.Data == bool.TrueString;

        if (materialPair.DirectSolve != directSolve)
        {
          SpaceClaimUtils.ExecuteTask(Properties.Resources.DirectSolveText, new Task(() => materialPair.DirectSolve = directSolve), false);
        }

        SolveTypeComboBox.Enabled = !directSolve;
      }
    }

    /// <summary>
    /// Executed when the state of the calculate damping checkbox has changed.
    /// Passes the new calculate damping value on to the selected material pair.
    /// </summary>
    /// <param name="sender">calculateDampingCommand.</param>
    /// <param name="e">Empty event args.</param>
    private void calculateDampingCommand_Executing(object sender, CommandExecutingEventArgs e)
    {
      if (GetMaterialPairWrapper(out MaterialPairWrapper materialPair))
      {
        // The data comes from bool.ToString(), so only "True" enables calculated damping.
        bool calculateDamping = e.Context.Data == bool.TrueString;

        if (materialPair.CalculateDamping != calculateDamping)
        {
          SpaceClaimUtils.ExecuteTask(Properties.Resources.CalculateDampingText, new Task(() => materialPair.CalculateDamping = calculateDamping), false);
        }
      }
    }
    #endregion

    /// <summary>
    /// Attempt to get the material pair wrapper.
    /// </summary>
    /// <param name="materialPair">Material pair wrapper.</param>
    /// <returns>True if the method succeeded, false otherwise.</returns>
    private bool GetMaterialPairWrapper(out MaterialPairWrapper materialPair)
    {
      // The selected pair lives in a static on MaterialPairWrapper and is set by the selection
      // command. It is null after closing.
      materialPair = MaterialPairWrapper.SelectedMaterialPairWrapper;

      return materialPair != null;
    }

    /// <summary>
    /// Set the property of a wrapper in SelsaTo.
    /// </summary>
    /// <param name="text">Text in the textbox.</param>
    /// <param name="undoText">Text if an undo is executed.</param>
    /// <param name="textBox">Attached textbox.</param>
    /// <param name="getProperty">Method to get the current value.</param>
    /// <param name="setProperty">Method to set the new value if it's changed.</param>
    /// <param name="getHasDefaultProperty">Method to get wether the current value is the default.</param>
    /// <param name="unit">Unit to use with the textbox.</param>
    /// <param name="interval">Interval that the value is constrained to.</param>
    /// <returns>True if the value was changed, false otherwise.</returns>
    private bool SetProperty(string text, string undoText, TextBox textBox, Func<double> getProperty, Action<double> setProperty, Func<bool> getHasDefaultProperty, INumericPresentation unit, Interval interval)
    {
      bool changed = false;

      // Input that fails to parse, falls outside the interval, or equals the stored value creates
      // no task and no undo entry. In every case the box is then rewritten below from the stored
      // value, so rejected text is replaced by the current value.
      if (UnitHelper.TryParse(text, unit, out double value, interval) && !Accuracy.EqualLengths(value, getProperty()))
      {
        SpaceClaimUtils.ExecuteTask(undoText, new Task(() =>
        {
          // The value is written, and changed becomes true, only when the lock check returns
          // false.
          if (!SpaceClaimUtils.CheckAndJumpBackIfLocked(SpaceClaimUtils.ActiveDocument))
          {
            setProperty(value);

            changed = true;
          }
        }), false);
      }

      // Restitution and friction pass a null unit, so they are formatted with the system
      // presentation here.
      if (unit != null)
      {
        textBox.Text = unit.Format(getProperty());
      }
      else
      {
        textBox.Text = MeasurementUnit.System.Format(getProperty());
      }

      // Bold marks a value that differs from the pair's default. Regular marks the default.
      if (getHasDefaultProperty())
      {
        textBox.Font = new Font(textBox.Font, FontStyle.Regular);
      }
      else
      {
        textBox.Font = new Font(textBox.Font, FontStyle.Bold);
      }

      return changed;
    }
  }
}
