/*
 * Builds one SpaceClaim graphic that colors every visible geometry of every rigid body by a chosen
 * scheme: per rigid body, motion control, material, mass-property calculation, or collision-shape
 * type. GetRBRendering walks the rigid bodies, and AddRigidBodyToGraphics picks a style for each
 * body. AddSubRigidBodyToGraphics then keeps that style or recomputes it per geometry, and wraps
 * each geometry in a normal-style and a selected-style graphic. Color-table indices pass along
 * through RenderStyle.ColorIndex and the controller's NextColorIndex, while the controller's
 * MaterialColors and RigidBodyColors dictionaries keep the indices already assigned. A static
 * depth value is also kept, limited to the nesting depth of body groups.
 */
using agxCollide;
using agxSDK;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Display;
using SpaceClaim.Api.V251.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using TriMeshVector = System.Collections.Generic.List<System.Tuple<System.Numerics.Vector3, System.Numerics.Vector3>>;

namespace SelsaTo.Extensibility
{
  public static class RenderOverAllObjectsUtils
  {
    /// <summary>
    /// The A and B colors mark the two sides of the selected material pair, and materials outside
    /// the pair are drawn gray.
    /// </summary>
    public static readonly Color MATERIAL_A_COLOR = Color.FromArgb(237, 28, 36);
    public static readonly Color MATERIAL_B_COLOR = Color.FromArgb(51, 51, 153);
    public static readonly Color MATERIAL_NO_COLOR = Color.Gray;

    public static readonly Color MOTION_CONTROL_DISABLED_COLOR = Color.FromArgb(148, 148, 148);
    public static readonly Color MOTION_CONTROL_DYNAMICS_COLOR = Color.FromArgb(97, 163, 97);
    public static readonly Color MOTION_CONTROL_KINEMATICS_COLOR = Color.FromArgb(189, 182, 134);
    public static readonly Color MOTION_CONTROL_STATIC_COLOR = Color.FromArgb(194, 138, 138);


    public static readonly Color SHAPE_PRIMITIVE_BOX_COLOR = Color.FromArgb(237, 28, 36);
    public static readonly Color SHAPE_PRIMITIVE_SPHERE_COLOR = Color.FromArgb(97, 163, 97);
    public static readonly Color SHAPE_PRIMITIVE_CYLINDER_COLOR = Color.FromArgb(189, 182, 134);
    public static readonly Color SHAPE_PRIMITIVE_TRIMESH_COLOR = Color.FromArgb(194, 138, 138);
    public static readonly Color SHAPE_PRIMITIVE_CONVEXMESH_COLOR = Color.FromArgb(51, 51, 153);
    public static readonly Color SHAPE_PRIMITIVE_BAD_SHAPE_COLOR = Color.Gray;


    /// <summary>
    /// Shared by every caller in the process. It only changes through SetDepth, which keeps it
    /// between 0 and the current maximum group depth.
    /// </summary>
    private static int m_level = 0;



    /// <summary>
    /// Returns 0 when there are no body groups. Otherwise it returns the length of the deepest
    /// chain of nested groups, counting the top group as 1.
    /// </summary>
    public static int GetMaximumDepth(DynamicsObjects dos)
    {
      List<BodyGroupWrapper> allLevel0Groups = new List<BodyGroupWrapper>();
      return CalculateLevels(dos, allLevel0Groups);
    }


    public static int GetDepth()
    {
      return m_level;
    }

    public static void SetDepth(DynamicsObjects dos, int depth)
    {
      // The maximum is recomputed on every call. For example, with a maximum of 3, a request of 5
      // stores 3 and a request of -1 stores 0.
      int maxDepth = GetMaximumDepth(dos);
      if (depth > maxDepth)
      {
        m_level = maxDepth;
      }
      else if (depth < 0)
      {
        m_level = 0;
      }
      else
      {
        m_level = depth;
      }
    }
    
