/*
 * Stores the figures, curves and axes of one plot as parallel lists on a SpaceClaim custom object,
 * where entry n of every figure, curve or axis list together makes up figure, curve or axis n. The
 * nested PlotFigure, PlotCurve and PlotAxis types hold only the owning wrapper and an index, so
 * every read and write goes straight to those lists, and most setters commit right away. Curves
 * point at axes by axis index and at figures by figure Id, so removing an axis shifts curve axis
 * indices, and removing a figure first removes its curves. Archiving, ResetTemporarySettings,
 * UpdateWithCO and the Updater keep these lists consistent across simulation runs, deleted objects
 * and older saved layouts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpaceClaim.Api.V251;
using System.Xml.Linq;
using System.Xml;
using SelsaTo.Extensibility;
using System.Drawing;

namespace SelsaTo.Wrappers.V1
{
	/// <summary>
	/// PlotManager is used to maintain the figures and curves seen in the PlotWindow.
	/// It also is used to maintain the axes in the PlotWindow.
	/// There is one PlotManager per <see cref="Folders.Plot"/>>
	/// </summary>
	public class PlotWrapper
		: DynamicsCustomWrapper<PlotWrapper>
	{
		/// <summary>
		/// Marker used by StoreString and LoadString: it replaces each space in a stored string,
		/// and a lone delimiter stands for the empty string, so stored entries are never empty and
		/// never contain spaces.
		/// </summary>
		[NonSerialized]
		private static readonly char DELIMITER = '¬';

		/// <summary>
		/// Wraps an existing custom object with every parallel list empty; unlike the Part
		/// constructor, it adds no default figure, curve or axis and does not commit.
		/// </summary>
		public PlotWrapper( CustomObject cObj )
			: base( cObj )
		{
			m_figureNames = new List<string>();
			m_figureIds = new List<int>();
			m_figureNumCurvesAdded = new List<uint>();
			m_figureUniqueId = new Dictionary<int, string>();
			m_color = new List<Color>();
			m_xAxisIndices = new List<int>();
			m_yAxisIndices = new List<int>();
			m_curveToFigureIds = new List<int>();
			m_curveNames = new List<string>();
			m_curveUseStoredData = new List<bool>();
			m_curveArchived = new List<bool>();
			m_curveIds = new List<string>();
			m_defaultCurveNameUsed = new List<bool>();
			m_curveSimulationIds = new List<int>();
			m_axisNames = new List<string>();
			m_axisUnits = new List<string>();
			m_axisCallstrings = new List<string>();
			m_axisObjectsMoniker = new List<string>();
			m_axisObjects = new List<ICustomObject>();
			m_axisRelativeObserver = new List<ICustomObject>();
			m_axisRelativeObserverMoniker = new List<string>();
			m_axisFrameObserver = new List<ICustomObject>();
			m_axisFrameObserverMoniker = new List<string>();
			m_axisFirstContactObject = new List<ICustomObject>();
			m_axisFirstContactMoniker = new List<string>();
			m_axisSecondContactObject = new List<ICustomObject>();
			m_axisSecondContactMoniker = new List<string>();
			m_axisContactForce = new List<bool>();
			m_isLogarithmic = new List<bool>();
			m_isTime = new List<bool>();
		}

		/// <summary>
		/// Builds a new plot on the part and seeds it with one figure holding one curve, whose X
		/// axis is simulation time and whose Y axis is unset.
		/// </summary>
		private PlotWrapper( Part part, SimulationWrapper simWrapper )
			: base( part )
		{
			Initialize();

			// All lists must exist before AddFigure below, because creating a figure, curve or
			// axis appends to them and commits.
			m_figureNames = new List<string>();
			m_figureIds = new List<int>();
			m_figureNumCurvesAdded = new List<uint>();
			m_figureUniqueId = new Dictionary<int, string>();
			m_color = new List<Color>();
			m_xAxisIndices = new List<int>();
			m_yAxisIndices = new List<int>();
			m_curveToFigureIds = new List<int>();
			m_curveNames = new List<string>();
			m_curveUseStoredData = new List<bool>();
			m_curveArchived = new List<bool>();
			m_curveIds = new List<string>();
			m_defaultCurveNameUsed = new List<bool>();
			m_curveSimulationIds = new List<int>();
			m_axisNames = new List<string>();
			m_axisUnits = new List<string>();
			m_axisCallstrings = new List<string>();
			m_axisObjectsMoniker = new List<string>();
			m_axisObjects = new List<ICustomObject>();
			m_axisRelativeObserver = new List<ICustomObject>();
			m_axisRelativeObserverMoniker = new List<string>();
			m_axisFrameObserver = new List<ICustomObject>();
			m_axisFrameObserverMoniker = new List<string>();
			m_axisFirstContactObject = new List<ICustomObject>();
			m_axisFirstContactMoniker = new List<string>();
			m_axisSecondContactObject = new List<ICustomObject>();
			m_axisSecondContactMoniker = new List<string>();
			m_axisContactForce = new List<bool>();
			m_isLogarithmic = new List<bool>();
			m_isTime = new List<bool>();
			// The counters start at zero, so the first figure gets Id 0.
			m_currentCurveId = 0;
			m_currentFigureId = 0;
			// Figures is still empty here, so the name is the default figure name followed by 0.
			IPlotFigure fig = AddFigure( SelsaTo.Properties.Resources.DefaultFigureName + Figures.ToList().Count.ToString() );
			// NumCurvesAdded is 0 for the new figure, so the curve takes the first color of the
			// table; the null axes are stored as index -1.
			IPlotCurve curve = AddCurve( fig, SpaceClaimUtils.GetColorFromTable( fig.NumCurvesAdded ), null, null );
			// The call string is reduced to "time" by RemoveFirstElement and then looked up in the
			// function tree as a simulation value.
			IPlotAxis timeAxis = GetOrCreateAxis( simWrapper, "Simulation.time" );
			curve.XAxis = timeAxis;
			// A full Commit, where the rest of the class commits with
			// CommitWithoutDestroyingUpdateState.
			Commit();
		}

		/// <summary>
		/// Reports whether the parallel lists agree in length: the figure lists share one count,
		/// every curve list matches m_curveIds, and every axis list matches m_axisNames. The first
		/// group that differs returns false.
		/// </summary>
		private bool SanityCheckPlotData()
		{
			int numOfFigures = m_figureIds.Count;
			// Check figures
			if ( m_figureIds.Count != numOfFigures || m_figureNames.Count != numOfFigures || m_figureNumCurvesAdded.Count != numOfFigures )
				return false;

			int numOfCurves = m_curveIds.Count;
			// Check curves
			if ( numOfCurves != m_color.Count ||
				 numOfCurves != m_xAxisIndices.Count ||
				 numOfCurves != m_yAxisIndices.Count ||
				 numOfCurves != m_curveToFigureIds.Count ||
				 numOfCurves != m_curveSimulationIds.Count ||
				 numOfCurves != m_curveNames.Count ||
				 numOfCurves != m_defaultCurveNameUsed.Count ||
				 numOfCurves != m_curveUseStoredData.Count ||
				 numOfCurves != m_curveArchived.Count ||
				 numOfCurves != m_curveIds.Count )
				return false;

			int numOfAxis = m_axisNames.Count;
			// Check axis
			if ( numOfAxis != m_axisNames.Count ||
				 numOfAxis != m_axisUnits.Count ||
				 numOfAxis != m_axisCallstrings.Count ||
				 numOfAxis != m_axisObjectsMoniker.Count ||
				 numOfAxis != m_axisObjects.Count ||
				 numOfAxis != m_axisRelativeObserverMoniker.Count ||
				 numOfAxis != m_axisRelativeObserver.Count ||
				 numOfAxis != m_axisFrameObserverMoniker.Count ||
				 numOfAxis != m_axisFrameObserver.Count ||
				 numOfAxis != m_axisContactForce.Count ||
				 numOfAxis != m_axisFirstContactMoniker.Count ||
				 numOfAxis != m_axisFirstContactObject.Count ||
				 numOfAxis != m_axisSecondContactMoniker.Count ||
				 numOfAxis != m_axisSecondContactObject.Count ||
				 numOfAxis != m_isLogarithmic.Count ||
				 numOfAxis != m_isTime.Count )
				return false;

			return true;
		}

		/// <summary>
		/// Factory for a new plot on a part; the private constructor seeds the figure, curve and
		/// time axis.
		/// </summary>
		public static PlotWrapper Create( Part part, SimulationWrapper simWrapper )
		{
			return new PlotWrapper( part, simWrapper );
		}

		#region CustomObjectUpdater

		/// <summary>
		/// Refreshes every axis so that references to deleted or dead objects are cleared, commits
		/// once only if some axis changed, and then redraws.
		/// </summary>
		public override void UpdateWithCO( DynamicsObjects dos )
		{
			bool removedAxes = false;
			foreach ( IPlotAxis axis in Axis ) {
				// |= lets Update run on every axis; a short-circuit || would skip the remaining
				// axes after the first change.
				removedAxes |= axis.Update();
			}
			if ( removedAxes )
				CommitWithoutDestroyingUpdateState();
			UpdateRendering();
		}

		/// <summary>
		/// Redraws the graphics of the <see cref="PlotWrapper"/>.
		/// </summary>
		/// <param name="saving">Whether the Model should be updated.</param>
		public void UpdateRendering( bool saving = false )
		{
			// Not using simple graphics at this moment
			this.Rendering = null;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Clears the <see cref="PlotWrapper"/> of old plot curves.
		/// </summary>
		public void ClearOldPlots()
		{
			// Ids are collected first and removed afterwards, because RemoveCurve shifts every
			// later curve index and the curve enumerator walks by index. Stored-data curves are
			// removed; live curves only lose their archived flag.
			List<string> curvesToRemove = new List<string>();
			foreach ( IPlotCurve curve in Curves ) {
				if ( curve.UseStoredData )
					curvesToRemove.Add( curve.Id );
				else if ( curve.Archived )
					curve.Archived = false;
			}
			// Each removal commits on its own, because commit is true.
			foreach ( string curveId in curvesToRemove )
				RemoveCurve( curveId, true );
		}

		/// <summary>
		/// Removes the figure whose Id, not index, matches, together with every curve assigned to
		/// it; an unknown Id changes nothing.
		/// </summary>
		public void RemoveFigure( int figureId )
		{
			for ( int i = 0; i < m_figureNames.Count; i++ ) {
				if ( m_figureIds[i] == figureId ) {
					// Remove all curves in figure
					List<string> toBeRemoved = new List<string>();
					// Curves are gathered before any removal, for the same index-shifting reason
					// as in ClearOldPlots.
					foreach ( IPlotCurve curve in Curves )
						if ( curve.FigureId == figureId )
							toBeRemoved.Add( curve.Id );
					foreach ( string curveId in toBeRemoved )
						RemoveCurve( curveId, true );

					// Only the three figure lists are shortened, so the Ids of the remaining
					// figures, and the FigureId values their curves hold, stay valid.
					m_figureIds.RemoveAt( i );
					m_figureNames.RemoveAt( i );
					m_figureNumCurvesAdded.RemoveAt( i );
					return;
				}
			}
		}

		#endregion

		#region Utility Methods

		/// <summary>
		/// Encodes a string for storage: an empty string becomes a single delimiter, and each space
		/// becomes the delimiter, so "Motion x" is stored as "Motion¬x".
		/// </summary>
		public static string StoreString( string toInput )
		{
			if ( toInput == "" )
				return DELIMITER.ToString() ?? "";
			else
				return toInput.Replace( ' ', DELIMITER );
		}

		/// <summary>
		/// Writes value at index, first padding the list with constructor values up to index + 1
		/// entries, so a list shorter than expected grows instead of throwing; padding logs a
		/// warning.
		/// </summary>
		private static void Set<T>( List<T> axisList, int index, T value, Func<T> constructor )
		{
			FillAxisList( axisList, constructor, index + 1 );
			axisList[index] = value;
		}
		/// <summary>
		/// Reads at index with the same padding as Set, so a missing entry reads as the
		/// constructor's value, such as false or null.
		/// </summary>
		private static T Get<T>( List<T> axisList, int index, Func<T> constructor )
		{
			FillAxisList( axisList, constructor, index + 1 );
			return axisList[index];
		}

		/// <summary>
		/// Reverse of StoreString, with padding: a lone delimiter reads back as an empty string,
		/// and otherwise delimiters turn back into spaces, so "Motion¬x" reads as "Motion x".
		/// </summary>
		public static string LoadString( List<string> axisList, int index )
		{
			FillAxisList( axisList, () => StoreString( "" ), index + 1 );
			if ( axisList[index] == ( DELIMITER.ToString() ?? "" ) )
				return "";
			else
				return axisList[index].Replace( DELIMITER, ' ' );
		}

		/// <summary>
		/// Removes the curve with the given Id from the web plot, when simulation data has a curve
		/// for it, and from every parallel curve list; an unknown Id does nothing. Callers removing
		/// several curves pass commit false and commit once at the end.
		/// </summary>
		public void RemoveCurve( string curveId, bool commit )
		{
			for ( int i = 0; i < m_curveIds.Count; i++ ) {
				if ( m_curveIds[i] == curveId ) {
					var simData = Controller.SimulationData;
					agxPlot.Curve curveToDelete = simData.GetCurve( curveId );
					if ( curveToDelete != null )
						simData.WebPlot.removeCurve( curveToDelete.getCurveID() );
					// The same index is removed from all ten curve lists so they stay aligned;
					// every later curve moves down by one.
					m_curveIds.RemoveAt( i );
					m_curveNames.RemoveAt( i );
					m_curveToFigureIds.RemoveAt( i );
					m_curveUseStoredData.RemoveAt( i );
					m_curveArchived.RemoveAt( i );
					m_curveSimulationIds.RemoveAt( i );
					m_color.RemoveAt( i );
					m_xAxisIndices.RemoveAt( i );
					m_yAxisIndices.RemoveAt( i );
					m_defaultCurveNameUsed.RemoveAt( i );
					if ( commit )
						CommitWithoutDestroyingUpdateState();
					return;
				}
			}
		}

		/// <summary>
		/// Zero axis is an axis that cannot be used. It stands for default null axis.
		/// This function creates this null axis in the zero position of all axis lists.
		/// </summary>
		private void AddZeroIndexAxis()
		{
			// With count 1, FillAxisList adds an entry only to an empty list, so after the last
			// axis is removed each axis list gets back one placeholder entry, without warnings.
			FillAxisList<string>( m_axisNames, () => StoreString( "" ), 1, false );
			FillAxisList<string>( m_axisUnits, () => StoreString( "" ), 1, false );
			FillAxisList<bool>( m_isLogarithmic, () => false, 1, false );
			FillAxisList<bool>( m_isTime, () => false, 1, false );
			FillAxisList<string>( m_axisCallstrings, () => StoreString( "" ), 1, false );

			FillAxisList<string>( m_axisObjectsMoniker, () => StoreString( "" ), 1, false );
			FillAxisList<ICustomObject>( m_axisObjects, () => null, 1, false );
			FillAxisList<bool>( m_axisContactForce, () => false, 1, false );
			FillAxisList<string>( m_axisFirstContactMoniker, () => StoreString( "" ), 1, false );
			FillAxisList<ICustomObject>( m_axisFirstContactObject, () => null, 1, false );
			FillAxisList<string>( m_axisSecondContactMoniker, () => StoreString( "" ), 1, false );
			FillAxisList<ICustomObject>( m_axisSecondContactObject, () => null, 1, false );
			FillAxisList<string>( m_axisRelativeObserverMoniker, () => StoreString( "" ), 1, false );
			FillAxisList<ICustomObject>( m_axisRelativeObserver, () => null, 1, false );
			FillAxisList<string>( m_axisFrameObserverMoniker, () => StoreString( "" ), 1, false );
			FillAxisList<ICustomObject>( m_axisFrameObserver, () => null, 1, false );
		}

		/// <summary>
		/// Removes position axisId from every axis list, shifts curve axis indices above it down by
		/// one, and restores the placeholder entry if the lists became empty. axisId is a list
		/// index, so it must be in range for RemoveAt.
		/// </summary>
		public void RemoveAxis( int axisId, bool commit )
		{
			m_axisNames.RemoveAt( axisId );
			m_axisUnits.RemoveAt( axisId );
			m_isLogarithmic.RemoveAt( axisId );
			m_isTime.RemoveAt( axisId );
			m_axisCallstrings.RemoveAt( axisId );
			m_axisObjectsMoniker.RemoveAt( axisId );
			m_axisObjects.RemoveAt( axisId );
			m_axisContactForce.RemoveAt( axisId );
			m_axisFirstContactMoniker.RemoveAt( axisId );
			m_axisFirstContactObject.RemoveAt( axisId );
			m_axisSecondContactMoniker.RemoveAt( axisId );
			m_axisSecondContactObject.RemoveAt( axisId );
			m_axisRelativeObserverMoniker.RemoveAt( axisId );
			m_axisRelativeObserver.RemoveAt( axisId );
			m_axisFrameObserverMoniker.RemoveAt( axisId );
			m_axisFrameObserver.RemoveAt( axisId );

			// Example: with axes 0 to 3, removing 1 turns a curve's index 3 into 2 and leaves
			// index 0 as it is; an index equal to axisId is not changed.
			foreach ( IPlotCurve curve in Curves )
				curve.AxisRemoved( axisId );
			AddZeroIndexAxis();

			if ( commit )
				CommitWithoutDestroyingUpdateState();
		}

		#endregion

		#region Access Methods

		protected override bool IsAlive
		{
			get { return base.IsAlive; }
		}

		/// <summary>
		/// Each of these three properties returns a new single-pass enumerable; the items are index
		/// views, so an item taken before a removal can point at a different entry afterwards.
		/// </summary>
		public IEnumerable<IPlotFigure> Figures
		{
			get { return new PlotFigureEnumerable( this ); }
		}

		public IEnumerable<IPlotCurve> Curves
		{
			get { return new PlotCurveEnumerable( this ); }
		}

		public IEnumerable<IPlotAxis> Axis
		{
			get { return new PlotAxisEnumerable( this ); }
		}

		/// <summary>
		/// Appends a figure and commits; the figure gets its Id from m_currentFigureId.
		/// </summary>
		public IPlotFigure AddFigure( string name )
		{
			return PlotFigure.Create( this, name );
		}

		/// <summary>
		/// Always appends a new axis at the end of the axis lists; it does not search for an equal
		/// existing axis.
		/// </summary>
		public IPlotAxis AddAxis( string name, string callstring, CallTree.Unit unit, bool isLogarithmic, ICustomObject source, bool contactForces )
		{
			return PlotAxis.Create( this, name, unit, isLogarithmic, callstring, source, contactForces );
		}

		/// <summary>
		/// Linear scan over the axis views; returns the view whose index matches, or null when
		/// axisIndex is negative or past the end.
		/// </summary>
		public IPlotAxis GetAxis( int axisIndex )
		{
			foreach ( IPlotAxis axis in Axis )
				if ( axis.Index == axisIndex )
					return axis;
			return null;
		}

		/// <summary>
		/// Builds an axis for the object from a dotted call string. An empty call string gives an
		/// axis named None with no unit. Otherwise the text after the first dot is looked up in the
		/// function tree for the given object type, and an incomplete result yields null. On
		/// success a new axis is appended and committed on every call.
		/// </summary>
		public IPlotAxis GetOrCreateAxis( CustomObject co, string callstring, string agxObjectTypeName )
		{
			// Only this type name marks the axis as reading contact forces.
			bool isContactForces = agxObjectTypeName == "ContactForceReader";
			if ( callstring == "" )
				return AddAxis( SelsaTo.Properties.Resources.None, callstring, CallTree.Unit.NoUnit, false, co, isContactForces );

			CallTree set = ModificationManager.FunctionTree;

			// For example, "Simulation.time" becomes "time", and this shortened form is what gets
			// stored as the axis call string.
			string shortenedCall = RemoveFirstElement( callstring );

			var result = set.GetPlotFunctionStateFromString( agxObjectTypeName, shortenedCall );
			if ( !result.IsComplete )
				return null;

			// The axis is created before GetAxis below, so the axis of this call is returned.
			m_lastIndex = PlotAxis.Create( this, result.Name, result.Unit, false, shortenedCall, co, isContactForces ).Index;
			CommitWithoutDestroyingUpdateState();

			return GetAxis( m_lastIndex );

		}
		/// <summary>
		/// Picks the typed overload by trying each wrapper kind in turn: simulation, rigid body,
		/// constraint, conveyor belt, then observer. The first match wins, and an object of none of
		/// these kinds yields null.
		/// </summary>
		public IPlotAxis GetOrCreateAxis( ICustomObject cObj, string callstring )
		{
			var simulation = DynamicsCustomWrapper<SimulationWrapper>.TryGetWrapper( cObj, false );
			if ( simulation != null ) {
				return GetOrCreateAxis( simulation, callstring );
			}

			var rigidBody = DynamicsCustomWrapper<RigidBodyWrapper>.TryGetWrapper( cObj, false );
			if ( rigidBody != null ) {
				return GetOrCreateAxis( rigidBody, callstring );
			}

			var constraint = DynamicsCustomWrapper<ConstraintWrapper>.TryGetWrapper( cObj, false );
			if ( constraint != null ) {
				return GetOrCreateAxis( constraint, callstring );
			}

			var conveyorBelt = DynamicsCustomWrapper<ConveyorBeltWrapper>.TryGetWrapper( cObj, false );
			if ( conveyorBelt != null ) {
				return GetOrCreateAxis( conveyorBelt, callstring );
			}

			var observer = DynamicsCustomWrapper<ObserverWrapper>.TryGetWrapper( cObj, false );
			if ( observer != null ) {
				return GetOrCreateAxis( observer, callstring );
			}
			return null;

		}
		/// <summary>
		/// Tries the call string as a simulation value first. If the function tree does not
		/// complete it, it tries it as a contact-force reader value, which also sets the axis's
		/// contact-force flag.
		/// </summary>
		public IPlotAxis GetOrCreateAxis( SimulationWrapper simulation, string callstring )
		{
			var axis = GetOrCreateAxis( simulation.Subject, callstring, "Simulation" );

			if ( axis == null )
				axis = GetOrCreateAxis( simulation.Subject, callstring, "ContactForceReader" );
			return axis;
		}

		/// <summary>
		/// This overload and the following ones fix the object type name used for the function-tree
		/// lookup.
		/// </summary>
		public IPlotAxis GetOrCreateAxis( RigidBodyWrapper rigidBody, string callstring )
		{
			return GetOrCreateAxis( rigidBody.Subject, callstring, "RigidBody" );
		}

		public IPlotAxis GetOrCreateAxis( ConstraintWrapper constraint, string callstring )
		{
			// Constraints pass their own AgX type name, so the lookup depends on the constraint
			// kind.
			return GetOrCreateAxis( constraint.Subject, callstring, constraint.AgXTypeName );
		}

		public IPlotAxis GetOrCreateAxis( ConveyorBeltWrapper conveyorBelt, string callstring )
		{
			return GetOrCreateAxis( conveyorBelt.Subject, callstring, "SurfaceVelocityConveyorBelt" );
		}

		public IPlotAxis GetOrCreateAxis( ObserverWrapper observer, string callstring )
		{
			return GetOrCreateAxis( observer.Subject, callstring, "ObserverFrame" );
		}
		/// <summary>
		/// Determines whether a plot curve with the given ID already exists in the <see cref="PlotWrapper"/>.
		/// </summary>
		/// <param name="id">The ID.</param>
		/// <returns><c>true</c> if a plot curve with the given ID exists in <see cref="PlotWrapper"/>; otherwise, <c>false</c>.</returns>
		public bool HasCurve( string id )
		{
			return m_curveIds.Contains( id );
		}

		/// <summary>
		/// Removes "Simulation." or "RigidBody.Motion." and replaces with "".
		/// </summary>
		/// <param name="callstring"></param>
		/// <returns></returns>
		public static string RemoveFirstElement( string callstring )
		{
			// Only the text up to and including the first dot is removed, so "Simulation.time"
			// gives "time". With no dot, IndexOf returns -1 and the whole string comes back.
			return callstring.Substring( callstring.IndexOf( '.' ) + 1 );
		}

		/// <summary>
		/// Adds a curve to this <see cref="PlotWrapper"/>.
		/// </summary>
		/// <param name="figure">The figure the curve is added to.</param>
		/// <param name="color">The <see cref="Color"/> of the curve.</param>
		/// <param name="xAxis">The X-axis, or null.</param>
		/// <param name="yAxis">The Y-axis, or null.</param>
		/// <returns></returns>
		public IPlotCurve AddCurve( IPlotFigure figure, Color color, IPlotAxis xAxis = null, IPlotAxis yAxis = null )
		{
			// A missing axis is stored as index -1, which PlotAxis.Get reads back as null.
			int xAxisIndex = xAxis == null ? -1 : xAxis.Index;
			int yAxisIndex = yAxis == null ? -1 : yAxis.Index;
			// PlotCurve.Create appends the curve with figure Id -1 and commits; figure.AddCurve
			// then sets the real figure Id and increments the figure's NumCurvesAdded.
			IPlotCurve result = PlotCurve.Create( this, color, xAxisIndex, yAxisIndex );
			figure.AddCurve( result );
			// The name is recomputed once the curve belongs to the figure. With no Y axis, the
			// first curve of a figure is named DefaultCurveName while it is unassigned, and
			// DefaultCurveName followed by 1 once the figure counts it. A custom name is kept.
			result.UpdateDefaultName();
			return result;
		}

		/// <summary>
		/// Chooses a name from the Y axis: the object name plus the axis name when the axis has a
		/// named object, the contact body names plus the axis name for contact-force axes, and
		/// otherwise the axis name alone. With no Y axis, the name is the default curve name plus
		/// the figure's current curve count.
		/// </summary>
		public string GetDefaultName( IPlotCurve plotCurve )
		{
			if ( plotCurve.YAxis != null ) {

				// An object with an empty name falls through to the contact-force and plain cases.
				if ( plotCurve.YAxis.Object != null && plotCurve.YAxis.Object.Master.Name != "" )
					return plotCurve.YAxis.Object.Master.Name + " " + plotCurve.YAxis.Name;
				else if ( plotCurve.YAxis.ContactForces && plotCurve.YAxis.FirstContact != null ) {
					// A missing second contact means contacts of the first body with anything,
					// hence the "all" text.
					if ( plotCurve.YAxis.SecondContact == null )
						return plotCurve.YAxis.FirstContact.Master.Name + " " + SelsaTo.Properties.Resources.AllText + " " + SelsaTo.Properties.Resources.ContactText + " " + plotCurve.YAxis.Name;
					else
						return plotCurve.YAxis.FirstContact.Master.Name + " " + plotCurve.YAxis.SecondContact.Master.Name + " " + SelsaTo.Properties.Resources.ContactText + " " + plotCurve.YAxis.Name;
				} else
					return plotCurve.YAxis.Name;
			} else {
				// m_curveToFigureIds holds a figure Id, not an index; -1 (unassigned) finds no
				// figure and gives the bare default name.
				IPlotFigure figure = GetFigureFromId( m_curveToFigureIds[plotCurve.Index] );
				if ( figure != null )
					return SelsaTo.Properties.Resources.DefaultCurveName + figure.Curves.Count.ToString();
				else
					return SelsaTo.Properties.Resources.DefaultCurveName;
			}
		}

		/// <summary>
		/// Looks up a figure by its stable Id, not by list position; returns null when no figure
		/// has that Id.
		/// </summary>
		public IPlotFigure GetFigureFromId( int id )
		{
			foreach ( IPlotFigure fig in Figures )
				if ( fig.Id == id )
					return fig;
			return null;
		}

		/// <summary>
		/// Has simulation data store its current curves, then archives each curve. The list is
		/// copied first because ArchiveCurve appends curves and the enumerator rereads the count,
		/// so walking Curves directly would also visit the new curves.
		/// </summary>
		public void StoreOldCurves( int runningNumber )
		{
			var set = Controller.SimulationData;
			set.StoreOldCurves();
			List<IPlotCurve> curves = Curves.ToList();
			foreach ( IPlotCurve curve in curves )
				ArchiveCurve( curve, runningNumber );
		}

		/// <summary>
		/// Archives only a live curve that is not yet archived and has data in simulation data. The
		/// existing curve becomes the stored one: it is marked as using stored data, tagged with
		/// the run number and renamed. A new curve in the same figure, with copies of both axes and
		/// the next table color, is flagged as archived, so it is skipped here until that flag is
		/// reset.
		/// </summary>
		public void ArchiveCurve( IPlotCurve curve, int runningNumber )
		{
			if ( !curve.UseStoredData && !curve.Archived && Controller.SimulationData.GetCurve( curve.Id ) != null ) {
				// Copy appends two new axes, so the new curve never shares axis entries with the
				// stored curve.
				IPlotCurve archivedCurve = AddCurve( curve.Figure, SpaceClaimUtils.GetColorFromTable( curve.Figure.NumCurvesAdded ), curve.XAxis.Copy(), curve.YAxis.Copy() );
				// A custom name is carried over; a default name is rebuilt from the copied Y axis.
				if ( !curve.UseDefaultName )
					archivedCurve.Name = curve.Name;
				archivedCurve.Archived = true;
				curve.UseStoredData = true;
				curve.SimulationId = runningNumber;
				// Run 3 turns "Force" into "Force (#3)". Setting Name also clears the default-name
				// flag, so later Y-axis changes keep this name.
				curve.Name = curve.Name + $" (#{runningNumber})";
			}
		}

		/// <summary>
		/// Drops live curves whose axis objects, contacts or observers have been deleted, removes
		/// the axes no remaining curve uses, and refreshes the rest. It then clears every archived
		/// flag and commits once if anything changed. Nothing happens while the first sync is in
		/// progress.
		/// </summary>
		public void ResetTemporarySettings()
		{
			if ( Controller.FirstSyncInProgress )
				return;

			HashSet<string> curveIdsToDelete = new HashSet<string>();
			HashSet<int> axisIdsToRemain = new HashSet<int>();
			// Stored-data curves are never deleted here, but their axes still count as in use.
			foreach ( IPlotCurve curve in Curves ) {
				bool hasXAxis = curve.XAxis != null;
				bool hasYAxis = curve.YAxis != null;
				if ( !curve.UseStoredData ) {
					// The contact and observer checks also require an axis object, so an axis with
					// contacts but no object is not checked for them.
					bool hasXAxisObject = hasXAxis && curve.XAxis.Object != null;
					bool hasYAxisObject = hasYAxis && curve.YAxis.Object != null;
					bool xIsDeleted = hasXAxisObject && curve.XAxis.Object.IsDeleted;
					bool yIsDeleted = hasYAxisObject && curve.YAxis.Object.IsDeleted;
					bool xFirstContactIsDeleted = hasXAxisObject && curve.XAxis.FirstContact != null && curve.XAxis.FirstContact.IsDeleted;
					bool xSecondContactIsDeleted = hasXAxisObject && curve.XAxis.SecondContact != null && curve.XAxis.SecondContact.IsDeleted;
					bool xRelativeObserverIsDeleted = hasXAxisObject && curve.XAxis.RelativeObserver != null && curve.XAxis.RelativeObserver.IsDeleted;
					bool xFrameObserverIsDeleted = hasXAxisObject && curve.XAxis.FrameObserver != null && curve.XAxis.FrameObserver.IsDeleted;
					bool yFirstContactIsDeleted = hasYAxisObject && curve.YAxis.FirstContact != null && curve.YAxis.FirstContact.IsDeleted;
					bool ySecondContactIsDeleted = hasYAxisObject && curve.YAxis.SecondContact != null && curve.YAxis.SecondContact.IsDeleted;
					bool yRelativeObserverIsDeleted = hasYAxisObject && curve.YAxis.RelativeObserver != null && curve.YAxis.RelativeObserver.IsDeleted;
					bool yFrameObserverIsDeleted = hasYAxisObject && curve.YAxis.FrameObserver != null && curve.YAxis.FrameObserver.IsDeleted;
					if ( xIsDeleted || yIsDeleted || xFirstContactIsDeleted || xSecondContactIsDeleted || yFirstContactIsDeleted || ySecondContactIsDeleted ||
						xRelativeObserverIsDeleted || xFrameObserverIsDeleted || yRelativeObserverIsDeleted || yFrameObserverIsDeleted ) {
						curveIdsToDelete.Add( curve.Id );
					}
				}
				if ( !curveIdsToDelete.Contains( curve.Id ) ) {
					if ( hasXAxis )
						axisIdsToRemain.Add( curve.XAxis.Index );
					if ( hasYAxis )
						axisIdsToRemain.Add( curve.YAxis.Index );
				}
			}
			bool changed = false;
			// Walks from the highest index down. Each RemoveAxis call shifts only the later
			// indices, so the lower indices still to be checked against axisIdsToRemain keep
			// pointing at the same axes.
			for ( int i = Axis.Count() - 1; i >= 0; i-- ) {
				if ( !axisIdsToRemain.Contains( i ) ) {
					// commit is false so that the axis removals, updates and curve deletions are
					// committed together at the end.
					RemoveAxis( i, false );
					changed = true;
				}
			}
			// |= lets Update run on every axis, even after one has reported a change.
			foreach ( IPlotAxis axis in Axis )
				changed |= axis.Update();
			// Curves are deleted by the Ids gathered earlier, because indices have shifted since
			// then.
			foreach ( string curveIdToDelete in curveIdsToDelete )
				RemoveCurve( curveIdToDelete, false );
			foreach ( IPlotCurve curve in Curves ) {
				curve.Archived = false;
			}
			if ( changed || curveIdsToDelete.Count > 0 )
				CommitWithoutDestroyingUpdateState();
		}

		/// <summary>
		/// Extends list to specified size if possible
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="list"> List to extend if possible</param>
		/// <param name="construct"> Constructor for the generic type</param>
		/// <param name="doWarn"> Whether to add a warning to the console saying that the expanding was needed </param>
		/// <param name="count"> Required count </param>
		private static void FillAxisList<T>( List<T> list, Func<T> construct, int count, bool doWarn = true )
		{
			// The list only grows, never shrinks. construct is called once and that single value
			// fills every new slot, so a list of 2 with count 5 gains three copies of it.
			if ( list.Count < count ) {
				if ( doWarn )
					Logger.Warning( null, "Incorrect count of list in one of axis properties. List is expanded with default values." );
				list.AddRange( Enumerable.Repeat( construct(), count - list.Count ) );
			}
		}
		#endregion

		#region Sub classes

		/// <summary>
		/// View of one figure: the owning wrapper plus an index into the figure lists. The name
		/// constructor appends a new figure, while Get only wraps an existing index and changes
		/// nothing.
		/// </summary>
		private class PlotFigure
			: IPlotFigure, IIdentifiableName
		{
			private int m_index;
			private PlotWrapper m_plot;

			private PlotFigure( PlotWrapper plot, int index )
			{
				m_plot = plot;
				m_index = index;
			}

			private PlotFigure( PlotWrapper plot, string name )
			{
				m_plot = plot;
				// The new figure's index is the current list length, so every figure list must be
				// appended in step below.
				m_index = m_plot.m_figureNames.Count;
				m_plot.m_figureNames.Add( StoreString( name ) );
				m_plot.m_figureIds.Add( m_plot.m_currentFigureId );
				// UniqueId reads m_figureIds and m_figureNames at this index, so both must already
				// be appended. Its getter stores the generated value itself, and the assignment
				// writes the same value again.
				m_plot.m_figureUniqueId[m_plot.m_currentFigureId] = UniqueId;
				m_plot.m_figureNumCurvesAdded.Add( 0 );

				// Ids are handed out from this counter, which is only incremented here, so
				// RemoveFigure does not free an Id for reuse.
				m_plot.m_currentFigureId++;

				m_plot.CommitWithoutDestroyingUpdateState();
			}

			public static PlotFigure Create( PlotWrapper plot, string name )
			{
				return plot != null ? new PlotFigure( plot, name ) : null;
			}

			public static PlotFigure Get( PlotWrapper plot, int index )
			{
				return new PlotFigure( plot, index );
			}

			public static PlotFigure GetLast( PlotWrapper plot )
			{
				return Get( plot, plot.m_figureNames.Count - 1 );
			}

			public void AddCurve( IPlotCurve curve )
			{
				// Stores the figure Id, not the index, so the curve stays attached when earlier
				// figures are removed.
				curve.FigureId = Id;
				// NumCurvesAdded only grows and is used to pick the next table color; RemoveCurve
				// does not lower it.
				++NumCurvesAdded;
				m_plot.CommitWithoutDestroyingUpdateState();
			}

			#region IPlotFigure implementation

			public bool IsLastSegment
			{
				get { return m_index + 1 == m_plot.m_figureNames.Count; }
			}
			public PlotWrapper PlotWrapper
			{
				get { return m_plot; }
			}
			public int Index
			{
				get { return m_index; }
			}
			/// <summary>
			/// Unique identifier of the figure. Based on the name plus the id. The name can be changed without changing the UniqueId.
			/// </summary>
			public string UniqueId
			{
				// Built on the first request for a figure Id and reused afterwards, so renaming
				// the figure does not change it.
				get {
					int id = m_plot.m_figureIds[Index];

					if ( !m_plot.m_figureUniqueId.ContainsKey( id ) ) {
						string uniqueId = CreateUniqueId( m_plot.m_figureNames[Index], Id, m_plot.m_figureUniqueId );
						m_plot.m_figureUniqueId.Add( id, uniqueId );
						m_plot.CommitWithoutDestroyingUpdateState();
					}
					return m_plot.m_figureUniqueId[id];
				}
			}

			/// <summary>
			/// Starts from the name plus id and keeps trying further numbers while the string is
			/// already used by another figure. For name "Figure", id 2 and "Figure2" taken, the
			/// loop ends at "Figure3" if that is free.
			/// </summary>
			private static string CreateUniqueId( string name, int id, Dictionary<int, string> uniqueNames )
			{
				string tryWithThis = name + id.ToString();
				int addAfter = 0;
				while ( uniqueNames.ContainsValue( tryWithThis ) ) {
					tryWithThis = name + ( id + addAfter ).ToString();
					addAfter++;
				}
				return tryWithThis;
			}
			/// <summary>
			/// Filters all curves by this figure's Id on each call; the returned list is a
			/// snapshot.
			/// </summary>
			public List<IPlotCurve> Curves
			{
				get
				{
					List<IPlotCurve> curves = new List<IPlotCurve>();
					foreach ( IPlotCurve curve in m_plot.Curves )
						if ( curve.FigureId == this.Id )
							curves.Add( curve );
					return curves;
				}
			}
			public string Name
			{
				get { return LoadString( m_plot.m_figureNames, Index ); }
				set
				{
					// Renames the figure in the stored list and passes the new name to simulation
					// data under UniqueId, which stays the same across renames.
					m_plot.m_figureNames[Index] = StoreString( value );
					var dos = StructureUtils.LoadDynamicsObjects( this.PlotWrapper.Subject.Document );
					var simCtrl = StructureUtils.TryGetSimulationController( this.PlotWrapper.Subject.Document );
					simCtrl.SimulationData.UpdatePlotName( dos, UniqueId, value );
					m_plot.CommitWithoutDestroyingUpdateState();
				}
			}
			public uint NumCurvesAdded
			{
				get { return m_plot.m_figureNumCurvesAdded[Index]; }
				set { m_plot.m_figureNumCurvesAdded[Index] = value; m_plot.CommitWithoutDestroyingUpdateState(); }
			}
			public string IdentifierName
			{
				get { return Name; }
			}
			public int Id
			{
				get { return m_plot.m_figureIds[Index]; }
			}
			public override string ToString()
			{
				return Name;
			}
			#endregion
		}

		/// <summary>
		/// An enumerable that is its own enumerator, so each instance gives one pass unless Reset
		/// is called. The count is reread at every MoveNext, so figures appended during a loop are
		/// visited.
		/// </summary>
		private class PlotFigureEnumerable
			: System.Collections.Generic.IEnumerable<PlotFigure>, System.Collections.Generic.IEnumerator<PlotFigure>
		{
			private PlotWrapper m_plot;
			private int m_current;

			public PlotFigureEnumerable( PlotWrapper plot )
			{
				m_plot = plot; m_current = -1;
			}

			#region IEnumerable Members

			public System.Collections.Generic.IEnumerator<PlotFigure> GetEnumerator()
			{
				return this;
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
			#endregion

			#region IEnumerator Members

			public PlotFigure Current
			{
				// Each read of Current builds a new view.
				get { return PlotFigure.Get( m_plot, m_current ); }
			}

			object System.Collections.IEnumerator.Current
			{
				get { return Current; }
			}

			public bool MoveNext()
			{
				bool result = m_current + 1 < m_plot.m_figureNames.Count;
				if ( result )
					++m_current;
				return result;
			}

			public void Reset()
			{
				m_current = -1;
			}

			public void Dispose()
			{ }
			#endregion
		}

		/// <summary>
		/// View of one curve, an index into the curve lists. The color constructor appends a new
		/// curve, while Get wraps an existing index.
		/// </summary>
		private class PlotCurve
			: IPlotCurve
		{
			private int m_index;
			private PlotWrapper m_plot;

			private PlotCurve( PlotWrapper plot, int index )
			{
				m_plot = plot;
				m_index = index;
			}

			private PlotCurve( PlotWrapper plot, Color color, int xAxisIndex, int yAxisIndex )
			{
				m_plot = plot;
				// m_color's length is the curve count; the enumerator and IsLastSegment use it as
				// well.
				m_index = m_plot.m_color.Count;
				m_plot.m_color.Add( color );
				m_plot.m_xAxisIndices.Add( xAxisIndex );
				m_plot.m_yAxisIndices.Add( yAxisIndex );
				// The figure Id stays -1 until PlotFigure.AddCurve assigns it.
				m_plot.m_curveToFigureIds.Add( -1 );

				// The curve Id is the 16 bytes of a new GUID in base64, with '=' padding and '+'
				// removed, which leaves at most 22 characters.
				var guid = Guid.NewGuid();
				// Make it into a string
				string base64String = System.Convert.ToBase64String( guid.ToByteArray() );
				// Remove unwanted characters.
				base64String = base64String.Replace( "=", "" );
				base64String = base64String.Replace( "+", "" );

				m_plot.m_curveIds.Add( base64String );
				m_plot.m_curveUseStoredData.Add( false );
				m_plot.m_curveArchived.Add( false );
				m_plot.m_defaultCurveNameUsed.Add( true );
				m_plot.m_curveSimulationIds.Add( -1 );
				// A placeholder name goes in first because GetDefaultName reads this curve through
				// its index, so every curve list needs an entry before the real default name is
				// stored.
				m_plot.m_curveNames.Add( StoreString( "" ) );
				m_plot.m_curveNames[m_index] = StoreString( m_plot.GetDefaultName( this ) );

				m_plot.CommitWithoutDestroyingUpdateState();
			}

			public static PlotCurve Create( PlotWrapper plot, Color color, int xAxisIndex, int yAxisIndex )
			{
				return plot != null ? new PlotCurve( plot, color, xAxisIndex, yAxisIndex ) : null;
			}

			public static PlotCurve Get( PlotWrapper plot, int index )
			{
				return new PlotCurve( plot, index );
			}

			public static PlotCurve GetLast( PlotWrapper plot )
			{
				return Get( plot, plot.m_color.Count - 1 );
			}

			#region IPlotCurve implementation

			public bool IsLastSegment
			{
				get { return m_index + 1 == m_plot.m_color.Count; }
			}
			public PlotWrapper PlotWrapper
			{
				get { return m_plot; }
			}
			public int Index
			{
				get { return m_index; }
			}
			public string Id
			{
				get { return m_plot.m_curveIds[Index]; }
			}
			public int SimulationId
			{
				get { return m_plot.m_curveSimulationIds[Index]; }
				set { m_plot.m_curveSimulationIds[Index] = value; m_plot.CommitWithoutDestroyingUpdateState(); }
			}
			/// <summary>
			/// Color.
			/// </summary>
			public Color Color
			{
				get { return m_plot.m_color[Index]; }
				set { m_plot.m_color[Index] = value; m_plot.CommitWithoutDestroyingUpdateState(); }
			}

			/// <summary>
			/// X-axis index (index that controls a certain key).
			/// </summary>
			public IPlotAxis XAxis
			{
				// A stored -1 gives null here.
				get { return PlotAxis.Get( m_plot, m_plot.m_xAxisIndices[Index] ); }
				set
				{
					m_plot.m_xAxisIndices[Index] = value.Index;
					// Reset to force plot curve to be recalculated, this must be done whenever there is a change in the agx or callstring
					Archived = false;
					m_plot.CommitWithoutDestroyingUpdateState();
				}
			}
			/// <summary>
			/// Y-axis index (index that controls a certain key).
			/// </summary>
			public IPlotAxis YAxis
			{
				get { return PlotAxis.Get( m_plot, m_plot.m_yAxisIndices[Index] ); }
				set
				{
					m_plot.m_yAxisIndices[Index] = value.Index;
					// Reset to force plot curve to be recalculated, this must be done whenever there is a change in the agx or callstring
					Archived = false;
					// The default name depends on the Y axis, so it is rebuilt here; the X-axis
					// setter has no such step.
					UpdateDefaultName();
					m_plot.CommitWithoutDestroyingUpdateState();
				}
			}
			/// <summary>
			/// Rewrites the name only while the curve still uses its default name; a name set
			/// through Name is kept.
			/// </summary>
			public void UpdateDefaultName()
			{
				if ( m_plot.m_defaultCurveNameUsed[Index] ) {
					m_plot.m_curveNames[Index] = StoreString( m_plot.GetDefaultName( this ) );
					m_plot.CommitWithoutDestroyingUpdateState();
				}
			}
			/// <summary>
			/// Called by RemoveAxis for each curve, so the curve's indices keep pointing at the
			/// same axes after the lists shift.
			/// </summary>
			public void AxisRemoved( int axis )
			{
				if ( m_plot.m_xAxisIndices[Index] > axis )
					--m_plot.m_xAxisIndices[Index];
				if ( m_plot.m_yAxisIndices[Index] > axis )
					--m_plot.m_yAxisIndices[Index];
			}
			/// <summary>
			/// This is either a figure id or -1 (in case of unused)
			/// </summary>
			public int FigureId
			{
				get { return m_plot.m_curveToFigureIds[Index]; }
				set { m_plot.m_curveToFigureIds[Index] = value; m_plot.CommitWithoutDestroyingUpdateState(); }
			}

			public string Name
			{
				get { return LoadString( m_plot.m_curveNames, Index ); }
				set
				{
					// Set pads short lists, so older data without an entry still accepts a name.
					// The default-name flag is cleared so that UpdateDefaultName no longer
					// overwrites the name.
					Set( m_plot.m_curveNames, Index, StoreString( value ), () => StoreString( "" ) );
					Set( m_plot.m_defaultCurveNameUsed, Index, false, () => true );
					m_plot.CommitWithoutDestroyingUpdateState();
				}
			}

			public bool UseDefaultName
			{
				// Pads with true, so a curve without an entry counts as default-named.
				get { return PlotWrapper.Get( m_plot.m_defaultCurveNameUsed, Index, () => true ); }
			}

			public override string ToString()
			{
				return Name;
			}

			public int LineType
			{
				get
				{
					// Unused
					return 0;
				}
				set
				{
					// Unused
				}
			}

			public int LineSymbol
			{
				get
				{
					// Unused
					return 0;
				}
				set
				{
					// Unused
				}
			}

			/// <summary>
			/// Whether the curve data is from a historic simulation or the simulation that is currently running.
			/// False == current simulation
			/// True == historic simulation
			/// </summary>
			public bool UseStoredData
			{
				get { return m_plot.m_curveUseStoredData[Index]; }
				set
				{
					m_plot.m_curveUseStoredData[Index] = value;
					m_plot.CommitWithoutDestroyingUpdateState();
				}
			}
			/// <summary>
			/// ArchiveCurve sets this on the new live copy so that copy is not archived again.
			/// ClearOldPlots, ResetTemporarySettings and the axis setters clear it.
			/// </summary>
			public bool Archived
			{
				get { return m_plot.m_curveArchived[Index]; }
				set
				{
					m_plot.m_curveArchived[Index] = value;
					m_plot.CommitWithoutDestroyingUpdateState();
				}
			}

			/// <summary>
			/// Scans the figures by Id; returns null while the curve's figure Id is -1 or after its
			/// figure is gone.
			/// </summary>
			public IPlotFigure Figure
			{
				get
				{
					foreach ( IPlotFigure figure in m_plot.Figures )
						if ( figure.Id == FigureId )
							return figure;
					return null;
				}
			}
			#endregion
		}

		/// <summary>
		/// Follows the same single-pass, self-enumerating pattern as the figure enumerable,
		/// counting curves by m_color.
		/// </summary>
		private class PlotCurveEnumerable
			: System.Collections.Generic.IEnumerable<PlotCurve>, System.Collections.Generic.IEnumerator<PlotCurve>
		{
			private PlotWrapper m_plot;
			private int m_current;

			public PlotCurveEnumerable( PlotWrapper plot )
			{
				m_plot = plot;
				m_current = -1;
			}

			#region IEnumerable Members

			public System.Collections.Generic.IEnumerator<PlotCurve> GetEnumerator()
			{
				return this;
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
			#endregion

			#region IEnumerator Members

			public PlotCurve Current
			{
				get { return PlotCurve.Get( m_plot, m_current ); }
			}

			object System.Collections.IEnumerator.Current
			{
				get { return Current; }
			}

			public bool MoveNext()
			{
				bool result = m_current + 1 < m_plot.m_color.Count;
				if ( result )
					++m_current;
				return result;
			}

			public void Reset()
			{
				m_current = -1;
			}

			public void Dispose()
			{ }
			#endregion
		}

		/// <summary>
		/// View of one axis, an index into the axis lists. Objects, contacts and observers are kept
		/// twice: as a moniker string, and as an object slot that is filled from the moniker on
		/// first read.
		/// </summary>
		private class PlotAxis
			: IPlotAxis
		{
			private int m_index;
			private PlotWrapper m_plot;

			private PlotAxis( PlotWrapper plot, int index )
			{
				m_plot = plot;
				m_index = index;
			}

			private PlotAxis( PlotWrapper plot,
				 string name,
				 string unit,
				 bool isTime,
				 bool isLogarithmic,
				 string callstring,
				 ICustomObject source,
				 bool contactForces )
			{
				m_plot = plot;
				// Every axis list is appended at this index, so all of them stay aligned with
				// m_axisNames.
				m_index = m_plot.m_axisNames.Count;
				m_plot.m_axisNames.Add( StoreString( name ) );
				m_plot.m_axisUnits.Add( StoreString( unit ) );
				m_plot.m_isLogarithmic.Add( isLogarithmic );
				m_plot.m_isTime.Add( isTime );
				m_plot.m_axisCallstrings.Add( StoreString( callstring ) );
				// The source is stored only as its moniker; the object slot starts null and the
				// Object getter fills it later.
				string sourceMoniker = ( source == null ) ? "" : source.Moniker.ToString();
				m_plot.m_axisObjectsMoniker.Add( StoreString( sourceMoniker ) );
				m_plot.m_axisObjects.Add( null );
				m_plot.m_axisContactForce.Add( contactForces );
				m_plot.m_axisFirstContactMoniker.Add( StoreString( "" ) );
				m_plot.m_axisFirstContactObject.Add( null );
				m_plot.m_axisSecondContactMoniker.Add( StoreString( "" ) );
				m_plot.m_axisSecondContactObject.Add( null );
				m_plot.m_axisRelativeObserverMoniker.Add( StoreString( "" ) );
				m_plot.m_axisRelativeObserver.Add( null );
				m_plot.m_axisFrameObserverMoniker.Add( StoreString( "" ) );
				m_plot.m_axisFrameObserver.Add( null );

				m_plot.CommitWithoutDestroyingUpdateState();
			}

			/// <summary>
			/// Takes the unit text and the time flag from the CallTree unit.
			/// </summary>
			private PlotAxis( PlotWrapper plot,
				 string name,
				 CallTree.Unit unit,
				 bool isLogarithmic,
				 string callstring,
				 ICustomObject source,
				 bool contactForces )
				: this( plot, name, unit.UnitString, unit.IsTime, isLogarithmic, callstring, source, contactForces )
			{ }

			public static PlotAxis Create( PlotWrapper plot, string name, CallTree.Unit unit, bool isLogarithmic, string callstring, ICustomObject source, bool contactForces )
			{
				return plot != null ? new PlotAxis( plot, name, unit, isLogarithmic, callstring, source, contactForces ) : null;
			}

			public static PlotAxis Get( PlotWrapper plot, int index )
			{
				// A negative index stands for no axis.
				if ( index < 0 )
					return null;
				return new PlotAxis( plot, index );
			}

			public static PlotAxis GetLast( PlotWrapper plot )
			{
				return Get( plot, plot.m_axisNames.Count - 1 );
			}

			/// <summary>
			/// Practically crates a wholly new axis, with the same properties as this instance.
			/// </summary>
			/// <returns></returns>
			public IPlotAxis Copy()
			{
				PlotAxis axis = new PlotAxis( PlotWrapper, Name, Unit, IsTime, IsLogarithmic, CallString, Object, ContactForces );
				// Contacts and observers are copied through their setters, and each setter also
				// commits.
				axis.FirstContact = FirstContact;
				axis.SecondContact = SecondContact;
				axis.RelativeObserver = RelativeObserver;
				axis.FrameObserver = FrameObserver;
				PlotWrapper.CommitWithoutDestroyingUpdateState();
				return axis;
			}

			/// <summary>
			/// Clears every object, contact or observer reference whose target is deleted or no
			/// longer alive, resetting both the object slot and its moniker, and returns true if
			/// anything was cleared. The caller decides when to commit.
			/// </summary>
			public bool Update()
			{
				bool changed = false;
				if ( Object != null ) {
					if ( Object.IsDeleted || !StructureUtils.DynamicsObjectIsAlive( Object ) ) {
						Set( m_plot.m_axisObjects, Index, null, () => null ); Set( m_plot.m_axisObjectsMoniker, Index, StoreString( "" ), () => StoreString( "" ) );
						changed = true;
					}
				}
				if ( FirstContact != null ) {
					if ( FirstContact.IsDeleted || !StructureUtils.DynamicsObjectIsAlive( FirstContact ) ) {
						Set( m_plot.m_axisFirstContactObject, Index, null, () => null ); Set( m_plot.m_axisFirstContactMoniker, Index, StoreString( "" ), () => StoreString( "" ) );
						changed = true;
					}
				}
				if ( SecondContact != null ) {
					if ( SecondContact.IsDeleted || !StructureUtils.DynamicsObjectIsAlive( SecondContact ) ) {
						Set( m_plot.m_axisSecondContactObject, Index, null, () => null ); Set( m_plot.m_axisSecondContactMoniker, Index, StoreString( "" ), () => StoreString( "" ) );
						changed = true;
					}
				}
				// Observers are checked by moniker, so an observer whose moniker is set but no
				// longer gives an observer wrapper is cleared as well.
				if ( HasRelativeObserver ) {
					if ( RelativeObserver == null || RelativeObserver.Subject.IsDeleted || !StructureUtils.DynamicsObjectIsAlive( RelativeObserver.Subject ) ) {
						Set( m_plot.m_axisRelativeObserver, Index, null, () => null ); Set( m_plot.m_axisRelativeObserverMoniker, Index, StoreString( "" ), () => StoreString( "" ) );
						changed = true;
					}
				}
				if ( HasFrameObserver ) {
					if ( FrameObserver == null || FrameObserver.Subject.IsDeleted || !StructureUtils.DynamicsObjectIsAlive( FrameObserver.Subject ) ) {
						Set( m_plot.m_axisFrameObserver, Index, null, () => null ); Set( m_plot.m_axisFrameObserverMoniker, Index, StoreString( "" ), () => StoreString( "" ) );
						changed = true;
					}
				}
				return changed;
			}

			private bool HasRelativeObserver
			{
				get { return LoadString( m_plot.m_axisRelativeObserverMoniker, Index ) != ""; }
			}
			private bool HasFrameObserver
			{
				get { return LoadString( m_plot.m_axisFrameObserverMoniker, Index ) != ""; }
			}
			#region IPlotAxis Implementation

			public bool IsLastSegment
			{
				get { return m_index + 1 == m_plot.m_axisNames.Count; }
			}
			public PlotWrapper PlotWrapper
			{
				get { return m_plot; }
			}
			public int Index
			{
				get { return m_index; }
			}
			public string Name
			{
				get { return LoadString( m_plot.m_axisNames, Index ); }
			}
			public string Unit
			{
				get { return LoadString( m_plot.m_axisUnits, Index ); }
			}
			public bool IsLogarithmic
			{
				get { return PlotWrapper.Get( m_plot.m_isLogarithmic, Index, () => false ); }
			}
			public bool IsTime
			{
				get { return PlotWrapper.Get( m_plot.m_isTime, Index, () => false ); }
			}
			public string CallString
			{
				get { return LoadString( m_plot.m_axisCallstrings, Index ); }
				set { Set( m_plot.m_axisCallstrings, Index, value, () => "" ); m_plot.CommitWithoutDestroyingUpdateState(); }
			}

			public ICustomObject Object
			{ // Enum intermediate store of value
				// When the cached object is null and a moniker is stored, the moniker is resolved
				// in the plot's document and the result is cached for later reads.
				get { if ( PlotWrapper.Get( m_plot.m_axisObjects, Index, () => { return null; } ) == null &&
							LoadString( m_plot.m_axisObjectsMoniker, Index ) != "" )
						m_plot.m_axisObjects[Index] = ConversionUtils.ConvertMoniker<ICustomObject>( LoadString( m_plot.m_axisObjectsMoniker, Index ), m_plot.Subject.Document );
					return m_plot.m_axisObjects[Index];
				}
			}
			public ObserverWrapper RelativeObserver
			{
				get {
					if ( PlotWrapper.Get( m_plot.m_axisRelativeObserver, Index, () => { return null; } ) == null &&
						 LoadString( m_plot.m_axisRelativeObserverMoniker, Index ) != "" )
						m_plot.m_axisRelativeObserver[Index] = ConversionUtils.ConvertMoniker<ICustomObject>( LoadString( m_plot.m_axisRelativeObserverMoniker, Index ), m_plot.Subject.Document );
					// Returns the observer wrapper of the stored object, not the object itself.
					return DynamicsCustomWrapper<ObserverWrapper>.TryGetWrapper( m_plot.m_axisRelativeObserver[Index], false );
				}
				set
				{
					// The wrapper's Subject is stored together with its moniker, so the link can
					// be rebuilt from the moniker.
					Set( m_plot.m_axisRelativeObserver, Index, value == null ? null : value.Subject, () => null );
					Set( m_plot.m_axisRelativeObserverMoniker, Index, StoreString( value == null ? "" : value.Subject.Moniker.ToString() ), () => StoreString( "" ) );
					m_plot.CommitWithoutDestroyingUpdateState();
				}
			}
			public ObserverWrapper FrameObserver
			{
				get {
					if ( PlotWrapper.Get( m_plot.m_axisFrameObserver, Index, () => { return null; } ) == null &&
						 LoadString( m_plot.m_axisFrameObserverMoniker, Index ) != "" )
						m_plot.m_axisFrameObserver[Index] = ConversionUtils.ConvertMoniker<ICustomObject>( LoadString( m_plot.m_axisFrameObserverMoniker, Index ), m_plot.Subject.Document );
					return DynamicsCustomWrapper<ObserverWrapper>.TryGetWrapper( m_plot.m_axisFrameObserver[Index], false );
				}
				set
				{
					Set( m_plot.m_axisFrameObserver, Index, value == null ? null : value.Subject, () => null );
					Set( m_plot.m_axisFrameObserverMoniker, Index, StoreString( value == null ? "" : value.Subject.Moniker.ToString() ), () => StoreString( "" ) );
					m_plot.CommitWithoutDestroyingUpdateState();
				}
			}
			public bool ContactForces
			{
				// Pads with false, so an axis without an entry does not read contact forces.
				get { return PlotWrapper.Get( m_plot.m_axisContactForce, Index, () => false ); }
			}
			public ICustomObject FirstContact
			{// Enum intermediate store of value
				get { if ( PlotWrapper.Get( m_plot.m_axisFirstContactObject, Index, () => { return null; } ) == null &&
							LoadString( m_plot.m_axisFirstContactMoniker, Index ) != "" )
						m_plot.m_axisFirstContactObject[Index] = ConversionUtils.ConvertMoniker<ICustomObject>( LoadString( m_plot.m_axisFirstContactMoniker, Index ), m_plot.Subject.Document );
					return m_plot.m_axisFirstContactObject[Index];
				}
				set
				{
					Set( m_plot.m_axisFirstContactObject, Index, (value == null ? null : value), () => null );
					Set( m_plot.m_axisFirstContactMoniker, Index, StoreString( value == null ? "" : value.Moniker.ToString() ), () => StoreString( "" ) );
					m_plot.CommitWithoutDestroyingUpdateState();
				}
			}

			public ICustomObject SecondContact
			{// Enum intermediate store of value
				get { if ( PlotWrapper.Get( m_plot.m_axisSecondContactObject, Index, () => { return null; } ) == null &&
							LoadString( m_plot.m_axisSecondContactMoniker, Index ) != "" )
						m_plot.m_axisSecondContactObject[Index] = ConversionUtils.ConvertMoniker<ICustomObject>( LoadString( m_plot.m_axisSecondContactMoniker, Index ), m_plot.Subject.Document );
					return m_plot.m_axisSecondContactObject[Index];
				}
				set
				{
					Set( m_plot.m_axisSecondContactObject, Index, (value == null ? null : value), () => null );
					Set( m_plot.m_axisSecondContactMoniker, Index, StoreString( value == null ? "" : value.Moniker.ToString() ), () => StoreString( "" ) );
					m_plot.CommitWithoutDestroyingUpdateState();
				}
			}
			#endregion
		}

		/// <summary>
		/// Follows the same pattern, counting axes by m_axisNames; GetAxis scans through it
		/// linearly.
		/// </summary>
		private class PlotAxisEnumerable
			: System.Collections.Generic.IEnumerable<PlotAxis>, System.Collections.Generic.IEnumerator<PlotAxis>
		{
			private PlotWrapper m_plot;
			private int m_current;

			public PlotAxisEnumerable( PlotWrapper plot )
			{
				m_plot = plot;
				m_current = -1;
			}

			#region IEnumerable Members

			public System.Collections.Generic.IEnumerator<PlotAxis> GetEnumerator()
			{
				return this;
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
			#endregion

			#region IEnumerator Members

			public PlotAxis Current
			{
				get { return PlotAxis.Get( m_plot, m_current ); }
			}

			object System.Collections.IEnumerator.Current
			{
				get { return Current; }
			}

			public bool MoveNext()
			{
				bool result = m_current + 1 < m_plot.m_axisNames.Count;
				if ( result )
					++m_current;
				return result;
			}

			public void Reset()
			{
				m_current = -1;
			}

			public void Dispose()
			{ }
			#endregion
		}
		#endregion

		#region Fields

		/// <summary>
		/// Figure lists, aligned by figure index; names are stored encoded by StoreString.
		/// </summary>
		private List<string> m_figureNames;
		[NonSerialized]
		private Dictionary<int, string> m_figureUniqueId; // Updated only once, therefore only kept in memory
		/// <summary>
		/// Stable figure Ids taken from m_currentFigureId; curves refer to figures by these Ids.
		/// </summary>
		private List<int> m_figureIds;
		/// <summary>
		/// Per-figure count of curves ever added, used to pick curve colors.
		/// </summary>
		private List<uint> m_figureNumCurvesAdded;

		/// <summary>
		/// Curve lists, aligned by curve index; m_color's length is the curve count.
		/// </summary>
		private List<Color> m_color;
		/// <summary>
		/// Axis indices per curve, -1 for none; RemoveAxis shifts them.
		/// </summary>
		private List<int> m_xAxisIndices;
		private List<int> m_yAxisIndices;
		/// <summary>
		/// Figure Id per curve, -1 until assigned.
		/// </summary>
		private List<int> m_curveToFigureIds;
		/// <summary>
		/// Run number set when a curve is archived, -1 otherwise.
		/// </summary>
		private List<int> m_curveSimulationIds;
		private List<string> m_curveNames;
		private List<bool> m_defaultCurveNameUsed;
		private List<bool> m_curveUseStoredData;
		private List<bool> m_curveArchived;
		/// <summary>
		/// Ids built from GUIDs; RemoveCurve, HasCurve and simulation data find curves by them.
		/// </summary>
		private List<string> m_curveIds;

		/// <summary>
		/// Axis lists, aligned by axis index; m_axisNames's length is the axis count, and strings
		/// are stored encoded.
		/// </summary>
		private List<string> m_axisNames;
		private List<string> m_axisUnits;
		private List<string> m_axisCallstrings;
		private List<string> m_axisObjectsMoniker;
		private List<ICustomObject> m_axisObjects; //Not self-working CustomWrapper, represents the actual object (e.g. Simulation, RigidBody, Constraint etc.)
		/// <summary>
		/// Each moniker list is the stored form, and the matching object list caches the object
		/// resolved from it.
		/// </summary>
		private List<string> m_axisRelativeObserverMoniker;
		private List<ICustomObject> m_axisRelativeObserver;
		private List<string> m_axisFrameObserverMoniker;
		private List<ICustomObject> m_axisFrameObserver;
		private List<bool> m_axisContactForce;
		private List<string> m_axisFirstContactMoniker;
		private List<ICustomObject> m_axisFirstContactObject;
		private List<string> m_axisSecondContactMoniker;
		private List<ICustomObject> m_axisSecondContactObject;
		private List<bool> m_isLogarithmic;
		private List<bool> m_isTime;

		/// <summary>
		/// Next figure Id to hand out.
		/// </summary>
		private int m_currentFigureId;
		private int m_currentCurveId;
		#endregion

		#region Updater

		/// <summary>
		/// Migrates saved data between layout numbers. Each step fills a list added in that step
		/// with defaults, sized from a list that already exists.
		/// </summary>
		public class Updater
			: VersionUtils.Updater<PlotWrapper>
		{
			public override void UpdateFrom_7_to_8( Document document )
			{
				// Existing curves count as custom-named.
				m_wrapper.m_defaultCurveNameUsed = m_wrapper.m_curveNames.ConvertAll( name => false );
			}
			public override void UpdateFrom_9_to_10( Document document )
			{
				// Call strings are stored with StoreString, but "timeStamp" has no spaces, so it
				// compares directly.
				m_wrapper.m_isTime = m_wrapper.m_axisCallstrings.ConvertAll( name => name == "timeStamp");
			}
			public override void UpdateFrom_10_to_11( Document document )
			{
				m_wrapper.m_curveSimulationIds = m_wrapper.m_curveNames.ConvertAll( name => -1 );
			}
			public override void UpdateFrom_11_to_12( Document document )
			{
				m_wrapper.m_figureNumCurvesAdded = m_wrapper.m_figureNames.ConvertAll( name => (uint)0 );
				// Update timeStamp callstring to time
				for ( int i = 0; i < m_wrapper.m_axisCallstrings.Count; ++i ) {
					// The old time call string is renamed to "time", matching the name the
					// function-tree lookup now uses.
					if(m_wrapper.m_axisCallstrings[i] == "timeStamp")
						m_wrapper.m_axisCallstrings[i] = "time";
				}
			}
			public override void UpdateFrom_12_to_13( Document document )
			{
				m_wrapper.m_figureNumCurvesAdded = m_wrapper.m_figureNames.ConvertAll( name => (uint)0 );
			}
			public override void UpdateFrom_14_to_15( Document document )
			{
				// Rebuilds the moniker list from the object list; null objects get an encoded
				// empty string.
				m_wrapper.m_axisObjectsMoniker = m_wrapper.m_axisObjects.ConvertAll( axisObj => StoreString( axisObj == null ? "" : axisObj.Moniker.ToString() ) );
			}
			public override void UpdateFrom_16_to_19( Document document )
			{
				// Step 19 to 20 rebuilds these two lists again.
				m_wrapper.m_axisRelativeObserver = m_wrapper.m_axisNames.ConvertAll( name => (ICustomObject)null );
				m_wrapper.m_axisFrameObserver = m_wrapper.m_axisNames.ConvertAll( name => (ICustomObject)null );
			}
			public override void UpdateFrom_19_to_20( Document document )
			{
				// Every axis gets contact forces off and empty contact and observer slots.
				m_wrapper.m_axisContactForce = m_wrapper.m_axisNames.ConvertAll( name => false );
				m_wrapper.m_axisFirstContactObject = m_wrapper.m_axisNames.ConvertAll( name => (ICustomObject)null );
				m_wrapper.m_axisSecondContactObject = m_wrapper.m_axisNames.ConvertAll( name => (ICustomObject)null );
				m_wrapper.m_axisFirstContactMoniker = m_wrapper.m_axisNames.ConvertAll( name => StoreString("") );
				m_wrapper.m_axisSecondContactMoniker = m_wrapper.m_axisNames.ConvertAll( name => StoreString("") );
				m_wrapper.m_axisRelativeObserverMoniker = m_wrapper.m_axisNames.ConvertAll( name => StoreString( "" ) );
				m_wrapper.m_axisFrameObserverMoniker = m_wrapper.m_axisNames.ConvertAll( name => StoreString( "" ) );
				m_wrapper.m_axisRelativeObserver = m_wrapper.m_axisNames.ConvertAll( name => (ICustomObject)null );
				m_wrapper.m_axisFrameObserver = m_wrapper.m_axisNames.ConvertAll( name => (ICustomObject)null );
			}
			public override void UpdateFrom_20_to_21( Document document )
			{
				m_wrapper.m_axisObjectsMoniker = m_wrapper.m_axisObjects.ConvertAll( axisObj => StoreString( axisObj == null ? "" : axisObj.Moniker.ToString() ) );
				// Resets the per-figure curve counters to 0 for every figure.
				m_wrapper.m_figureNumCurvesAdded = m_wrapper.m_figureIds.ConvertAll( figureId => (uint)0 );
			}
			public override void UpdateFrom_21_to_22( Document document )
			{
				// Contact-force call strings move to their relative names by prefix, so
				// "normalForce" becomes "relNormalForce"; Replace changes every occurrence in the
				// string, not only the prefix.
				for ( int i = 0; i < m_wrapper.m_axisCallstrings.Count; i++ ) {
					IPlotAxis axis = m_wrapper.GetAxis( i );
					if ( axis.ContactForces ) {
						if ( axis.CallString.StartsWith( "force" ) )
							m_wrapper.m_axisCallstrings[i] = axis.CallString.Replace( "force", "relForce" );
						else if ( axis.CallString.StartsWith( "normalForce" ) )
							m_wrapper.m_axisCallstrings[i] = axis.CallString.Replace( "normalForce", "relNormalForce" );
						else if ( axis.CallString.StartsWith( "tangentialForce" ) )
							m_wrapper.m_axisCallstrings[i] = axis.CallString.Replace( "tangentialForce", "relTangentialForce" );
					}
				}
			}
			/// <summary>
			/// Commits the migrated data with a full Commit.
			/// </summary>
			public override void Commit()
			{
				m_wrapper.Commit();
			}
		}
		#endregion

		/// <summary>
		/// Written by GetOrCreateAxis when it creates an axis and read right after, so the
		/// returned axis is the one just created.
		/// </summary>
		[NonSerialized]
		private int m_lastIndex;
	}
}
