/*
 * Code-behind for a WPF user control that edits plot figures, their curves and the X and Y axes of
 * each curve for the active simulation. A full refresh runs through UpdateAllComponents: it loads
 * the document's dynamics objects, fills the axis search boxes, then rebuilds the figure list,
 * which rebuilds the curve list, which then reloads the options and axis tabs from the selected
 * curves. Edits made in the tabs go back to the model inside SpaceClaimUtils.ExecuteTask calls
 * that carry a resource label. The selection is kept as a figure id and a list of curve ids so it
 * survives each rebuild. Selection handlers are detached while code sets selections, so loading
 * values does not write them straight back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using Application = System.Windows.Application;
using UserControl = System.Windows.Controls.UserControl;

using SelsaTo.Wrappers.V1;
using ConstraintType = SelsaTo.Wrappers.V1.ConstraintWrapper.ConstraintType;
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using ImageFormat = System.Drawing.Imaging.ImageFormat;
using ListBox = System.Windows.Controls.ListBox;
using Rectangle = System.Windows.Shapes.Rectangle;
using PointF = System.Drawing.PointF;
using SizeF = System.Drawing.SizeF;
using ComboBox = System.Windows.Controls.ComboBox;

namespace SelsaTo {
  using System.Windows.Controls.Primitives;
  using LU = SelsaTo.Properties.Resources;
  using Forms = System.Windows.Forms;

  /// <summary>
  /// Interaction logic for PlotSetup.xaml
  /// </summary>
  public partial class PlotSetup : UserControl {

    /// <summary>
    /// Backing collection shared by FigureList and FigureFuzzySearch. SetFigures clears and refills
    /// it, so both controls show the same figures in the order the plot returns them.
    /// </summary>
    ObservableCollection<IPlotFigure> m_figures;
    /// <summary>
    /// Each read calls GetResourceImage again for Plus.png in the plot folder. The add-figure and
    /// add-curve properties load the same resource.
    /// </summary>
    public static ImageSource AddFigureImage { get { return SpaceClaimUtils.GetResourceImage("Plus.png", "plot/"); } }
    public static ImageSource AddCurveImage { get { return SpaceClaimUtils.GetResourceImage("Plus.png", "plot/"); } }

    // Info for multiple select
    bool m_ctrlHeld;
    /// <summary>
    /// These three flags are set in PlotSetup_KeyDown and cleared in PlotSetup_KeyUp. They let a
    /// later key press be combined into a Forms key code with Ctrl, Alt or Shift.
    /// </summary>
    bool m_shiftHeld;
    bool m_altHeld;
    /// <summary>
    /// The tab index seen last. TabController_SelectionChanged compares against it, so only a real
    /// tab switch commits names and reloads the tabs. It stays -1 until the constructor reads the
    /// starting index.
    /// </summary>
    int m_selectedTabIndex = -1;
    /// <summary>
    /// Id of the figure to reselect after the figure list is rebuilt. -1 means no figure, and no
    /// figure id will match it.
    /// </summary>
    int m_selectedFigureId = -1;
    /// <summary>
    /// Ids of the selected curves. CurveList_SelectionChangedInternal refills it, and SetFigures,
    /// UpdateCurves and SetObserverFrames copy it to restore the selection after a rebuild.
    /// </summary>
    List<string> m_selectedCurveIds = new List<string>();

    /// <summary>
    /// Reentrancy guard set while UpdateAllComponents runs. UpdateAxisFromRadioButton returns at
    /// once while it is set, so refilling the boxes cannot create or assign axes.
    /// </summary>
    bool m_ignoreUpdates;
    /// <summary>
    /// While set, CollisionSelectionChanged returns at once. It is raised while the collision boxes
    /// get new items or new selections from code.
    /// </summary>
    bool m_ignoreCollisionChange;
    /// <summary>
    /// Set while a change of collision body is being written for the X or Y axis. A tab reload
    /// during that write then picks the contact-forces entry in that axis box, even if the axis is
    /// not yet marked as contact forces.
    /// </summary>
    bool m_selectingBody_X;
    bool m_selectingBody_Y;
    /// <summary>
    /// Stored and returned by ParentVisible only; nothing else in this class reads it.
    /// </summary>
    bool m_parentVisible;
    /// <summary>
    /// While set, UpdateAxisFromRadioButton resolves its inputs but never creates or assigns an
    /// axis. UpdateAxisTabs raises it while it replays the axis box handlers to show the right
    /// panels.
    /// </summary>
    bool m_noAxisCreation;

    /// <summary>
    /// Fixed item for the axis, observer and collision search boxes: an optional custom object, an
    /// icon and a display name. A null object marks a pseudo entry such as time, contact forces,
    /// None, World or All. These entries are told apart by reference, so the instance in a box's
    /// list is the one that must be compared.
    /// </summary>
    class AxisElement {
      ICustomObject m_cObj;
      ImageSource m_image;
      string m_name;

      public AxisElement(ICustomObject cObj, ImageSource image, string name) {
        m_cObj = cObj;
        m_image = image;
        m_name = name;
      }

      public ICustomObject CustomObject {
        get {
          return m_cObj;
        }
      }

      public ImageSource Image {
        get {
          return m_image;
        }
      }

      public string Name {
        get {
          return m_name;
        }
      }

      /// <summary>
      /// Returns the name, so any control that shows items as plain text shows the display name.
      /// </summary>
      public override string ToString() {
        return Name;
      }
    };

    /// <summary>
    /// Pseudo entries that UpdateAxisFuzzySearches creates anew on each refresh. The handlers and
    /// UpdateAxisTabs compare against them by reference, so they must be the same instances that
    /// sit in the current item lists.
    /// </summary>
    AxisElement m_timeElement;
    AxisElement m_contactForcesElement;

    /// <summary>
    /// Clears the flags, hides every axis property panel and binds the figure list and search to
    /// m_figures. It also hooks the key handlers and sets the button states. The tab index is read
    /// last, so the first real tab change is detected.
    /// </summary>
    public PlotSetup() {
      m_figures = new ObservableCollection<IPlotFigure>();

      m_ignoreUpdates = false;
      m_ignoreCollisionChange = false;
      m_parentVisible = false;
      m_selectingBody_X = false;
      m_selectingBody_Y = false;
      m_noAxisCreation = false;

      InitializeComponent();

      ResetXVisibility();
      ResetYVisibility();

      // The X observer boxes start disabled. UpdateObserverFramesEnabledFromUnit enables them only
      // for vector units that support them.
      AxisXObserverRelativeSearch.IsEnabled = false;
      AxisXObserverFrameSearch.IsEnabled = false;

      RefreshButton.Content = LU.ApplyText;
      ClearPlotButton.Content = LU.ClearPlotText;

      FigureList.ItemsSource = m_figures;
      FigureFuzzySearch.ItemsSource = m_figures;
      FigureFuzzySearch.SelectionChanged += FigureFuzzySearch_SelectionChanged;
      // FigureFilter matches a figure by its own name or by the name of any of its curves.
      FigureFuzzySearch.ItemFilter = FigureFilter;

      CurveFuzzySearch.SelectionChanged += CurveFuzzySearch_SelectionChanged;

      // These handlers are on the control itself, so they see keys that bubble up from the lists
      // and text boxes inside it.
      KeyDown += PlotSetup_KeyDown;
      KeyUp += PlotSetup_KeyUp;

      Update();
      m_selectedTabIndex = TabController.SelectedIndex;
    }

    public void OpenFuzzySearch() {
      var open = ParentVisible;
    }

    public void CloseFuzzySearch() {
      AxisYFuzzySearch.IsDropDownOpen = false;
    }

    /// <summary>
    /// Commits pending figure and curve name edits before the parent closes. Each Finalize call
    /// writes only when the box text is non-empty and differs from the model.
    /// </summary>
    public void ParentClosing() {
      FinalizeFigureName();
      FinalizeCurveName();
    }

    public bool ParentVisible {
      get { return m_parentVisible; }
      set { m_parentVisible = value; }
    }

    /// <summary>
    /// Horizontal device scale of the composition target, for example 1.5 at 144 DPI. Before the
    /// control is attached, FromVisual yields null and the access throws. The catch then returns
    /// -1.0, which callers can test for.
    /// </summary>
    public double ScaleFactor {
      get {
        try {
          var matrix = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
          return matrix.M11;
        }
        catch (Exception) {
          return -1.0;
        }
      }
    }

    /// <summary>
    /// Selects a figure by id and then the given curves in it. The id is stored before
    /// UpdateAllComponents, so the rebuild selects that figure. Both list handlers are detached
    /// while item selection is set by hand. Then CurveList_SelectionChangedInternal runs once to
    /// record the ids and reload the tabs. Curves are marked only when the rebuild left a figure
    /// selected.
    /// </summary>
    public void SetSelection(IPlotFigure figure, List<string> curveIds) {
      m_selectedFigureId = figure.Id;
      UpdateAllComponents();
      FigureList.SelectionChanged -= FigureList_SelectionChanged;
      CurveList.SelectionChanged -= CurveList_SelectionChanged;
      if (FigureList.SelectedItem != null) {
        foreach (var item in CurveList.Items) {
          var lbItem = item as ListBoxItem;
          if (lbItem != null) {
            var curve = lbItem.Content as IPlotCurve;
            if (curve != null) {
              // Items whose id is missing are deselected, so the result is exactly the given set.
              // Header items hold strings and are skipped.
              if (curveIds.Contains(curve.Id)) {
                lbItem.IsSelected = true;
              }
              else {
                lbItem.IsSelected = false;
              }
            }
          }
        }
        CurveList_SelectionChangedInternal();
      }
      FigureList.SelectionChanged += FigureList_SelectionChanged;
      CurveList.SelectionChanged += CurveList_SelectionChanged;
    }

    void SelectAllWithTemplates() {
      bool markInstances = false;
      foreach (var item in CurveList.SelectedItems) {
        if (!(((item as ListBoxItem).Content as IPlotCurve).UseStoredData)) {
          markInstances = true;
        }
      }
      var curveIds = new List<string>();
      foreach (var item in CurveList.Items) {
        var lbItem = item as ListBoxItem;
        if (lbItem != null) {
          var curve = lbItem.Content as IPlotCurve;
          if (curve != null && (curve.UseStoredData == !markInstances)) {
            curveIds.Add(curve.Id);
          }
        }
      }
      var selectedFigure = FigureList.SelectedItem as IPlotFigure;
      if (selectedFigure != null)
        SetSelection(selectedFigure, curveIds);
      m_ctrlHeld = false;
      m_altHeld = false;
      m_shiftHeld = false;
    }

    /// <summary>
    /// Handles Delete and tracks modifier keys, so other key combinations can reach commands of the
    /// host application. Delete removes the selected figure when the figure list has keyboard focus
    /// or no curve is selected; otherwise it removes the selected curves. Each removal is one
    /// labelled task. The lists are then rebuilt and the old figure position is selected again.
    /// </summary>
    void PlotSetup_KeyDown(Object sender, KeyEventArgs e) {
      if (e == null) return;
      
      if (e.Key == Key.I) {
        var observers = new List<ObserverWrapper>();
        var curves = new List<IPlotCurve>();
        foreach (var item in CurveList.Items) {
          var listItem = item as ListBoxItem;
          if (listItem == null) continue;
          var curve = listItem.Content as IPlotCurve;
          if (curve == null) continue;
          if (curve.YAxis == null) continue;
          if (curve.YAxis.FrameObserver == null) continue;
          curves.Add(curve);
          observers.Add(curve.YAxis.FrameObserver);
        }
        Logger.Info(null, observers.Count().ToString()+curves.Count().ToString());
      }

      if (e.Key == Key.Delete) {
        var sim = SimulationController.ActiveSimulationOrNull;
        if (sim == null) return;
        var dos = StructureUtils.LoadDynamicsObjects(sim.Document);
        var figure = FigureList.SelectedItem as IPlotFigure;
        var idx = FigureList.SelectedIndex;
        // Focus on the figure list wins even when curves are selected, so Delete there always
        // targets the figure.
        if (FigureList.IsKeyboardFocusWithin || CurveList.SelectedItems == null || CurveList.SelectedItems.Count == 0) {
          SpaceClaimUtils.ExecuteTask(LU.RemovedFigureText, () => {
            if (figure != null) {
              dos.Plot.RemoveFigure(figure.Id);
            }
          });
        }
        else {
          SpaceClaimUtils.ExecuteTask(LU.RemovedCurveText, () => {
            var curveIds = new List<string>();
            foreach (var item in CurveList.SelectedItems) {
              var listItem = item as ListBoxItem;
              if (listItem != null) {
                var curve = listItem.Content as IPlotCurve;
                curveIds.Add(curve.Id);
              }
            }
            foreach (var curveId in curveIds) {
              dos.Plot.RemoveCurve(curveId, true);
            }
          });
          // The list still shows the removed curves until UpdateAllComponents rebuilds it.
          // Clearing the selection first fires the curve handler, which empties
          // m_selectedCurveIds, so the rebuild does not try to restore deleted ids.
          CurveList.SelectedItems.Clear();
        }
        UpdateAllComponents();
        if (figure != null) {
          // Reselects by position. After a figure is deleted, the figure that moved into its slot
          // becomes selected.
          FigureList.SelectedIndex = idx;
        }
      }
      else {
        // With Alt held, WPF reports Key.System and puts the real key in SystemKey, so both paths
        // read the real key.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        if (key == Key.LeftCtrl || key == Key.RightCtrl) {
          m_ctrlHeld = true;
        }
        else if (key == Key.LeftAlt || key == Key.RightAlt) {
          m_altHeld = true;
        }
        else if (key == Key.LeftShift || key == Key.RightShift) {
          m_shiftHeld = true;
        }
        else {
          // Plain typing and Shift-only input in a text box stay in the box. Only Ctrl or Alt
          // combinations are looked up as commands.
          if (e.OriginalSource is TextBoxBase && !m_ctrlHeld && !m_altHeld) return;
          // Builds a Forms key code with modifier bits, for example Ctrl+S gives Keys.S |
          // Keys.Control. The host's Command.GetCommand then returns the command bound to that
          // combination, or null.
          Forms.Keys keys = (Forms.Keys) KeyInterop.VirtualKeyFromKey(key);
          if (m_ctrlHeld) keys |= Forms.Keys.Control;
          if (m_altHeld) keys |= Forms.Keys.Alt;
          if (m_shiftHeld) keys |= Forms.Keys.Shift;
          var command = SpaceClaim.Api.V251.Command.GetCommand((Forms.Keys) keys);
          if (command != null) {
            // Pending name edits are committed before the command runs, so the command sees the
            // names. The modifier flags are then cleared, and the event is marked handled so it
            // goes no further.
            FinalizeCurveName();
            FinalizeFigureName();
            command.Execute();
            e.Handled = true;
            m_ctrlHeld = false;
            m_altHeld = false;
            m_shiftHeld = false;
          }
        }
      }
    }

    /// <summary>
    /// Clears only the flag of the released modifier. Other keys leave the flags unchanged.
    /// </summary>
    void PlotSetup_KeyUp(Object sender, KeyEventArgs e) {
      var key = e.Key == Key.System ? e.SystemKey : e.Key;
      if (key == Key.LeftCtrl || key == Key.RightCtrl) {
        m_ctrlHeld = false;
      }
      else if (key == Key.LeftAlt || key == Key.RightAlt) {
        m_altHeld = false;
      }
      else if (key == Key.LeftShift || key == Key.RightShift) {
        m_shiftHeld = false;
      }
    }

    /// <summary>
    /// Full refresh from the active simulation's document. The axis items are built first, so later
    /// steps can match selections against them. The figures come next, which also rebuild the
    /// curves and tabs, and the observer lists come last. m_ignoreUpdates blocks reentry and axis
    /// writes during the refresh, and is cleared again on the early return when no simulation is
    /// active.
    /// </summary>
    public void UpdateAllComponents() {
      if (m_ignoreUpdates) return;
      m_ignoreUpdates = true;
      var sim = SimulationController.ActiveSimulationOrNull;
      if (sim == null) {
        m_ignoreUpdates = false;
        return;
      }
      var dos = StructureUtils.LoadDynamicsObjects(sim.Document);
      var plotWrapper = dos.Plot;
      UpdateAxisFuzzySearches(dos);
      SetFigures(dos.Plot.Figures.ToList());
      SetObserverFrames(dos);
      TabController.SelectionChanged += TabController_SelectionChanged;
      m_ignoreUpdates = false;
    }

    /// <summary>
    /// SelectionChanged is a routed event, so it also arrives from lists and boxes inside the tabs.
    /// Comparing indexes keeps those from counting as tab switches. A real switch commits name
    /// edits and reloads the tabs.
    /// </summary>
    void TabController_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      if (m_selectedTabIndex != TabController.SelectedIndex) {
        FinalizeFigureName();
        FinalizeCurveName();
        m_selectedTabIndex = TabController.SelectedIndex;
        var sim = SimulationController.ActiveSimulationOrNull;
        if (sim != null) {
          var dos = StructureUtils.LoadDynamicsObjects(sim.Document);
          UpdateTabs(dos);
        }
      }
    }

    /// <summary>
    /// Fills the relative and frame observer boxes of both axes and preselects the observer shared
    /// by all selected curves. For each slot, the first selected curve sets the candidate subject,
    /// and any later curve that differs resets it to null. A null candidate shows None or World.
    /// For example, two curves with frame observers A and B show World. Handlers are detached while
    /// the selections are set, so nothing is written back.
    /// </summary>
    void SetObserverFrames(DynamicsObjects dos) {
      var xRelativeList = new List<AxisElement>();
      var xFrameList = new List<AxisElement>();
      // Works on a copy of the selected ids, so changes to m_selectedCurveIds during the loop
      // cannot affect it.
      var curves = new List<string>(m_selectedCurveIds);
      var allCurves = dos.Plot.Curves;
      var first = true;
      ICustomObject potentialXRelative = null;
      ICustomObject potentialYRelative = null;
      ICustomObject potentialXFrame = null;
      ICustomObject potentialYFrame = null;
      foreach (var curve in allCurves) {
        if (curves.Contains(curve.Id)) {
          if (first) {
            potentialXRelative = curve.XAxis == null || curve.XAxis.RelativeObserver == null ? null : curve.XAxis.RelativeObserver.Subject;
            potentialYRelative = curve.YAxis == null || curve.YAxis.RelativeObserver == null ? null : curve.YAxis.RelativeObserver.Subject;
            potentialXFrame = curve.XAxis == null || curve.XAxis.FrameObserver == null ? null : curve.XAxis.FrameObserver.Subject;
            potentialYFrame = curve.YAxis == null || curve.YAxis.FrameObserver == null ? null : curve.YAxis.FrameObserver.Subject;
            first = false;
          } else {
            var thisXRelative = curve.XAxis == null || curve.XAxis.RelativeObserver == null ? null : curve.XAxis.RelativeObserver.Subject;
            var thisYRelative = curve.YAxis == null || curve.YAxis.RelativeObserver == null ? null : curve.YAxis.RelativeObserver.Subject;
            var thisXFrame = curve.XAxis == null || curve.XAxis.FrameObserver == null ? null : curve.XAxis.FrameObserver.Subject;
            var thisYFrame = curve.YAxis == null || curve.YAxis.FrameObserver == null ? null : curve.YAxis.FrameObserver.Subject;
            // Reference comparison of the subjects. Once a slot is null it stays null, unless a
            // later curve also has null there.
            if (potentialXRelative != thisXRelative) potentialXRelative = null;
            if (potentialYRelative != thisYRelative) potentialYRelative = null;
            if (potentialXFrame != thisXFrame) potentialXFrame = null;
            if (potentialYFrame != thisYFrame) potentialYFrame = null;
          }
        }
      }
      // None and World have no object. As separate instances, the sorts below can pin each one
      // first by reference.
      var noneElement = new AxisElement(null, null, LU.None);
      var worldElement = new AxisElement(null, null, LU.World);
      xRelativeList.Add(noneElement);
      xFrameList.Add(worldElement);
      var xRelative = noneElement;
      var yRelative = noneElement;
      var xFrame = worldElement;
      var yFrame = worldElement;
      // One element per observer goes into both lists. The X and Y boxes share these lists, so a
      // candidate subject matches the same instance in either box.
      foreach (var option in dos.Observers) {
        var elem = new AxisElement(option.Subject, null, option.Name);
        xRelativeList.Add(elem);
        xFrameList.Add(elem);
        if (option.Subject == potentialXRelative) xRelative = elem;
        if (option.Subject == potentialYRelative) yRelative = elem;
        if (option.Subject == potentialXFrame) xFrame = elem;
        if (option.Subject == potentialYFrame) yFrame = elem;
      }
      // Pins None first and then sorts by name, for example [Obs2, None, Obs1] becomes [None,
      // Obs1, Obs2]. The frame list does the same with World.
      xRelativeList.Sort((a, b) => {
        if (noneElement == a) return -1;
        if (noneElement == b) return 1;
        return a.Name.CompareTo(b.Name);
      });
      xFrameList.Sort((a, b) => {
        if (worldElement == a) return -1;
        if (worldElement == b) return 1;
        return a.Name.CompareTo(b.Name);
      });
      AxisXObserverRelativeSearch.ItemsSource = xRelativeList;
      AxisYObserverRelativeSearch.ItemsSource = xRelativeList;
      AxisXObserverFrameSearch.ItemsSource = xFrameList;
      AxisYObserverFrameSearch.ItemsSource = xFrameList;
      AxisXObserverRelativeSearch.SelectionChanged -= AxisXObserverSearch_SelectionChanged;
      AxisYObserverRelativeSearch.SelectionChanged -= AxisYObserverSearch_SelectionChanged;
      AxisXObserverFrameSearch.SelectionChanged -= AxisXObserverFrameSearch_SelectionChanged;
      AxisYObserverFrameSearch.SelectionChanged -= AxisYObserverFrameSearch_SelectionChanged;
      AxisXObserverRelativeSearch.SelectedItem = xRelative;
      AxisYObserverRelativeSearch.SelectedItem = yRelative;
      AxisXObserverFrameSearch.SelectedItem = xFrame;
      AxisYObserverFrameSearch.SelectedItem = yFrame;
      AxisXObserverRelativeSearch.SelectionChanged += AxisXObserverSearch_SelectionChanged;
      AxisYObserverRelativeSearch.SelectionChanged += AxisYObserverSearch_SelectionChanged;
      AxisXObserverFrameSearch.SelectionChanged += AxisXObserverFrameSearch_SelectionChanged;
      AxisYObserverFrameSearch.SelectionChanged += AxisYObserverFrameSearch_SelectionChanged;
    }

    /// <summary>
    /// Refills m_figures and reselects the figure whose id equals m_selectedFigureId, or the only
    /// figure when there is exactly one. The selected curve ids are copied first, because
    /// UpdateCurves may overwrite the list it is given. The figure handler is detached so the
    /// refill does not record a transient selection.
    /// </summary>
    void SetFigures(List<IPlotFigure> figures) {
      FigureList.SelectionChanged -= FigureList_SelectionChanged;
      var lastSelectedFigure = m_selectedFigureId;
      var curveIds = new List<string>(m_selectedCurveIds);
      m_figures.Clear();
      IPlotFigure newSelectedFigure = null;
      foreach (var figure in figures) {
        m_figures.Add(figure);
        if (figure.Id == lastSelectedFigure)
          newSelectedFigure = figure;
      }
      // A single figure is always selected, even when the stored id was -1 or pointed at a deleted
      // figure.
      if (m_figures.Count == 1) {
        newSelectedFigure = m_figures[0];
      }
      // null clears the selection when the stored id is gone and more than one figure remains. The
      // curve list is then emptied.
      FigureList.SelectedItem = newSelectedFigure;
      UpdateCurves(newSelectedFigure, curveIds);
      FigureList.SelectionChanged += FigureList_SelectionChanged;
    }

    /// <summary>
    /// Rebuilds the curve list of the figure selected now, keeping the selected curves by their
    /// stored ids.
    /// </summary>
    void UpdateCurves() {
      var selectedFigure = FigureList.SelectedItem as IPlotFigure;
      var curveIds = new List<string>(m_selectedCurveIds);
      UpdateCurves(selectedFigure, curveIds);
      FigureList.SelectedItem = selectedFigure;
    }

    /// <summary>
    /// Gathers the curves of the figure. With exactly one curve, that curve is selected whatever
    /// was selected before: ids [a, b] and a single curve c give [c]. With no figure, the curve
    /// list ends up empty.
    /// </summary>
    void UpdateCurves(IPlotFigure selectedFigure, List<string> ids) {
      var curves = new List<IPlotCurve>();
      if (selectedFigure != null) {
        foreach (var curve in selectedFigure.Curves)
          curves.Add(curve);
      }
      if (curves.Count == 1) {
        ids.Clear();
        ids.Add(curves[0].Id);
      }
      SetCurves(curves, ids);
    }

    /// <summary>
    /// Rebuilds CurveList as up to two groups. Templates are curves that do not use stored data,
    /// and instances are curves that do. Each group gets a bold label and a separator that cannot
    /// be clicked or focused. Every curve sits in a ListBoxItem, which is why other methods read
    /// ListBoxItem.Content. Finally the handler is reattached, and
    /// CurveList_SelectionChangedInternal records the ids and reloads the tabs.
    /// </summary>
    void SetCurves(List<IPlotCurve> curves, List<string> selectedIDs) {
      CurveList.SelectionChanged -= CurveList_SelectionChanged;
      CurveList.Items.Clear();
      var templates = new List<ListBoxItem>();
      var instances = new List<ListBoxItem>();
      foreach (var curve in curves) {
        var lbi = new ListBoxItem();
        lbi.Content = curve;
        if (selectedIDs.Contains(curve.Id)) {
          lbi.IsSelected = true;
        }
        if (curve.UseStoredData == false) {
          // Templates that are not archived are shown in italics.
          if (!curve.Archived) {
            lbi.FontStyle = FontStyles.Italic;
          }
          templates.Add(lbi);
        } else {
          instances.Add(lbi);
        }
      }
      // Each group holds one kind only, so the stored-data tests never decide here. The order
      // comes from curve Index; for example, indexes 3, 1, 2 become 1, 2, 3.
      templates.Sort((lb1, lb2) => {
        var c1 = lb1.Content as IPlotCurve;
        var c2 = lb2.Content as IPlotCurve;
        if (c1.UseStoredData && !c2.UseStoredData) {
          return 1;
        }
        if (!c1.UseStoredData && c2.UseStoredData) {
          return -1;
        }
        return c1.Index.CompareTo(c2.Index);
      });
      instances.Sort((lb1, lb2) => {
        var c1 = lb1.Content as IPlotCurve;
        var c2 = lb2.Content as IPlotCurve;
        if (c1.UseStoredData && !c2.UseStoredData) {
          return 1;
        }
        if (!c1.UseStoredData && c2.UseStoredData) {
          return -1;
        }
        return c1.Index.CompareTo(c2.Index);
      });
      if (templates.Count > 0) {
        var lbi = new ListBoxItem();
        lbi.Content = LU.TemplatesText;
        lbi.FontWeight = FontWeights.Bold;
        // Label and separator are not meant to be selected. If a separator still ends up selected,
        // CurveList_SelectionChangedInternal clears the whole selection.
        lbi.IsHitTestVisible = false;
        lbi.Focusable = false;
        CurveList.Items.Add(lbi);
        var sep = new Separator();
        sep.IsHitTestVisible = false;
        sep.Focusable = false;
        CurveList.Items.Add(sep);
        foreach (var template in templates) {
          CurveList.Items.Add(template);
        }
      }
      if (instances.Count > 0) {
        var lbi = new ListBoxItem();
        lbi.Content = LU.InstancesText;
        lbi.FontWeight = FontWeights.Bold;
        lbi.IsHitTestVisible = false;
        lbi.Focusable = false;
        CurveList.Items.Add(lbi);
        var sep = new Separator();
        sep.IsHitTestVisible = false;
        sep.Focusable = false;
        CurveList.Items.Add(sep);
        foreach (var instance in instances) {
          CurveList.Items.Add(instance);
        }
      }
      CurveList.SelectionChanged += CurveList_SelectionChanged;
      CurveList_SelectionChangedInternal();
    }

    /// <summary>
    /// Builds three item lists. All axis sources for the X and Y boxes are time, contact forces,
    /// constraints, rigid bodies, conveyor belts and observers. First collision bodies are rigid
    /// bodies plus granular bodies. Second collision bodies are the All entry, rigid bodies and
    /// granular bodies. Time and contact forces are new instances on each call, kept in fields so
    /// other methods can recognise them.
    /// </summary>
    void UpdateAxisFuzzySearches(DynamicsObjects dos) {
      var elements = new List<AxisElement>();
      var rigidBodyElements = new List<AxisElement>();
      var collisionElements = new List<AxisElement>();
      var image = SpaceClaimUtils.GetResourceImage("Clock.png", "common/");
      m_timeElement = new AxisElement(null, image, LU.OperationTimeText);
      elements.Add(m_timeElement);
      image = SpaceClaimUtils.GetResourceImage("ContactForces16x16.png", "common/");
      m_contactForcesElement = new AxisElement(null, image, LU.ContactForcesText);
      elements.Add(m_contactForcesElement);

      image = SpaceClaimUtils.GetResourceImage("RigidBodyGroup.png", "structure/");
      // All has no object, so picking it as the second body stores a null contact.
      var allElement = new AxisElement(null, image, LU.AllText);
      collisionElements.Add(allElement);

      foreach (var constraint in dos.Constraints) {
        elements.Add(new AxisElement(constraint.Subject, constraint.IndexImage, constraint.Name));
      }
      foreach (var rigidBody in dos.RigidBodies) {
        image = SpaceClaimUtils.GetResourceImage("RigidBody16x16.png", "common/");
        var element = new AxisElement(rigidBody.Subject, image, rigidBody.Name);
        elements.Add(element);
        rigidBodyElements.Add(element);
        collisionElements.Add(element);
      }
      foreach (var conveyor in dos.ConveyorBelts) {
        image = SpaceClaimUtils.GetResourceImage("ConveyorBelt16x16.png", "common/");
        elements.Add(new AxisElement(conveyor.Subject, image, conveyor.Name));
      }
      foreach (var observer in dos.Observers) {
        image = SpaceClaimUtils.GetResourceImage("ObserverFrame.png", "structure/");
        elements.Add(new AxisElement(observer.Subject, image, observer.Name));
      }

      ParticleSystemWrapper granularMass = null;
      // Granular bodies are offered only with the granular licence and at least one particle
      // system. Only the first system is used, under a fixed display name, and it joins the
      // collision lists but not the axis list.
      if (LicenseControl.IsGranularEnabled && dos.ParticleSystems.Count > 0) {
        granularMass = dos.ParticleSystems.First();
        if (granularMass != null) {
          image = SpaceClaimUtils.GetResourceImage("Emitter16x16.png", "common/");
          var granularElement = new AxisElement(granularMass.Subject, image, "Granular Bodies");
          rigidBodyElements.Add(granularElement);
          collisionElements.Add(granularElement);
        }
      }

      // Time first, then contact forces, then by name. For example, [Hinge1, ContactForces, Body,
      // Time] becomes [Time, ContactForces, Body, Hinge1].
      elements.Sort((a, b) => {
        if (m_timeElement == a) return -1;
        if (m_timeElement == b) return 1;
        if (m_contactForcesElement == a) return -1;
        if (m_contactForcesElement == b) return 1;
        return a.Name.CompareTo(b.Name);
      });
      // Pins All first. rigidBodyElements never holds All, so for that list this is a plain name
      // sort.
      Comparison<AxisElement> allTemplateComparer = (a, b) => {
        if (allElement == a) return -1;
        if (allElement == b) return 1;
        return a.Name.CompareTo(b.Name);
      };
      rigidBodyElements.Sort(allTemplateComparer);
      collisionElements.Sort(allTemplateComparer);
      // Handlers are detached while the item sources are swapped, so a dropped selection is not
      // treated as a user's choice of axis.
      AxisXFuzzySearch.SelectionChanged -= AxisXFuzzySearch_SelectionChanged;
      AxisYFuzzySearch.SelectionChanged -= AxisYFuzzySearch_SelectionChanged;
      AxisXFuzzySearch.ItemsSource = elements;
      AxisYFuzzySearch.ItemsSource = elements;
      AxisXFuzzySearch.SelectionChanged += AxisXFuzzySearch_SelectionChanged;
      AxisYFuzzySearch.SelectionChanged += AxisYFuzzySearch_SelectionChanged;

      AxisXFirstCollisionSearch.SelectionChanged -= AxisXCollisionSearch_SelectionChanged;
      AxisXSecondCollisionSearch.SelectionChanged -= AxisXCollisionSearch_SelectionChanged;
      AxisYFirstCollisionSearch.SelectionChanged -= AxisYCollisionSearch_SelectionChanged;
      AxisYSecondCollisionSearch.SelectionChanged -= AxisYCollisionSearch_SelectionChanged;
      // Both detaching and the flag keep the new items from being written back as a change of
      // collision body.
      m_ignoreCollisionChange = true;
      AxisXFirstCollisionSearch.ItemsSource = rigidBodyElements;
      AxisYFirstCollisionSearch.ItemsSource = rigidBodyElements;
      AxisXSecondCollisionSearch.ItemsSource = collisionElements;
      AxisYSecondCollisionSearch.ItemsSource = collisionElements;
      m_ignoreCollisionChange = false;
      AxisXFirstCollisionSearch.SelectionChanged += AxisXCollisionSearch_SelectionChanged;
      AxisXSecondCollisionSearch.SelectionChanged += AxisXCollisionSearch_SelectionChanged;
      AxisYFirstCollisionSearch.SelectionChanged += AxisYCollisionSearch_SelectionChanged;
      AxisYSecondCollisionSearch.SelectionChanged += AxisYCollisionSearch_SelectionChanged;
    }

    /// <summary>
    /// The options tab is loaded before the axis tabs. Both read only the current selection in
    /// CurveList.
    /// </summary>
    void UpdateTabs(DynamicsObjects dos) {
      UpdateOptionsTab();
      UpdateAxisTabs(dos);
    }

    void SetCurveOptionsVisible(bool visible) {
      var vis = visible ? Visibility.Visible : Visibility.Hidden;
      CurveOptionsNameBlock.Visibility = vis;
      CurveOptionsNameBox.Visibility = vis;
      CurveOptionsTextBox.Visibility = vis;
      CurveOptionsColorBlock.Visibility = vis;
      CurveOptionsColorPicker.Visibility = vis;
    }

    void SetFigureOptionsVisible(bool visible) {
      var vis = visible ? Visibility.Visible : Visibility.Hidden;
      FigureOptionsNameBlock.Visibility = vis;
      FigureOptionsNameBox.Visibility = vis;
      FigureOptionsTextBox.Visibility = vis;
    }

    /// <summary>
    /// Enables or disables all curve option widgets together. UpdateOptionsTab then adjusts the
    /// name box and picker on their own.
    /// </summary>
    void SetCurveOptionsEnabled(bool enabled) {
      CurveOptionsNameBlock.IsEnabled = enabled;
      CurveOptionsNameBox.IsEnabled = enabled;
      CurveOptionsTextBox.IsEnabled = enabled;
      CurveOptionsColorBlock.IsEnabled = enabled;
      CurveOptionsColorPicker.IsEnabled = enabled;
    }

    /// <summary>
    /// Loads the options tab from the selection. The figure name box is editable only when a figure
    /// is selected. Each shared curve value keeps the first curve's value and falls back as soon as
    /// another curve differs: an empty name, black, and -1 for line type and symbol. For example,
    /// two curves named Speed, one red and one blue, show Speed and black.
    /// </summary>
    void UpdateOptionsTab() {
      bool curvesSelected = (CurveList.SelectedItems != null && CurveList.SelectedItems.Count != 0);
      SetCurveOptionsEnabled(curvesSelected);

      if (FigureList.SelectedItem != null) {
        FigureOptionsNameBox.Text = (FigureList.SelectedItem as IPlotFigure).Name;
        FigureOptionsNameBox.IsReadOnly = false;
      }
      else {
        FigureOptionsNameBox.IsReadOnly = true;
      }

      var commonName = "";
      var commonColor = System.Drawing.Color.Black;
      int commonLineType = -1;
      int commonLineSymbol = -1;
      bool markFirst = true;
      if (CurveList.SelectedItems.Count > 0) {
        foreach (var item in CurveList.SelectedItems) {
          var curve = (item as ListBoxItem).Content as IPlotCurve;
          if (curve != null) {
            if (markFirst) {
              commonName = curve.Name;
              commonColor = curve.Color;
              commonLineType = curve.LineType;
              commonLineSymbol = curve.LineSymbol;
              markFirst = false;
            }
            else {
              if (commonName != curve.Name) {
                commonName = "";
              }
              if (commonColor != curve.Color) {
                commonColor = System.Drawing.Color.Black;
              }
              if (commonLineType != curve.LineType) {
                commonLineType = -1;
              }
              if (commonLineSymbol != curve.LineSymbol) {
                commonLineSymbol = -1;
              }
            }
          }
        }
      }
      CurveOptionsNameBox.Text = commonName;
      // The picker handler is detached while the shown colour is set, so loading does not recolour
      // the curves.
      CurveOptionsColorPicker.SelectedColorChanged -= OptionsColorPicker_SelectedColorChanged;
      CurveOptionsColorPicker.SelectedColor = System.Windows.Media.Color.FromArgb(commonColor.A, commonColor.R, commonColor.G, commonColor.B);
      CurveOptionsColorPicker.SelectedColorChanged += OptionsColorPicker_SelectedColorChanged;
      // Without a selected curve, the name box is read-only and the picker is disabled, so there
      // is nothing to write back to.
      if (CurveList.SelectedItems.Count > 0) {
        CurveOptionsNameBox.IsReadOnly = false;
        CurveOptionsColorPicker.IsEnabled = true;
      }
      else {
        CurveOptionsNameBox.IsReadOnly = true;
        CurveOptionsColorPicker.IsEnabled = false;
      }
    }

    /// <summary>
    /// Loads both axis tabs from the selected curves, and disables both tabs when none is selected.
    /// An axis is shown only when every selected curve has an axis with the same Index; otherwise
    /// all of its boxes are cleared. Every axis handler is detached while the boxes are set.
    /// Afterwards the axis box handlers are replayed with m_noAxisCreation raised, so the matching
    /// panel appears without any write.
    /// </summary>
    void UpdateAxisTabs(DynamicsObjects dos) {
      if (CurveList.SelectedItems == null || CurveList.SelectedItems.Count == 0) {
        XAxisContent.IsEnabled = false;
        YAxisContent.IsEnabled = false;
        return;
      }
      XAxisContent.IsEnabled = true;
      YAxisContent.IsEnabled = true;
      IPlotAxis xAxis = null;
      IPlotAxis yAxis = null;
      bool markFirst = true;
      bool hasStoredData = false;
      AxisXFuzzySearch.SelectionChanged -= AxisXFuzzySearch_SelectionChanged;
      AxisYFuzzySearch.SelectionChanged -= AxisYFuzzySearch_SelectionChanged;
      AxisXObserverRelativeSearch.SelectionChanged -= AxisXObserverSearch_SelectionChanged;
      AxisYObserverRelativeSearch.SelectionChanged -= AxisYObserverSearch_SelectionChanged;
      AxisXObserverFrameSearch.SelectionChanged -= AxisXObserverFrameSearch_SelectionChanged;
      AxisYObserverFrameSearch.SelectionChanged -= AxisYObserverFrameSearch_SelectionChanged;
      AxisXFirstCollisionSearch.SelectionChanged -= AxisXCollisionSearch_SelectionChanged;
      AxisXSecondCollisionSearch.SelectionChanged -= AxisXCollisionSearch_SelectionChanged;
      AxisYFirstCollisionSearch.SelectionChanged -= AxisYCollisionSearch_SelectionChanged;
      AxisYSecondCollisionSearch.SelectionChanged -= AxisYCollisionSearch_SelectionChanged;
      m_ignoreCollisionChange = true;
      foreach (var item in CurveList.SelectedItems) {
        var curve = (item as ListBoxItem).Content as IPlotCurve;
        if (curve.UseStoredData) hasStoredData = true;
        if (markFirst) {
          xAxis = curve.XAxis;
          yAxis = curve.YAxis;
          markFirst = false;
        }
        else {
          // A missing axis on any curve also clears the result. For example, X axis indexes 4, 4,
          // 7 give null, and the X boxes show nothing.
          if (xAxis == null || curve.XAxis == null || curve.XAxis.Index != xAxis.Index) {
            xAxis = null;
          }
          if (yAxis == null || curve.YAxis == null || curve.YAxis.Index != yAxis.Index) {
            yAxis = null;
          }
        }
      }
      if (xAxis == null || xAxis.Object == null) {
        AxisXFuzzySearch.SelectedItem = null;
        AxisXObserverFrameSearch.SelectedItem = null;
        AxisXObserverRelativeSearch.SelectedItem = null;
        AxisXFirstCollisionSearch.SelectedItem = null;
        AxisXSecondCollisionSearch.SelectedItem = null;
      }
      else {
        // The operators group as time-match, then contact-forces-match, then object-match. The
        // time entry fits a simulation-object axis without contact forces. The contact-forces
        // entry fits a simulation axis with contact forces, or any axis while a body is being
        // chosen. break keeps the first fitting entry in sorted order.
        foreach (AxisElement item in AxisXFuzzySearch.Items) {
          if ((item == m_timeElement && xAxis.Object.Type == SimulationWrapper.Type && !xAxis.ContactForces)
              || item == m_contactForcesElement && ((xAxis.Object.Type == SimulationWrapper.Type && xAxis.ContactForces) || m_selectingBody_X)
              || item.CustomObject == xAxis.Object) {
            AxisXFuzzySearch.SelectedItem = item;
            break;
          }
        }
        // None and World have no object, so an axis without an observer selects them.
        foreach (AxisElement item in AxisXObserverFrameSearch.Items) {
          if (item.CustomObject == (xAxis.FrameObserver == null ? null : xAxis.FrameObserver.Subject)) {
            AxisXObserverFrameSearch.SelectedItem = item;
          }
        }
        foreach (AxisElement item in AxisXObserverRelativeSearch.Items) {
          if (item.CustomObject == (xAxis.RelativeObserver == null ? null : xAxis.RelativeObserver.Subject)) {
            AxisXObserverRelativeSearch.SelectedItem = item;
          }
        }
        // Collision boxes match the stored contact object by reference. No match leaves the box's
        // earlier selection in place.
        foreach (AxisElement item in AxisXFirstCollisionSearch.Items) {
          if (item.CustomObject == xAxis.FirstContact) {
            AxisXFirstCollisionSearch.SelectedItem = item;
          }
        }
        foreach (AxisElement item in AxisXSecondCollisionSearch.Items) {
          if (item.CustomObject == xAxis.SecondContact) {
            AxisXSecondCollisionSearch.SelectedItem = item;
          }
        }
      }

      if (yAxis == null || yAxis.Object == null) {
        AxisYFuzzySearch.SelectedItem = null;
        AxisYObserverFrameSearch.SelectedItem = null;
        AxisYObserverRelativeSearch.SelectedItem = null;
        AxisYFirstCollisionSearch.SelectedItem = null;
        AxisYSecondCollisionSearch.SelectedItem = null;
      }
      else {
        foreach (AxisElement item in AxisYFuzzySearch.Items) {
          if ((item == m_timeElement && yAxis.Object.Type == SimulationWrapper.Type && !yAxis.ContactForces)
              || item == m_contactForcesElement && ((yAxis.Object.Type == SimulationWrapper.Type && yAxis.ContactForces) || m_selectingBody_Y)
              || item.CustomObject == yAxis.Object) {
            AxisYFuzzySearch.SelectedItem = item;
            break;
          }
        }
        foreach (AxisElement item in AxisYObserverFrameSearch.Items) {
          if (item.CustomObject == (yAxis.FrameObserver == null ? null : yAxis.FrameObserver.Subject)) {
            AxisYObserverFrameSearch.SelectedItem = item;
          }
        }
        foreach (AxisElement item in AxisYObserverRelativeSearch.Items) {
          if (item.CustomObject == (yAxis.RelativeObserver == null ? null : yAxis.RelativeObserver.Subject)) {
            AxisYObserverRelativeSearch.SelectedItem = item;
          }
        }
        foreach (AxisElement item in AxisYFirstCollisionSearch.Items) {
          if (item.CustomObject == yAxis.FirstContact) {
            AxisYFirstCollisionSearch.SelectedItem = item;
          }
        }
        foreach (AxisElement item in AxisYSecondCollisionSearch.Items) {
          if (item.CustomObject == yAxis.SecondContact) {
            AxisYSecondCollisionSearch.SelectedItem = item;
          }
        }
      }
      // The radio buttons are set while the handlers are still detached and the collision guard is
      // raised, so they cause no axis writes.
      SelectCurrentTrack(xAxis, yAxis, dos);
      m_ignoreCollisionChange = false;
      AxisXFuzzySearch.SelectionChanged += AxisXFuzzySearch_SelectionChanged;
      AxisYFuzzySearch.SelectionChanged += AxisYFuzzySearch_SelectionChanged;
      AxisXObserverRelativeSearch.SelectionChanged += AxisXObserverSearch_SelectionChanged;
      AxisYObserverRelativeSearch.SelectionChanged += AxisYObserverSearch_SelectionChanged;
      AxisXObserverFrameSearch.SelectionChanged += AxisXObserverFrameSearch_SelectionChanged;
      AxisYObserverFrameSearch.SelectionChanged += AxisYObserverFrameSearch_SelectionChanged;
      AxisXFirstCollisionSearch.SelectionChanged += AxisXCollisionSearch_SelectionChanged;
      AxisXSecondCollisionSearch.SelectionChanged += AxisXCollisionSearch_SelectionChanged;
      AxisYFirstCollisionSearch.SelectionChanged += AxisYCollisionSearch_SelectionChanged;
      AxisYSecondCollisionSearch.SelectionChanged += AxisYCollisionSearch_SelectionChanged;
      // The calls pass null arguments because the handlers read only the boxes. With
      // m_noAxisCreation set, they just show the right panel and set its observer boxes' state.
      m_noAxisCreation = true;
      AxisXFuzzySearch_SelectionChanged(null, null);
      AxisYFuzzySearch_SelectionChanged(null, null);
      m_noAxisCreation = false;
      // Stored-data curves are read-only, so even a mixed selection leaves both axis tabs
      // disabled, though they still show the shared axes.
      if (hasStoredData) {
        XAxisContent.IsEnabled = false;
        YAxisContent.IsEnabled = false;
      }
    }

    /// <summary>
    /// Sets the radio buttons in every property panel of both axes. The panel that fits the object
    /// of the axis selects the button for the call string of the axis; every other panel gets an
    /// empty string. The kinds are rigid body, conveyor belt, each constraint type, observer and
    /// contact forces. The button info chosen last decides which observer boxes are enabled, with
    /// magnitude when the call string contains "magnitude".
    /// </summary>
    void SelectCurrentTrack(IPlotAxis xAxis, IPlotAxis yAxis, DynamicsObjects dos) {
      // need 2 copies of all this because x and y may
      // be different!
      var xUnit = "";
      var xVectorPart = false;
      RigidBodyWrapper xRigidBody = null;
      ConstraintWrapper xConstraint = null;
      ConveyorBeltWrapper xConveyorBelt = null;
      ObserverWrapper xObserverFrame = null;
      GeneratedRadioButtonControl.ButtonInfo xCheckedButton = null;
      
      if (xAxis != null && xAxis.Object != null) {
        xUnit = xAxis.CallString;
        // Each buffered lookup gives the wrapper of that kind for the object. The non-null results
        // below decide which panels select a button.
        xRigidBody = dos.GetBufferedRigidBodyWrapper(xAxis.Object);
        xConstraint = dos.GetBufferedConstraintWrapper(xAxis.Object);
        xConveyorBelt = dos.GetBufferedConveyorBeltWrapper(xAxis.Object);
        xObserverFrame = dos.GetBufferedObserverWrapper(xAxis.Object);
        var simObject = dos.SimWrapper.Subject;
        var master = xAxis.Object.Master;
        xVectorPart = xAxis.ContactForces;
      }

      if (xRigidBody != null) {
        xCheckedButton = AxisXRigidBodyControl.SelectRadioButton(xAxis.CallString);
      } else {
        AxisXRigidBodyControl.SelectRadioButton("");
      }

      if (xConveyorBelt != null) {
        xCheckedButton = AxisXConveyorBeltControl.SelectRadioButton(xAxis.CallString);
      }
      else {
        AxisXConveyorBeltControl.SelectRadioButton("");
      }

      if (xConstraint != null) {
        // Only the panel for the constraint's own type selects a button. For example, a hinge
        // selects in the hinge panel and clears the lock, prismatic, cylindrical, ball and spring
        // panels.
        if (xConstraint.CType == ConstraintType.HINGE) {
          xCheckedButton = AxisXHingeControl.SelectRadioButton(xAxis.CallString);
        }
        else {
          AxisXHingeControl.SelectRadioButton("");
        }

        if (xConstraint.CType == ConstraintType.LOCK) {
          xCheckedButton = AxisXLockControl.SelectRadioButton(xAxis.CallString);
        }
        else {
          AxisXLockControl.SelectRadioButton("");
        }

        if (xConstraint.CType == ConstraintType.PRISMATIC) {
          xCheckedButton = AxisXPrismaticControl.SelectRadioButton(xAxis.CallString);
        }
        else {
          AxisXPrismaticControl.SelectRadioButton("");
        }

        if (xConstraint.CType == ConstraintType.CYLINDRICAL) {
          xCheckedButton = AxisXCylindricalControl.SelectRadioButton(xAxis.CallString);
        }
        else {
          AxisXCylindricalControl.SelectRadioButton("");
        }

        if (xConstraint.CType == ConstraintType.BALL) {
          xCheckedButton = AxisXBallJointControl.SelectRadioButton(xAxis.CallString);
        }
        else {
          AxisXBallJointControl.SelectRadioButton("");
        }

        if (xConstraint.CType == ConstraintType.DISTANCE) {
          xCheckedButton = AxisXSpringControl.SelectRadioButton(xAxis.CallString);
        }
        else {
          AxisXSpringControl.SelectRadioButton("");
        }
      } else {
        AxisXHingeControl.SelectRadioButton("");
        AxisXLockControl.SelectRadioButton("");
        AxisXPrismaticControl.SelectRadioButton("");
        AxisXCylindricalControl.SelectRadioButton("");
        AxisXBallJointControl.SelectRadioButton("");
        AxisXSpringControl.SelectRadioButton("");
      }

      if (xObserverFrame != null) {
        xCheckedButton = AxisXObserverFrameControl.SelectRadioButton(xAxis.CallString);
      } else {
        AxisXObserverFrameControl.SelectRadioButton("");
      }

      // Contact forces are decided by the flag of the axis, not by its object. As the last
      // assignment, this one wins for the returned button.
      if (xVectorPart) {
        xCheckedButton = AxisXContactForcesControl.SelectRadioButton(xAxis.CallString);
      } else {
        AxisXContactForcesControl.SelectRadioButton("");
      }



      var yUnit = "";
      var yVectorPart = false;
      RigidBodyWrapper yRigidBody = null;
      ConstraintWrapper yConstraint = null;
      ConveyorBeltWrapper yConveyorBelt = null;
      ObserverWrapper yObserverFrame = null;
      GeneratedRadioButtonControl.ButtonInfo yCheckedButton = null;

      if (yAxis != null && yAxis.Object != null) {
        yUnit = yAxis.CallString;
        yRigidBody = dos.GetBufferedRigidBodyWrapper(yAxis.Object);
        yConstraint = dos.GetBufferedConstraintWrapper(yAxis.Object);
        yConveyorBelt = dos.GetBufferedConveyorBeltWrapper(yAxis.Object);
        yObserverFrame = dos.GetBufferedObserverWrapper(yAxis.Object);
        var simObject = dos.SimWrapper.Subject;
        var master = yAxis.Object.Master;
        yVectorPart = yAxis.ContactForces;
      }

      if (yRigidBody != null) {
        yCheckedButton = AxisYRigidBodyControl.SelectRadioButton(yAxis.CallString);
      } else {
        AxisYRigidBodyControl.SelectRadioButton("");
      }

      if (yConveyorBelt != null) {
        yCheckedButton = AxisYConveyorBeltControl.SelectRadioButton(yAxis.CallString);
      }
      else {
        AxisYConveyorBeltControl.SelectRadioButton("");
      }

      if (yConstraint != null) {
        if (yConstraint.CType == ConstraintType.HINGE) {
          yCheckedButton = AxisYHingeControl.SelectRadioButton(yAxis.CallString);
        }
        else {
          AxisYHingeControl.SelectRadioButton("");
        }

        if (yConstraint.CType == ConstraintType.LOCK) {
          yCheckedButton = AxisYLockControl.SelectRadioButton(yAxis.CallString);
        }
        else {
          AxisYLockControl.SelectRadioButton("");
        }

        if (yConstraint.CType == ConstraintType.PRISMATIC) {
          yCheckedButton = AxisYPrismaticControl.SelectRadioButton(yAxis.CallString);
        }
        else {
          AxisYPrismaticControl.SelectRadioButton("");
        }

        if (yConstraint.CType == ConstraintType.CYLINDRICAL) {
          yCheckedButton = AxisYCylindricalControl.SelectRadioButton(yAxis.CallString);
        }
        else {
          AxisYCylindricalControl.SelectRadioButton("");
        }

        if (yConstraint.CType == ConstraintType.BALL) {
          yCheckedButton = AxisYBallJointControl.SelectRadioButton(yAxis.CallString);
        }
        else {
          AxisYBallJointControl.SelectRadioButton("");
        }

        if (yConstraint.CType == ConstraintType.DISTANCE) {
          yCheckedButton = AxisYSpringControl.SelectRadioButton(yAxis.CallString);
        }
        else {
          AxisYSpringControl.SelectRadioButton("");
        }
      } else {
        AxisYHingeControl.SelectRadioButton("");
        AxisYLockControl.SelectRadioButton("");
        AxisYPrismaticControl.SelectRadioButton("");
        AxisYCylindricalControl.SelectRadioButton("");
        AxisYBallJointControl.SelectRadioButton("");
        AxisYSpringControl.SelectRadioButton("");
      }

      if (yObserverFrame != null) {
        yCheckedButton = AxisYObserverFrameControl.SelectRadioButton(yAxis.CallString);
      } else {
        AxisYObserverFrameControl.SelectRadioButton("");
      }

      if (yVectorPart) {
        yCheckedButton = AxisYContactForcesControl.SelectRadioButton(yAxis.CallString);
      } else {
        AxisYContactForcesControl.SelectRadioButton("");
      }

      // An axis with no object keeps a null button and an empty unit, which disables its observer
      // boxes.
      UpdateObserverFramesEnabledFromUnit(xCheckedButton, true, xUnit.Contains("magnitude"));
      UpdateObserverFramesEnabledFromUnit(yCheckedButton, false, yUnit.Contains("magnitude"));
    }

    string NameFromCurves(ICollection<IPlotCurve> curves) {
      if (curves.Count == 0) return "";
      var result = "";
      var isFirst = false;
      foreach (var curve in curves) {
        if (!isFirst) {
          result = curve.Name;
          isFirst = true;
        }
        else {
          if (result != curve.Name) {
            return "";
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Enables the refresh button only while the active simulation is running. The clear button is
    /// enabled only when some curve of the plot holds stored data. Without a simulation, both are
    /// disabled.
    /// </summary>
    public void Update() {
      var sim = SimulationController.ActiveSimulationOrNull;
      RefreshButton.IsEnabled = sim != null && sim.IsSimulating;
      if (sim != null) {
        var dos = StructureUtils.LoadDynamicsObjects(sim.Document);
        bool storedData = false;
        foreach (var curve in dos.Plot.Curves) {
          if (curve.UseStoredData) storedData = true;
        }
        ClearPlotButton.IsEnabled = storedData;
      }
      else {
        ClearPlotButton.IsEnabled = false;
      }
    }

    /// <summary>
    /// In one labelled task, adds a figure named the default name plus the figure count. The count
    /// is read before the figure is added, so two existing figures give the suffix 2. The figure
    /// gets one curve, coloured from the table by NumCurvesAdded, with a simulation time X axis.
    /// The list is rebuilt, and the last entry and its curve are selected.
    /// </summary>
    void NewFigureButton_Click(System.Object sender, RoutedEventArgs e) {
      var sim = SimulationController.ActiveSimulationOrNull;
      if (sim == null) return;
      SpaceClaimUtils.ExecuteTask(LU.CreateNewFigureText, () => {
        var dos = StructureUtils.LoadDynamicsObjects(sim.Document);
        var plotWrapper = dos.Plot;
        var figure = plotWrapper.AddFigure(LU.DefaultFigureName+plotWrapper.Figures.ToList().Count.ToString());
        var curve1 = plotWrapper.AddCurve(figure, SpaceClaimUtils.GetColorFromTable(figure.NumCurvesAdded, false));
        var timeAxis = plotWrapper.GetOrCreateAxis(dos.SimWrapper, "Simulation.time");
        curve1.XAxis = timeAxis;
        SetFigures(plotWrapper.Figures.ToList());
        FigureList.SelectedIndex = FigureList.Items.Count - 1;
        SelectCurve(curve1);
      });
    }

    /// <summary>
    /// Adds a curve to the selected figure in one labelled task, with a colour from the table and a
    /// simulation time X axis. It then rebuilds the curve list and selects the new curve. Nothing
    /// happens without a selected figure or an active simulation.
    /// </summary>
    void NewCurveButton_Click(System.Object sender, RoutedEventArgs e) {
      var figure = FigureList.SelectedItem as IPlotFigure;
      if (figure == null) return;
      var sim = SimulationController.ActiveSimulationOrNull;
      if (sim == null) return;
      SpaceClaimUtils.ExecuteTask(LU.CreateNewCurveText, () => {
        var dos = StructureUtils.LoadDynamicsObjects(sim.Document);
        var plotWrapper = dos.Plot;
        var curve1 = plotWrapper.AddCurve(figure, SpaceClaimUtils.GetColorFromTable(figure.NumCurvesAdded, false));
        var timeAxis = plotWrapper.GetOrCreateAxis(dos.SimWrapper, "Simulation.time");
        curve1.XAxis = timeAxis;
        UpdateCurves();
        SelectCurve(curve1);
      });
    }

    /// <summary>
    /// Matches by curve Index rather than by object identity. The first match becomes the selection
    /// and the search stops, and labels and separators are skipped.
    /// </summary>
    void SelectCurve(IPlotCurve curveToSelect) {
      foreach (var item in CurveList.Items) {
        if (item != null) {
          var listItem = item as ListBoxItem;
          if (listItem != null) {
            var curve = listItem.Content as IPlotCurve;
            if (curve != null && curve.Index == curveToSelect.Index) {
              CurveList.SelectedItem = item;
              return;
            }
          }
        }
      }
    }

    /// <summary>
    /// In one labelled task, removes the old plot data through ClearOldPlots and then redraws the
    /// plots.
    /// </summary>
    void ClearPlot_Click(System.Object sender, RoutedEventArgs e) {
      var sim = SimulationController.ActiveSimulationOrNull;
      if (sim != null) {
        var dos = StructureUtils.LoadDynamicsObjects(sim.Document);
        SpaceClaimUtils.ExecuteTask(LU.ClearPlotText, () => {
          dos.Plot.ClearOldPlots();
          sim.UpdatePlots(dos, true);
        });
      }
    }

    /// <summary>
    /// Queues a redraw of the plots with AppendTask, not a labelled ExecuteTask.
    /// </summary>
    void Refresh_Click(System.Object sender, RoutedEventArgs e) {
      var sim = SimulationController.ActiveSimulationOrNull;
      if (sim != null) {
        var dos = StructureUtils.LoadDynamicsObjects(sim.Document);
        SpaceClaimUtils.AppendTask(() => {
          sim.UpdatePlots(dos, true);
        });
      }
    }

    /// <summary>
    /// Records the new figure id, or -1 when the selection is cleared, and rebuilds the curve list.
    /// The handler detaches itself so that UpdateCurves reassigning the figure does not call it
    /// again.
    /// </summary>
    void FigureList_SelectionChanged(System.Object sender, SelectionChangedEventArgs e) {
      FigureList.SelectionChanged -= FigureList_SelectionChanged;
      var sim = SimulationController.ActiveSimulationOrNull;
      if (sim != null) {
        var dos = StructureUtils.LoadDynamicsObjects(sim.Document);
        var figure = FigureList.SelectedItem as IPlotFigure;
        if (figure == null)
          m_selectedFigureId = -1;
        else
          m_selectedFigureId = figure.Id;
        UpdateCurves();
      }
      FigureList.SelectionChanged += FigureList_SelectionChanged;
    }

    /// <summary>
    /// Copies the search box choice into FigureList and rebuilds the curves. A cleared search box
    /// leaves the figure selection unchanged.
    /// </summary>
    void FigureFuzzySearch_SelectionChanged(Object sender, SelectionChangedEventArgs e) {
      if (FigureFuzzySearch.SelectedItem != null) {
        FigureList.SelectedItem = FigureFuzzySearch.SelectedItem;
        UpdateCurves();
      }
    }

    /// <summary>
    /// The step after every change of curve selection. It rebuilds m_selectedCurveIds from the
    /// selected curve items and reloads both tabs. If a separator or another non-ListBoxItem
    /// control is selected, the whole list selection is cleared. The handler is detached meanwhile,
    /// so that clearing does not recurse. Without an active simulation, the stored ids keep their
    /// old values.
    /// </summary>
    void CurveList_SelectionChangedInternal() {
      CurveList.SelectionChanged -= CurveList_SelectionChanged;
      var sim = SimulationController.ActiveSimulationOrNull;
      if (sim != null) {
        var openFuzzySearch = false;
        m_selectedCurveIds.Clear();
        var disused = new List<Control>();
        foreach (var item in CurveList.SelectedItems) {
          var lbItem = item as ListBoxItem;
          // Label items are ListBoxItems holding text; they pass this check but add no id.
          if (lbItem != null) {
            var curve = lbItem.Content as IPlotCurve;
            if (curve != null) {
              m_selectedCurveIds.Add(curve.Id);
              if (curve.YAxis == null) {
                openFuzzySearch = true;
              }
            }
          } else {
            var ctrl = item as Control;
            if (ctrl != null) {
              disused.Add(ctrl);
            }
          }
        }
        if (disused.Count > 0) {
          CurveList.SelectedItems.Clear();
        }
        var dos = StructureUtils.LoadDynamicsObjects(sim.Document);
        UpdateTabs(dos);
        if (openFuzzySearch) OpenFuzzySearch();
      }
      CurveList.SelectionChanged += CurveList_SelectionChanged;
    }

    /// <summary>
    /// Event entry point; all of the work is in the internal method, which SetSelection and
    /// SetCurves also call directly.
    /// </summary>
    void CurveList_SelectionChanged(System.Object sender, SelectionChangedEventArgs e) {
      CurveList_SelectionChangedInternal();
    }

    /// <summary>
    /// Copies the search box choice into CurveList and rebuilds the curve list of the selected
    /// figure, restoring the selection from the stored ids.
    /// </summary>
    void CurveFuzzySearch_SelectionChanged(Object sender, SelectionChangedEventArgs e) {
      if (CurveFuzzySearch.SelectedItem != null) {
        CurveList.SelectedItem = CurveFuzzySearch.SelectedItem;
        UpdateCurves();
      }
    }

    /// <summary>
    /// Shows the given property panel. It then applies the button returned by GetRadioButton to the
    /// X or Y axis, using cObj as the object when one is given. With no button returned, only the
    /// visibility changes.
    /// </summary>
    void OnSelectControl(GeneratedRadioButtonControl selectedControl, bool xAxis, ICustomObject cObj) {
      if (selectedControl != null) {
        selectedControl.Visibility = Visibility.Visible;

        RadioButtonWithCallstring gb = selectedControl.GetRadioButton();
        if (gb != null) {
          UpdateAxisFromRadioButton(gb.Callstring, new GeneratedRadioButtonControl.ButtonInfo() {Unit=gb.UnitType, VectorPart=gb.VectorPart}, xAxis, cObj);
        }
      }
    }

    /// <summary>
    /// Hides all X panels, then shows the one for the chosen source and applies its button. Time
    /// writes the fixed time call string. With no object passed, UpdateAxisFromRadioButton falls
    /// back to the simulation object for both time and contact forces, since their entries hold no
    /// object. A constraint whose wrapper is not found leaves every panel hidden.
    /// </summary>
    void AxisXFuzzySearch_SelectionChanged(System.Object sender, SelectionChangedEventArgs e) {
      var axis = AxisXFuzzySearch.SelectedItem as AxisElement;
      ResetXVisibility();
      if (axis != null) {
        if (axis == m_timeElement) {
          UpdateAxisFromRadioButton("time", new GeneratedRadioButtonControl.ButtonInfo() { Unit = "time", VectorPart = false }, true);
        }
        else if (axis == m_contactForcesElement) {
          AxisXContactForcesGrid.Visibility = Visibility.Visible;
          UpdateContactForcesEnabled();
          OnSelectControl(AxisXContactForcesControl, true, null);
        }
        else if (axis.CustomObject.Type == RigidBodyWrapper.Type) {
          OnSelectControl(AxisXRigidBodyControl, true, axis.CustomObject);
        }
        else if (axis.CustomObject.Type == ConveyorBeltWrapper.Type) {
          OnSelectControl(AxisXConveyorBeltControl, true, axis.CustomObject);
        }
        else if (axis.CustomObject.Type == ConstraintWrapper.Type) {
          var cons = ConstraintWrapper.TryGetConstraintWrapper(axis.CustomObject);
          if (cons == null) return;
          if (cons.CType == ConstraintType.HINGE) {
            OnSelectControl(AxisXHingeControl, true, axis.CustomObject);
          }
          else if (cons.CType == ConstraintType.BALL) {
            OnSelectControl(AxisXBallJointControl, true, axis.CustomObject);
          }
          else if (cons.CType == ConstraintType.CYLINDRICAL) {
            OnSelectControl(AxisXCylindricalControl, true, axis.CustomObject);
          }
          else if (cons.CType == ConstraintType.DISTANCE) {
            OnSelectControl(AxisXSpringControl, true, axis.CustomObject);
          }
          else if (cons.CType == ConstraintType.LOCK) {
            OnSelectControl(AxisXLockControl, true, axis.CustomObject);
          }
          else if (cons.CType == ConstraintType.PRISMATIC) {
            OnSelectControl(AxisXPrismaticControl, true, axis.CustomObject);
          }
        }
        else if (axis.CustomObject.Type == ObserverWrapper.Type) {
          OnSelectControl(AxisXObserverFrameControl, true, axis.CustomObject);
        }
      }
    }

    /// <summary>
    /// Same logic as the X handler, but for the Y box and the Y panels.
    /// </summary>
    void AxisYFuzzySearch_SelectionChanged(System.Object sender, SelectionChangedEventArgs e) {
      var axis = AxisYFuzzySearch.SelectedItem as AxisElement;
      ResetYVisibility();
      if (axis != null) {
        if (axis == m_timeElement) {
          UpdateAxisFromRadioButton("time", new GeneratedRadioButtonControl.ButtonInfo() { Unit = "time", VectorPart = false }, false);
        }
        else if (axis == m_contactForcesElement) {
          AxisYContactForcesGrid.Visibility = Visibility.Visible;
          UpdateContactForcesEnabled();
          OnSelectControl(AxisYContactForcesControl, false, null);
        }
        else if (axis.CustomObject.Type == RigidBodyWrapper.Type) {
          OnSelectControl(AxisYRigidBodyControl, false, axis.CustomObject);
        }
        else if (axis.CustomObject.Type == ConveyorBeltWrapper.Type) {
          OnSelectControl(AxisYConveyorBeltControl, false, axis.CustomObject);
        }
        else if (axis.CustomObject.Type == ConstraintWrapper.Type) {
          var cons = ConstraintWrapper.TryGetConstraintWrapper(axis.CustomObject);
          if (cons == null) return;
          if (cons.CType == ConstraintType.HINGE) {
            OnSelectControl(AxisYHingeControl, false, axis.CustomObject);
          }
          else if (cons.CType == ConstraintType.BALL) {
            OnSelectControl(AxisYBallJointControl, false, axis.CustomObject);
          }
          else if (cons.CType == ConstraintType.CYLINDRICAL) {
            OnSelectControl(AxisYCylindricalControl, false, axis.CustomObject);
          }
          else if (cons.CType == ConstraintType.DISTANCE) {
            OnSelectControl(AxisYSpringControl, false, axis.CustomObject);
          }
          else if (cons.CType == ConstraintType.LOCK) {
            OnSelectControl(AxisYLockControl, false, axis.CustomObject);
          }
          else if (cons.CType == ConstraintType.PRISMATIC) {
            OnSelectControl(AxisYPrismaticControl, false, axis.CustomObject);
          }
        }
        else if (axis.CustomObject.Type == ObserverWrapper.Type) {
          OnSelectControl(AxisYObserverFrameControl, false, axis.CustomObject);
        }
      }
    }

    /// <summary>
    /// Two axes count as the same when both are null or they share an Index. Otherwise, when either
    /// object is null, they match only if both objects are null. Failing that, they need the same
    /// master moniker and call string. For example, different indexes on the same body with equal
    /// call strings still count as the same.
    /// </summary>
    bool IsSameAxis(IPlotAxis axisA, IPlotAxis axisB) {
      if (axisA == null || axisB == null) return axisA == axisB;
      if (axisA.Index == axisB.Index) return true;
      if (axisA.Object == null || axisB.Object == null) return axisA.Object == axisB.Object;
      return axisA.Object.Master.Moniker == axisB.Object.Master.Moniker && axisA.CallString == axisB.CallString;
    }

    /// <summary>
    /// Reads the X or Y relative observer box. No selection gives null; otherwise the wrapper for
    /// the entry's object is returned.
    /// </summary>
    ObserverWrapper GetSelectedRelativeObserver(bool xAxis) {
      AxisElement item;
      if (xAxis)
        item = (AxisElement) AxisXObserverRelativeSearch.SelectedItem;
      else
        item = (AxisElement) AxisYObserverRelativeSearch.SelectedItem;
      if (item == null) return null;
      return DynamicsCustomWrapper<ObserverWrapper>.TryGetWrapper(item.CustomObject);
    }

    /// <summary>
    /// Reads the X or Y frame observer box in the same way as the relative box.
    /// </summary>
    ObserverWrapper GetSelectedFrameObserver(bool xAxis) {
      AxisElement item;
      if (xAxis)
        item = (AxisElement) AxisXObserverFrameSearch.SelectedItem;
      else
        item = (AxisElement) AxisYObserverFrameSearch.SelectedItem;
      if (item == null) return null;
      return DynamicsCustomWrapper<ObserverWrapper>.TryGetWrapper(item.CustomObject);
    }


    /// <summary>
    /// Creates or looks up the axis for the object and call string in an undoable task, then assigns
    /// it to the selected template curves. That write happens only when at least one of them
    /// changes, and it is a second undoable task. Curves with stored data are never changed.
    /// </summary>
    void UpdateAxisFromRadioButton(string newCommand, GeneratedRadioButtonControl.ButtonInfo info, bool xAxis, ICustomObject co = null) {
      // Does nothing during UpdateAllComponents, so refilling the boxes does not create axes.
      if (m_ignoreUpdates) return;
      var sim = SimulationController.ActiveSimulationOrNull;
      var dos = StructureUtils.LoadDynamicsObjects(sim.Document);
      var plotWrapper = dos.Plot;
      AxisElement selectedAxis = null;
      var customObj = co;
      // The object comes from co, or else from the axis box selection, or else the simulation
      // object. Time and contact-forces entries hold no object, so they end up on the simulation.
      if (customObj == null) {
        if (xAxis) {
          selectedAxis = AxisXFuzzySearch.SelectedItem as AxisElement;
        }
        else {
          selectedAxis = AxisYFuzzySearch.SelectedItem as AxisElement;
        }
        customObj = selectedAxis.CustomObject;
      }
      if (customObj == null) {
        customObj = dos.SimWrapper.Subject;
      }
      if (!SpaceClaimUtils.IsValid((IDeletable) customObj))
        Logger.Warning(sim.Document, "Can´t create curve for deleted object");
      // Collision entries are read before any task runs. They are written to the axis only if some
      // curve actually changes.
      var firstCollisionItem = xAxis ? AxisXFirstCollisionSearch.SelectedItem : AxisYFirstCollisionSearch.SelectedItem;
      var secondCollisionItem = xAxis ? AxisXSecondCollisionSearch.SelectedItem : AxisYSecondCollisionSearch.SelectedItem;
      ICustomObject firstCollision = null;
      ICustomObject secondCollision = null;
      if (firstCollisionItem != null) {
        var firstAxisElement = firstCollisionItem as AxisElement;
        if (firstAxisElement != null) {
          firstCollision = firstAxisElement.CustomObject;
        }
      }
      if (secondCollisionItem != null) {
        var secondAxisElement = secondCollisionItem as AxisElement;
        if (secondAxisElement != null) {
          secondCollision = secondAxisElement.CustomObject;
        }
      }
      IPlotAxis axis = null;
      // With m_noAxisCreation set, nothing below runs, so replaying the handlers from
      // UpdateAxisTabs creates no axis.
      if (!m_noAxisCreation) {
        SpaceClaimUtils.ExecuteTask(xAxis ? LU.ChangedPlotXAxis : LU.ChangedPlotYAxis, () => {
          // The observers chosen in the boxes are applied to the axis found or created here,
          // before any curve is compared.
          axis = plotWrapper.GetOrCreateAxis(customObj, newCommand);
          if (axis == null) return;
          axis.RelativeObserver = GetSelectedRelativeObserver(xAxis);
          axis.FrameObserver = GetSelectedFrameObserver(xAxis);
        });
        // A null axis means none could be made for this object and call string, so no curve is
        // touched.
        if (axis == null) return;

        var selectedItems = new List<object>();

        var curveSelectionChanged = false;

        // The observer boxes follow the unit of the new button, and a magnitude call string
        // disables the frame box.
        UpdateObserverFramesEnabledFromUnit(info, xAxis, axis.CallString.Contains("magnitude"));
        

        // The selected items are copied, so the second task assigns to the same items that were
        // compared.
        foreach (var item in CurveList.SelectedItems) {
          selectedItems.Add(item);
          var curve = (item as ListBoxItem).Content as IPlotCurve;
          if (!curve.UseStoredData) {
            if ((xAxis && !IsSameAxis(axis, curve.XAxis)) || (!xAxis && !IsSameAxis(axis, curve.YAxis))) {
              curveSelectionChanged = true;
            }
          }
        }
        if (curveSelectionChanged) {
          SpaceClaimUtils.ExecuteTask(xAxis ? LU.ChangedPlotXAxis : LU.ChangedPlotYAxis, () => {
            // Contact bodies are set on the shared axis itself, so every curve that uses that axis
            // sees them.
            axis.FirstContact = firstCollision;
            axis.SecondContact = secondCollision;
            foreach (var item in selectedItems) {
              var curve = (item as ListBoxItem).Content as IPlotCurve;
              if (curve != null && !curve.UseStoredData) {
                if (xAxis) {
                  curve.XAxis = axis;
                }
                else {
                  curve.YAxis = axis;
                }
              }
            }
          });
        }
      }
    }

    /// <summary>
    /// Disables both observer boxes of the axis, then enables them by unit, and only for vector
    /// quantities. The relative box is enabled for motion units in the first list. The frame box is
    /// enabled for units in the second list, unless the axis shows a magnitude. For example,
    /// velocity with magnitude enables relative only, force enables frame only, and any non-vector
    /// unit leaves both off.
    /// </summary>
    void UpdateObserverFramesEnabledFromUnit(GeneratedRadioButtonControl.ButtonInfo info, bool xAxis, bool magnitude) {
      var noRelativeThings = new string[] { "rotation", "position", "velocity", "angularVelocity", "acceleration", "angularAcceleration" };
      var noFrameableThings = new string[] { "velocity", "angularVelocity", "acceleration", "angularAcceleration", "force", "torque", "gravity", "translationalCompliance", "rotationalCompliance", "translationalElasticity", "rotationalElasticity", "position", "rotation" };

      if (xAxis) {
        AxisXObserverRelativeSearch.IsEnabled = false;
        AxisXObserverFrameSearch.IsEnabled = false;
      }
      else {
        AxisYObserverRelativeSearch.IsEnabled = false;
        AxisYObserverFrameSearch.IsEnabled = false;
      }
      if (info != null && info.VectorPart) {
        if (noRelativeThings.Contains(info.Unit)) {
          if (xAxis) {
            AxisXObserverRelativeSearch.IsEnabled = true;
          }
          else {
            AxisYObserverRelativeSearch.IsEnabled = true;
          }
        }
        if (noFrameableThings.Contains(info.Unit) && !magnitude) {
          if (xAxis) {
            AxisXObserverFrameSearch.IsEnabled = true;
          }
          else {
            AxisYObserverFrameSearch.IsEnabled = true;
          }
        }
      }
    }

    /// <summary>
    /// Fires for any button inside the X panels, since OriginalSource is the button that changed.
    /// Its call string and unit go to the X axis, and the object comes from the X box.
    /// </summary>
    void AxisX_RadioButtonChanged(object sender, RoutedEventArgs e) {
      var radioButton = e.OriginalSource as RadioButtonWithCallstring;
      var newCommand = radioButton.Callstring;
      UpdateAxisFromRadioButton(newCommand, new GeneratedRadioButtonControl.ButtonInfo() { Unit = radioButton.UnitType, VectorPart = radioButton.VectorPart }, true);
    }

    void AxisY_RadioButtonChanged(object sender, RoutedEventArgs e) {
      var radioButton = e.OriginalSource as RadioButtonWithCallstring;
      var newCommand = radioButton.Callstring;
      UpdateAxisFromRadioButton(newCommand, new GeneratedRadioButtonControl.ButtonInfo() { Unit = radioButton.UnitType, VectorPart = radioButton.VectorPart }, false);
    }

    /// <summary>
    /// Contact forces buttons follow the same path. The object comes from the contact-forces entry
    /// in the box, which falls back to the simulation.
    /// </summary>
    void AxisXContactForces_RadioButtonChanged(object sender, RoutedEventArgs e) {
      var radioButton = e.OriginalSource as RadioButtonWithCallstring;
      var newCommand = radioButton.Callstring;
      UpdateAxisFromRadioButton(newCommand, new GeneratedRadioButtonControl.ButtonInfo() { Unit = radioButton.UnitType, VectorPart = radioButton.VectorPart }, true);
    }

    void AxisYContactForces_RadioButtonChanged(object sender, RoutedEventArgs e) {
      var radioButton = e.OriginalSource as RadioButtonWithCallstring;
      var newCommand = radioButton.Callstring;
      UpdateAxisFromRadioButton(newCommand, new GeneratedRadioButtonControl.ButtonInfo() { Unit = radioButton.UnitType, VectorPart = radioButton.VectorPart }, false);
    }

    /// <summary>
    /// Passes the simulation object directly instead of the object selected in the box.
    /// </summary>
    void AxisX_SimulationRadioButtonChanged(object sender, RoutedEventArgs e) {
      var dos = StructureUtils.LoadDynamicsObjects(SimulationController.ActiveSimulationOrNull.Document);
      var radioButton = e.OriginalSource as RadioButtonWithCallstring;
      var newCommand = radioButton.Callstring;
      UpdateAxisFromRadioButton(newCommand, new GeneratedRadioButtonControl.ButtonInfo() { Unit = radioButton.UnitType, VectorPart = radioButton.VectorPart }, true, dos.SimWrapper.Subject);
    }

    void AxisY_SimulationRadioButtonChanged(object sender, RoutedEventArgs e) {
      var dos = StructureUtils.LoadDynamicsObjects(SimulationController.ActiveSimulationOrNull.Document);
      var radioButton = e.OriginalSource as RadioButtonWithCallstring;
      var newCommand = radioButton.Callstring;
      UpdateAxisFromRadioButton(newCommand, new GeneratedRadioButtonControl.ButtonInfo() { Unit = radioButton.UnitType, VectorPart = radioButton.VectorPart }, false, dos.SimWrapper.Subject);
    }

    void CurveOptionsNameBox_TextChanged(System.Object sender, TextChangedEventArgs e) {
    }

    void FigureOptionsNameBox_TextChanged(System.Object sender, TextChangedEventArgs e) {
    }

    /// <summary>
    /// Writes the box text to every selected curve in one task when at least one name differs, then
    /// rebuilds the list to show it. Mixed names make UpdateOptionsTab show an empty box. Because
    /// an empty box is skipped here, such a selection is not renamed to an empty name.
    /// </summary>
    void FinalizeCurveName() {
      if (CurveList.SelectedItems.Count != 0 && CurveOptionsNameBox.Text != "") {
        var different = false;
        foreach (var item in CurveList.SelectedItems) {
          var curve = (item as ListBoxItem).Content as IPlotCurve;
          different |= (curve.Name != CurveOptionsNameBox.Text);
        }
        if (different) {
          SpaceClaimUtils.ExecuteTask(LU.ChangedPlotName, () => {
            foreach (var item in CurveList.SelectedItems) {
              var curve = (item as ListBoxItem).Content as IPlotCurve;
              curve.Name = CurveOptionsNameBox.Text;
            }
            UpdateCurves();
          });
        }
      }
    }

    /// <summary>
    /// Reloads the options tab from the model, dropping any unsaved text in the name boxes.
    /// </summary>
    void CancelCurveName() {
      UpdateOptionsTab();
    }

    void CurveOptionsNameBox_LostFocus(object sender, RoutedEventArgs e) {
      FinalizeCurveName();
    }
      
    /// <summary>
    /// Return commits the name and Escape restores it. Losing focus also commits it.
    /// </summary>
    void CurveOptionsNameBox_KeyDown(object sender, KeyEventArgs e) {
      if (e.Key == Key.Return) {
        FinalizeCurveName();
      } else if (e.Key == Key.Escape) {
        CancelCurveName();
      }
    }

    /// <summary>
    /// Renames the selected figure in one task when the non-empty box text differs. A full refresh
    /// follows, because the name shows in both the figure list and the search.
    /// </summary>
    void FinalizeFigureName() {
      if (FigureList.SelectedItem != null && FigureOptionsNameBox.Text != "") {
        var figure = FigureList.SelectedItem as IPlotFigure;
        if (figure.Name != FigureOptionsNameBox.Text) {
          SpaceClaimUtils.ExecuteTask(LU.ChangedPlotFigureName, () => {
            figure.Name = FigureOptionsNameBox.Text;
            UpdateAllComponents();
          });
        }
      }
    }

    void CancelFigureName() {
      UpdateOptionsTab();
    }

    void FigureOptionsNameBox_LostFocus(object sender, RoutedEventArgs e) {
      FinalizeFigureName();
    }

    void FigureOptionsNameBox_KeyDown(object sender, KeyEventArgs e) {
      if (e.Key == Key.Return) {
        FinalizeFigureName();
      }
      else if (e.Key == Key.Escape) {
        CancelFigureName();
      }
    }

    /// <summary>
    /// Applies the picked colour to all selected curves in one task when any of them differs.
    /// UpdateOptionsTab detaches this handler while loading, so only user picks get here.
    /// </summary>
    void OptionsColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e) {
      if (CurveList.SelectedItems.Count != 0) {
        var different = false;
        foreach (var item in CurveList.SelectedItems) {
          var curve = (item as ListBoxItem).Content as IPlotCurve;
          different |= (curve.Color != StructureUtils.ToDrawingColor(CurveOptionsColorPicker.SelectedColor));
        }
        if (different) {
          SpaceClaimUtils.ExecuteTask(LU.ChangedPlotColour, () => {
            foreach (var item in CurveList.SelectedItems) {
              var curve = (item as ListBoxItem).Content as IPlotCurve;
              curve.Color = StructureUtils.ToDrawingColor(CurveOptionsColorPicker.SelectedColor);
            }
          });
        }
      }
    }

    /// <summary>
    /// Hides every X property panel and the contact-forces grid. The fuzzy handler then shows only
    /// the panel that fits.
    /// </summary>
    void ResetXVisibility() {
      AxisXRigidBodyControl.Visibility = Visibility.Hidden;
      AxisXHingeControl.Visibility = Visibility.Hidden;
      AxisXPrismaticControl.Visibility = Visibility.Hidden;
      AxisXCylindricalControl.Visibility = Visibility.Hidden;
      AxisXLockControl.Visibility = Visibility.Hidden;
      AxisXBallJointControl.Visibility = Visibility.Hidden;
      AxisXSpringControl.Visibility = Visibility.Hidden;
      AxisXConveyorBeltControl.Visibility = Visibility.Hidden;
      AxisXObserverFrameControl.Visibility = Visibility.Hidden;
      AxisXContactForcesGrid.Visibility = Visibility.Hidden;
    }

    void ResetYVisibility() {
      AxisYRigidBodyControl.Visibility = Visibility.Hidden;
      AxisYHingeControl.Visibility = Visibility.Hidden;
      AxisYPrismaticControl.Visibility = Visibility.Hidden;
      AxisYCylindricalControl.Visibility = Visibility.Hidden;
      AxisYLockControl.Visibility = Visibility.Hidden;
      AxisYBallJointControl.Visibility = Visibility.Hidden;
      AxisYSpringControl.Visibility = Visibility.Hidden;
      AxisYConveyorBeltControl.Visibility = Visibility.Hidden;
      AxisYObserverFrameControl.Visibility = Visibility.Hidden;
      AxisYContactForcesGrid.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// Writes the first and second collision bodies to the X or Y axis of the selected curves. A
    /// slot is queued when old and new differ: exactly one is null, or the masters differ. When
    /// both are null, nothing is queued. Queued curves are un-archived. The axis's body flag is
    /// raised during the task, so a reload inside it picks contact forces.
    /// </summary>
    void CollisionSelectionChanged(object selectedFirst, object selectedSecond, bool xAxis) {
      if (m_ignoreCollisionChange) return;
      var firstAxisToChange = new List<IPlotAxis>();
      var secondAxisToChange = new List<IPlotAxis>();
      var curvesToChange = new List<IPlotCurve>();
      AxisElement firstItem = selectedFirst == null ? null : selectedFirst as AxisElement;
      if (selectedFirst != null) {
        foreach (var item in CurveList.SelectedItems) {
          var curve = (item as ListBoxItem).Content as IPlotCurve;
          if (xAxis) {
            if (curve.XAxis != null) {
              // For example, old contact body A and new A are skipped, while old A and new B are
              // queued. A curve may be queued for both slots, which only repeats its un-archive.
              if (curve.XAxis.FirstContact != null || firstItem.CustomObject != null) {
                if (curve.XAxis.FirstContact == null || firstItem.CustomObject == null
                    || (curve.XAxis.FirstContact != null && curve.XAxis.FirstContact.Master != firstItem.CustomObject.Master)) {
                  firstAxisToChange.Add(curve.XAxis);
                  curvesToChange.Add(curve);
                }
              }
            }
          } else {
            if (curve.YAxis != null) {
              if (curve.YAxis.FirstContact != null || firstItem.CustomObject != null) {
                if (curve.YAxis.FirstContact == null || firstItem.CustomObject == null
                    || (curve.YAxis.FirstContact != null && curve.YAxis.FirstContact.Master != firstItem.CustomObject.Master)) {
                  firstAxisToChange.Add(curve.YAxis);
                  curvesToChange.Add(curve);
                }
              }
            }
          }
        }
      }
      AxisElement secondItem = selectedSecond == null ? null : selectedSecond as AxisElement;
      if (selectedSecond != null) {
        foreach (var item in CurveList.SelectedItems) {
          var curve = (item as ListBoxItem).Content as IPlotCurve;
          if (xAxis) {
            if (curve.XAxis != null) {
              if (curve.XAxis.SecondContact != null || secondItem.CustomObject != null) {
                if (curve.XAxis.SecondContact == null || secondItem.CustomObject == null
                    || (curve.XAxis.SecondContact != null && curve.XAxis.SecondContact.Master != secondItem.CustomObject.Master)) {
                  secondAxisToChange.Add(curve.XAxis);
                  curvesToChange.Add(curve);
                }
              }
            }
          } else {
            if (curve.YAxis != null) {
              if (curve.YAxis.SecondContact != null || secondItem.CustomObject != null) {
                if (curve.YAxis.SecondContact == null || secondItem.CustomObject == null
                    || (curve.YAxis.SecondContact != null && curve.YAxis.SecondContact.Master != secondItem.CustomObject.Master)) {
                  secondAxisToChange.Add(curve.YAxis);
                  curvesToChange.Add(curve);
                }
              }
            }
          }
        }
      }
      // Runs before any write, so the contact-forces panels are enabled as soon as both boxes of
      // an axis have a selection.
      UpdateContactForcesEnabled();
      if (firstAxisToChange.Count > 0 || secondAxisToChange.Count > 0) {
        if (xAxis) m_selectingBody_X = true; else m_selectingBody_Y = true;
        SpaceClaimUtils.ExecuteTask(LU.ContactForceChangedText, () => {
          foreach (var axis in firstAxisToChange) {
            axis.FirstContact = firstItem.CustomObject;
          }
          foreach (var axis in secondAxisToChange) {
            axis.SecondContact = secondItem.CustomObject;
          }
          foreach (var curve in curvesToChange) {
            curve.Archived = false;
          }
        });
        if (xAxis) m_selectingBody_X = false; else m_selectingBody_Y = false;
      }
    }

    /// <summary>
    /// A contact-forces panel is enabled only when both collision boxes of its axis have a
    /// selection.
    /// </summary>
    void UpdateContactForcesEnabled() {
      AxisXContactForcesControl.IsEnabled = (AxisXFirstCollisionSearch.SelectedItem != null && AxisXSecondCollisionSearch.SelectedItem != null);
      AxisYContactForcesControl.IsEnabled = (AxisYFirstCollisionSearch.SelectedItem != null && AxisYSecondCollisionSearch.SelectedItem != null);
    }

    /// <summary>
    /// Assigns the chosen observer to the relative or frame slot of the X or Y axis of each
    /// selected curve that has that axis, and un-archives the curve. None or World map through the
    /// wrapper lookup of a null object. A null selection writes nothing.
    /// </summary>
    void ObserverSelectionChanged(object selected, bool xAxis, bool relative) {
      if (selected != null) {
        var observer = selected as AxisElement;
        ObserverWrapper obsWrapper = null;
        if (observer != null) {
          obsWrapper = DynamicsCustomWrapper<ObserverWrapper>.TryGetWrapper(observer.CustomObject);
        }
        foreach (var item in CurveList.SelectedItems) {
          var curve = (item as ListBoxItem).Content as IPlotCurve;
          if (xAxis) {
            if (curve.XAxis != null) {
              if (relative) {
                curve.XAxis.RelativeObserver = obsWrapper;
                curve.Archived = false;
              } else {
                curve.XAxis.FrameObserver = obsWrapper;
                curve.Archived = false;
              }
            }
          } else {
            if (curve.YAxis != null) {
              if (relative) {
                curve.YAxis.RelativeObserver = obsWrapper;
                curve.Archived = false;
              } else {
                curve.YAxis.FrameObserver = obsWrapper;
                curve.Archived = false;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Both X collision boxes share this handler and always pass both current selections.
    /// </summary>
    void AxisXCollisionSearch_SelectionChanged(Object sender, SelectionChangedEventArgs e) {
      var selectedFirst = AxisXFirstCollisionSearch.SelectedItem;
      var selectedSecond = AxisXSecondCollisionSearch.SelectedItem;
      CollisionSelectionChanged(selectedFirst, selectedSecond, true);
    }

    void AxisYCollisionSearch_SelectionChanged(Object sender, SelectionChangedEventArgs e) {
      var selectedFirst = AxisYFirstCollisionSearch.SelectedItem;
      var selectedSecond = AxisYSecondCollisionSearch.SelectedItem;
      CollisionSelectionChanged(selectedFirst, selectedSecond, false);
    }

    /// <summary>
    /// Relative box of the X axis; the flags passed select the X axis and the relative slot.
    /// </summary>
    void AxisXObserverSearch_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      var selected = AxisXObserverRelativeSearch.SelectedItem;
      ObserverSelectionChanged(selected, true, true);
    }

    void AxisYObserverSearch_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      var selected = AxisYObserverRelativeSearch.SelectedItem;
      ObserverSelectionChanged(selected, false, true);
    }

    /// <summary>
    /// Frame box of the X axis; the Y box handlers mirror these with the Y axis flag.
    /// </summary>
    void AxisXObserverFrameSearch_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      var selected = AxisXObserverFrameSearch.SelectedItem;
      ObserverSelectionChanged(selected, true, false);
    }

    void AxisYObserverFrameSearch_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      var selected = AxisYObserverFrameSearch.SelectedItem;
      ObserverSelectionChanged(selected, false, false);
    }

    public ObservableCollection<IPlotFigure> Figures {
      get {
        return m_figures;
      }
    }
    /// <summary>
    /// Ordinal, case-sensitive substring match on the figure name or any curve name. For example,
    /// "Vel" matches a figure that has a curve named Velocity, but "vel" does not.
    /// </summary>
    public AutoCompleteFilterPredicate<object> FigureFilter {
      get {
        return (string searchText, object obj) => {
          return (obj as IPlotFigure).Name.Contains(searchText)
                   || (obj as IPlotFigure).Curves.FindAll(curve => curve.Name.Contains(searchText)).Count != 0;
        };
      }
    }
  }
}
