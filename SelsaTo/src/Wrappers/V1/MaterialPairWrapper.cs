/*
 * Holds the contact properties for one pair of materials, such as restitution, friction, adhesion,
 * stiffness, damping and solver settings. The materials are kept both as live references, which
 * are not serialized, and by name, which is; MaterialA and MaterialB resolve a missing reference
 * from the document's material table by that name. Each property setter commits, some only when
 * the value changes. The static GetOrCreate methods search the document's existing pairs with an
 * order-independent match, and HasMaterials records in a static flag whether the last match was
 * reversed, which HasMaterialA and HasMaterialB then read. The nested Updater migrates pairs
 * stored under older versions.
 */
using System;

using SpaceClaim.Api.V251;
using agx;
using SpaceClaim.Api.V251.Geometry;
using agxCollide;

namespace SelsaTo.Wrappers.V1
{
  public class MaterialPairWrapper : DynamicsCustomWrapper<MaterialPairWrapper>
  {
    /// <summary>
    /// Live references are not serialized; after loading they are rebuilt from the name strings on
    /// first access.
    /// </summary>
    [NonSerialized]
    Material m_materialA;
    [NonSerialized]
    Material m_materialB;
    string m_materialAString;
    string m_materialBString;
    double m_restitution;
    double m_friction;
    double m_adhesion;
    double m_adhesiveOverlap;
    double m_youngsModulus;
    double m_damping;
    bool m_calculateDamping = true;
    bool m_useRigidContacts;
    double m_penetrationThreshold;

    /// <summary>
    /// The enum field is not serialized, so the solve type is also stored as m_solveTypeInt and
    /// restored lazily by the SolveType getter.
    /// </summary>
    [NonSerialized]
    FrictionModel.SolveType m_solveType;
    int m_solveTypeInt;

    bool m_directSolve;

    /// <summary>
    /// One flag for all pairs: HasMaterials sets it on each successful match, so it reflects the
    /// latest match made by any pair.
    /// </summary>
    [NonSerialized]
    static bool s_isLastFlipped;
    /// <summary>
    /// Process-wide selection shared by all documents; nothing in this class sets it except the
    /// property setter.
    /// </summary>
    [NonSerialized]
    static MaterialPairWrapper s_selectedMaterialPairWrapper;
    // Elasticity properties
    double m_minElasticRestLength;
    double m_maxElasticRestLength;
    double m_rollingResistanceCoefficient;
    double m_twistingResistanceCoefficient;

    public MaterialPairWrapper(CustomObject obj)
      : base(obj)
    {
    }

    protected MaterialPairWrapper(Part part, Material materialA, Material materialB)
      : base(part)
    {
      m_materialA = materialA;
      m_materialB = materialB;
      // A null material is stored as a null name, which IsAlive accepts only when both the
      // reference and the name are null.
      m_materialAString = materialA != null ? materialA.Name : null;
      m_materialBString = materialB != null ? materialB.Name : null;
      s_isLastFlipped = false;

      // Commits once with the materials set; every default setter below then commits again.
      Commit();

      // Default properties of AGX
      Restitution = 0.2;
      Friction = 0.15;
      Adhesion = 0;
      AdhesiveOverlap = 0;
      YoungsModulus = 2e11;
      Damping = 0.0225;
      CalculateDamping = true;
      SolveType = FrictionModel.SolveType.DIRECT_AND_ITERATIVE;
      DirectSolve = false;
      RollingResistanceCoefficient = 0.2;
      TwistingResistanceCoefficient = 0.001;
      UseRigidContacts = false;
      PenetrationThreshold = 0.01;
      MinElasticRestLength = 0.001;
      MaxElasticRestLength = 0.01;
    }

    public class Updater : VersionUtils.Updater<MaterialPairWrapper>
    {
      public override void UpdateFrom_3_to_4(Document document)
      {
        // A pair stored with DIRECT is split into the DirectSolve flag plus DIRECT_AND_ITERATIVE
        // as the solve type.
        if (m_wrapper.SolveType == FrictionModel.SolveType.DIRECT)
        {
          m_wrapper.DirectSolve = true;
          m_wrapper.SolveType = FrictionModel.SolveType.DIRECT_AND_ITERATIVE;
        }
      }