    /// <summary>
    /// Counts this group as currLevel + 1. A group with no children returns its own level, and any
    /// other group returns the deepest level found below it. For example, A holding B, where B has
    /// no children: A is 1, B returns 2, so A returns 2.
    /// </summary>
    private static int GetLevelOfGroup(BodyGroupWrapper group, int currLevel)
    {
      currLevel++;
      int maxLevel = 0;
      foreach (var innerGroup in group.GetGroups())
      {
        int level = GetLevelOfGroup(innerGroup, currLevel);
        if (level > maxLevel)
        {
          maxLevel = level;
        }
      }
      if (maxLevel == 0)
      {
        return currLevel;
      }
      else
      {
        return maxLevel;
      }
    }
    /// <summary>
    /// Starts from all groups and drops every group that appears as a direct child of another,
    /// leaving only top-level groups. It then takes the deepest of them. The caller's list is left
    /// holding those top-level groups.
    /// </summary>
    private static int CalculateLevels(DynamicsObjects dos, List<BodyGroupWrapper> baseLevelGroups)
    {
      int maxDepth = 0;
      baseLevelGroups.AddRange(dos.BodyGroups);
      foreach (var g in dos.BodyGroups)
      {
        foreach (var subG in g.GetGroups())
        {
          baseLevelGroups.Remove(subG);
        }
      }

      foreach (var baseGroup in baseLevelGroups)
      {
        int level = GetLevelOfGroup(baseGroup, 0);
        if (level > maxDepth)
        {
          maxDepth = level;
        }
      }
      return maxDepth;
    }

    
    /// <summary>
    /// The fill comes from the geometry-complexity cache for this mesh. ColorIndex is left as it
    /// was.
    /// </summary>
    private static RenderStyle GetStyleFromMassPropertiesDuration(DesignBodyMesh designBodyMesh, SimulationController controller, RenderStyle renderStyle)
    {
      var color = controller.MassPropertiesManager.Cache.GeometryComplexity.GetCalculationColor(designBodyMesh);

      renderStyle.Style = new SpaceClaim.Api.V251.Display.GraphicStyle
      {
        LineWidth = 3f,
        FillColor = color,
        LineColor = Color.Transparent,
        EnableDepthBuffer = true,
        IsSelectable = false
      };
      return renderStyle;
    }


    /// <summary>
    /// Any shape that is not a box, cylinder, sphere or mesh gets the trimesh color.
    /// </summary>
    private static RenderStyle GetStyleFromGeometryShape(ShapeInfo shape, DynamicsObjects dos, RenderStyle renderStyle)
    {
      Color color = SHAPE_PRIMITIVE_TRIMESH_COLOR;
      if (shape.Box != null)
        color = SHAPE_PRIMITIVE_BOX_COLOR;
      else if (shape.Cylinder != null)
        color = SHAPE_PRIMITIVE_CYLINDER_COLOR;
      else if (shape.Sphere != null)
        color = SHAPE_PRIMITIVE_SPHERE_COLOR;
      else if (shape.Mesh != null)
      {
        // Prebuffer collects problem shapes into this counter. The convex check runs afterwards
        // and takes priority over the bad-shape count.
        BadShapes shapes = new BadShapes();
        shape.Prebuffer(shapes, dos);
        if (shape.IsConvex)
        {
          color = SHAPE_PRIMITIVE_CONVEXMESH_COLOR;
        }
        else if (shapes.NrBadShapes > 0)
        {
          color = SHAPE_PRIMITIVE_BAD_SHAPE_COLOR;
        }
        else
        {
          color = SHAPE_PRIMITIVE_TRIMESH_COLOR;
        }
      }
      renderStyle.Style = new SpaceClaim.Api.V251.Display.GraphicStyle
      {
        LineWidth = 3f,
        FillColor = color,
        LineColor = Color.Transparent,
        EnableDepthBuffer = true,
        IsSelectable = false
      };
      return renderStyle;
    }
    
    /// <summary>
    /// While a material pair is selected, only its A and B materials are highlighted. Otherwise
    /// each material gets its own remembered color from the table.
    /// </summary>
    private static RenderStyle GetStyleFromMaterial(SimulationController controller, Material material, RenderStyle renderStyle)
    {
      Color color;

      var selectedMPW = MaterialPairWrapper.SelectedMaterialPairWrapper;
      var materialColors = controller.MaterialColors;
      var used = renderStyle.ColorIndex;

      if (selectedMPW != null)
      {
        if (selectedMPW.HasMaterialA(material))
          color = MATERIAL_A_COLOR;
        else if (selectedMPW.HasMaterialB(material))
          color = MATERIAL_B_COLOR;
        else
          color = MATERIAL_NO_COLOR;
      }
      else
      {
        color = GetColorFromMaterial(material, renderStyle, materialColors, ref used);
      }
      renderStyle.Style = new SpaceClaim.Api.V251.Display.GraphicStyle
      {
        LineWidth = 3f,
        FillColor = color,
        LineColor = Color.Transparent,
        EnableDepthBuffer = true,
        IsSelectable = false
      };
      return renderStyle;
    }

