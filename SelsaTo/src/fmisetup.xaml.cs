/*
 * Edits the FMI variables of the active simulation's document through a WPF control: a name-sorted
 * variable list, a search box of simulation components, a binding list chosen by the component's
 * type, and fields for name, causality, variability and description. Variable edits remove the
 * selected variable and create a replacement with the new values. UpdateAllComponents then reloads
 * the list, the search box and the model tab from the document and reselects the variable by name.
 * Key presses the control does not handle are turned into Windows Forms key codes, with the
 * tracked Ctrl, Alt and Shift state added, and run as commands when one matches. Most methods read
 * the document through SimulationController, so NewSimulationController must be called first;
 * UpdateBindingList, UpdateFMIVariableFromRadioButton and ReplaceVariableFromCurrentOptions expect
 * it to be set.
 */
using SpaceClaim.Api.V251;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using SelsaTo.Wrappers.V1;
using System.Collections.ObjectModel;
using SelsaTo.Extensibility;

namespace SelsaTo
{
	/// <summary>
	/// Interaction logic for FMISetup.xaml
	/// </summary>
	public partial class FMISetup : UserControl
	{
		#region Member variables

		/// <summary>
		/// Assigned only by NewSimulationController and stays null until then; most methods that
		/// need the document return early while it is null.
		/// </summary>
		private SimulationController m_simulationController = null;

		/// <summary>
		/// SetVariables replaces this collection instead of changing it, so a reference taken
		/// earlier from Variables keeps the old contents.
		/// </summary>
		private ObservableCollection<IFMIVariable> m_fmiVariables = new ObservableCollection<IFMIVariable>();

		/// <summary>
		/// The binding list currently made visible for the chosen component's type, or null when
		/// the component is invalid or its wrapper type has no list.
		/// </summary>
		GeneratedFMIList m_activeBindingsList;

		/// <summary>
		/// Only stored and handed back through ParentControl.
		/// </summary>
		System.Windows.Forms.Form m_parentControl;

		/// <summary>
		/// Modifier flags are set in PassKeyDownToSpaceClaim and cleared in FMISetup_KeyUp, so a
		/// later key can be combined with them into a command shortcut.
		/// </summary>
		bool m_ctrlHeld = false;
		bool m_shiftHeld = false;
		bool m_altHeld = false;

		#endregion

		#region Construction and Initialization

		public FMISetup()
		{
			m_parentControl = null;
			this.InitializeComponent();

			// The list shows the shared collection, sorted by Name through its view, so display
			// order is alphabetical and SetSelectedFMIVariable matches items by name rather than
			// by position.
			this.FmiVariableList.ItemsSource = m_fmiVariables;

			FmiVariableList.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));

            // Starts with every binding list hidden and no active list, before any component is
            // chosen.
            SetActiveBindingListFromSelectedComponent(null);

