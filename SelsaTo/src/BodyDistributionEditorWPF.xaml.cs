/*
 * Provides a WPF panel for editing a SpaceClaim document's body distributions and the body models
 * inside each, with materials and templates supplied as combo box sources. SetFromData must run
 * first: it stores the controller and objects, refills the observable collections and restores the
 * previous selection. The distribution list drives the model grid, whose rows are
 * BodyModelController objects. Their setters call back into the editor's Commit methods, which run
 * each change as a SpaceClaimUtils task and then reselect the edited cell. Creation and removal
 * also run as tasks, followed by a refresh and a recomputed selection index. Key handlers track
 * Ctrl, Alt and Shift, turn Delete into removals, and forward other key chords to matching
 * SpaceClaim commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using SelsaTo.Properties;

using SpaceClaim.Api.V251;
using SelsaTo.Wrappers.V1;
using static SelsaTo.Extensibility.GranularModificationManager;

namespace SelsaTo
{

    /// <summary>
    /// Interaction logic for BodyDistributionEditorWPF.xaml
    /// </summary>
    public partial class BodyDistributionEditorWPF : UserControl
    {

        #region Private Members

        /// <summary>
        /// Supplies the document whose main part, materials and simulation ownership the create,
        /// refresh and selection steps use. It is null until SetFromData runs, so the refresh
        /// methods that read it must not run before then.
        /// </summary>
        private SimulationController m_controller;
        private DynamicsObjects m_dos;
        private BodyDistributionEditor m_parent;
        public int CurrentBodyDistributionSelectionIndex;
        public int CurrentBodyModelSelectionIndex;

        // Keep track of key states and do not pass them to SpaceClaim
        private bool m_ctrlHeld;
        private bool m_altHeld;
        private bool m_shiftHeld;
        
        /// <summary>
        /// These are the item sources for the list box and the combo boxes. The constructor binds
        /// these instances once, so the Refresh methods clear and refill them in place rather than
        /// replacing them, which keeps the bindings live.
        /// </summary>
        public ObservableCollection<BodyDistributionController> GlobalBodyDistributions { get; set; }
        public ObservableCollection<TemplateWrapper> GlobalTemplates { get; set; }
        /// <summary>
        /// Holds controllers for the models of the selected distribution only. RefreshBodyModels
        /// rebuilds it whenever that selection changes.
        /// </summary>
        public ObservableCollection<BodyModelController> ActiveBodyModels { get; set; }
        public ObservableCollection<String> GlobalMaterials { get; set; }
        #endregion


        #region Constructor

        /// <summary>
        /// Sets up empty collections and bindings only; no data appears until SetFromData supplies
        /// the controller and objects. The models grid is left unbound here and gets its source on
        /// the first RefreshBodyModels call.
        /// </summary>
        public BodyDistributionEditorWPF(BodyDistributionEditor parent, DynamicsObjects dos)
        {

            this.InitializeComponent();
            this.m_parent = parent;
            GlobalMaterials         = new ObservableCollection<String>();
            GlobalBodyDistributions = new ObservableCollection<BodyDistributionController>();
            GlobalTemplates         = new ObservableCollection<TemplateWrapper>();
            ActiveBodyModels        = new ObservableCollection<BodyModelController>();

            MaterialComboBox.ItemsSource = GlobalMaterials;
            TemplateComboBox.ItemsSource = GlobalTemplates;

            BodyDistributionListBox.ItemsSource = GlobalBodyDistributions;

            this.BodyModelsDataGrid.ItemsSource = null;

            // Modifier tracking and shortcut forwarding happen at the control level. The grid and
            // list use preview handlers so that Delete is caught before their inner controls see
            // it.
            this.KeyDown += BodyDistributionEditorWPF_KeyDown;
            this.KeyUp += BodyDistributionEditorWPF_KeyUp;
            this.LostFocus += BodyDistributionEditorWPF_LostFocus;

            this.BodyModelsDataGrid.PreviewKeyDown += BodyModelsDataGrid_PreviewKeyDown;
            this.BodyDistributionListBox.PreviewKeyDown += BodyDistributionList_PreviewKeyDown;
        }

        #endregion


        #region Public Functions

        /// <summary>
        /// Rebuilds every list from the given controller and objects while keeping the user's
        /// distribution and model selection. The current selection is read first because clearing
        /// the collections drops it. The selection handlers are detached meanwhile so the
        /// intermediate clears do not rebuild the grid or push a selection into SpaceClaim.
        /// </summary>
        public void SetFromData(SimulationController controller, DynamicsObjects dos)
        {
            // Get selected set
            BodyDistributionWrapper selectedSet = GetSelectedBodyDistribution();
            BodyModelWrapper selectedModel = GetSelectedBodyModel();

            //unlock the selection change event handler so the onSelectionChanged functions don't crash
            this.BodyDistributionListBox.SelectionChanged -= BodyDistributionListBox_SelectionChanged;
            this.BodyModelsDataGrid.SelectionChanged -= BodyModelsDataGrid_SelectionChanged;

            // Populate data
            this.m_controller = controller;
            this.m_dos = dos;
            // All three refreshes read the fields just assigned, so they must follow those
            // assignments.
            this.RefreshBodyDistributions();
            this.RefreshGlobalMaterials();
            this.RefreshTemplates();

            // Selection is restored by object identity, so if the distribution no longer exists
            // the list is left unselected.
            SetSelectedBodyDistribution(selectedSet);

            // Extra just to make sure that the selection didn't get swapped after changing sets
            RefreshBodyModels();
            // A null model, or one not in the refreshed set, clears the grid selection to index
            // -1.
            SetSelectedBodyModel(selectedModel);

            // renable the list event handler
            this.BodyDistributionListBox.SelectionChanged += BodyDistributionListBox_SelectionChanged;
            this.BodyModelsDataGrid.SelectionChanged += BodyModelsDataGrid_SelectionChanged;
        }
        #endregion

        	/// <summary>
        	/// Clears all three modifier flags so that a Ctrl, Alt or Shift released while focus
        	/// was elsewhere cannot stay latched and alter later shortcuts.
        	/// </summary>
        	void BodyDistributionEditorWPF_LostFocus(object sender, EventArgs e)
        	{
        		m_ctrlHeld = m_altHeld = m_shiftHeld = false;
        	}
#region Private Functions

        /// <summary>
        /// Wraps each distribution in a new controller, so after a refresh the list holds new
        /// instances. Selection must therefore be restored by comparing wrapped objects, as
        /// SetSelectedBodyDistribution does.
        /// </summary>
        private void RefreshBodyDistributions()
        {
            GlobalBodyDistributions.Clear();
            m_dos.BodyDistributions.Select(x => new BodyDistributionController(x)).ToList().ForEach(x => GlobalBodyDistributions.Add(x));

        }

        private void RefreshTemplates()
        {
            GlobalTemplates.Clear();
            m_dos.Templates.ToList<TemplateWrapper>().ForEach(x => GlobalTemplates.Add(x));
        }

        private void RefreshGlobalMaterials()
        {
            GlobalMaterials.Clear();
            // The resource entry for using model materials always sits at index 0, ahead of the
            // document's material names.
            GlobalMaterials.Add(Properties.Resources.UseModelMaterialsString);
            m_controller.Document.Materials.Keys.ToList<String>().ForEach(x => GlobalMaterials.Add(x));
        }

        /// <summary>
        /// Clears the list first, so with no distribution selected the grid ends up bound to an
        /// empty list.
        /// </summary>
        private void RefreshBodyModels()
        {
            ActiveBodyModels.Clear();
            BodyDistributionWrapper set = GetSelectedBodyDistribution();

            if (set != null)
            {
                ActiveBodyModels.Clear();
                // Each controller keeps the owning set and this editor, so that its setters and
                // MassFraction can reach them.
                set.BodyModels.Select(x => new BodyModelController(x, set, this)).ToList().ForEach(x => ActiveBodyModels.Add(x));
            }

            // Doesnt get connected if this is the initialization step, so hook it up now
            this.BodyModelsDataGrid.ItemsSource = ActiveBodyModels;
        }

        /// <summary>
        /// Mirrors the grid selection into SpaceClaim by replacing the window's selection with the
        /// single model object. This is skipped for null or deleted wrappers, and when the model
        /// belongs to a document other than the active simulation's.
        /// </summary>
        private void SetSpaceClaimSelection(BodyModelWrapper wrapper)
        {
            if (wrapper != null && !wrapper.IsDeleted && SimulationController.ActiveSimulationOrNull != null && SimulationController.ActiveSimulationOrNull.Document == wrapper.Subject.Document)
            {
                Collection<IDocObject> selection = new Collection<IDocObject>();
                selection.Add(wrapper.Subject);
                SpaceClaim.Api.V251.Window.ActiveWindow.ActiveContext.Selection = selection;
            }
        }

        /// <summary>
        /// Re-applies the grid selection to the same model, clearing it if that model is no longer
        /// listed.
        /// </summary>
        public void RefreshBodyModelSelection()
        {
            SetSelectedBodyModel(GetSelectedBodyModel());
        }

        #endregion

        #region xaml

        // Event Handlers

        #region General Buttons
        // General Buttons
        private void NewBodyDistribution_Click(object sender, RoutedEventArgs e)
        {
            // Create new Set, and then select it
            BodyDistributionWrapper newSet = CreateNewBodyDistribution();
            // This has an effect only if GlobalBodyDistributions already holds a controller for
            // the new set; otherwise nothing is selected.
            SetSelectedBodyDistribution(newSet);
        }

        private void RemoveBodyDistribution_Click(object sender, RoutedEventArgs e)
        {
            RemoveSelectedBodyDistribution();
        }

        /// <summary>
        /// Any change of distribution rebuilds the model grid. SetFromData detaches this handler
        /// while it repopulates.
        /// </summary>
        private void BodyDistributionListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshBodyModels();
        }

        /// <summary>
        /// Compares wrapped objects by reference, because the controllers themselves are rebuilt on
        /// each refresh.
        /// </summary>
        private bool ActiveDocumentContainsBodyDistribution(BodyDistributionWrapper BodyDistribution)
        {
            return GlobalBodyDistributions.Any(x => x.Object == BodyDistribution);
        }


        #endregion

        #region Functionality

        /// <summary>
        /// Runs the creation inside a SpaceClaim task. The result is captured through the closure
        /// and stays null if the delegate does not run.
        /// </summary>
        private BodyDistributionWrapper CreateNewBodyDistribution()
        {
            BodyDistributionWrapper bd = null;
            SpaceClaimUtils.ExecuteTask(Properties.Resources.CreateNewBodyDistributionText,
                delegate ()
                {
                    bd = BodyDistributionWrapper.Create(m_controller.Document.MainPart);

                }, false);
            return bd;
        }

        /// <summary>
        /// Example: with 4 items and index 3 the result is 2. With 4 items and index 1 it stays 1.
        /// With 1 item and index 0 it is -1, meaning nothing is selected.
        /// </summary>
        public int GetPostDeletionListIndex(int listLength, int currentIndex)
        {
            //Say we have a list with 4 elements, [0, 1, 2, 3]
            //if we are not trying to remove the last element in the list then we do not need to change our
            //current index, but if we are removing an element from the middle then we need to decrement our index
            //because the next element in the list will fill the gap, for example if we remove element 1, the list will now
            //look like [0, 2, 3], so we will want the new selected index to be 1 aswell. If we are removing the last element
            //in the list then we need to decrement the index to ensure it still points at an element which exists, [0, 1, 2]
            int newIndex;

            if (currentIndex < listLength - 1)
            {
                newIndex = currentIndex;
            }
            else
            {
                newIndex = currentIndex - 1;
            }

            return newIndex;
        }

        public void RemoveSelectedBodyDistribution()
        {
            // The target index is computed from the count before deletion, which is what
            // GetPostDeletionListIndex expects.
            int newSelectedListIndex = GetPostDeletionListIndex(BodyDistributionListBox.Items.Count, BodyDistributionListBox.SelectedIndex);
            BodyDistributionWrapper selectedSet = GetSelectedBodyDistribution();
            if (selectedSet != null)
            {
                // Remove model then Set
                SpaceClaimUtils.ExecuteTask(Properties.Resources.RemoveBodyDistributionText,
                    delegate ()
                    {
                        // Remove all models in set first
                        foreach (BodyModelWrapper w in selectedSet.BodyModels)
                        {
                            w.Delete();
                        }

                        // The set is deleted only after its models, all within the same task.
                        selectedSet.Delete();

                    },false);

                // Update visible list of body Distributions
                RefreshBodyDistributions();

                // Selecting by index after the refresh lets the list's SelectionChanged handler
                // rebuild the model grid.
                BodyDistributionListBox.SelectedIndex = newSelectedListIndex;

                // When the last distribution is removed the index is -1. The refresh has already
                // left nothing selected, so setting -1 is no selection change and the grid must be
                // emptied explicitly.
                if (newSelectedListIndex == -1)
                {
                    this.RefreshBodyModels();
                }
            }
        }

        /// <summary>
        /// Returns true only when the set is present in the current list and has been selected. A
        /// null or absent set leaves the list selection unchanged.
        /// </summary>
        private bool SetSelectedBodyDistribution(BodyDistributionWrapper set)
        {
            if (set != null && BodyDistributionListBox.Items.Count > 0 && ActiveDocumentContainsBodyDistribution(set))
            {
                // Single expects exactly one controller wrapping this set; the check above
                // guarantees there is at least one.
                BodyDistributionController controller = GlobalBodyDistributions.Single(x => x.Object == set);
                if (controller != null)
                {
                    BodyDistributionListBox.SelectedItem = controller;
                    return true;
                }
            }
            return false;
        }

        private BodyDistributionWrapper GetSelectedBodyDistribution()
        {
            // Get selected set
            BodyDistributionWrapper retVal = null;
            if (BodyDistributionListBox.SelectedItems.Count > 0 && BodyDistributionListBox.SelectedItem != null)
            {
                // Unwraps the selected controller to its underlying distribution.
                retVal = (BodyDistributionListBox.SelectedItem as BodyDistributionController).Object;
            }
            return retVal;
        }

        /// <summary>
        /// Runs a property change and then reselects the row and column that were current, so
        /// editing a cell keeps the grid's focus position. It needs a current cell and a selected
        /// row, because SelectRowByIndex throws for any row index outside the items, including -1.
        /// </summary>
        public void SetProperty(System.Action function)
        {
            //cache the selected cell
            int selectedRowIdx = BodyModelsDataGrid.SelectedIndex;
            // The display index is stored rather than the column object, and SelectRowByIndex uses
            // it as the cell position.
            int selectedColIdx = BodyModelsDataGrid.CurrentCell.Column.DisplayIndex;

            //perfrom the property change
            function.Invoke();

            //select the cell we previously had selected
            SelectRowByIndex(BodyModelsDataGrid, selectedRowIdx, selectedColIdx);
        }

        /// <summary>
        /// Called by the BodyModelController setters that the grid binds to, so each edit becomes
        /// its own SpaceClaim task and the cell stays selected.
        /// </summary>
        public void CommitBodyModelTemplate(BodyModelWrapper bodyWrapper, TemplateWrapper templateWrapper)
        {
            SetProperty(() =>
            {
                SpaceClaimUtils.ExecuteTask(Properties.Resources.SetBodyModelTemplateText,
                delegate ()
                {
                    bodyWrapper.TemplateWrapper = templateWrapper;
                }, false);
            });
        }

        public void CommitBodyModelName(BodyModelWrapper bodyWrapper, string name)
        {
            SetProperty(() =>
            {
                //perfrom the property change
                SpaceClaimUtils.ExecuteTask(Properties.Resources.SetBodyModelNameText,
                delegate ()
                {
                    bodyWrapper.Name = name;
                }, false);
            });
        }

        /// <summary>
        /// Follows the same pattern as the name and template commits, here for the probability
        /// weight column.
        /// </summary>
        public void CommitBodyModelProbWeight(BodyModelWrapper bodyWrapper, int value)
        {
            SetProperty(() =>
            {
                //perfrom the property change
                SpaceClaimUtils.ExecuteTask(Properties.Resources.SetBodyModelWeightText,
                delegate ()
                {
                    bodyWrapper.ProbabilityWeight = value;
                }, false);
            });
        }

        private void BodyModelsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //check that this is the event generated from the datagrid being changed, if we don't
            //perform this check this function will also be called when a different control's selection is
            //changed
            if (sender == e.OriginalSource)
            {
                // Each selection change in the grid becomes the only SpaceClaim selection, subject
                // to the document checks in SetSpaceClaimSelection.
                SetSpaceClaimSelection(GetSelectedBodyModel());
            }
        }

        // When commiting an editing combo box in a datagrid the events   getting fired was fairly eratic.
        // It did not fire as soon as a new item got selected, and it sometimes fired an additional time when moving away from the datagrid.
        // The following three functions fix this, but if you edit the functionality of the combobox in the future, you may have to remove them


        private void ComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            //the GotFocus event bubbles up maintaining its orginal source, causing it to execute multiple times.
            //only add the event handler to the child if the sender is the actual event origin
            if (sender == e.OriginalSource)
            {
                (sender as ComboBox).DropDownClosed -= ComboBox_DropDownClosed;
                (sender as ComboBox).DropDownClosed += ComboBox_DropDownClosed;
            }
        }

        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            //when the dropdown for the box is clicked closed it doesnt update the 
            //datacontext, while on selection changed is doesnt re-commit it when the cell loses foucus
            //so just commit to the datagrid twice, which causes both events to fire, and should stop the order
            //in which stuff gets fired from changing
            BodyModelsDataGrid.CommitEdit();
            BodyModelsDataGrid.CommitEdit();
        }

        private void ComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            //the LostFocus event bubbles up maintaining its orginal source, causing it to execute multiple times.
            //only remove the event handler from the child if the sender is the actual event origin
            if (sender == e.OriginalSource)
            {
                (sender as ComboBox).DropDownClosed -= ComboBox_DropDownClosed;
            }
        }

        #endregion

        #region BodyModel Buttons

        // Currently Selected Models
        private BodyModelWrapper GetSelectedBodyModel()
        {
            // Returns null when the grid is empty or has no selection.
            BodyModelWrapper retVal = null;
            if (this.BodyModelsDataGrid.Items.Count > 0 && this.BodyModelsDataGrid.SelectedItem != null)
            {
                retVal = (this.BodyModelsDataGrid.SelectedItem as BodyModelController).Object;
            }

            return retVal;
        }

        private void RemoveSelectedBodyModel()
        {
            // Get data
            BodyModelWrapper model = GetSelectedBodyModel();
            // Both a model and its distribution must be selected; otherwise nothing is removed.
            BodyDistributionWrapper set = GetSelectedBodyDistribution();

            if (model != null && set != null)
            {
                // Computed before the deletion from the current row count. For example, removing
                // row 2 of 3 selects row 1 afterwards.
                int newSelectedListIndex = GetPostDeletionListIndex(BodyModelsDataGrid.Items.Count, BodyModelsDataGrid.SelectedIndex);
                // Remove model
                SpaceClaimUtils.ExecuteTask(Properties.Resources.RemoveBodyModelText + model.Name,
                    delegate ()
                    {
                        // Detaches the model from the set only if the set still lists it, then
                        // deletes the model in either case, all in one task.
                        if (set.BodyModels.Contains(model))
                        {
                            set.RemoveBodyModel(model);
                        }
                        model.Delete();
                    },false);

                // Update Data
                this.RefreshBodyModels();
                // This is -1 when the last row was removed, which leaves the grid unselected.
                this.BodyModelsDataGrid.SelectedIndex = newSelectedListIndex;

                //set the focus back to the datagrid, otherwise the arrow keys continue editing the combo box
                if (BodyModelsDataGrid.Items.Count > 0)
                {
                    // Focus is returned only when rows remain to receive it.
                    BodyModelsDataGrid.Focus();
                }
            }
        }

        /// <summary>
        /// Returns null when no distribution is selected, without creating anything.
        /// </summary>
        private BodyModelWrapper AddNewBodyModel()
        {
            // Get data
            BodyDistributionWrapper set = GetSelectedBodyDistribution();
            BodyModelWrapper model = null;
            // The default name comes from the row count before adding; for example, three rows
            // give ModelWrapper3.
            string name = "ModelWrapper" + BodyModelsDataGrid.Items.Count.ToString();

            if (set != null)
            {
                // Add model to set
                SpaceClaimUtils.ExecuteTask(Properties.Resources.CreateNewBodyModelText, delegate ()
                {
                    // The model is created in the document's main part and then appended to the
                    // selected set within the same task.
                    model = BodyModelWrapper.Create(m_controller.Document.MainPart, name, null);
                    set.AddBodyModel(model);
                }, false);
            }
            return model;
        }

        #endregion

        #region BodyDistribution Buttons

        /// <summary>
        /// The grid is rebuilt before selecting so that the new model's controller exists. A null
        /// model clears the grid selection.
        /// </summary>
        private void NewModel_Click(object sender, RoutedEventArgs e)
        {
            BodyModelWrapper newModel = AddNewBodyModel();
            RefreshBodyModels();
            SetSelectedBodyModel(newModel);
        }

        private void ExportBodyDistribution_Click(object sender, RoutedEventArgs e)
        {
            BodyDistributionWrapper s = GetSelectedBodyDistribution();
            if (s != null)
            {
                // The distribution is passed to the export command as its moniker string rather
                // than as an object.
                string moniker = s.Subject.Moniker.ToString();
                ExportDisitributionCapsule.Command.ExecuteWithData(moniker);
            }
            else
            {
                // With nothing selected, the user gets a warning instead of a command.
                Logger.WarnUser(null, "Could not export Body Distribution, none is selected!");
            }
        }

        private void ImportBodyDistribution_Click(object sender, RoutedEventArgs e)
        {
            ImportDisitributionCapsule.Command.Execute();

            //Select last item in list, which is the newly imported distribution
            if (BodyDistributionListBox.Items.Count > 0)
                BodyDistributionListBox.SelectedItem = BodyDistributionListBox.Items[BodyDistributionListBox.Items.Count - 1];
        }
        #endregion

        /// <summary>
        /// Matches by wrapped object, because grid controllers are recreated on each refresh.
        /// </summary>
        private bool ActiveSetContainsBodyModel(BodyModelWrapper model)
        {
            return ActiveBodyModels.Any(x => x.Object == model);
        }


        /// <summary>
        /// Selects by position in ActiveBodyModels, which is the grid's item source, so the index
        /// lines up with the rows. Any failure, including a null model or an empty grid, sets the
        /// index to -1 and returns false.
        /// </summary>
        private bool SetSelectedBodyModel(BodyModelWrapper model)
        {
            if (model != null && BodyModelsDataGrid.Items.Count > 0 && ActiveSetContainsBodyModel(model))
            {
                BodyModelController controller = ActiveBodyModels.Single(x => x.Object == model);
                if (controller != null)
                {
                    BodyModelsDataGrid.SelectedIndex = ActiveBodyModels.IndexOf(controller);
                    return true;
                }
            }
            else
                BodyModelsDataGrid.SelectedIndex = -1;
            return false;
        }

        #endregion

        private void RemoveSelectedModel_Click(object sender, RoutedEventArgs e)
        {
            RemoveSelectedBodyModel();
        }

            /// <summary>
            /// Records the state of Ctrl, Alt and Shift, either side, and returns true for them, so
            /// callers stop processing a bare modifier press.
            /// </summary>
            private bool ToggleAlternateKeys(Key wpfKey, bool state)
            {
                if (wpfKey == Key.LeftCtrl || wpfKey == Key.RightCtrl)
                {
                    m_ctrlHeld = state;
                    return true;
                }
                else if (wpfKey == Key.LeftAlt || wpfKey == Key.RightAlt)
                {
                    m_altHeld = state;
                    return true;
                }
                else if (wpfKey == Key.LeftShift || wpfKey == Key.RightShift)
                {
                    m_shiftHeld = state;
                    return true;
                }
                return false;
            }
        	
        	void BodyDistributionEditorWPF_KeyUp(object sender, KeyEventArgs e)
        	{
        		// While Alt is held, WPF reports keys as Key.System and puts the real key in
        		// SystemKey, so the real key is unwrapped before the modifier check.
        		var key = e.Key == Key.System ? e.SystemKey : e.Key;
        		ToggleAlternateKeys(key, false);
        	}
        	
            /// <summary>
            /// Delete removes the selected model and is marked handled so the grid does not also
            /// act on it; other keys pass through.
            /// </summary>
            public void BodyModelsDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
            {
                var key = e.Key == Key.System ? e.SystemKey : e.Key;
                if (ToggleAlternateKeys(key, true)) return;
            
                switch (key)
                {
                    case Key.Delete:
                        RemoveSelectedBodyModel();
                        e.Handled = true;
                        break;
                    default:
                        break;
                }
            }
            
            /// <summary>
            /// Same handling for the distribution list, where Delete removes the selected
            /// distribution.
            /// </summary>
            public void BodyDistributionList_PreviewKeyDown(object sender, KeyEventArgs e)
            {
                var key = e.Key == Key.System ? e.SystemKey : e.Key;
                if (ToggleAlternateKeys(key, true)) return;
            
                switch (key)
                {
                    case Key.Delete:
                        RemoveSelectedBodyDistribution();
                        e.Handled = true;
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// Forwards key chords typed over this control to a matching SpaceClaim command, so
            /// shortcuts still work while the panel has focus.
            /// </summary>
            public void BodyDistributionEditorWPF_KeyDown(object sender, KeyEventArgs e)
            {
                var key = e.Key == Key.System ? e.SystemKey : e.Key;
                if (ToggleAlternateKeys(key, true)) return;
                // Plain typing in a text box stays with the text box, and only Ctrl or Alt chords
                // are forwarded from it. Shift alone does not count, so capital letters type
                // normally.
                if (e.OriginalSource is TextBoxBase && !m_ctrlHeld && !m_altHeld) return;

                // The WPF key is converted to its Win32 virtual-key code, which Windows Forms Keys
                // uses for key values, and the held modifiers are OR'd in. For example, Ctrl+S
                // becomes Keys.S | Keys.Control.
                System.Windows.Forms.Keys noneSystemKeys = (System.Windows.Forms.Keys) KeyInterop.VirtualKeyFromKey(key);
                if (m_ctrlHeld) noneSystemKeys |= System.Windows.Forms.Keys.Control;
                if (m_altHeld) noneSystemKeys |= System.Windows.Forms.Keys.Alt;
                if (m_shiftHeld) noneSystemKeys |= System.Windows.Forms.Keys.Shift;

                var cmd = Command.GetCommand(noneSystemKeys);
                // Unmatched chords are left unhandled so WPF processing continues.
                if (cmd == null) return;
                cmd.Execute();
                e.Handled = true;
            }
            
        #region nested classes


        /// <summary>
        /// Base for the list and grid row objects. It holds the wrapped object fixed for the
        /// controller's lifetime and exposes it as Object for identity comparisons.
        /// </summary>
        public abstract class WrapperController<T>
        {
            private T m_obj;

            protected WrapperController(T obj) { this.m_obj = obj; }

            public T Object { get { return this.m_obj; } }


        }

        public class BodyDistributionController : WrapperController<BodyDistributionWrapper>
        {
            public BodyDistributionController(BodyDistributionWrapper obj) : base(obj) { }

            public string Name
            {
                // Does not need to validate
                get { return this.Object.Name; }

                // May or may not need to validate
                set
                {
                    
                    // Renaming runs through a SpaceClaim task like the other edits.
                    SpaceClaimUtils.ExecuteTask(Properties.Resources.SetBodyDistributionNameText, delegate ()
                    {
                        this.Object.Name = value;
                        
                    },false);
                }
            }
            public int NumModels
            {
                get { return BodyModels.Count(); }
            }

            public IList<BodyModelWrapper> BodyModels
            {
                get { return Object.BodyModels; }
            }

            /// <summary>
            /// True when every model is valid and complete. A distribution with no models counts as
            /// complete, because All over an empty list is true.
            /// </summary>
            public bool IsComplete
            {
                get { return BodyModels.All(x => x.IsValid() && x.ModelIsComplete); }
            }
        }

        /// <summary>
        /// Row object for the model grid. Its setters do not write directly; they call back into
        /// the editor, which runs the change as a task and restores the current cell.
        /// </summary>
        public class BodyModelController : WrapperController<BodyModelWrapper>
        {
            BodyDistributionWrapper m_bodyDistribution;
            BodyDistributionEditorWPF m_grid;
            public BodyModelController(BodyModelWrapper obj, BodyDistributionWrapper set, BodyDistributionEditorWPF dataGrid)
                : base(obj)
            {
                m_bodyDistribution = set;
                m_grid = dataGrid;
            }

            #region properties
            public string Name
            {
                // May or not need to validate
                get
                {
                    // An invalid model shows an empty name instead of reading its subject.
                    if (!this.Object.IsValid())
                        return "";

                    return this.Object.Subject.Name;
                }

                // May or may not need to validate object
                set
                {
                    this.DataGrid.CommitBodyModelName(this.Object, value);
                }
            }
            
            public BodyDistributionWrapper ParentBodyDistribution
            {
                get { return this.m_bodyDistribution; }
            }

            public string Materials
            {
                get
                {
                    // Null when the model's template is not valid; otherwise the materials text
                    // derived from that template.
                    return this.Object.TemplateWrapper.IsValid() ? TemplateData.GetMaterialsStringFromTemplate(this.Object.TemplateWrapper) : null;
                }
            }

            public TemplateWrapper TemplateWrapper
            {
                get
                {
                    if (!this.Object.IsValid())
                        return null;
                    return this.Object.TemplateWrapper;
                }

                // May or may not need to validate
                set
                {
                    // Null is ignored, so a null from the combo box never replaces the current
                    // template.
                    if (value != null)
                    {
                        this.DataGrid.CommitBodyModelTemplate(this.Object, value);
                    }
                }
            }

            
            public int ProbabilityWeight
            {
                // May or not need to validate
                get
                {
                    // Returns 0 for an invalid model.
                    if (!this.Object.IsValid())
                        return 0;
                    return this.Object.ProbabilityWeight;
                }

                // May or may not need to validate object
                set
                {
                    
                    this.DataGrid.CommitBodyModelProbWeight(this.Object, value);

                }
            }

            public bool IsComplete
            {
                get
                {
                    return this.Object.ModelIsComplete;
                }
            }

            public double MassFraction
            {
                get
                {
                    // Looked up in the parent distribution's probability table keyed by model,
                    // giving 0 when there is no parent or no entry.
                    if (m_bodyDistribution != null && m_bodyDistribution.ProbabillityTable.ContainsKey(this.Object))
                    {
                        return m_bodyDistribution.ProbabillityTable[this.Object];
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            public BodyDistributionEditorWPF DataGrid
            {
                get
                {
                    return this.m_grid;
                }
            }

            #endregion
        }
        #endregion


        /// <summary>
        /// Depth-first search of the visual tree. Each child is tested before its own subtree is
        /// searched, so the first match in that order is returned, or null if there is none.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                    return (T)child;

                T childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null)
                    return childOfChild;
            }

            return null;
        }

        /// <summary>
        /// Returns the cell at the given column index in a row, or null. If the presenter is
        /// missing it builds the row's template, and if the cell container was not generated it
        /// scrolls the column into view, retrying once each time.
        /// </summary>
        public static DataGridCell GetCell(DataGrid dataGrid, DataGridRow rowContainer, int column)
        {
            if (rowContainer != null)
            {
                DataGridCellsPresenter presenter = FindVisualChild<DataGridCellsPresenter>(rowContainer);

                if (presenter == null)
                {
                    rowContainer.ApplyTemplate();
                    presenter = FindVisualChild<DataGridCellsPresenter>(rowContainer);
                }
                if (presenter != null)
                {
                    DataGridCell cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;

                    if (cell == null)
                    {
                        dataGrid.ScrollIntoView(rowContainer, dataGrid.Columns[column]);
                        cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                    }
                    return cell;
                }
            }
            return null;
        }

        public static void SelectRowByIndex(DataGrid dataGrid, int rowIndex, int cellIndex = 0)
        {
            // Only full-row selection is supported; any other selection unit throws.
            if (!dataGrid.SelectionUnit.Equals(DataGridSelectionUnit.FullRow))
            {
                throw new ArgumentException("The SelectionUnit of the DataGrid must be set to FullRow.");
            }

            // Valid rows are 0 to Count-1; with 5 items, for example, both 5 and -1 throw.
            if (rowIndex < 0 || rowIndex > (dataGrid.Items.Count - 1))
            {
                throw new ArgumentException(string.Format("{0} is an invalid row index.", rowIndex));
            }

            if (dataGrid.SelectionUnit.Equals(DataGridSelectionMode.Extended))
            {
                dataGrid.SelectedItems.Clear();
            }
            else
            {
                dataGrid.SelectedItem = null;
            }

            // The item is selected before its container is fetched, because containers may not
            // exist for rows outside the visible area.
            object item = dataGrid.Items[rowIndex];
            dataGrid.SelectedItem = item;


            DataGridRow row = dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;

            // A virtualized row has no container until it is scrolled into view, so the lookup is
            // retried once after the scroll.
            if (row == null)
            {
                dataGrid.ScrollIntoView(item);
                row = dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
            }

            if (row != null)
            {
                // Focusing the cell puts keyboard focus back on the grid at the requested column.
                DataGridCell cell = BodyDistributionEditorWPF.GetCell(dataGrid, row, cellIndex);
                if (cell != null)
                    cell.Focus();
            }
        }
    }
}