    /// <summary>
    /// A null material is gray. The first time a material is seen, an index is taken from the table
    /// starting at renderStyle.ColorIndex, with the indices other materials already hold passed in.
    /// It is then stored, and renderStyle.ColorIndex is moved to it. Every call finally turns the
    /// stored index into a color, so a material keeps one color across calls.
    /// </summary>
    public static Color GetColorFromMaterial(Material material, RenderStyle renderStyle, Dictionary<Material, uint> materialColors, ref uint used)
    {
      Color color;

      if (material == null)
        color = Color.Gray;
      else
      {
        if (!materialColors.ContainsKey(material))
        {
          SpaceClaimUtils.GetColorFromTable(renderStyle.ColorIndex, out used, materialColors.Values, true);
          materialColors[material] = used;
          renderStyle.ColorIndex = used;
        }
        color = SpaceClaimUtils.GetColorFromTable(materialColors[material], out used, new List<uint>(), true);
      }
      return color;
    }

    /// <summary>
    /// Gives each rigid body a lasting index in the controller's RigidBodyColors, taken from the
    /// table starting at the given index the first time the body is seen.
    /// </summary>
    private static RenderStyle GetStyleFromCustomObject(CustomObject co, RenderInput renderData, uint index)
    {
      RenderStyle renderStyle = new RenderStyle();

      var rigidBodyColors = renderData.Controller.RigidBodyColors;

      if (!rigidBodyColors.ContainsKey(co))
      {
        SpaceClaimUtils.GetColorFromTable(index, out uint used, rigidBodyColors.Values, true);
        renderStyle.ColorIndex = used;
        rigidBodyColors[co] = used;
      }

      Color color = SpaceClaimUtils.GetColorFromTable(rigidBodyColors[co], out uint used2, new List<uint>(), true);
      // Set even when the body was already known, so the caller can move NextColorIndex past this
      // index.
      renderStyle.ColorIndex = used2;
      renderStyle.Style = new SpaceClaim.Api.V251.Display.GraphicStyle
      {
        LineWidth = 3f,
        FillColor = color,
        LineColor = Color.Transparent,
        EnableDepthBuffer = true,
        IsSelectable = false
      };

      // The selected style darkens each channel to 85%, with the cast truncating. For example,
      // (200, 100, 50) becomes (170, 85, 42), and a black outline is added.
      Color selectedColor = Color.FromArgb(color.A, (int)(color.R * .85), (int)(color.G * .85), (int)(color.B * .85));
      renderStyle.StyleSelected = new SpaceClaim.Api.V251.Display.GraphicStyle
      {
        LineWidth = 3f,
        FillColor = selectedColor,
        LineColor = Color.Black,
        EnableDepthBuffer = true,
        IsSelectable = false,
        ShowWhen = ShowWhen.Selected
      };
      return renderStyle;
    }
    
    /// <summary>
    /// Disabled bodies are gray whatever their mode. Any motion-control value other than 0 or 2
    /// gets the static color.
    /// </summary>
    private static RenderStyle GetStyleFromMotionControl(bool enabled, int motionControl)
    {
      Color color;
      if (!enabled)
        color = MOTION_CONTROL_DISABLED_COLOR;
      else if (motionControl == 0) //MC_DYNAMICS
        color = MOTION_CONTROL_DYNAMICS_COLOR;
      else if (motionControl == 2) //MC_KINEMATICS
        color = MOTION_CONTROL_KINEMATICS_COLOR;
      else
        color = MOTION_CONTROL_STATIC_COLOR;

      RenderStyle renderStyle = new RenderStyle
      {
        Style = new SpaceClaim.Api.V251.Display.GraphicStyle
        {
          LineWidth = 3f,
          FillColor = color,
          LineColor = Color.Transparent,
          EnableDepthBuffer = true,
          IsSelectable = false
        }
      };
      return renderStyle;
    }
    
    /// <summary>
    /// Builds a legend of material names to colors over every geometry of every sub rigid body. It
    /// shares controller.MaterialColors, so the colors match the material rendering. The first
    /// color found for a name is kept, and null materials are listed under the default material
    /// name.
    /// </summary>
    public static Dictionary<string, Color> GetMaterialColorDictionary(SimulationController controller, DynamicsObjects dos)
    {
      var materialColors = new Dictionary<string, Color>();
      uint used = 0;
      var materialUsedColors = controller.MaterialColors;
      RenderStyle renderStyle = new RenderStyle();
      foreach (var geometry in dos.SubsToRigidBody.Keys.SelectMany(srb => dos.GetGeometriesFromSubRigidBody(srb.Subject)))
      {
        Material material = MaterialManager.GetMaterialFromDesignBodyMesh(geometry.DesignBodyMesh);
        Color color = GetColorFromMaterial(material, renderStyle, materialUsedColors, ref used);
        if (!materialColors.ContainsKey(Material.NameOrDefaultMaterialName(material)))
        {
          materialColors.Add(Material.NameOrDefaultMaterialName(material), color);
        }
      }
      return materialColors;
    }
    