      public override void UpdateFrom_5_to_6( Document document)
      {
        m_wrapper.UseRigidContacts = false;
        m_wrapper.PenetrationThreshold = 0.01;
      }

      public override void Commit()
      {
        m_wrapper.Commit();
      }

      public override void UpdateFrom_13_to_14(Document document)
      {
        // Migrated pairs get 1.0 for both rest lengths, which differs from the new-pair defaults
        // of 0.001 and 0.01, so HasDefaultMinElasticityRestLength and
        // HasDefaultMaxElasticityRestLength are false for them.
        m_wrapper.MinElasticRestLength = 1.0;
        m_wrapper.MaxElasticRestLength = 1.0;
      }
    }

    /// <summary>
    /// Get materialpairwrapper for materials, if there does not exist a pair between materialA and materialB it will be created. 
    /// </summary>
    /// <param name="part"></param>
    /// <param name="materialA"></param>
    /// <param name="materialB"></param>
    /// <returns></returns>
    public static MaterialPairWrapper GetOrCreate(Part part, Material materialA, Material materialB)
    {
      // A null part returns null without searching or creating.
      if (part != null)
      {
        foreach (MaterialPairWrapper existingPair in StructureUtils.LoadDynamicsObjects(part.Document).MaterialPairs)
        {
          // The first match in either order is returned, and HasMaterials sets the shared flip
          // flag as a side effect.
          if (existingPair.HasMaterials(materialA, materialB))
            return existingPair;
        }

        MaterialPairWrapper wrapper = null;
        // Construction runs inside a task given to AppendTask; the returned value is whatever the
        // task has assigned to wrapper once AppendTask returns, so it is null if the task has not
        // run by then.
        SpaceClaimUtils.AppendTask(new Task(() => { wrapper = new MaterialPairWrapper(part, materialA, materialB); }), false);
        return wrapper;
      }
      return null;
    }

    /// <summary>
    /// Get material pair wrapper, or if not available, create one and import the given contact material's properties.
    /// </summary>
    /// <param name="part"></param>
    /// <param name="materialA"></param>
    /// <param name="materialB"></param>
    /// <param name="cm"></param>
    /// <returns></returns>
    public static MaterialPairWrapper GetOrCreateFromContactMaterial(Part part, Material materialA, Material materialB, ContactMaterial cm)
    {
      if (part != null)
      {
        DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(part.Document);
        MaterialPairWrapper existingPair = null;
        // This loop does not stop at the first match, so if several pairs match, the last one is
        // used.
        foreach (MaterialPairWrapper pair in dos.MaterialPairs)
        {
          if (pair.HasMaterials(materialA, materialB))
            existingPair = pair;
        }

        if (existingPair == null)
          existingPair = new MaterialPairWrapper(part, materialA, materialB);

        // Each setter commits on its own; DirectSolve, CalculateDamping, UseRigidContacts,
        // PenetrationThreshold and the rest lengths are not imported and keep their current
        // values.
        existingPair.Adhesion = cm.getAdhesion();
        existingPair.AdhesiveOverlap = cm.getAdhesiveOverlap();
        existingPair.Damping = cm.getDamping();
        existingPair.YoungsModulus = cm.getYoungsModulus();
        existingPair.Restitution = cm.getRestitution();
        existingPair.Friction = cm.getFrictionCoefficient();
        existingPair.RollingResistanceCoefficient = cm.getRollingResistanceCoefficient();
        existingPair.TwistingResistanceCoefficient = cm.getTwistingResistanceCoefficient();
        existingPair.SolveType = cm.getFrictionModel().getSolveType();

        return existingPair;
      }

      return null;
    }

