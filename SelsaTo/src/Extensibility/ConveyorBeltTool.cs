/*
 * Turns a chain of edges, or all edges of one face, on a body inside a component into a conveyor
 * belt with the speed, enabled and direction options set in the tool panel. AdjustSelection
 * decides what may be picked, and Window_SelectionChanged reacts to the result. A single face
 * creates the belt at once. An edge selection shows a tool-guide button instead, and
 * ConveyorBeltCapsuleFromEdgesExecuted later builds the belt from the selected edges. Before
 * creation, prepareEdges and sortEdges order the edges into one connected path and record which
 * edges run backwards. Option handlers are built once in OnInitialize and attached or detached in
 * OnEnable.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Point = System.Drawing.Point;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Xml.Serialization;
using SelsaTo.Extensibility;
using SelsaTo.Properties;
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;

namespace SelsaTo.Extensibility
{
	internal class ConveyorBeltTool : Tool
	{
		/// <summary>
		/// Adjacency record used by sortEdges: the edges that meet at one vertex and their
		/// positions in the unsorted list. One edge marks a chain end and two edges mark an
		/// interior vertex.
		/// </summary>
		private class VertexData
		{
			public Vertex vertex;

			public List<IDesignEdge> edges = new List<IDesignEdge>();

			public List<int> edgeIndices = new List<int>();

			public VertexData(Vertex v, IDesignEdge edge, int index)
			{
				vertex = v;
				edges.Add(edge);
				edgeIndices.Add(index);
			}
		}

		/// <summary>
		/// The option values are static, so they carry over to the next instance of the tool and
		/// are read when a belt is created.
		/// </summary>
		private static double m_speed = ConveyorBeltWrapper.DEFAULT_SPEED;

		private static bool m_beltEnabled = true;

		private static bool m_beltDirectionInverted = false;

		/// <summary>
		/// True while the edge tool guide is shown, so Window_SelectionChanged swaps the layout
		/// only when the state changes.
		/// </summary>
		private bool m_inEdgeState;

		/// <summary>
		/// Filled once in OnInitialize. OnEnable subscribes these handlers on enable and removes
		/// them on disable, so option edits reach the fields only while the tool is enabled.
		/// </summary>
		private Dictionary<Command, EventHandler<CommandExecutingEventArgs>> m_boolExecutingEventHandles = new Dictionary<Command, EventHandler<CommandExecutingEventArgs>>();

		private Dictionary<OptionUtils.IDynamicsTextBox, EventHandler<CommandTextChangedEventArgs>> m_doubleTextChangedEventHandles = new Dictionary<OptionUtils.IDynamicsTextBox, EventHandler<CommandTextChangedEventArgs>>();

		public override string OptionsXml => Resources.ConveyorBeltToolOptions;

		protected SpeedTextBox SpeedTextBox => OptionUtils.DynamicsControl<SpeedTextBox>.Instance;

		protected EnableCheckBox EnableCheckBox => OptionUtils.DynamicsControl<EnableCheckBox>.Instance;

		protected DirectionInvertedCheckBox DirectionInvertedCheckBox => OptionUtils.DynamicsControl<DirectionInvertedCheckBox>.Instance;

		public ConveyorBeltTool()
			: base(InteractionMode.Solid)
		{
		}

		/// <summary>
		/// Clears the tool guide, limits picking to edges and faces, and empties both the primary
		/// and the secondary selection.
		/// </summary>
		private void ResetTool()
		{
			DeactiveToolGuideLayout();
			base.SelectionTypes = new List<Type>
			{
				typeof(IDesignEdge),
				typeof(IDesignFace)
			};
			base.Window.ActiveContext.SecondarySelection = new IDocObject[0];
			base.InteractionContext.Selection = new List<IDocObject>();
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();
			InitializeAndAddCheckBox<EnableCheckBox>(delegate(bool value)
			{
				m_beltEnabled = value;
			});
			InitializeAndAddCheckBox<DirectionInvertedCheckBox>(delegate(bool value)
			{
				m_beltDirectionInverted = value;
			});
			InitializeAndAddTextBox<SpeedTextBox>(() => m_speed, delegate(double value)
			{
				m_speed = value;
			});
			ResetTool();
		}

		protected override void OnEnable(bool enable)
		{
			if (enable)
			{
				ResetTool();
				// Each subscription here has a matching removal in the disable branch.
				base.InteractionContext.Window.SelectionChanged += Window_SelectionChanged;
				foreach (KeyValuePair<Command, EventHandler<CommandExecutingEventArgs>> boolExecutingEventHandle in m_boolExecutingEventHandles)
				{
					boolExecutingEventHandle.Key.Executing += boolExecutingEventHandle.Value;
				}
				foreach (KeyValuePair<OptionUtils.IDynamicsTextBox, EventHandler<CommandTextChangedEventArgs>> doubleTextChangedEventHandle in m_doubleTextChangedEventHandles)
				{
					doubleTextChangedEventHandle.Key.Command.TextChanged += doubleTextChangedEventHandle.Value;
				}
			}
			else
			{
				base.InteractionContext.Window.SelectionChanged -= Window_SelectionChanged;
				foreach (KeyValuePair<Command, EventHandler<CommandExecutingEventArgs>> boolExecutingEventHandle2 in m_boolExecutingEventHandles)
				{
					boolExecutingEventHandle2.Key.Executing -= boolExecutingEventHandle2.Value;
				}
				foreach (KeyValuePair<OptionUtils.IDynamicsTextBox, EventHandler<CommandTextChangedEventArgs>> doubleTextChangedEventHandle2 in m_doubleTextChangedEventHandles)
				{
					doubleTextChangedEventHandle2.Key.Command.TextChanged -= doubleTextChangedEventHandle2.Value;
				}
			}
		}

		private void ActivateToolGuideLayout()
		{
			ToolGuideLayout toolGuideLayout = new ToolGuideLayout();
			toolGuideLayout.AddButton(Command.GetCommand("SelsaTo.ConveyorBeltFromEdges"));
			SetToolGuideLayout(toolGuideLayout);
			m_inEdgeState = true;
			base.StatusText = Resources.ConveyorBeltToolEdges;
		}

		private void DeactiveToolGuideLayout()
		{
			SetToolGuideLayout(new ToolGuideLayout());
			m_inEdgeState = false;
			base.StatusText = Resources.ConveyorBeltToolGeneral;
		}

		private void Window_SelectionChanged(object sender, EventArgs e)
		{
			ICollection<IDocObject> selection = base.InteractionContext.Selection;
			// A lone selected face creates a belt from all of its edges straight away, without the
			// guide button.
			if (selection.Count == 1 && selection.First() is IDesignFace face)
			{
				if (GetEdgesFromFace(face, out var edges))
				{
					CreateConveyorBeltFromEdges(edges);
				}
				return;
			}
			// Any edge-only selection on one body shows the guide, and anything else hides it.
			if (GetSelectedEdges(selection, out var selectedEdges))
			{
				if (!m_inEdgeState)
				{
					ActivateToolGuideLayout();
				}
			}
			else if (m_inEdgeState)
			{
				DeactiveToolGuideLayout();
			}
		}

		/// <summary>
		/// Non-edge items are skipped. The method returns false for an empty selection, for a
		/// selection with no edges, or as soon as an edge has a different Parent body from those
		/// already collected.
		/// </summary>
		public static bool GetSelectedEdges(ICollection<IDocObject> selection, out List<IDesignEdge> edges)
		{
			edges = new List<IDesignEdge>();
			if (selection.Count == 0)
			{
				return false;
			}
			foreach (IDocObject item in selection)
			{
				if (!(item is IDesignEdge iDesignEdge))
				{
					continue;
				}
				foreach (IDesignEdge edge in edges)
				{
					if (iDesignEdge.Parent != edge.Parent)
					{
						return false;
					}
				}
				edges.Add(iDesignEdge);
			}
			return edges.Count > 0;
		}

		/// <summary>
		/// Clicks are not handled here; belt creation is driven by selection changes and the guide
		/// button.
		/// </summary>
		protected override bool OnClickEvent(Point cursorPos, Line cursorRay)
		{
			return false;
		}

		/// <summary>
		/// Returning the object accepts the pick and returning null refuses it. Nothing can be
		/// picked while the window has no simulation controller.
		/// </summary>
		protected override IDocObject AdjustSelection(IDocObject docObject)
		{
			if (StructureUtils.TryGetSimulationController(base.Window) == null)
			{
				return null;
			}
			ICollection<IDocObject> selection = base.InteractionContext.Selection;
			if (docObject is IDesignFace iDesignFace)
			{
				// A face is accepted only as the first pick, on a body under a component, whose
				// body mesh is not already used by a conveyor belt.
				if (selection.Count == 0 && iDesignFace.Parent.GetAncestor<IComponent>() != null && StructureUtils.LoadDynamicsObjects(SimulationController.ActiveSimulationOrNull.Document).GetConveyorBeltWrapperFromDesignBodyMesh(new DesignBodyMesh(iDesignFace.Parent)) == null)
				{
					return iDesignFace;
				}
				return null;
			}
			if (!(docObject is IDesignEdge designEdge))
			{
				return null;
			}
			if (designEdge.Parent.GetAncestor<IComponent>() == null)
			{
				return null;
			}
			if (StructureUtils.LoadDynamicsObjects(SimulationController.ActiveSimulationOrNull.Document).GetConveyorBeltWrapperFromDesignBodyMesh(new DesignBodyMesh(designEdge.Parent)) != null)
			{
				return null;
			}
			List<IDesignEdge> list = new List<IDesignEdge>();
			foreach (IDocObject item in selection)
			{
				// If anything other than an edge is already selected, the selection is cleared,
				// and this edge starts a new edge set.
				if (!(item is IDesignEdge iDesignEdge2))
				{
					base.InteractionContext.Selection = new List<IDocObject>();
					return designEdge;
				}
				if (designEdge.Parent != iDesignEdge2.Parent)
				{
					return null;
				}
				// Picking an already selected edge again is accepted without the chain check, but
				// only if it is the first or last item in the selection.
				if (designEdge == iDesignEdge2 && (designEdge == selection.First() || designEdge == selection.Last()))
				{
					return designEdge;
				}
				list.Add(iDesignEdge2);
			}
			// The candidate is added to a local copy of the selection, and the pick is refused
			// unless the whole set still forms a single open or closed chain.
			list.Add(designEdge);
			List<bool> sortedEdgesReversed = new List<bool>();
			if (prepareEdges(list, sortedEdgesReversed))
			{
				return designEdge;
			}
			return null;
		}

		/// <summary>
		/// Builds a belt from the current edge selection if there is a valid one, and hides the
		/// guide in either case.
		/// </summary>
		public void ConveyorBeltCapsuleFromEdgesExecuted()
		{
			if (GetSelectedEdges(base.InteractionContext.Selection, out var edges))
			{
				CreateConveyorBeltFromEdges(edges);
			}
			DeactiveToolGuideLayout();
		}

		/// <summary>
		/// The options are applied to the wrapper after ConveyorBeltWrapper.Create has made it.
		/// </summary>
		private static void CreateConveyorBelt(Part part, DesignBodyMesh body, List<IDesignEdge> edges, List<bool> edgesReversed, double speed, bool enabled, bool directionInverted)
		{
			ConveyorBeltWrapper conveyorBeltWrapper = ConveyorBeltWrapper.Create(part, body, edges, edgesReversed);
			conveyorBeltWrapper.Speed = speed;
			conveyorBeltWrapper.Enable = enabled;
			conveyorBeltWrapper.DirectionInverted = directionInverted;
		}

		/// <summary>
		/// Returns false only for an empty list. It returns true even when prepareEdges rejects the
		/// edges, and both callers here ignore the result.
		/// </summary>
		private bool CreateConveyorBeltFromEdges(List<IDesignEdge> edges)
		{
			if (edges.Count == 0)
			{
				return false;
			}
			List<bool> edgesReversed = new List<bool>();
			// prepareEdges reorders edges in place and fills edgesReversed in the same order, so
			// the two lists must go on together.
			if (!prepareEdges(edges, edgesReversed))
			{
				return true;
			}
			IDesignBody parent = edges[0].Parent;
			DesignBodyMesh dbm = new DesignBodyMesh(parent);
			// The static option fields are read inside the delegate, so they hold their values at
			// the time the task runs.
			SpaceClaimUtils.ExecuteTask(Resources.CreatedConveyorBeltText, new Task(delegate
			{
				CreateConveyorBelt(dbm.Document.MainPart, dbm, edges, edgesReversed, m_speed, m_beltEnabled, m_beltDirectionInverted);
			}), false);
			base.InteractionContext.Selection = new List<IDocObject>();
			return true;
		}

		/// <summary>
		/// Returns false only for a face that has no edges.
		/// </summary>
		private static bool GetEdgesFromFace(IDesignFace face, out List<IDesignEdge> edges)
		{
			edges = new List<IDesignEdge>();
			foreach (IDesignEdge edge in face.Edges)
			{
				edges.Add(edge);
			}
			return edges.Count > 0;
		}

		/// <summary>
		/// Rejects edges whose master edges do not all share one non-null master body. It then
		/// drops zero-length and repeated edges and sorts the rest. On success, edges is replaced
		/// by the sorted order. On failure, the removals may already have shortened edges.
		/// </summary>
		private static bool prepareEdges(List<IDesignEdge> edges, List<bool> sortedEdgesReversed)
		{
			if (edges.Count == 0)
			{
				return false;
			}
			DesignBody parent = edges[0].Master.Parent;
			if (parent == null)
			{
				return false;
			}
			foreach (IDesignEdge edge2 in edges)
			{
				if (edge2.Master.Parent != parent)
				{
					return false;
				}
			}
			List<int> list = new List<int>();
			for (int i = 0; i < edges.Count - 1; i++)
			{
				if (Accuracy.LengthIsZero(edges[i].Shape.Length))
				{
					list.Add(i);
				}
				for (int j = i + 1; j < edges.Count - 1; j++)
				{
					// Of two equal edges, the earlier index is removed and the later one kept.
					if (edges[i] == edges[j])
					{
						list.Add(i);
						break;
					}
				}
			}
			// Distinct is needed because an index can be flagged both as zero-length and as a
			// repeat. Removing in descending order keeps later indices valid; for example, indices
			// {1, 3} remove 3 and then 1.
			foreach (int item in list.Distinct().OrderByDescending(index => index))
			{
				edges.RemoveAt(item);
			}
			bool success = sortEdges(edges, out var sorted, sortedEdgesReversed);
			if (success)
			{
				edges.Clear();
				foreach (IDesignEdge item2 in sorted)
				{
					edges.Add(item2);
				}
			}
			return success;
		}

		/// <summary>
		/// Builds a vertex-to-edges table, requires every vertex to touch one or two edges and
		/// exactly zero or two chain ends, then walks from the start vertex, taking the other edge
		/// at each vertex. For example, with A(v1→v2) and B(v3→v2), the walk starts at v1 with A
		/// not reversed and reaches v2. There B ends at the current vertex, so B is flagged
		/// reversed and the walk stops at v3, giving [A, B] and [false, true].
		/// </summary>
		private static bool sortEdges(List<IDesignEdge> unsorted, out List<IDesignEdge> sorted, List<bool> sortedEdgeReversed)
		{
			sorted = new List<IDesignEdge>();
			sorted.Capacity = unsorted.Count;
			sortedEdgeReversed.Capacity = unsorted.Count;
			Dictionary<Vertex, VertexData> table = new Dictionary<Vertex, VertexData>(unsorted.Count);
			for (int i = 0; i < unsorted.Count; i++)
			{
				IDesignEdge edge = unsorted[i];
				tableInsertOrIncrement(table, edge.Master.Shape.StartVertex, edge, i);
				tableInsertOrIncrement(table, edge.Master.Shape.EndVertex, edge, i);
			}
			int endpointCount = 0;
			VertexData[] endpoints = new VertexData[2];
			foreach (VertexData data in table.Values)
			{
				if (data.edges.Count < 1 || data.edges.Count > 2)
				{
					return false;
				}
				if (1 == data.edges.Count)
				{
					if (endpointCount >= 2)
					{
						return false;
					}
					endpoints[endpointCount] = data;
					endpointCount++;
				}
			}
			if (endpointCount != 0 && 2 != endpointCount)
			{
				return false;
			}
			VertexData startData = null;
			VertexData endData = null;
			// For an open chain, the end whose first edge appears earlier in the input becomes the
			// start, so the result does not depend on dictionary order.
			if (2 == endpointCount)
			{
				if (endpoints[0].edgeIndices[0] < endpoints[1].edgeIndices[0])
				{
					startData = endpoints[0];
					endData = endpoints[1];
				}
				else
				{
					startData = endpoints[1];
					endData = endpoints[0];
				}
			}
			else
			{
				// For a closed loop, the walk starts and stops at the start vertex of the first
				// input edge, and that edge is the first entry in its vertex record.
				startData = table[unsorted[0].Master.Shape.StartVertex];
				endData = startData;
			}
			IDesignEdge currentEdge = startData.edges[0];
			sorted.Add(currentEdge);
			sortedEdgeReversed.Add(false);
			VertexData current = null;
			// Positions are compared within tolerance. An edge whose end vertex lies on the
			// current vertex is walked from end to start, so it is flagged as reversed.
			if (Accuracy.LengthIsZero((currentEdge.Master.Shape.EndVertex.Position - startData.vertex.Position).Magnitude))
			{
				current = table[currentEdge.Master.Shape.StartVertex];
				sortedEdgeReversed[sortedEdgeReversed.Count - 1] = true;
			}
			else
			{
				current = table[currentEdge.Master.Shape.EndVertex];
			}
			while (current != endData)
			{
				// An interior vertex holds exactly two edges, so whichever edge was not just used
				// is taken next.
				currentEdge = currentEdge.Equals(current.edges[0]) ? current.edges[1] : current.edges[0];
				sorted.Add(currentEdge);
				sortedEdgeReversed.Add(false);
				if (Accuracy.LengthIsZero((current.vertex.Position - currentEdge.Master.Shape.EndVertex.Position).Magnitude))
				{
					current = table[currentEdge.Master.Shape.StartVertex];
					sortedEdgeReversed[sortedEdgeReversed.Count - 1] = true;
				}
				else
				{
					current = table[currentEdge.Master.Shape.EndVertex];
				}
			}
			// Catches sets that pass the degree checks but fall into separate pieces, such as two
			// disjoint loops, where the walk returns to its start before covering every edge.
			if (sorted.Count != unsorted.Count)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Vertices are matched as dictionary keys, so two edges join only when they share a Vertex
		/// key, not just a position.
		/// </summary>
		private static void tableInsertOrIncrement(Dictionary<Vertex, VertexData> table, Vertex vertex, IDesignEdge edge, int index)
		{
			if (table.ContainsKey(vertex))
			{
				VertexData vertexData = table[vertex];
				vertexData.edges.Add(edge);
				vertexData.edgeIndices.Add(index);
			}
			else
			{
				table[vertex] = new VertexData(vertex, edge, index);
			}
		}

		/// <summary>
		/// Initializes the singleton control and stores its Executing handler for OnEnable to
		/// attach. Dictionary.Add throws if the same command is registered twice, so each control
		/// type may be added only once per tool instance.
		/// </summary>
		private void InitializeAndAddCheckBox<T>(Action<bool> setProperty) where T : OptionUtils.DynamicsControl<T>, new()
		{
			T instance = OptionUtils.DynamicsControl<T>.Instance;
			instance.Initialize();
			m_boolExecutingEventHandles.Add(instance.Command, OptionUtils.GetBoolExecutingEventHandler(instance.Command, setProperty));
		}

		/// <summary>
		/// Same as the checkbox version, but keyed on the control itself; its Command is looked up
		/// when OnEnable subscribes the handler.
		/// </summary>
		private void InitializeAndAddTextBox<T>(Func<double> getProperty, Action<double> setProperty) where T : OptionUtils.DynamicsTextBox<T>, new()
		{
			T instance = OptionUtils.DynamicsControl<T>.Instance;
			instance.Initialize();
			m_doubleTextChangedEventHandles.Add(instance, OptionUtils.GetDoubleTextChangedEventHandler<T>(getProperty, setProperty));
		}
	}
}