    /// <summary>
    /// Adds one graphic per visible geometry of the sub body. It returns the style so the caller
    /// can carry the updated ColorIndex on to the next sub body.
    /// </summary>
    private static RenderStyle AddSubRigidBodyToGraphics(SubRigidBodyWrapper srb, RenderStyle renderStyle, RenderInput renderData, List<Graphic> graphicShapes)
    {

      Matrix rigidBodyPlacementMatrix = srb.PlacementChain;
      Matrix subBodyPlacementMatrix = ConversionUtils.GetCompositePlacementMatrix(srb.Component);

      foreach (GeometryWrapper geom in renderData.Dos.GetGeometriesFromSubRigidBody(srb.Subject))
      {
        ShapeInfo shapeInfo = null;
        var designBodyMesh = geom.DesignBodyMesh;
        // Geometries with no mesh, or that are hidden, add nothing.
        if (designBodyMesh == null || !designBodyMesh.IsVisible(null))
          continue;
        if (renderData.ColorByType == ColorByType.MATERIAL)
        {
          renderStyle = GetStyleFromMaterial(renderData.Controller, MaterialManager.GetMaterialFromDesignBodyMesh(geom.DesignBodyMesh), renderStyle);
          renderStyle.StyleSelected = renderStyle.Style;
          // Under the material and mass-property schemes, the index moves one step after each
          // geometry.
          renderStyle.ColorIndex += 1;
        }
        else if (renderData.ColorByType == ColorByType.MASSPROPERTIES_DURATION)
        {
          renderStyle = GetStyleFromMassPropertiesDuration(geom.DesignBodyMesh, renderData.Controller, renderStyle);
          renderStyle.StyleSelected = renderStyle.Style;
          renderStyle.ColorIndex += 1;
        }
        else if (renderData.ColorByType == ColorByType.GEOMETRY_SHAPE)
        {
          // The shape is kept so the mesh branch below can reuse it without fetching it again.
          shapeInfo = renderData.Controller.SimulationData.MeshBuffer.GetShape(geom, renderData.Dos.SimWrapper);
          renderStyle = GetStyleFromGeometryShape(shapeInfo, renderData.Dos, renderStyle);
          renderStyle.StyleSelected = renderStyle.Style;
        }


        Graphic geomGraphic;
        // Without UseMesh, the geometry renders itself at the rigid body's placement. With it, a
        // wireframe is built from the simulation mesh. GetRBRendering never sets UseMesh, so there
        // it is false.
        if (!renderData.UseMesh)
        {
          geomGraphic = geom.GetColorByRendering(rigidBodyPlacementMatrix);
        }
        else
        {
          List<Primitive> lines = new List<Primitive>();
          // If we are not coloring by material, we must still compute the shape to be able to render
          // the exact shape.
          shapeInfo = (shapeInfo == null) ? renderData.Controller.SimulationData.MeshBuffer.GetShape(geom, renderData.Dos.SimWrapper) : shapeInfo;
          List<SpaceClaim.Api.V251.Display.PositionNormal> points = new List<SpaceClaim.Api.V251.Display.PositionNormal>();
          
          // Non-mesh shapes add no lines, which leaves an empty graphic. Normals are read by the
          // same index as vertices.
          if (shapeInfo.Mesh != null)
          {
            for (int i = 0; i < shapeInfo.Mesh.Vertices.Count; i++)
            {
              points.Add(new SpaceClaim.Api.V251.Display.PositionNormal(ConversionUtils.ToPoint(shapeInfo.Mesh.Vertices[i]), ConversionUtils.ToDirection(shapeInfo.Mesh.Normals[i])));
            }
            for (int i = 0; i < shapeInfo.Mesh.NumTriangles(); i++)
            {
              // Indices are stored flat, three per triangle. Triangle 2 reads entries 6, 7 and 8.
              // An edge shared by two triangles is drawn once for each of them.
              int index1 = (int)shapeInfo.Mesh.TriangleIndices[i*3];
              int index2 = (int)shapeInfo.Mesh.TriangleIndices[i*3+1];
              int index3 = (int)shapeInfo.Mesh.TriangleIndices[i*3+2];
              lines.Add(LinePrimitive.Create(new LineSegment[]{
                new LineSegment(points[index1].Position,points[index2].Position) } ));
              lines.Add(LinePrimitive.Create(new LineSegment[]{
                new LineSegment(points[index1].Position,points[index3].Position) } ));
              lines.Add(LinePrimitive.Create(new LineSegment[]{
                new LineSegment(points[index2].Position,points[index3].Position) } ));
            }
          }
          geomGraphic = Graphic.Create(null, lines, null, Matrix.Identity, MeshEdgeDisplay.Hide);
        }

        // Create the graphic that will be displayed.
        Graphic subBodyShape = Graphic.Create(renderStyle.StyleSelected, null, new Graphic[] { geomGraphic }, subBodyPlacementMatrix, MeshEdgeDisplay.Hide);
        Graphic shape = Graphic.Create(renderStyle.Style, null, new Graphic[] { geomGraphic }, subBodyPlacementMatrix, MeshEdgeDisplay.Hide);

        // Both styled copies of the same geometry sit under one parent. Under rigid-body coloring
        // the selected copy is darker, outlined, and shown only when selected, while the other
        // schemes use the same style for both copies.
        Graphic coGraphic = Graphic.Create(style: null, primitives: null, children: new Graphic[] { subBodyShape, shape }, placementMatrix: Matrix.Identity, meshEdgeDisplay: MeshEdgeDisplay.Hide);

        graphicShapes.Add(coGraphic);
      }
      return renderStyle;
    }
    