    /// <summary>
    /// Checks if this pair has the material A material. If not, checks if material pair was last flipped.
    /// </summary>
    /// <param name="materialA"></param>
    /// <returns></returns>
    public bool HasMaterialA(Material materialA)
    {
      // Result depends on the static flag left by the latest successful HasMaterials call of any
      // pair. Example: for a pair (steel, wood), HasMaterials(wood, steel) sets the flag, and then
      // HasMaterialA(wood) compares against MaterialB and returns true.
      if (!s_isLastFlipped)
        return materialA == MaterialA;
      return materialA == MaterialB;
    }
    /// <summary>
    /// Checks if this pair has the material B material. If not, checks if material pair was last flipped.
    /// </summary>
    /// <param name="materialB"></param>
    /// <returns></returns>
    public bool HasMaterialB(Material materialB)
    {
      if (!s_isLastFlipped)
        return materialB == MaterialB;
      return materialB == MaterialA;
    }

    /// <summary>
    /// Checks if the pair has materialA as MaterialA or MaterialB, and the same for materialB.
    /// </summary>
    /// <param name="materialA"></param>
    /// <param name="materialB"></param>
    /// <returns></returns>
    public bool HasMaterials(Material materialA, Material materialB)
    {
      // Matches the same order first, so a pair whose two materials are the same always leaves the
      // flag false.
      if (MaterialA == materialA && MaterialB == materialB)
      {
        s_isLastFlipped = false;
        return true;
      }
      else if (MaterialA == materialB && MaterialB == materialA)
      {
        s_isLastFlipped = true;
        return true;
      }
      return false;
    }

    public void UpdateMaterialStrings()
    {
      // Names are refreshed only from valid materials, so an invalid or missing reference keeps
      // the last stored name.
      if (m_materialA?.IsValid() ?? false)
        m_materialAString = m_materialA.Name;
      if (m_materialB?.IsValid() ?? false)
        m_materialBString = m_materialB.Name;
    }

    protected override bool IsAlive
    {
      get
      {
        // A side counts as alive when it is unset entirely, with both reference and name null, or
        // when it resolves to a valid material; a stored name that no longer resolves makes the
        // pair not alive.
        return ((MaterialA == null && m_materialAString == null) || (MaterialA?.IsValid() ?? false)) &&
            ((MaterialB == null && m_materialBString == null) || (MaterialB?.IsValid() ?? false));
      }
    }
    public Material MaterialA
    {
      get
      {
        // Lookup by stored name in the document's material table; on failure the reference stays
        // null, and the next access tries again.
        if (m_materialA == null && m_materialAString != null)
        {
          if (!MaterialManager.LoadDocumentMaterials(Subject.Document).TryGetValue(m_materialAString, out m_materialA))
            m_materialA = null;
        }
        return m_materialA;
      }
    }
    public Material MaterialB {
      get
      {
        if (m_materialB == null && m_materialBString != null)
        {
          if (!MaterialManager.LoadDocumentMaterials(Subject.Document).TryGetValue(m_materialBString, out m_materialB))
            m_materialB = null;
        }
        return m_materialB;
      }
    }
    public double Restitution
    {
      get { return m_restitution; }
      set
      {
        m_restitution = value;
        Commit();
      }
    }
    public double Friction
    {
      get { return m_friction; }
      set
      {
        m_friction = value;
        Commit();
      }
    }
    public double Adhesion
    {
      get { return m_adhesion; }
      set
      {
        m_adhesion = value;
        Commit();
      }
    }
    public double AdhesiveOverlap
    {
      get { return m_adhesiveOverlap; }
      set
      {
        m_adhesiveOverlap = value;
        Commit();
      }
    }
    public double YoungsModulus
    {
      get { return m_youngsModulus; }
      set
      {
        m_youngsModulus = value;
        Commit();
      }
    }
    public double Damping
    {
      get { return m_damping; }
      set
      {
        m_damping = value;
        Commit();
      }
    }

    public double RollingResistanceCoefficient
    {
      get { return m_rollingResistanceCoefficient; }
      set
      {
        m_rollingResistanceCoefficient = value;
        Commit();
      }
    }

    public double TwistingResistanceCoefficient
    {
      get { return m_twistingResistanceCoefficient; }
      set
      {
        m_twistingResistanceCoefficient = value;
        Commit();
      }
    }

