/*
 * Reads and writes material specifications as XML: a MaterialSpecification root with Materials and
 * ContactMaterials sections. Loading clears the two static lists, parses every Material into an
 * agx.Material, and then every ContactMaterial into an agx.ContactMaterial. Each contact material
 * finds its two materials by name among those just loaded, so materials must be parsed first. The
 * results stay available through Materials and ContactMaterials until the next load or
 * ClearLoadedMaterials. Saving builds the same structure from a SpaceClaim document's materials
 * and material pairs, without using the static lists.
 */
using agx;
using System;
using Func = System.Func<string>;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using SpaceClaim.Api.V251.Geometry;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;

namespace SelsaTo
{
  class MaterialPairsReaderWriter
  {

    /// <summary>
    /// Shared by all callers, filled by LoadFromXMLFile and emptied at the start of each load.
    /// </summary>
    private static IList<agx.Material> m_materials = new List<agx.Material>();
    private static IList<agx.ContactMaterial> m_contactMaterials = new List<agx.ContactMaterial>();

    /// <summary>
    /// Set to a '.' decimal separator and a ',' group separator on each load. Every numeric read in
    /// the parse methods uses it, so "1,000.5" parses as 1000.5 whatever the machine's culture is.
    /// </summary>
    private static System.Globalization.NumberFormatInfo formatter = new System.Globalization.NumberFormatInfo();

    // Material parameter names
    private static string YM_PARAMETER = "youngsModulus";
    /// <summary>
    /// Element names looked up under each Material or ContactMaterial node; the contact-material
    /// writer uses them as well.
    /// </summary>
    private static string FRICTION_PARAMETER = "frictionCoefficient";
    private static string RESTITUTION_PARAMETER = "restitution";
    private static string DAMPING_PARAMETER = "damping";
    private static string CALCULATE_DAMPING_PARAMETER = "calculateDamping";
    private static string ADHESIVE_FORCE_PARAMETER = "adhesion";
    private static string ADHESIVE_OVERLAP_PARAMETER = "adhesiveOverlap";
    private static string ROLLING_RESISTANCE_PARAMETER = "rollingResistanceCoefficient";
    private static string TWISTING_RESISTANCE_PARAMETER = "twistingResistanceCoefficient";
    private static string MIN_ELASTIC_REST_LENGTH_PARAMETER = "minElasticRestLength";
    private static string MAX_ELASTIC_REST_LENGTH_PARAMETER = "maxElasticRestLength";
    private static string PENETRATION_THRESHOLD_PARAMETER = "penetrationThreshold";
    private static string FRICTION_MODEL_PARAMETER = "frictionModel";
    private static string DENSITY_MODEL_PARAMETER = "density";
    private static string BULK_MATERIAL_MODEL_PARAMETER = "bulkMaterial";
    private static string NAME_PARAMETER = "name";
    private static string MATERIAL1_PARAMETER = "material1";
    private static string MATERIAL2_PARAMETER = "material2";

    public static void ClearLoadedMaterials()
    {
      m_materials.Clear();
      m_contactMaterials.Clear();
    }