			this.KeyDown += FMISetup_KeyDown;
			this.KeyUp += FMISetup_KeyUp;
		}

		#endregion // Construction and Initialization

		#region SimulationController methods

		/// <summary>
		/// Moves the SynchronizedChanged handler from the old controller to the current active one,
		/// so only the active simulation triggers refreshes and the handler is never attached
		/// twice.
		/// </summary>
		public void NewSimulationController()
		{
			if (SimulationController != null)
				SimulationController.SynchronizedChanged -= OnSyncChanged;

			m_simulationController = SimulationController.ActiveSimulationOrNull;

			if (SimulationController != null)
				SimulationController.SynchronizedChanged += OnSyncChanged;
		}

		private void OnSyncChanged(Object sender, EventArgs e)
		{
			// Refreshes only while the setup capsule is active, and queues the refresh through
			// BeginInvoke so it runs after the event has finished being raised.
			if (ModificationManager.FMISetupCapsule.IsActive)
				SpaceClaimUtils.BeginInvoke(new Action(UpdateAllComponents));
		}

		#endregion // SimulationController methods

		#region Event handling

		private void FMISetup_KeyDown(object sender, KeyEventArgs e)
		{
			// Delete removes the selected variable; every other key goes to the command mapping.
			if (e.Key == System.Windows.Input.Key.Delete)
				DeleteSelectedFMIVariable();
			else
				PassKeyDownToSpaceClaim(e);
		}

		/// <summary>
		/// Alt combinations arrive as Key.System, so the real key is read from SystemKey. Modifier
		/// presses only set flags. A plain key typed into a text box stays with that box, while
		/// other keys become virtual-key codes with the held modifiers added; for example Z with
		/// Ctrl held becomes Keys.Z | Keys.Control. A matching command is run and pending text
		/// edits are committed.
		/// </summary>
		private void PassKeyDownToSpaceClaim(KeyEventArgs e)
		{
			KeyEventArgs args = e;
			Key key = args.Key == Key.System ? args.SystemKey : args.Key;

			// Handle special control keys
			if (key == Key.LeftCtrl || key == Key.RightCtrl)
			{
				m_ctrlHeld = true;
				return;
			}
			if (key == Key.LeftAlt || key == Key.RightAlt)
			{
				m_altHeld = true;
				return;
			}
			if (key == Key.LeftShift || key == Key.RightShift)
			{
				m_shiftHeld = true;
				return;
			}

			// Shift alone does not count here, so capital letters typed into a text box are not
			// taken as shortcuts.
			if (args.OriginalSource is TextBoxBase && !m_ctrlHeld && !m_altHeld)
				return;

			// Convert key to Keys
			System.Windows.Forms.Keys sckey = (System.Windows.Forms.Keys)KeyInterop.VirtualKeyFromKey(key);

			// Add control keys

			if (m_ctrlHeld)
				sckey |= System.Windows.Forms.Keys.Control;
			if (m_altHeld)
				sckey |= System.Windows.Forms.Keys.Alt;
			if (m_shiftHeld)
				sckey |= System.Windows.Forms.Keys.Shift;

			// See if this key combination matches a command
			Command cmd = Command.GetCommand(sckey);
			if (cmd != null)
			{
				// Execute command, mark as handled, and finalize inputs to prevent lost keystrokes
				cmd.Execute();
				e.Handled = true;
				FinalizeInputs();
			}
		}

		/// <summary>
		/// Clears the modifier flag whose key was released, reading SystemKey for Alt combinations
		/// just as on key down.
		/// </summary>
		private void FMISetup_KeyUp(object sender, KeyEventArgs e)
		{
			KeyEventArgs args = e;
			Key key = args.Key == Key.System ? args.SystemKey : args.Key;

			// Handle special control keys
			if (key == Key.LeftCtrl || key == Key.RightCtrl)
				m_ctrlHeld = false;
			else if (key == Key.LeftAlt || key == Key.RightAlt)
				m_altHeld = false;
			else if (key == Key.LeftShift || key == Key.RightShift)
				m_shiftHeld = false;
		}

		/// <summary>
		/// Lazily yields each visual parent from this control up to the root, stopping when
		/// GetParent returns null.
		/// </summary>
		private IEnumerable<DependencyObject> Ancestors()
		{
			DependencyObject current = System.Windows.Media.VisualTreeHelper.GetParent(this);
			while (current != null)
			{
				yield return current; current = System.Windows.Media.VisualTreeHelper.GetParent(current);
			}
		}

		/// <summary>
		/// Shows the selected variable's component in the search box; a variable with no component
		/// yet opens the drop-down so one is chosen first.
		/// </summary>
		private void FmiVariableList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateObjectSearchBox();

			if (GetSelectedFMIVariable() != null && GetSelectedFMIVariable().Object == null)
			{
                ObjectSearchBox.IsDropDownOpen = true;
                ObjectSearchBox.Focus();
			}
		}

		/// <summary>
		/// Commits any text still being edited before the host window closes.
		/// </summary>
		public void ParentClosing()
		{
			FinalizeInputs();
		}

		/// <summary>
		/// The description step rebuilds the variable from every option field, the name box
		/// included, so when it runs the following name step finds the name already applied.
		/// </summary>
		public void FinalizeInputs()
		{
            FinalizeVariableDescription();
            FinalizeVariableName();
			FinalizeModelDescriptionText();
        }

		/// <summary>
		/// If variable is complete and a description has been created, remove and re add the variable with new updated values (slow).
		/// </summary>
		private void FinalizeVariableDescription()
        {
			if (HasSelectedAndCompleteVariable() && GetSelectedFMIVariable() != null && GetSelectedFMIVariable().Description != VariableDesciprtionTextBox.Text)
				ReplaceVariableFromCurrentOptions();
		}

		/// <summary>
		/// If variable is complete and name has been updated, change that variables name.
		/// </summary>
		private void FinalizeVariableName()
		{
            // VariableNameBoxChanged compares the box text with the stored name itself, so an
            // unchanged name does nothing.
            if (HasSelectedAndCompleteVariable())
				VariableNameBoxChanged();
		}

		/// <summary>
		/// Shows the binding list for the chosen component, then also selects that component in the
		/// active SpaceClaim window.
		/// </summary>
		private void ObjectSearch_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateBindingList();

			if (ObjectSearchBox.SelectedItem != null)
            {
				ComponentElement comphandle = ObjectSearchBox.SelectedItem as ComponentElement;
				if (comphandle.CustomObject != null)
                {
					SpaceClaim.Api.V251.Window.ActiveWindow.ActiveContext.SingleSelection = comphandle.CustomObject;
				}

			}
		}

        private void ObjectComboBox_KeyDown(object sender, KeyEventArgs e)
        {
        }

		/// <summary>
		/// UpdateVariableOptions detaches these two handlers while it fills the combo boxes, so
		/// only user choices rebuild the variable.
		/// </summary>
		public void VariableCausalityComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) => ReplaceVariableFromCurrentOptions();

        public void VariableVariabilityComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) => ReplaceVariableFromCurrentOptions();

        /// <summary>
        /// Confirms new name if valid, warns user and resets variable if invalid.
        /// </summary>
        private void VariableNameBoxChanged()
		{
            var fmi = StructureUtils.LoadDynamicsObjects(SimulationController.Document).FMI;

            // Only a changed name is applied. A name already used by another variable leaves the
            // variable unchanged, warns the user and reloads every control from the document.
            if (GetSelectedFMIVariable() != null && GetSelectedFMIVariable().Name != VariableNameBox.Text)
            {
				if (!fmi.VariableExists(VariableNameBox.Text))
					ReplaceVariableFromCurrentOptions();
				else
                {
					Logger.WarnUser(SimulationController.Document, " Could not re-name fmi variable to: " + VariableNameBox.Text + ". Variable already exists");
					UpdateAllComponents();
                }
			}
		}

		private void VariableNameBox_LostFocus(object sender, RoutedEventArgs e) => VariableNameBoxChanged();

		/// <summary>
		/// Return commits the name and selects the box text for further typing; Escape reloads the
		/// options from the stored variable, discarding the typed name.
		/// </summary>
		private void VariableNameBox_KeyDown(object sender, KeyEventArgs e)
		{
			var box = sender as TextBox;

			// Ends entry mode
			if (e.Key == Key.Return && box != null)
			{
				VariableNameBoxChanged();
				VariableNameBox.SelectAll();
			}

			// Cancel update
			if (e.Key == Key.Escape && box != null)
				UpdateVariableOptions();

		}

		/// <summary>
		/// Escape commits the description and then takes keyboard focus away from the box.
		/// </summary>
		private void VariableDesciprtionTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			var box = sender as TextBox;

			// Ends entry mode
			if (e.Key == Key.Escape && box != null)
            {
                FinalizeVariableDescription();
                Keyboard.ClearFocus();
            }
		}

        /// <summary>
        /// Escape commits the model description and then takes keyboard focus away from the box.
        /// </summary>
        private void ModelDescriptionTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            var box = sender as TextBox;

            // Ends entry mode
            if (e.Key == Key.Escape && box != null)
			{
				FinalizeModelDescriptionText();
                Keyboard.ClearFocus();
            }
        }

		/// <summary>
		/// Unlike FinalizeVariableDescription, leaving the box rebuilds a complete variable even
		/// when the description is unchanged.
		/// </summary>
		private void VariableDesciprtionTextBox_LostFocus(object sender, RoutedEventArgs e) => ReplaceVariableFromCurrentOptions();

        /// <summary>
        /// Writes the model description only when the box text differs from the stored value.
        /// </summary>
        private void FinalizeModelDescriptionText()
        {
            SimulationController sc = SimulationController;
            if (sc == null)
                return;
            FMIWrapper fmi = StructureUtils.LoadDynamicsObjects(sc.Document).FMI;
            if (fmi.ModelDescription != ModelDescriptionTextBox.Text)
                fmi.ModelDescription = ModelDescriptionTextBox.Text;
        }

        /// <summary>
        /// Raised by a binding list; expects the source to be a ListBox whose selected item carries
        /// a call string, which then rebinds the selected variable.
        /// </summary>
        private void Binding_SelectionChanged(object sender, RoutedEventArgs e)
        {
			var _BindingList = e.OriginalSource as ListBox;
			var _Selection = _BindingList.SelectedItem as FMITextBoxWithCallstring;

			var _CallString = _Selection.Callstring;

			UpdateFMIVariableFromRadioButton(_CallString);
        }

        private void NewVariableButton_Click(object sender, RoutedEventArgs e) => CreateEmptyVariable();

		/// <summary>
		/// Creates an empty variable, and selects it
		/// </summary>
        public void CreateEmptyVariable()
        {
            SimulationController sc = SimulationController;
            if (sc == null)
                return;
            var fmi = StructureUtils.LoadDynamicsObjects(sc.Document).FMI;
            // The default name starts at the current count and counts up past any name already in
            // use, so it stays unique after a delete.
            int n = fmi.Variables.Count();
            // For example, with variables fmiVar0, fmiVar1 and fmiVar3, the count 3 is taken, so n
            // rises to 4 and the name is fmiVar4.
            while (fmi.VariableExists("fmiVar" + n.ToString()))
                n++;
            // The new variable has an empty call string and no component, so it counts as
            // incomplete and its option fields stay disabled until a component and binding are
            // chosen.
            IFMIVariable var = CreateFMIVariable(fmi, "fmiVar" + n.ToString(), "", FMIWrapper.DefaultCausality, FMIWrapper.DefaultVariability, "", null);
            // Reloads the list from the document so the new variable is in the view before it is
            // selected.
            SetVariables(fmi.Variables.ToList());
            SetSelectedFMIVariable(var);

            // Opens the component drop-down so the user picks the variable's component next.
            ObjectSearchBox.IsDropDownOpen = true;
            ObjectSearchBox.Focus();
        }

        /// <summary>
        /// Creates the variable inside SpaceClaimUtils.ExecuteTask and captures the result in a
        /// closure; the caller gets whatever the task assigned by the time ExecuteTask returns,
        /// otherwise null.
        /// </summary>
        public IFMIVariable CreateFMIVariable(FMIWrapper fmi, string name, string callstring, FMIWrapper.Causality causality, FMIWrapper.Variability variability, string description, ICustomObject cObj)
        {
			IFMIVariable returnVar = null;
            SpaceClaimUtils.ExecuteTask("Creating FMI Variable", new Task(() =>
			{
				returnVar = fmi.CreateFMIVariable(name, callstring, causality, variability, description, cObj);
			}), false);
			return returnVar;
        }

        public void UpdateAllComponents()
        {
            SimulationController sc = SimulationController;
            if (sc == null)
                return;
            // The selection is read before the rebuild because SetVariables puts new items in the
            // list, so the old item cannot be reselected directly.
            var selected = GetSelectedFMIVariable();
            var DO = StructureUtils.LoadDynamicsObjects(sc.Document);
            var fmi = DO.FMI;
            fmi.ValidateFMIWrapper();  // Validates if fmi variables still are valid after other structs switching objects or changing the DOM
            SetVariables(fmi.Variables.ToList());
			UpdateObjectSearchBox(DO);
            UpdateModelTab();
            // An incomplete or no longer existing variable is not reselected; a complete one is
            // found again by name among the fresh items.
            if (selected != null && selected.IsCompleteAndValid() && fmi.VariableExists(selected.Name))
                SetSelectedFMIVariable(fmi.GetVariable(selected.Name));
        }

        public void UpdateModelTab()
        {
            SimulationController sc = SimulationController;
            if (sc == null)
                return;
            var fmi = StructureUtils.LoadDynamicsObjects(sc.Document).FMI;
            ModelDescriptionTextBox.Text = fmi.ModelDescription;
		}

        private void DeleteVariableButton_Click(object sender, RoutedEventArgs e)
        {
            // The button does nothing without a selection.
            if (HasSelectedVariable())
                DeleteSelectedFMIVariable();
        }

        /// <summary>
        /// Restores the selection by position after the delete and refresh. For example, deleting
        /// index 2 of 3 leaves 2 items, so index 1 is selected; deleting the only item sets index
        /// -1, which leaves nothing selected.
        /// </summary>
        private void DeleteSelectedFMIVariable()
        {
            SimulationController sc = SimulationController;
            if (sc == null)
                return;
            var dos = StructureUtils.LoadDynamicsObjects(sc.Document);
            IFMIVariable var = FmiVariableList.SelectedItem as IFMIVariable;
            // The index is taken from the sorted view, the same view it is reapplied to after the
            // refresh.
            int i = FmiVariableList.SelectedIndex;
            if (var != null)
            {
                SpaceClaimUtils.ExecuteTask("Removing FMI Variable", new Task(() =>
                {
                    dos.FMI.RemoveFMIVariable(var);
                }), false);
            }
            UpdateAllComponents();
            if (i >= FmiVariableList.Items.Count)
                FmiVariableList.SelectedIndex = (i = i - 1);
            else
                FmiVariableList.SelectedIndex = i;
        }

        // VARIABLE OPTIONS

        private void UpdateVariableOptionsControls()
        {
			// Offers causalities that fit the binding's function type: READ adds OUTPUT, WRITE
			// adds INPUT, and INTERNAL is added whenever the type has no NONE bits, while NONE and
			// UNKNOWN are always offered. For example, a READ and WRITE binding offers OUTPUT,
			// INPUT, INTERNAL, NONE and UNKNOWN. Every variability value is offered.
			if (HasSelectedAndCompleteVariable())
			{
				IFMIVariable var = GetSelectedFMIVariable();
                List<FMIWrapper.Causality> causalities = new List<FMIWrapper.Causality>();
                CallTree.FunctionType ftype = FMIUtils.GetFunctionTypeFromCallString(var.Object, var.CallString);
				if ((ftype & CallTree.FunctionType.NONE) == 0)
            	{
                	if ((ftype & CallTree.FunctionType.READ) != 0)
                    	causalities.Add(FMIWrapper.Causality.OUTPUT);
                	if ((ftype & CallTree.FunctionType.WRITE) != 0)
                    	causalities.Add(FMIWrapper.Causality.INPUT);
                	causalities.Add(FMIWrapper.Causality.INTERNAL);
				}
                causalities.Add(FMIWrapper.Causality.NONE);
                causalities.Add(FMIWrapper.Causality.UNKNOWN);
                VariableCausalityComboBox.ItemsSource = causalities;
                VariableVariabilityComboBox.ItemsSource = Enum.GetValues(typeof(FMIWrapper.Variability));
            }
        }

		private void SetEnableVariableOptions(bool enable)
        {
			// Enables or disables the option fields together; the description box is not part of
			// this group.
			OptionsTextBlock.IsEnabled = enable;
			OptionsContent.IsEnabled = enable;
			VariableNameBox.IsEnabled = enable;
			VariableCausalityComboBox.IsEnabled = enable;
			VariableVariabilityComboBox.IsEnabled = enable;
        }

        private void UpdateVariableOptions()
        {
            // The handlers are detached so that setting SelectedItem here does not call
            // ReplaceVariableFromCurrentOptions, which would remove and recreate the variable;
            // they are attached again at the end.
            VariableVariabilityComboBox.SelectionChanged -= VariableVariabilityComboBox_SelectionChanged;
            VariableCausalityComboBox.SelectionChanged -= VariableCausalityComboBox_SelectionChanged;

            if (HasSelectedAndCompleteVariable())
            {
				IFMIVariable var = FmiVariableList.SelectedItem as IFMIVariable;
                CallTree.Unit fatype = FMIUtils.GetFunctionUnitFromCallString(var.Object,var.CallString);

                // The combo box item sources are filled before SelectedItem is set, so the stored
                // values can be found among the items.
                UpdateVariableOptionsControls();
                SetEnableVariableOptions(true);

				VariableNameBox.Text = var.Name;
                VariableVariabilityComboBox.SelectedItem = var.Variability;
                VariableCausalityComboBox.SelectedItem = var.Causality;
                VariableDesciprtionTextBox.Text = var.Description;

                // The unit label stays empty when the call string yields no unit.
                if (fatype != null)
                    VariableUnitLabel.Text = fatype.UnitString;
                else
                    VariableUnitLabel.Text = "";
            }
            else
            {
                // With no complete variable selected, the fields are cleared and disabled.
                SetEnableVariableOptions(false);

                VariableNameBox.Text = null;
                VariableVariabilityComboBox.SelectedItem = null;
                VariableCausalityComboBox.SelectedItem = null;
                VariableDesciprtionTextBox.Text = null;
                VariableUnitLabel.Text = null;
            }

            VariableVariabilityComboBox.SelectionChanged += VariableVariabilityComboBox_SelectionChanged;
            VariableCausalityComboBox.SelectionChanged += VariableCausalityComboBox_SelectionChanged;
        }

        private void UpdateVariables()
        {
			// Reloads the list from the document without validating variables or restoring the
			// selection.
			SimulationController sc = SimulationController;
            if (sc == null)
                return;
            var fmi = StructureUtils.LoadDynamicsObjects(sc.Document).FMI;
			SetVariables(fmi.Variables);
        }

        /// <summary>
        /// Drops everything up to and including the first '.', so "a.b.c" becomes "b.c"; with no
        /// dot, IndexOf gives -1 and the whole string is kept.
        /// </summary>
        private string RemoveObjectInCommand(string command) => command.Substring(command.IndexOf('.') + 1);

        /// <summary>
        /// Builds "object.callstring" and, while that name is taken, appends 1, 2 and so on. For
        /// example, if "Obj.x" and "Obj.x1" exist, the result is "Obj.x2".
        /// </summary>
        private string generateName(FMIWrapper fmi, string objectName, string callstring)
        {
            string name = objectName + "." + callstring;
            string stName = name;
            int i = 1;
            while (fmi.VariableExists(stName))
            {
                stName = name + i.ToString();
                i++;
            }
            return stName;
        }

        private void UpdateFMIVariableFromRadioButton(string command)
        {
            // Expects a controller, a chosen component and a selected variable.
            SimulationController sc = SimulationController;
            var dos = StructureUtils.LoadDynamicsObjects(sc.Document);
            var fmi = dos.FMI;
            ComponentElement comphandle = ObjectSearchBox.SelectedItem as ComponentElement;
            IFMIVariable var = FmiVariableList.SelectedItem as IFMIVariable;
            CustomObject cObject = comphandle.CustomObject as CustomObject;
            string objectname = RemoveObjectInCommand(command);
            List<string> fmicalls = FMIUtils.GetFMICallStringsFromCustomObject(cObject);
            string varName = var.Name;
            FMIWrapper.Causality newCausality = FMIWrapper.DefaultCausality;
            CallTree.FunctionType newFmiType = FMIUtils.GetFunctionTypeFromCallString(cObject, objectname);
            // WRITE is checked before READ, so a binding that both reads and writes becomes an
            // INPUT.
            if ((newFmiType & CallTree.FunctionType.WRITE) != 0)
                newCausality = FMIWrapper.Causality.INPUT;
            else if ((newFmiType & CallTree.FunctionType.READ) != 0)
                newCausality = FMIWrapper.Causality.OUTPUT;
            else
                newCausality = FMIWrapper.Causality.NONE;

            // Rebinding resets the variability to the default, clears the description and
            // regenerates the name from the component's name and the new call string.
            FMIWrapper.Variability newVariability = FMIWrapper.DefaultVariability;
            varName = generateName(fmi, cObject.Name, objectname);
            // The old variable is removed before its replacement is created, so its name no longer
            // counts as taken.
            fmi.RemoveFMIVariable(var);
            IFMIVariable newVar =  CreateFMIVariable(fmi, varName, objectname, newCausality, newVariability, "", cObject);

            UpdateAllComponents();
            SetSelectedFMIVariable(newVar);
        }

        /// <summary>
        /// Keeps the selected variable's component and call string and takes the name, causality,
        /// variability and description from the controls. It expects both combo boxes to hold a
        /// value, which UpdateVariableOptions sets for complete variables.
        /// </summary>
        public void ReplaceVariableFromCurrentOptions()
		{
            SimulationController sc = SimulationController;
            var fmi = StructureUtils.LoadDynamicsObjects(sc.Document).FMI;
            if (HasSelectedAndCompleteVariable())
            {
                IFMIVariable var = GetSelectedFMIVariable();
                ICustomObject cObject = var.Object;
                string objectname = var.CallString;
                string varName = VariableNameBox.Text;
                FMIWrapper.Causality newCausality = (FMIWrapper.Causality)VariableCausalityComboBox.SelectedItem;
                FMIWrapper.Variability newVariability = (FMIWrapper.Variability)VariableVariabilityComboBox.SelectedItem;
                string newDescription = VariableDesciprtionTextBox.Text;

                // Removal comes first, so an unchanged name is free again when the replacement is
                // created.
                fmi.RemoveFMIVariable(var);

                IFMIVariable newVar = CreateFMIVariable(fmi, varName, objectname, newCausality, newVariability, newDescription, cObject);

                UpdateAllComponents();
                SetSelectedFMIVariable(newVar);
            }
        }

        /// <summary>
        /// Matches by name because after SetVariables the list holds new instances; when no name
        /// matches, the selection is left unchanged.
        /// </summary>
        private void SetSelectedFMIVariable(IFMIVariable var)
        {
            foreach (var item in FmiVariableList.Items)
            {
                if (((item as IFMIVariable).Name == var.Name))
                {
                    FmiVariableList.SelectedItem = item;
                    return;
                }
            }
        }

        private void UpdateObjectSearchBox()
        {
            // With no variable selected, the box is disabled and cleared.
            if (!HasSelectedVariable())
            {
                ObjectSearchBox.IsEnabled = false;
                ObjectSearchBox.SelectedItem = null;
            } else
            {
                ObjectSearchBox.IsEnabled = true;
                // Clearing first means a variable whose component is not listed shows an empty
                // box. Setting SelectedItem raises ObjectSearch_SelectionChanged, which updates
                // the binding list and the option fields.
                ObjectSearchBox.SelectedItem = null;
                IFMIVariable var = FmiVariableList.SelectedItem as IFMIVariable;
				if (var.Object != null)
                {
                    foreach (ComponentElement item in ObjectSearchBox.Items)
                    {
                        // Compares component references, which works because each search box entry
                        // holds the wrapper's Subject object.
                        if (item.CustomObject == var.Object)
                        {
                            ObjectSearchBox.SelectedItem = item;
                            return;
                        }
                    }
                }
            }
        }

        private void SetBindingListsVisibility(Visibility vb)
        {
            // Hidden rather than Collapsed, so each list keeps its layout space while not shown.
            this.HingeBindingList.Visibility = vb;
            this.RigidBodyBindingList.Visibility = vb;
            this.PrismaticBindingList.Visibility = vb;
            this.CylindricalBindingList.Visibility = vb;
            this.LockBindingList.Visibility = vb;
            this.BallJointBindingList.Visibility = vb;
            this.SpringControlBindingList.Visibility = vb;
            this.ConveyorBeltBindingList.Visibility = vb;
            this.ParticleEmitterBindingList.Visibility = vb;
            this.MeasurementSensorBindingList.Visibility = vb;
        }

        private void SetActiveBindingListFromSelectedComponent(ICustomObject cObj)
        {
            // Hides every list first, so at most one is visible afterwards.
            SetBindingListsVisibility(Visibility.Hidden);

            if (!SpaceClaimUtils.IsValid(cObj))
            {
                m_activeBindingsList = null;
                return;
            }

            if (cObj.Type == CustomWrapper<RigidBodyWrapper>.Type)
            {
                RigidBodyBindingList.Visibility = Visibility.Visible;
                m_activeBindingsList = RigidBodyBindingList;
            }
            else if (cObj.Type == CustomWrapper<ConstraintWrapper>.Type)
            {
                // Constraints are told apart by constraint type; a distance constraint uses the
                // spring control list.
                var _cw = ConstraintWrapper.TryGetConstraintWrapper(cObj);

				if (_cw.CType == ConstraintWrapper.ConstraintType.HINGE)
				{
                    HingeBindingList.Visibility = Visibility.Visible;
                    m_activeBindingsList = HingeBindingList;
				} else if (_cw.CType == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    PrismaticBindingList.Visibility = Visibility.Visible;
                    m_activeBindingsList = PrismaticBindingList;
                } else if (_cw.CType == ConstraintWrapper.ConstraintType.BALL)
                {
                    BallJointBindingList.Visibility = Visibility.Visible;
                    m_activeBindingsList = BallJointBindingList;
                }
                else if (_cw.CType == ConstraintWrapper.ConstraintType.LOCK)
                {
                    LockBindingList.Visibility = Visibility.Visible;
                    m_activeBindingsList = LockBindingList;
                }
                else if (_cw.CType == ConstraintWrapper.ConstraintType.CYLINDRICAL)
                {
                    CylindricalBindingList.Visibility = Visibility.Visible;
                    m_activeBindingsList = CylindricalBindingList;
                }
                else if (_cw.CType == ConstraintWrapper.ConstraintType.DISTANCE)
                {
                    SpringControlBindingList.Visibility = Visibility.Visible;
                    m_activeBindingsList = SpringControlBindingList;
                }

            }
            else if (cObj.Type == CustomWrapper<ConveyorBeltWrapper>.Type)
            {
                ConveyorBeltBindingList.Visibility = Visibility.Visible;
                m_activeBindingsList = ConveyorBeltBindingList;
            }
            else if (cObj.Type == CustomWrapper<EmitterWrapper>.Type)
            {
                ParticleEmitterBindingList.Visibility = Visibility.Visible;
                m_activeBindingsList = ParticleEmitterBindingList;
            }
            else if (cObj.Type == CustomWrapper<SensorWrapper>.Type)
            {
                MeasurementSensorBindingList.Visibility = Visibility.Visible;
                m_activeBindingsList = MeasurementSensorBindingList;
            }
            else
            {
                m_activeBindingsList = null;
            }            
        }

        /// <summary>
        /// After showing the list for the chosen component, highlights the entry matching the
        /// selected variable's call string (an empty string when no variable is selected), then
        /// reloads the option fields.
        /// </summary>
        private void UpdateBindingList()
        {
            SimulationController sc = SimulationController;
            var fmi = StructureUtils.LoadDynamicsObjects(sc.Document);
            ComponentElement comphandle = ObjectSearchBox.SelectedItem as ComponentElement;

            if (comphandle != null)
            {
                ICustomObject cObj = comphandle.CustomObject;
                SetActiveBindingListFromSelectedComponent(cObj);

                string callstring = "";
                IFMIVariable var = GetSelectedFMIVariable(); 
                if (var != null)
                {
                    callstring = var.CallString;
                }
                if (m_activeBindingsList != null)
                    m_activeBindingsList.SelectWithCallstring(callstring);
            }
            else
            {
                SetActiveBindingListFromSelectedComponent(null);
            }

            UpdateVariableOptions();
        }

        #endregion // Event handling

        #region Helper functions

        /// <summary>
        /// Replaces both the collection and the list's source, so callers that want a selection set
        /// it again afterwards.
        /// </summary>
        private void SetVariables(IEnumerable<IFMIVariable> variables)
        {
            m_fmiVariables = new ObservableCollection<IFMIVariable>(variables.ToList());
            FmiVariableList.ItemsSource = m_fmiVariables;
        }

        private IFMIVariable GetSelectedFMIVariable()
		{
            return FmiVariableList.SelectedItem as IFMIVariable;
        }

        /// <summary>
        /// Builds entries in a fixed order: constraints, rigid bodies, conveyor belts, emitters,
        /// then sensors. Constraints use their own index image; the other types use a shared icon
        /// for each type. Replacing the source clears the box's selection, which the later
        /// reselection of the variable restores.
        /// </summary>
        private void UpdateObjectSearchBox(DynamicsObjects dos)
        {
            List<ComponentElement> cElements = new List<ComponentElement>();
            foreach (ConstraintWrapper cw in dos.Constraints)
            {
                cElements.Add(new ComponentElement(cw.Subject, cw.IndexImage, cw.Name));
            }
            foreach (RigidBodyWrapper rw in dos.RigidBodies)
            {
                cElements.Add(new ComponentElement(rw.Subject, SpaceClaimUtils.GetResourceImage("RigidBody16x16.png", "common/"), rw.Name));
            }
            foreach(ConveyorBeltWrapper cw in dos.ConveyorBelts)
            {
                cElements.Add(new ComponentElement(cw.Subject, SpaceClaimUtils.GetResourceImage("ConveyorBelt16x16.png", "common/"), cw.Name));
            }
            foreach(EmitterWrapper ew in dos.Emitters)
            {
                cElements.Add(new ComponentElement(ew.Subject, SpaceClaimUtils.GetResourceImage("Emitter16x16.png", "common/"), ew.Name));
            }
            foreach(SensorWrapper sw in dos.Sensors)
            {
                cElements.Add(new ComponentElement(sw.Subject, SpaceClaimUtils.GetResourceImage("Sensor16x16.png", "common/"), sw.Name));
            }
            ObjectSearchBox.ItemsSource = cElements;
        }

        private bool HasSelectedVariable()
        {
            // True only when the list reports both a selected item and a non-empty selection.
            return FmiVariableList.SelectedItem != null && FmiVariableList.SelectedItems.Count > 0;
        }

        private bool HasSelectedAndCompleteVariable()
        {
            if (HasSelectedVariable())
            {
                IFMIVariable var = FmiVariableList.SelectedItem as IFMIVariable;
                if (var != null)
                   return (var.CallString != "" && var.Object != null);
            }
            return false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Helper class to display components with image and name in combobox
        /// </summary>
        private class ComponentElement
        {
            /// <summary>
            /// Holds the component, its icon and the display name shown in the search box.
            /// </summary>
            public ComponentElement(ICustomObject cObj, System.Windows.Media.ImageSource image, string name)
            {
                m_cObj = cObj;
                m_image = image;
                m_name = name;
            }

            public ICustomObject CustomObject
            {
                get { return m_cObj; }
            }

            public System.Windows.Media.ImageSource Image
            {
                get { return m_image; }
            }

            public string Name
            {
                get { return m_name; }
            }

            /// <summary>
            /// Returns the name, so the combo box shows and searches the component's name.
            /// </summary>
            public override string ToString()
            {
                return Name;
            }

            private ICustomObject m_cObj;
            private System.Windows.Media.ImageSource m_image;
            private string m_name;
        }

        /// <summary>
        /// Loads the image again on each read; nothing is cached here.
        /// </summary>
        public static System.Windows.Media.ImageSource DeleteVariableImage
        {
            get { return SpaceClaimUtils.GetResourceImage("Delete16x16.png", "common/"); }
        }

        public static System.Windows.Media.ImageSource AddVariableImage
        {
            get { return SpaceClaimUtils.GetResourceImage("Plus.png", "plot/"); }
        }

        /// <summary>
        /// A plain data holder: a name with a checked flag.
        /// </summary>
        public class CheckableBindingListItem
        {
            public string Name { get; set; }
            public bool IsChecked { get; set; }
        }

        public System.Windows.Forms.Form ParentControl
        {
            get { return m_parentControl; }
            set { m_parentControl = value; }
        }

        /// <summary>
        /// Read-only; NewSimulationController is the only way to change it.
        /// </summary>
        public SimulationController SimulationController
        {
            get { return m_simulationController; }
        }

        /// <summary>
        /// Returns the collection currently shown, which SetVariables replaces on each reload.
        /// </summary>
        public ObservableCollection<IFMIVariable> Variables
        {
            get { return m_fmiVariables; }
        }

        private delegate void UpdateComponentDelegate();

        #endregion

        #region CallString filtering

        /// <summary>
        /// An item matches when its name, or the name of any of its curves, contains the search
        /// text; the comparison is case-sensitive and the items are expected to be IPlotFigure.
        /// </summary>
        public AutoCompleteFilterPredicate<object> CallStringFilter
        {
            get { return (searchText, obj) => (obj as IPlotFigure).Name.Contains(searchText) || (obj as IPlotFigure).Curves.FindAll(curve => curve.Name.Contains(searchText)).Count != 0; }
        }

        #endregion //CallString filtering

    }
}