    /// <summary>
    /// Rigid-body coloring takes its index from NextColorIndex and advances it. Motion control
    /// styles the whole body at once. Material, mass-property and shape schemes start with no style
    /// and set one per geometry.
    /// </summary>
    public static void AddRigidBodyToGraphics(RigidBodyWrapper rb, RenderInput renderData, List<Graphic> graphicShapes)
    {
      RenderStyle renderStyle = new RenderStyle();
      switch(renderData.ColorByType)
      {
        case ColorByType.RIGID_BODY:
          renderStyle = GetStyleFromCustomObject(rb.Subject, renderData, renderData.Controller.NextColorIndex);
          renderData.Controller.NextColorIndex = renderStyle.ColorIndex + 1;
          break;
        case ColorByType.MOTION_CONTROL:
          renderStyle = GetStyleFromMotionControl(rb.GetHierarchicalEnable(renderData.Dos), rb.MotionControl);
          renderStyle.StyleSelected = renderStyle.Style;
          break;
        case ColorByType.MATERIAL:
        case ColorByType.MASSPROPERTIES_DURATION:
        case ColorByType.GEOMETRY_SHAPE:
          renderStyle = new RenderStyle
          {
            StyleSelected = null,
            Style = null
          };
          break;
      }
      foreach (var subRb in rb.SubRigidBodyWrappers)
      {
        // The style is passed through each sub body in turn, so index steps made for one geometry
        // carry over to the next.
        renderStyle = AddSubRigidBodyToGraphics(subRb, renderStyle, renderData, graphicShapes);

        // Ensure that we will never re-use the last color in the next RigidBody
        renderData.Controller.NextColorIndex = renderStyle.ColorIndex;
      }
    }

    /// <summary>
    /// Returns null when there is no controller. Otherwise the result is one identity-placed parent
    /// over the graphics of all rigid bodies.
    /// </summary>
    public static Graphic GetRBRendering(SimulationController simController, DynamicsObjects dos, ColorByType colorByType)
    {
      List<Graphic> graphicShapes = new List<Graphic>();
      if (simController is null)
      {
        return null;
      }
      RenderInput renderData = new RenderInput
      {
        Dos = dos,
        Controller = simController,
        ColorByType = colorByType
      };
      foreach (RigidBodyWrapper rigidBody in dos.RigidBodies)
      {
        AddRigidBodyToGraphics(rigidBody, renderData, graphicShapes);
      }
      return Graphic.Create(style: null, primitives: null, children: graphicShapes, placementMatrix: Matrix.Identity, meshEdgeDisplay: MeshEdgeDisplay.Hide);
    }

    /// <summary>
    /// Groups the inputs passed down through the rendering helpers.
    /// </summary>
    public class RenderInput
    {
      public DynamicsObjects Dos { get; set; }
      public SimulationController Controller { get; set; }
      public bool UseMesh { get; set; }
      public uint NumColor { get; set; }
      public ColorByType ColorByType { get; set; }
    }

    /// <summary>
    /// Holds the normal style, the selected style, and the color-table index to continue from.
    /// </summary>
    public class RenderStyle
    {
      public GraphicStyle Style { get; set; }
      public GraphicStyle StyleSelected { get; set; }
      public uint ColorIndex { get; set; }
    }
  }
}
