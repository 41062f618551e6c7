/*
 * Models a conveyor belt that runs along a chain of design edges on one mesh body, together with a
 * timed sequence of speed and enable operations. The Create overload that takes a mesh refuses a
 * second belt on the same mesh, stores the edges with their per-edge reversal flags, then builds a
 * master-space polyline with updatePoints and draws it with UpdateRendering. UpdateWithCO
 * re-checks liveness, drops invalid edges, rebuilds the points and redraws. Operations live in
 * five parallel lists that share one index, and add, remove and clear keep their lengths equal.
 * Changes to operation times are passed to the controller's end-time calculation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Display;
using SpaceClaim.Api.V251.Geometry;
using SelsaTo.Wrappers;

// Point and Point3D exist in multiple namespaces - always use these
using Vec3 = agx.Vec3;
using Quat = agx.Quat;
using Point = SpaceClaim.Api.V251.Geometry.Point;
using CurveSegment = SpaceClaim.Api.V251.Geometry.CurveSegment;

namespace SelsaTo.Wrappers.V1
{
	/// <summary>
	/// Wraps a SpaceClaim custom object. Points and rendering are derived from m_edges and
	/// m_edgeReversed, while speed, enable state and the operation sequence are committed through
	/// the base wrapper.
	/// </summary>
	public class ConveyorBeltWrapper : DynamicsCustomWrapper<ConveyorBeltWrapper>
	{
		#region Wrapper properties

        public static readonly double	DEFAULT_SPEED				= 1.0;
        public static readonly double	DEFAULT_MAX_SEGMENT_LENGTH	= 0.1;

        /// <summary>
        /// Recomputed by UpdateWithCO and cleared by RemoveDeletedChildren. While it is false,
        /// updatePoints leaves m_points empty and UpdateRendering clears the rendering.
        /// </summary>
        protected override bool IsAlive
        {
            get { return m_isAlive; }
        }

		/// <summary>
		/// Palette for an enabled belt. UpdateRendering reads these five colors.
		/// </summary>
		[System.NonSerialized]
        private static Color m_unSelectedColorEnabled = Color.FromArgb(200, 2, 39, 94);
        [System.NonSerialized]
        private static Color m_preSelectedColorEnabled = Color.FromArgb(176, 176, 170);
        [System.NonSerialized]
        private static Color m_preSelectedHaloColorEnabled = Color.FromArgb(105, 70, 139);
        [System.NonSerialized]
        private static Color m_selectedColorEnabled = Color.FromArgb(55, 55, 51);
        [System.NonSerialized]
        private static Color m_selectedHaloColorEnabled = Color.FromArgb(158, 117, 224);

        [System.NonSerialized]
        private static Color m_unSelectedColorDisabled = Color.LightGray;
        [System.NonSerialized]
        private static Color m_preSelectedColorDisabled = Color.LightGray;
        [System.NonSerialized]
        private static Color m_preSelectedHaloColorDisabled = Color.FromArgb(102, 102, 102);
        [System.NonSerialized]
        private static Color m_selectedColorDisabled = Color.FromArgb(102, 102, 102);
        [System.NonSerialized]
        private static Color m_selectedHaloColorDisabled = Color.LightGray;
        #endregion

		#region Variables
		/// <summary>
		/// Shared by every belt in the process. GenerateName increments it on each attempt, so
		/// numbers that were skipped because of a name clash are never reused.
		/// </summary>
		private static	int				m_numGenerated = 1; // this is used to differentiate names of conveyor belts which are created
		private bool					m_isEnabled = true;
		private double					m_speed = DEFAULT_SPEED;
		private bool					m_isAlive = true;
		/// <summary>
		/// Parallel to m_edgeReversed: entry i says whether edge i is walked from its end to its
		/// start. UpdateWithCO marks the belt dead when the two counts differ.
		/// </summary>
		private List<IDesignEdge>		m_edges;
		private List<bool>				m_edgeReversed;
		/// <summary>
		/// Applied after the polyline is built, by reversing the whole point list at once.
		/// </summary>
		private bool					m_directionInverted;
		/// <summary>
		/// Polyline of the belt path in master coordinates. updatePoints rebuilds it, and
		/// UpdateRendering and the Points property read it.
		/// </summary>
		private List<SpaceClaim.Api.V251.Geometry.Point>	m_points;

		/// <summary>
		/// Runtime reference only. The moniker string below is what lets the DesignBodyMesh getter
		/// resolve the mesh again when this field is null.
		/// </summary>
		[System.NonSerialized]
		private DesignBodyMesh			m_designBodyMesh;
		private string					m_designBodyMeshMoniker;

		private bool					m_isSequenceExpanded = false;
		private bool					m_isSequenceGeneralExpanded = false;

		/// <summary>
		/// The five sequence lists are parallel: index i across all of them describes one
		/// operation, so every add or remove must touch all five.
		/// </summary>
		private List<int>				m_sequenceAttributes	= new List<int>();
		private List<double>			m_sequenceTimes			= new List<double>();
        private List<double>            m_sequenceValues        = new List<double>();
        private List<double>            m_sequenceSecondaryValues= new List<double>(); // currently only used for speed controller
        private List<bool>              m_sequenceUseStates     = new List<bool>();
		/// <summary>
		/// Backs SequenceEditorEnabled. While it is false, GetOperations and GetOperation hide
		/// every operation unless forced.
		/// </summary>
		private bool					m_usingControls			= false;
		#endregion
		
		#region ConveyorBeltWrapper
		/// <summary>
		/// Only allocates empty edge, flag and point lists; every other field keeps its
		/// initializer.
		/// </summary>
		public ConveyorBeltWrapper(CustomObject co) : base(co)
		{
			m_edges = new List<IDesignEdge>();
			m_edgeReversed = new List<bool>();
            m_points = new List<Point>();
         }
		/// <summary>
		/// Starts a fresh belt with a generated name and speed 0, not DEFAULT_SPEED, then commits.
		/// </summary>
		private ConveyorBeltWrapper(Part part) : base(part)
		{
			m_edges = new List<IDesignEdge>();
			m_edgeReversed = new List<bool>();
			m_points = new List<Point>();

            // Get a unique name for our simulation.
            var dos = part.Document.LoadDynamicsObjects();
            // Loads the document's dynamics objects so GenerateName can avoid names already in
            // use.
            Subject.Name = GenerateName(dos);

            m_isEnabled = true;
			m_speed = 0;

			m_usingControls = false;

			m_isSequenceExpanded = false;
			m_isSequenceGeneralExpanded = false;

			// Commit all settings to the UI.
			Commit();
		}
		
		/// <summary>
		/// Chains through this(part) so naming and the first Commit happen before the mesh and
		/// edges are attached. The caller's lists are stored by reference, not copied.
		/// </summary>
		private ConveyorBeltWrapper(Part part, DesignBodyMesh body, List<IDesignEdge> edges, List<bool> edgesReversed): this(part)
		{
			m_designBodyMesh = body;
			m_designBodyMeshMoniker = m_designBodyMesh.MonikerString;
			m_edges = edges;
			m_edgeReversed = edgesReversed;
			
			m_designBodyMesh.KeepAlive(true);
			
			// Points must be rebuilt before rendering, because UpdateRendering draws from
			// m_points.
			updatePoints();
			UpdateRendering();
			
			// Commit all settings to the UI.
			Commit();
		}
		
		~ConveyorBeltWrapper()
		{

        }
		#endregion

		/// <summary>
		/// Tessellates one edge, maps each point to master space with the edge's TransformToMaster,
		/// and appends the points in walking order. When includeInitialPoint is false, the first
		/// point in walking order is dropped because it coincides with the previous edge's last
		/// point. Example: polyline A, B, C, reversed and not including the initial point, appends
		/// B then A.
		/// </summary>
		private static void appendPoints(List<Point> points, IDesignEdge edge, bool reversed, bool includeInitialPoint)
		{
			PolylineOptions po = new PolylineOptions(PolylineOptions.Default.CurveDeviation, 0.1, PolylineOptions.Default.MaximumChordLength);
			IList<Point> ePoints = edge.Shape.GetPolyline(po);
			Matrix xForm = edge.TransformToMaster;
			// Marks that the first point in walking order has already been kept or skipped.
			bool first = false;
            if (reversed)
            {
                //We need to reverse the points as well
                foreach (Point p in ePoints.Reverse())
                {
                    if (first == false && includeInitialPoint == false)
                    {
                        first = true;
                        continue;
                    }
                    points.Add(xForm * p);
                    first = true;
                }
            }
            else
            {
                foreach (Point p in ePoints)
                {
                    // should not include initial point to avoid duplication when switching edges
                    if (first == false && includeInitialPoint == false)
                    {
                        first = true;
                        continue;
                    }
                    points.Add(xForm * p);
                    first = true;
                }
            }
        }

		/// <summary>
		/// Creates a belt with no edges and no mesh.
		/// </summary>
		public static ConveyorBeltWrapper Create(Part part)
		{
			return new ConveyorBeltWrapper(part);
		}

		/// <summary>
		/// Creates a new conveyor belt with the specified edges and mesh.
		/// </summary>
		/// <param name="part"></param>
		/// <param name="body"></param>
		/// <param name="edges"></param> 
		/// <param name="edgesReversed">List indicating whether the edges should follow the order of the simulation or go in reverse.</param>
		/// <returns></returns>
		public static ConveyorBeltWrapper Create(Part part, DesignBodyMesh body, List<IDesignEdge> edges, List<bool> edgesReversed)
		{
			// Requires an active simulation: its document, not part.Document, is searched for an
			// existing belt, and the controller is dereferenced without a null check.
			DynamicsObjects dos = SimulationController.ActiveSimulationOrNull.Document.LoadDynamicsObjects();
			
			// Allows at most one belt per mesh body. The user is informed and null is returned, so
			// callers must handle a null result.
			if (dos.GetConveyorBeltWrapperFromDesignBodyMesh(body) != null)
			{
				Logger.InfoUser(dos.Document, Properties.Resources.ConveyorBeltNotCreatedSinceAlreadyOnSameSold);
				return null;
			}

			return new ConveyorBeltWrapper(part, body, edges, edgesReversed);
		}

        /// <summary>
        /// Generates a name that is not already in use.
        /// </summary>
        /// <param name="dos"></param>
        /// <returns></returns>
        private static string GenerateName(DynamicsObjects dos)
        {
            // Each call uses up one counter value, and a clash recurses with the next one.
            // Example: with the default name followed by 1 and 2 already taken and the counter at
            // 1, the calls try 1 and 2, return 3, and leave the counter at 4.
            string name = Properties.Resources.DefaultConveyorBeltName + m_numGenerated.ToString();
            m_numGenerated++;

            if (dos.HasConveyorBeltName(name))
            {
                return GenerateName(dos);
            }
            else
            {
                return name;
            }
        }
        /// <summary>
        /// Updates the points for all the edges in the conveyor belt.
        /// </summary>
        private void updatePoints()
		{
			// Cleared first so a dead belt ends up with no points.
			m_points.Clear();
            
            if (IsAlive)
            {
                // Assumes the edges are in chain order and that m_edgeReversed has at least as
                // many entries as m_edges, since both lists are read at index i.
                for (int i = 0; i < m_edges.Count; i++)
                {
                    // Only edge 0 contributes its starting point; later edges skip theirs so
                    // shared joints are not duplicated.
                    bool include = i == 0;
                    appendPoints(m_points, m_edges[i], m_edgeReversed[i], include);
                }
                
                if (m_directionInverted)
                {
                    m_points.Reverse();
                }   
            }

            // Commits even when nothing changed, so every caller of updatePoints also commits.
            Commit();
		}

		/// <summary>
		/// Combines each edge shape's box under the identity matrix, so unlike m_points the result
		/// is not mapped through TransformToMaster. With no edges it returns Box.Empty.
		/// </summary>
		public Box GetBoundingBox()
		{
			Box b = Box.Empty;
            foreach (var edge in m_edges)
            {
                b = b | edge.Shape.GetBoundingBox(Matrix.Identity);
            }
            return b;
        }

		
		/// <summary>
		/// Returns how many edges were removed. Passing commit false lets UpdateWithCO defer the
		/// commit.
		/// </summary>
		public int RemoveDeletedChildren(bool commit)
		{
			List<IDesignEdge> deletedList = new List<IDesignEdge>();
			bool changeMade = false;
			
			// Determine which children have been deleted and throw them in the bin (deletedList). Also notify the user that we had to do this.
			foreach (IDesignEdge edge in m_edges)
			{
				// Invalid edges are gathered first and removed afterwards, because removing from
				// m_edges while enumerating it would throw.
				if (edge == null || SpaceClaimUtils.IsValid(edge) == false)
				{
					deletedList.Add(edge);
					changeMade = true;
				}
			}
			
			// Remove the deleted children
			foreach (IDesignEdge edge in deletedList)
			{
				// Only m_edges is trimmed. The resulting count mismatch with m_edgeReversed also
				// keeps UpdateWithCO reporting the belt as not alive.
				m_edges.Remove(edge);
			}
			// If we removed an edge notify user
			if (changeMade)
            {
                // Setting Enable commits only when the value actually changes.
                Enable = false; // Just to push user to change speed of conveyor
                // Checking m_isAlive before clearing it means the user hears about the removal
                // once, not on every update.
                if (m_isAlive)
                {
				Logger.InfoUser(base.Subject.Document, Properties.Resources.ConveyorBeltRemovedAfterEdgeDeleted, Name);
				m_isAlive = false;
            }
            }
			// I want to let the caller know how many newly deleted children there were
			
			if (commit == true)
				Commit();
			
			return deletedList.Count;
		}
		
		public override void UpdateWithCO(DynamicsObjects dos)
		{
			// Check if this wrapper is still alive! (just check if designbodymesh or the parent is not there)
			try
			{
				// A belt is alive only if its mesh and the mesh's parent are valid and the edge
				// and flag lists have equal length. Any exception during the check counts as not
				// alive.
				m_isAlive = SpaceClaimUtils.IsValid(DesignBodyMesh) && SpaceClaimUtils.IsValid(DesignBodyMesh.Parent) && m_edgeReversed.Count == m_edges.Count;
            }
            catch (Exception)
            {
                // This exception should never be called (pointer exception should be returned as IsValid != false )
                // It seems we still get an issue remains when undoing.
                m_isAlive = false;
            }
			
			// Check if any of the IDesignEdges or m_designBodyMesh Moniker are null or deleted, and if they are delete them
			bool changeMade = RemoveDeletedChildren(false) != 0;
			
			// Update points in case something has moved
			updatePoints();
			
			// Update visualization
			UpdateRendering();
			
			if (changeMade == true)
				Commit();
		}

		/// <summary>
		/// Passing saving as true clears the rendering instead of building it.
		/// </summary>
		public void UpdateRendering(bool saving = false)
		{
			if (SpaceClaimUtils.IsValid(this) == false)
				return;

			using (ScopeLogger scope = new ScopeLogger(Controller, LogLevel.Spam, "ConveyorBeltWrapper.UpdateRendering", new object[] {}))
			{
				// Get the rendering
				if ((DesignBodyMesh == null || (SpaceClaimUtils.IsValid(DesignBodyMesh) && DesignBodyMesh.Parent == null)) || saving || IsAlive == false)
				{
					Rendering = null;
					return;
				}
				
				Color preSelectedColor = m_preSelectedColorEnabled;
				Color selectedColor = m_selectedColorEnabled;
				Color unSelectedColor = m_unSelectedColorEnabled;
				Color preSelectedHaloColor = m_preSelectedHaloColorEnabled;
				Color selectedHaloColor = m_selectedHaloColorEnabled;

				// Set rendering
				List<Graphic> children = new List<Graphic>();
				bool renderBackside = false;

            //Only display this arrow in the 3d viewport
				bool pixelSpace = false;
				
				Box box = DesignBodyMesh.GetBoundingBox(false);
				var center = box.Center;
				Matrix transform = Matrix.CreateTranslation(center.Vector);

                GraphicStyle normalStyle = new GraphicStyle
                {
                    EnableCulling = true,
                    LineColor = Color.Transparent,
                    IsPixelSpace = pixelSpace
                };

                //Little dubious, but using the edge.graphic.primitive seems to kill END-USER's GPUs.
                //Instead, we will create a line from each points defined in m_points, and make small cones appear every defined fraction of the trajectory.
                List<Primitive> primitives = new List<Primitive>();

                // m_points are in master space, so the inverse of the mesh's TransformToMaster
                // maps them into the mesh's local coordinates for both the line and the cones.
                Matrix centerOrigin = DesignBodyMesh.TransformToMaster.Inverse;

				//Determine the total length
                double totalTrajectoryLength = 0.0;
                // Sums the lengths of segments starting at m_points[1]. Degenerate segments, for
                // which Create returns null, add nothing.
                for(int i=1; i< m_points.Count-1; i++)
                {
                    CurveSegment segment = CurveSegment.Create(m_points[i], m_points[i + 1]);
                    if (null != segment)
                        totalTrajectoryLength += segment.Length;

                }
                //We want to display 4 cones.
				int numCones = 4;
                // Cone k is placed on the first segment whose midpoint reaches (k + 0.5) × spacing
                // along the path. Example: total 4.0 gives spacing 1.0 and targets 0.5, 1.5, 2.5
                // and 3.5. A segment of length 0.2 starting at 0.4 has its midpoint at 0.5 and
                // gets the first cone. A segment gets at most one cone. When the total is 0, as
                // with only two points, every segment satisfies the test.
                double distBetweenCone = totalTrajectoryLength / numCones;
                double cumulatedDist = 0.0;
                int numberConeDisplayed = 0;
                for (int i = 0; i < m_points.Count - 1; i++)
                {
                    CurveSegment segment = CurveSegment.Create(m_points[i], m_points[i + 1]);
                    if (null != segment)
                    {
                        var curvePrim = SpaceClaim.Api.V251.Display.CurvePrimitive.Create(segment);
                        if (curvePrim == null)
                        {
                            // Skipping here also leaves cumulatedDist unchanged for this segment.
                            continue;
                        }
                        //Add the point to the trajectory
                        primitives.Add(curvePrim);
                        //Add a cone if necessary in the middle of the trajectory line
                        if ((cumulatedDist + 0.5 * segment.Length) >= distBetweenCone * (numberConeDisplayed + 0.5))
                        {
                            ++numberConeDisplayed;
							
                            //Calculate center of the cone in the middle of the point i & i+1
                            Vector coneCenter = (m_points[i].Vector + m_points[i + 1].Vector) * 0.5;
                            Matrix coneTranslation = Matrix.CreateTranslation(coneCenter);

                            //Calculate rotation matrix from the 2 points to orientate the cone
                            Vector segmentDirection = m_points[i + 1] - m_points[i];
                            // The quaternion turns +Z onto the segment direction. Its axis and
                            // angle are then rebuilt as a SpaceClaim rotation about a line through
                            // the origin.
                            Quat rotation0 = new Quat();//X,Y or Z axis
                            rotation0.setRotate(
                                new Vec3(0.0, 0.0, 1.0),
                                new Vec3(segmentDirection.X, segmentDirection.Y, segmentDirection.Z));
                            Vec3 newRotationAxis = new Vec3();
                            double newRotationAngle = 0.0;
                            rotation0.getRotate(ref newRotationAngle, ref newRotationAxis);
                            Matrix conveyorRotation = Matrix.CreateRotation(
                                                Line.Create(
                                                    Point.Create(0, 0, 0),
                                                    Direction.Create(newRotationAxis.x, newRotationAxis.y, newRotationAxis.z)),
                                                newRotationAngle);

                            //Combine matrices, to be transformated into the local CS.
                            Matrix coneMatrix = centerOrigin * coneTranslation * conveyorRotation;

                            children.Add(Graphic.Create(normalStyle, null, new[] { SelsaToPlugin.ConveyorDirectionCone }, coneMatrix));
                        }
                        cumulatedDist += segment.Length;
                    }
                }

                //Create a graphic object to use a primitive
                Graphic trajectoryGra = Graphic.Create(null, primitives, null, centerOrigin);
                children.Add(trajectoryGra);

                // The same children list is wrapped once per display state, each with its own
                // ShowWhen. The colors come from the enabled palette whatever m_isEnabled is.
                GraphicStyle graphicStyle = new GraphicStyle
                {
                    ShowWhen = ShowWhen.Unselected,
                    LineWidth = 3.0f,
                    LineColor = unSelectedColor,
                    FillColor = unSelectedColor,
                    EnableDepthBuffer = renderBackside
                };
                GraphicStyle normStyle = graphicStyle;
                List<Graphic> unSelectedCHildren = children;
                Graphic unSelectedStuff = Graphic.Create(normStyle, null, unSelectedCHildren);

                graphicStyle = new GraphicStyle
                {
                    ShowWhen = ShowWhen.Selected,
                    LineWidth = 3.0f,
                    FillColor = selectedColor,
                    LineColor = selectedColor,
                    EnableDepthBuffer = renderBackside
                };
                normStyle = graphicStyle;
                List<Graphic> selectedCHildren = children;
                Graphic selectedStuff = Graphic.Create(normStyle, null, selectedCHildren);

                graphicStyle = new GraphicStyle
                {
                    ShowWhen = ShowWhen.Hidden,
                    LineWidth = 3.0f,
                    EnableDepthBuffer = renderBackside,
                    FillColor = selectedColor,
                    LineColor = selectedColor
                };
                normStyle = graphicStyle;
                List<Graphic> hiddenCHildren = children;
                Graphic hiddenStuff = Graphic.Create(normStyle, null, hiddenCHildren);

                graphicStyle = new GraphicStyle
                {
                    ShowWhen = ShowWhen.Preselected,
                    LineWidth = 3.0f,
                    EnableDepthBuffer = renderBackside,
                    FillColor = preSelectedColor,
                    LineColor = preSelectedColor
                };
                normStyle = graphicStyle;
                List<Graphic> preselectedCHildren = children;
                Graphic prehiddenStuff = Graphic.Create(normStyle, null, preselectedCHildren);

                // The preselection halo at 4 px and the selection halo at 5 px are wider than the
                // 3 px lines; both are grouped under design below.
                graphicStyle = new GraphicStyle
                {
                    ShowWhen = ShowWhen.Preselected,
                    LineColor = preSelectedHaloColor,
                    LineWidth = 4.0f
                };
                normStyle = graphicStyle;
                List<Graphic> unhoveredCHildren = children;
                Graphic preHovereHighlighted = Graphic.Create(normStyle, null, unhoveredCHildren);

                graphicStyle = new GraphicStyle
                {
                    ShowWhen = ShowWhen.Selected,
                    LineColor = selectedHaloColor,
                    LineWidth = 5.0f
                };
                normStyle = graphicStyle;
                List<Graphic> unselCHildren = children;

                Graphic selectedHighlighted = Graphic.Create(normStyle, null, unselCHildren);

                GraphicStyle none = new GraphicStyle();

                Graphic design = Graphic.Create(none, null, new[] { preHovereHighlighted, selectedHighlighted });

                // Root graphic. Assigning it to Rendering publishes every state variant together.
                Graphic graphic = Graphic.Create(null, null, new[] { hiddenStuff, unSelectedStuff, prehiddenStuff, selectedStuff, design });

                Rendering = graphic;
            }
		}
		
        private void UpdateEndTime(DynamicsObjects dos, double time)
        {
			// Does nothing when there is no controller.
			Controller?.AcceptableEndTimeCalculate(dos, time);
        }

        #region Operations
        /// <summary>
        /// Appends to all five lists together and returns the new operation's index. Both values
        /// are seeded from the current Speed. GetValueFromAttribute throws for any attribute except
        /// GENERAL_SPEED, including GENERAL_ENABLED, and it does so before any list is changed.
        /// </summary>
        public int AddOperation(DynamicsObjects dos, int attribute, double time)
        {
            using (new ScopeDocumentUnlocker(Controller))
            {
                double value = GetValueFromAttribute(attribute);
                double secondaryValue = GetSecondaryValueFromAttribute(attribute);

                m_sequenceAttributes.Add(attribute);
                m_sequenceTimes.Add(time);

                m_sequenceValues.Add(value);
                m_sequenceSecondaryValues.Add(secondaryValue);
                m_sequenceUseStates.Add(false);

                Commit();
                UpdateEndTime(dos, time);
                return m_sequenceAttributes.Count - 1;
            }
        }

        public void RemoveOperation(DynamicsObjects dos, int index)
        {
            using (new ScopeDocumentUnlocker(Controller))
            {
                // An out-of-range index throws here, before any list is modified.
                double oTime = m_sequenceTimes[index];
                // Shifts later entries down by one, then trims the last slot in every list, which
                // keeps all five aligned.
                for (int i = index; i < m_sequenceAttributes.Count - 1; i++)
                {
                    m_sequenceAttributes[i] = m_sequenceAttributes[i + 1];
                    m_sequenceTimes[i] = m_sequenceTimes[i + 1];
                    m_sequenceValues[i] = m_sequenceValues[i + 1];
                    m_sequenceSecondaryValues[i] = m_sequenceSecondaryValues[i + 1];
                    m_sequenceUseStates[i] = m_sequenceUseStates[i + 1];
                }

                m_sequenceAttributes.RemoveRange(m_sequenceAttributes.Count - 1, 1);
                m_sequenceTimes.RemoveRange(m_sequenceTimes.Count - 1, 1);
                m_sequenceValues.RemoveRange(m_sequenceValues.Count - 1, 1);
                m_sequenceSecondaryValues.RemoveRange(m_sequenceSecondaryValues.Count - 1, 1);
                m_sequenceUseStates.RemoveRange(m_sequenceUseStates.Count - 1, 1);

                CommitWithoutDestroyingUpdateState();

                // The removed operation's time is reported only when dos is given and the time is
                // not negative.
                if (dos != null && oTime >= 0)
                {
                    UpdateEndTime(dos, oTime);
                }
            }
        }

        /// <summary>
        /// Sorts ascending and subtracts the number already removed, because each removal shifts
        /// later indexes down. Example: {4, 1} removes 1, then 4 − 1 = 3, which is the original
        /// entry 4. Duplicate indexes remove two different entries.
        /// </summary>
        public void RemoveOperations(DynamicsObjects dos, List<int> indexes)
        {
            var orderedIndexes = indexes.OrderBy(i => i);

            for (int i = 0; i < orderedIndexes.Count(); i++)
            {
                this.RemoveOperation(dos, orderedIndexes.ElementAt(i) - i);
            }
        }

        /// <summary>
        /// Reports the earliest of the discarded times. With no operations this is +Infinity.
        /// </summary>
        public void ClearOperations(DynamicsObjects dos)
        {
            using (new ScopeDocumentUnlocker(Controller))
            {
                m_sequenceAttributes = new List<int>();
                double minTime = double.PositiveInfinity;
                foreach (double time in m_sequenceTimes)
                {
                    if (time < minTime)
                    {
                        minTime = time;
                    }
                }
                m_sequenceTimes = new List<double>();
                m_sequenceValues = new List<double>();
                m_sequenceSecondaryValues = new List<double>();
                m_sequenceUseStates = new List<bool>();

                CommitWithoutDestroyingUpdateState();

                Controller?.AcceptableEndTimeCalculate(dos, minTime);
            }
        }

        /// <summary>
        /// Shifts every operation earlier by time and removes those that become negative. Example:
        /// times 1.0 and 3.0 moved back by 2.0 become −1.0 and 1.0, so the first is removed. Its
        /// stored time is −1.0, so RemoveOperation reports no end time for it. Operations landing
        /// exactly at 0 are kept.
        /// </summary>
        public void MoveBackOperations(DynamicsObjects dos, double time)
        {
            List<int> operationsToRemove = new List<int>();
            for (int i = 0; i < m_sequenceTimes.Count; i++)
            {
                m_sequenceTimes[i] = m_sequenceTimes[i] - time;
                if (m_sequenceTimes[i] < 0)
                {
                    operationsToRemove.Add(i);
                }
            }

            this.RemoveOperations(dos, operationsToRemove);
        }

        public void SetOperationTime(DynamicsObjects dos, int index, double time)
        {
            // Only the upper bound is checked. Indexes that are too large are ignored, while
            // negative indexes throw.
            if (m_sequenceAttributes.Count > index)
            {
                using (new ScopeDocumentUnlocker(Controller))
                {
                    double oTime = m_sequenceTimes[index];
                    m_sequenceTimes[index] = time;

                    Commit();
                    // Passes both the old and the new time to the end-time calculation.
                    Controller?.AcceptableEndTimeCalculate(dos, oTime, time);
                }
            }
        }
        #endregion

        #region Convenience methods for manipulating ConveyorBeltWrapper Data

        /// <summary>
        /// Codes stored in m_sequenceAttributes. ValueType treats GENERAL_ENABLED as bool and every
        /// other code as double.
        /// </summary>
        public static class SequenceAttributes
        {
            public const int GENERAL_ENABLED = 1;
            public const int GENERAL_SPEED = 2;

            public static int ValueType(int attribute)
            {
                switch (attribute)
                {
                    case GENERAL_ENABLED:
                        return ValueTypes.BOOL;
                    default:
                        return ValueTypes.DOUBLE;
                }
            }

            public static class ValueTypes
            {
                public const int DOUBLE = 1;
                public const int BOOL = 2;
            }
        }

        public string StringFromValue(double val, int attribute, bool useState)
        {
            // Formats the value in the units of the belt's own document.
            return StringFromValue(val, attribute, useState, Subject.Document.Units);
        }

        /// <summary>
        /// Enabled values go through ConstraintWrapper.BoolAttribute, and speeds are formatted as a
        /// linear speed in the given units. Any other code throws.
        /// </summary>
        public static string StringFromValue(double val, int attribute, bool useState, SpaceClaim.Api.V251.Units units)
        {
            switch (attribute)
            {
                case SequenceAttributes.GENERAL_ENABLED:
                    return ConstraintWrapper.BoolAttribute.Convert(val).ToString();
                case SequenceAttributes.GENERAL_SPEED:
                    return new LinearSpeedMeasurementUnit(units).Format(val);
                default:
                    throw new Exception("Unknown textbox type");
            }
        }

        #endregion

        #region operation maintenance methods

        /// <summary>
        /// Returns fresh Operation objects, so editing them does not change the lists. Times are
        /// clamped to at least 0, and force bypasses the editor flag.
        /// </summary>
        public List<ConstraintWrapper.Operation> GetOperations(bool force=false)
        {
            if (SequenceEditorEnabled | force)
            {
                List<ConstraintWrapper.Operation> operations = new List<ConstraintWrapper.Operation>();
                for (int i = 0; i < m_sequenceAttributes.Count; i++)
                {
                    operations.Add(new ConstraintWrapper.Operation
                    {
                        Index = i,

                        Attribute = m_sequenceAttributes[i],
                        Time = Math.Max(m_sequenceTimes[i],0),
                        Value = m_sequenceValues[i],
                        SecondaryValue = m_sequenceSecondaryValues[i],
                        UseState = m_sequenceUseStates[i]
                    });
                }
                return operations;
            }
            else
            {
                return new List<ConstraintWrapper.Operation>();
            }
        }

        /// <summary>
        /// Index holds the position in the full lists, so results can be passed straight to
        /// RemoveOperation or the SetOperation methods.
        /// </summary>
        public List<ConstraintWrapper.Operation> GetOperations(int attribute)
        {
            if (SequenceEditorEnabled)
            {
                List<ConstraintWrapper.Operation> operations = new List<ConstraintWrapper.Operation>();
                for (int i = 0; i < m_sequenceAttributes.Count; i++)
                {
                    if (m_sequenceAttributes[i] == attribute)
                    {
                        operations.Add(new ConstraintWrapper.Operation
                        {
                            Index = i,

                            Attribute = m_sequenceAttributes[i],
                            Time = Math.Max(m_sequenceTimes[i], 0),
                            Value = m_sequenceValues[i],
                            SecondaryValue = m_sequenceSecondaryValues[i],
                            UseState = m_sequenceUseStates[i]
                        });
                    }

                }
                return operations;
            }
            else
            {
                return new List<ConstraintWrapper.Operation>();
            }
        }

        /// <summary>
        /// Returns null when the index is too large or the editor is disabled. There is no force
        /// option here.
        /// </summary>
        public ConstraintWrapper.Operation GetOperation(int index)
        {
            if (m_sequenceAttributes.Count > index && SequenceEditorEnabled)
            {
                return new ConstraintWrapper.Operation
                {
                    Index = index,

                    Attribute = m_sequenceAttributes[index],
                    Time = Math.Max(m_sequenceTimes[index], 0),
                    Value = m_sequenceValues[index],
                    SecondaryValue = m_sequenceSecondaryValues[index],
                    UseState = m_sequenceUseStates[index]
                };
            }
            else
                return null;
        }

        public void SetOperationValue(DynamicsObjects dos, int index, double value)
        {
            // Leaves the secondary value untouched.
            SetOperationValue(dos, index, value, 0, false);
        }
        /// <summary>
        /// The secondary value is written only when useSecondaryValue is set. The operation's time
        /// is reported only when dos is non-null.
        /// </summary>
        public void SetOperationValue(DynamicsObjects dos, int index, double value, double secondaryValue, bool useSecondaryValue)
        {
            if (m_sequenceAttributes.Count > index)
            {
                using (new ScopeDocumentUnlocker(Controller))
                {
                    m_sequenceValues[index] = value;
                    if (useSecondaryValue)
                    {
                        m_sequenceSecondaryValues[index] = secondaryValue;
                    }
                    Commit();
                    if (dos != null)
                    {
                        Controller?.AcceptableEndTimeCalculate(dos, this.m_sequenceTimes[index]);
                    }
                }
            }
        }

        /// <summary>
        /// Reports the operation's time even when dos is null.
        /// </summary>
        public void SetOperationUseState(DynamicsObjects dos, int index, bool state)
        {
            if (m_sequenceAttributes.Count > index)
            {
                using (new ScopeDocumentUnlocker(Controller))
                {
                    m_sequenceUseStates[index] = state;
                    Commit();
                    Controller?.AcceptableEndTimeCalculate(dos, this.m_sequenceTimes[index]);
                }
            }
        }

        /// <summary>
        /// Only GENERAL_SPEED has a value source; every other attribute throws.
        /// </summary>
        private double GetValueFromAttribute(int attribute)
        {
            switch (attribute)
            {
                case SequenceAttributes.GENERAL_SPEED:
                    return Speed;
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Returns 0 for any attribute other than GENERAL_SPEED.
        /// </summary>
        private double GetSecondaryValueFromAttribute(int attribute)
        {
            switch (attribute)
            {
                case SequenceAttributes.GENERAL_SPEED:
                    return Speed;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// tempTime stays 0, so this returns the value of the last entry in list order whose
        /// attribute matches and whose time lies strictly between 0 and time, not the entry with
        /// the latest time. Example: speed 5 at 2.0 followed by speed 3 at 1.0, queried at 3.0,
        /// gives 3. With no match it returns valueAtT0.
        /// </summary>
        private double GetValueAtTime(double time, double valueAtT0, int attribute)
        {
            double tempTime = 0;
            double value = valueAtT0;

            for (int i = 0; i < this.m_sequenceTimes.Count; i++)
            {
                if (m_sequenceAttributes[i] == attribute && m_sequenceTimes[i] < time && m_sequenceTimes[i] > tempTime)
                {
                    value = m_sequenceValues[i];
                }
            }
            return value;
        }
        #endregion

        /// <summary>
        /// True when any edge slot holds null.
        /// </summary>
        public bool HasNullObjects
        {
            get
            {
                return m_edges.Where(cobj => cobj == null).Count() != 0;
            }
        }
		
		#region Properties
		public static string DefaultDisplayName
		{
			get { return Properties.Resources.DefaultConveyorBeltName; }
		}
		/// <summary>
		/// Builds a new array on every read.
		/// </summary>
		public static Image[] ImageList
		{
			get
			{
                Image[] images = { Properties.Resources.ConveyorBelt16x16Image };
                return images;
			}
		}
		
		public string Name
		{
			get { return Subject.Name; }
			set { Subject.Name = value; Commit(); }
		}
		
		public double Speed
		{
			get { return m_speed; }
			set { m_speed = value; Commit(); }
		}
		
		/// <summary>
		/// Only commits the flag. m_points is reversed on the next updatePoints, for example during
		/// UpdateWithCO.
		/// </summary>
		public bool DirectionInverted
		{
			get { return m_directionInverted; }
			set { m_directionInverted = value; Commit(); }
		}

		/// <summary>
		/// Exposes the live list, which updatePoints clears and refills.
		/// </summary>
		public List<Point> Points
		{
			get { return m_points; }
		}
		
		/// <summary>
		/// Lazily resolves the mesh from the stored moniker when the runtime reference is null, for
		/// example after deserialization, since that field is not serialized.
		/// </summary>
		public DesignBodyMesh DesignBodyMesh
		{
			get
			{
				if (m_designBodyMesh == null)
                {
					m_designBodyMesh = DesignBodyMesh.ConvertMoniker(m_designBodyMeshMoniker, Subject.Document);
                }
				return m_designBodyMesh;
			}
		}
		
		public bool Enable
		{
			get { return m_isEnabled; }
			set
			{
				if (m_isEnabled != value)
				{
					m_isEnabled = value;
					Commit();
				}
			}
		}
		
		public bool SequenceGeneralExpanded
		{
			get { return m_isSequenceGeneralExpanded; }
			set { m_isSequenceGeneralExpanded = value; CommitWithoutDestroyingUpdateState(); }
		}
		
		/// <summary>
		/// Toggling changes which operations GetOperations exposes, so the earliest operation time
		/// is reported to the controller (+Infinity when there are none).
		/// </summary>
		public bool SequenceEditorEnabled
		{
			get { return m_usingControls; }
			set
			{
				m_usingControls = value;
               
                CommitWithoutDestroyingUpdateState();

                SimulationController con = Controller;
                if (con != null)
                {
                    DynamicsObjects dos = con.Document.LoadDynamicsObjects();
                    double minTime = double.PositiveInfinity;
                    for (int i = 0; i < m_sequenceTimes.Count; i++)
                    {
                        if (m_sequenceTimes[i] < minTime)
                        {
                            minTime = m_sequenceTimes[i];
                        }
                    }
                    con.AcceptableEndTimeCalculate(dos, minTime);
                }
            }
		}

		/// <summary>
		/// Pure UI state, so it uses CommitWithoutDestroyingUpdateState.
		/// </summary>
		public bool SequenceExpanded
		{
			get { return m_isSequenceExpanded; }
			set { m_isSequenceExpanded = value; CommitWithoutDestroyingUpdateState(); }
		}
		#endregion
	}
}