    public FrictionModel.SolveType SolveType
    {
      get
      {
        // NOT_DEFINED marks the enum as not yet restored after loading, so the stored integer is
        // read back into it.
        if (m_solveType == FrictionModel.SolveType.NOT_DEFINED)
          m_solveType = (FrictionModel.SolveType)m_solveTypeInt;
        return m_solveType;
      }
      set
      {
        // Commits only on change and keeps the stored integer in step with the enum.
        if (m_solveType != value)
        {
          m_solveType = value;
          m_solveTypeInt = (int)m_solveType;
          Commit();
        }
      }
    }

    public bool DirectSolve
    {
      get { return m_directSolve; }
      set 
      {
        // Setting the same value again does not commit.
        if (m_directSolve != value)
        {
          m_directSolve = value;
          Commit();
        }
      }
    }

    public bool CalculateDamping
    {
      get { return m_calculateDamping; }
      set
      {
        m_calculateDamping = value;
        Commit();
      }
    }

    public bool UseRigidContacts
    {
      get { return m_useRigidContacts; }
      set
      {
        // As with DirectSolve, only a real change commits.
        if( m_useRigidContacts != value )
        {
          m_useRigidContacts = value;
          Commit();
        }
      }
    }

    public double PenetrationThreshold
    {
      get { return m_penetrationThreshold; }
      set
      {
        m_penetrationThreshold = value;
        Commit();
      }
    }

    public double MinElasticRestLength
    {
      get { return m_minElasticRestLength; }
      set
      {
        m_minElasticRestLength = value;
        Commit();
      }
    }

    public double MaxElasticRestLength
    {
      get { return m_maxElasticRestLength; }
      set
      {
        m_maxElasticRestLength = value;
        Commit();
      }
    }

    public bool HasDefaultRestitution
    {
      // The default checks compare with Accuracy.EqualLengths, a tolerance comparison, not exact
      // equality.
      get { return Accuracy.EqualLengths(Restitution, 0.2); }
    }
    public bool HasDefaultFriction
    {
      get { return Accuracy.EqualLengths(Friction, 0.15); }
    }
    public bool HasDefaultAdhesion
    {
      get { return Accuracy.EqualLengths(Adhesion, 0); }
    }
    public bool HasDefaultAdhesiveOverlap
    {
      get { return Accuracy.EqualLengths(AdhesiveOverlap, 0); }
    }

    public bool HasDefaultPenetrationThreshold
    {
      get { return Accuracy.EqualLengths(PenetrationThreshold, 0.01); }
    }
    public bool HasDefaultYoungsModulus
    {
      get { return Accuracy.EqualLengths(YoungsModulus, 2e11); }
    }
    public bool HasDefaultMinElasticityRestLength
    {
      get { return Accuracy.EqualLengths(MinElasticRestLength, 0.001); }
    }
    public bool HasDefaultMaxElasticityRestLength
    {
      get { return Accuracy.EqualLengths(MaxElasticRestLength, 0.01); }
    }
    public bool HasDefaultDamping
    {
      get { return Accuracy.EqualLengths(Damping, 0.0225); }
    }
    /// <summary>
    /// Only the solve type is checked, not DirectSolve; a pair using the direct path through that
    /// flag still counts as default.
    /// </summary>
    public bool HasDefaultSolveType
    {
      get { return SolveType == FrictionModel.SolveType.DIRECT_AND_ITERATIVE; }
    }

    public static bool IsLastFlipped
    {
      // Read-only view of the shared flag set by HasMaterials and reset by the constructor.
      get { return s_isLastFlipped; }
    }

    public static MaterialPairWrapper SelectedMaterialPairWrapper
    {
      get { return s_selectedMaterialPairWrapper; }
      set { s_selectedMaterialPairWrapper = value; }
    }

    public bool HasDefaultRollingResistanceCoefficient
    {
      get { return Accuracy.EqualLengths(RollingResistanceCoefficient, 0.2); }
    }

    public bool HasDefaultTwistingResistanceCoefficient
    {
      get { return Accuracy.EqualLengths(TwistingResistanceCoefficient, 0.001); }
    }
  }
}