    /// <summary>
    /// The argument is XML text, not a path. Malformed XML returns false with both lists empty. An
    /// exception during parsing returns false but keeps the entries parsed before it. A missing
    /// Materials or ContactMaterials section makes SelectSingleNode return null, and that falls
    /// into the second case.
    /// </summary>
    public static bool LoadFromXMLFile(string xml)
    {
      ClearLoadedMaterials();
      formatter.NumberDecimalSeparator = ".";
      formatter.NumberGroupSeparator = ",";

      XmlDocument doc = new XmlDocument();
      // Disables resolving of external resources such as DTDs while loading.
      doc.XmlResolver = null;
      try
      {
        doc.LoadXml(xml);
      }
      catch (Exception e)
      {
        var logMsg = "Parsing XML file threw exception: " + e.ToString();
        Logger.Warning(null, logMsg);
        return false;
      }

      try
      {
        // Parse all materials, add to list
        XmlNodeList matList = doc.SelectSingleNode("/MaterialSpecification/Materials").SelectNodes("Material");
        foreach (XmlNode matNode in matList)
        {
          var mat = ParseMaterialNode(matNode);
          if (mat != null)
            m_materials.Add(mat);
        }

        // Parse all material pairs, add to list
        XmlNodeList matPairList = doc.SelectSingleNode("/MaterialSpecification/ContactMaterials").SelectNodes("ContactMaterial");
        foreach (XmlNode matPairNode in matPairList)
        {
          // A pair that names an unknown material comes back null and is dropped without any
          // warning.
          var contactMat = ParseContatMaterialNode(matPairNode);
          if (contactMat != null)
            m_contactMaterials.Add(contactMat);
        }
      }
      catch (Exception e)
      {
        agx.Logger.instance().warning("Parsing XML-file threw exception: " + e.Message);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Missing elements fall back to restitution 0, friction 0 and the name "material". Young's
    /// modulus and density reach the bulk material only if a bulkMaterial element contains them. A
    /// non-numeric value throws FormatException and aborts the whole load.
    /// </summary>
    private static agx.Material ParseMaterialNode(XmlNode matNode)
    {
      double resitution = 0;
      double friction = 0;
      string name = "material";
      XmlNode node = matNode.SelectSingleNode(RESTITUTION_PARAMETER);
      if (node != null)
      {
        resitution = Convert.ToDouble(node.InnerText, formatter);
      }

      node = matNode.SelectSingleNode(NAME_PARAMETER);
      if (node != null)
      {
        name = Convert.ToString(node.InnerText);
      }

      node = matNode.SelectSingleNode(FRICTION_PARAMETER);
      if (node != null)
        friction = Convert.ToDouble(node.InnerText, formatter);

      agx.Material mat = new agx.Material(name, resitution, friction);

      XmlNode bulkMatNode = matNode.SelectSingleNode(BULK_MATERIAL_MODEL_PARAMETER);
      if (bulkMatNode != null)
      {
        agx.BulkMaterial bulkMat = mat.getBulkMaterial();

        node = bulkMatNode.SelectSingleNode(YM_PARAMETER);
        if (node != null)
        {
          double ym = Convert.ToDouble(node.InnerText, formatter);
          bulkMat.setYoungsModulus(ym);
        }

        node = bulkMatNode.SelectSingleNode(DENSITY_MODEL_PARAMETER);
        if (node != null)
        {
          double density = Convert.ToDouble(node.InnerText, formatter);
          bulkMat.setDensity(density);
        }
      }

      return mat;
    }

    private static agx.ContactMaterial ParseContatMaterialNode(XmlNode cmNode)
    {
      // Used when material1 or material2 is missing. Unless a loaded material has exactly this
      // name, the lookup fails and the pair is skipped.
      string mat1Name = "defautlMat1";
      string mat2Name = "defautlMat2";
      XmlNode node = cmNode.SelectSingleNode(MATERIAL1_PARAMETER);
      if (node != null)
        mat1Name = Convert.ToString(node.InnerText);

      node = cmNode.SelectSingleNode(MATERIAL2_PARAMETER);
      if (node != null)
        mat2Name = Convert.ToString(node.InnerText);

      agx.Material mat1 = GetMaterialFromName(mat1Name);
      agx.Material mat2 = GetMaterialFromName(mat2Name);
      if (mat1 == null || mat2 == null)
        return null;
      agx.ContactMaterial cm = new agx.ContactMaterial(mat1, mat2);

      node = cmNode.SelectSingleNode(YM_PARAMETER);
      if (node != null)
      {
        double ym = Convert.ToDouble(node.InnerText, formatter);
        cm.setYoungsModulus(ym);
      }


      // Matching is case-sensitive. Any unrecognized text still attaches a new
      // IterativeProjectedConeFriction with its default solve type.
      node = cmNode.SelectSingleNode(FRICTION_MODEL_PARAMETER);
      if (node != null)
      {
        string solveType = Convert.ToString(node.InnerText);
        agx.IterativeProjectedConeFriction fm = new agx.IterativeProjectedConeFriction();

        if (solveType == "ITERATIVE")
        {
          fm.setSolveType(agx.FrictionModel.SolveType.ITERATIVE);
        }

        else if (solveType == "DIRECT_AND_ITERATIVE")
        {
          fm.setSolveType(agx.FrictionModel.SolveType.DIRECT_AND_ITERATIVE);
        }
        else if (solveType == "DIRECT")
        {
          fm.setSolveType(agx.FrictionModel.SolveType.DIRECT);
        }
        else if (solveType == "SPLIT")
        {
          fm.setSolveType(agx.FrictionModel.SolveType.SPLIT);
        }

        cm.setFrictionModel(fm);
      }


      node = cmNode.SelectSingleNode(FRICTION_PARAMETER);
      if (node != null)
      {
        double friction = Convert.ToDouble(node.InnerText, formatter);
        cm.setFrictionCoefficient(friction);
      }

      node = cmNode.SelectSingleNode(DAMPING_PARAMETER);
      if (node != null)
      {
        double damping = Convert.ToDouble(node.InnerText, formatter);
        cm.setDamping(damping);
      }

      // Adhesion is applied only when both adhesiveOverlap and adhesion are present; either one
      // alone is ignored.
      node = cmNode.SelectSingleNode(ADHESIVE_OVERLAP_PARAMETER);
      if (node != null)
      {
        double adhesiveOverlap = Convert.ToDouble(node.InnerText, formatter);
        XmlNode adhesionNode = cmNode.SelectSingleNode(ADHESIVE_FORCE_PARAMETER);
        if (adhesionNode != null)
        {
          double adhesive = Convert.ToDouble(adhesionNode.InnerText, formatter);
          cm.setAdhesion(adhesive, adhesiveOverlap);
        }
      }

      node = cmNode.SelectSingleNode(RESTITUTION_PARAMETER);
      if (node != null)
      {
        double resitution = Convert.ToDouble(node.InnerText, formatter);
        cm.setRestitution(resitution);
      }

      node = cmNode.SelectSingleNode(ROLLING_RESISTANCE_PARAMETER);
      if (node != null)
      {
        double rollingCoefficient = Convert.ToDouble(node.InnerText, formatter);
        cm.setRollingResistanceCoefficient(rollingCoefficient);
      }

      node = cmNode.SelectSingleNode(TWISTING_RESISTANCE_PARAMETER);
      if (node != null)
      {
        double twistingCoefficient = Convert.ToDouble(node.InnerText, formatter);
        cm.setTwistingResistanceCoefficient(twistingCoefficient);
      }


      // The range is likewise set only when both bounds exist. For example, 0.001 and 0.01 become
      // setMinMaxElasticRestLength(0.001, 0.01).
      XmlNode minELNode = cmNode.SelectSingleNode(MIN_ELASTIC_REST_LENGTH_PARAMETER);
      XmlNode maxELNode = cmNode.SelectSingleNode(MAX_ELASTIC_REST_LENGTH_PARAMETER);
      if (minELNode != null && maxELNode != null)
      {
        double minEL = Convert.ToDouble(minELNode.InnerText, formatter);
        double maxEL = Convert.ToDouble(maxELNode.InnerText, formatter);
        cm.setMinMaxElasticRestLength(minEL, maxEL);
      }

      return cm;
    }

    /// <summary>
    /// Writes only the name and the bulk density, so a reload gives this material restitution 0,
    /// friction 0 and no Young's modulus.
    /// </summary>
    private static XElement ConvertMaterialToXML(DocumentMaterial material)
    {
      var matElement = new XElement("Material");
      matElement.Add(new XElement("name", material.Name));

      var bulkMatElement = new XElement("bulkMaterial", new XElement("density", material.Density));
      matElement.Add(bulkMatElement);

      return matElement;
    }

    /// <summary>
    /// Returns null when either material is missing, so the caller can skip the pair. LINQ to XML
    /// writes numbers and booleans in invariant form, which the reader's formatter accepts. The
    /// reader does not look up calculateDamping or penetrationThreshold.
    /// </summary>
    private static XElement ConvertMaterialPairToXML(MaterialPairWrapper pwrapper)
    {
      if (pwrapper.MaterialA == null || pwrapper.MaterialB == null)
        return null;

      var pwrapperElement = new XElement("ContactMaterial");

      pwrapperElement.Add(new XElement("material1", pwrapper.MaterialA.Name));
      pwrapperElement.Add(new XElement("material2", pwrapper.MaterialB.Name));
      pwrapperElement.Add(new XElement(FRICTION_MODEL_PARAMETER, pwrapper.SolveType));
      pwrapperElement.Add(new XElement(FRICTION_PARAMETER, pwrapper.Friction));
      pwrapperElement.Add(new XElement(RESTITUTION_PARAMETER, pwrapper.Restitution));
      pwrapperElement.Add(new XElement(YM_PARAMETER, pwrapper.YoungsModulus));
      pwrapperElement.Add(new XElement(CALCULATE_DAMPING_PARAMETER, pwrapper.CalculateDamping));
      pwrapperElement.Add(new XElement(DAMPING_PARAMETER, pwrapper.Damping));
      pwrapperElement.Add(new XElement(ADHESIVE_FORCE_PARAMETER, pwrapper.Adhesion));
      pwrapperElement.Add(new XElement(ADHESIVE_OVERLAP_PARAMETER, pwrapper.AdhesiveOverlap));
      pwrapperElement.Add(new XElement(ROLLING_RESISTANCE_PARAMETER, pwrapper.RollingResistanceCoefficient));
      pwrapperElement.Add(new XElement(TWISTING_RESISTANCE_PARAMETER, pwrapper.TwistingResistanceCoefficient));
      pwrapperElement.Add(new XElement(PENETRATION_THRESHOLD_PARAMETER, pwrapper.PenetrationThreshold));
      pwrapperElement.Add(new XElement(MIN_ELASTIC_REST_LENGTH_PARAMETER, pwrapper.MinElasticRestLength));
      pwrapperElement.Add(new XElement(MAX_ELASTIC_REST_LENGTH_PARAMETER, pwrapper.MaxElasticRestLength));


      return pwrapperElement;
    }

    /// <summary>
    /// Leaves out materials with a null value and pairs that lack a material. Both sections are
    /// always written, even when empty. A save failure is reported to the user and returns false.
    /// </summary>
    public static bool StoreMaterialsToXMLFile(string filename, SpaceClaim.Api.V251.Document document)
    {
      XDocument saveDocument = new XDocument();
      var root = new XElement("MaterialSpecification");
      saveDocument.Add(root);

      var matRoot = new XElement("Materials");

      foreach (var mat in document.Materials)
      {
        if (mat.Value != null)
        {
          var matElem = ConvertMaterialToXML(mat.Value);
          matRoot.Add(matElem);
        }
      }
      root.Add(matRoot);

      var dynamicsObjects = document.LoadDynamicsObjects();

      var matPairRoot = new XElement("ContactMaterials");
      foreach (var matPair in dynamicsObjects.MaterialPairs)
      {
        var matPairElem = ConvertMaterialPairToXML(matPair);
        if (matPairElem != null)
          matPairRoot.Add(matPairElem);
      }

      root.Add(matPairRoot);

      try
      {
        saveDocument.Save(filename);
      }
      catch (Exception e)
      {
        Logger.WarnUser(document, "Error saving materials to XML: " + e.Message);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Linear search by exact name; among duplicates the first one loaded wins, and no match gives
    /// null.
    /// </summary>
    private static agx.Material GetMaterialFromName(string name)
    {
      for (int i = 0; i < m_materials.Count; i++)
      {
        var mat = m_materials[i];
        if (mat.getName() == name)
          return mat;
      }

      return null;
    }

    /// <summary>
    /// Both properties expose the live static lists, not copies; a later load clears them in place.
    /// </summary>
    public static IList<agx.Material> Materials { get { return m_materials; } }
    public static IList<agx.ContactMaterial> ContactMaterials { get { return m_contactMaterials; } }
  };
}
