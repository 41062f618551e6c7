/*
 * Property-panel entries that read and write fields of a CableWrapper: radius, a read-only maximum
 * segment length, material name, material density, and a break point for each cable direction.
 * Each class fills in the get, set, unit and interval hooks of a generic base from PropertyUtils.
 * The material-name entry rebuilds its list of allowed choices whenever its value is read. The
 * density entry loads the document materials in its condition check, and its getter and setter
 * index that loaded dictionary.
 */
using System;
using System.Collections.Generic;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using SpaceClaim.Api.V251.Display;
using System.Drawing;
using SelsaTo.Utils;
using SelsaTo.CustomUI;

namespace SelsaTo.Extensibility
{
  public class CableRadiusProperty : PropertyUtils.DoubleSimpleProperty<CableWrapper>
  {
    public CableRadiusProperty() : base(() => Properties.Resources.CableToolOptionsGroupText, () => Properties.Resources.CableToolOptionsRadiusLabelText) { }

    protected override Utils.Physics.Interval GetInterval()
    {
      return Utils.Physics.Interval.RadiusInterval;
    }

    protected override INumericPresentation GetDoubleUnit(CableWrapper wrapper, Units units)
    {
      return UnitHelper.Length;
    }

    protected override double GetDoubleValue(CableWrapper wrapper)
    {
      return wrapper.Radius;
    }

    protected override bool SetDoubleValue(CableWrapper wrapper, double value)
    {
      wrapper.Radius = value;
      return true;
    }
  }

  public class CableMaxSegmentLengthProperty : PropertyUtils.DoubleReadOnlyProperty<CableWrapper>
  {
    public CableMaxSegmentLengthProperty() : base(() => Properties.Resources.CableToolOptionsGroupText, () => Properties.Resources.CableToolOptionsMaxSegmentLengthText)
    { }

    protected override INumericPresentation GetDoubleUnit(CableWrapper wrapper, Units units)
    {
      return UnitHelper.Length;
    }

    protected override double GetDoubleValue(CableWrapper wrapper)
    {
      return wrapper.MaxSegmentLength;
    }
  }

  public class CableMaterialNameProperty : PropertyUtils.DynamicsSimpleProperty<CableWrapper>
  {
    /// <summary>
    /// Null until GetDynamicsValue first runs. After that it holds the choices from the latest
    /// read, which AllowableValues exposes.
    /// </summary>
    private ICollection<string> m_materials;

    public CableMaterialNameProperty() : base(() => Properties.Resources.CableMaterialText, () => Properties.Resources.CableMaterialNameText) { }

    protected override string GetDynamicsValue(CableWrapper wrapper, DynamicsObjects dos)
    {
      IDictionary<string, Material> m = MaterialManager.LoadMaterials(wrapper.Subject.Document);
      // The list is rebuilt on every read, so it follows materials added to the document or the
      // library since the last read.
      m_materials = new List<string>();
      foreach (string s in m.Keys)
      {
        m_materials.Add(s);
      }

      // Document materials come first, then the separator, then library materials. The separator
      // is only a visual divider and is rejected on set.
      m_materials.Add(SEPARATOR);

      foreach (string s in LibraryMaterial.Library.Keys)
      {
        m_materials.Add(s);
      }

      return wrapper.MaterialName;
    }

    protected override bool SetDynamicsValue(CableWrapper wrapper, string value, DynamicsObjects dos)
    {
      // Picking the separator line is refused, and the wrapper is left unchanged.
      if (value == SEPARATOR) return false;

      Material newMaterial = null;

      // If the name is already a document material, newMaterial stays null. If it is only in the
      // library, it is copied into the document first. If it is in neither, the set fails.
      if (!MaterialManager.LoadMaterials(wrapper.Subject.Document).ContainsKey(value))
      {
        if (LibraryMaterial.Library.ContainsKey(value))
          newMaterial = new Material(DocumentMaterial.Copy(wrapper.Subject.Document, LibraryMaterial.Library[value]));
        else
          return false;
      }

      wrapper.MaterialName = value;
      // This is null when the name matched an existing document material, and it is the fresh copy
      // when the name came from the library.
      wrapper.Material = newMaterial;
      return true;
    }

    public override ICollection<string> AllowableValues => m_materials;

    private static string SEPARATOR = "-------------------";
  }

  public class CableMaterialDensityProperty : PropertyUtils.DoubleSimpleProperty<CableWrapper>
  {

    /// <summary>
    /// This is replaced by the dictionary loaded in GetDoubleConditionValue each time the condition
    /// is checked.
    /// </summary>
    private IDictionary<string, Material> m_materials = new Dictionary<string, Material>();
    public CableMaterialDensityProperty() : base(() => Properties.Resources.CableMaterialText , () => Properties.Resources.CableDensityText)
    { }

    protected override bool GetDoubleConditionValue(CableWrapper wrapper, DynamicsObjects dos)
    {
      // Density is not offered for the default material, or for a name that is not a document
      // material.
      if (wrapper.MaterialName == Properties.Resources.DefaultMaterialName) return false;
      {
        m_materials.Clear();
        m_materials = MaterialManager.LoadMaterials(wrapper.Subject.Document);
        return m_materials.ContainsKey(wrapper.MaterialName);
      }
    }

    protected override Utils.Physics.Interval GetInterval()
    {
      return Utils.Physics.Interval.DensityInterval;
    }

    protected override INumericPresentation GetDoubleUnit(CableWrapper wrapper, Units units)
    {
      return UnitHelper.Density;
    }

    protected override double GetDoubleValue(CableWrapper wrapper)
    {
      // Indexes the dictionary loaded by the condition check, so the name must have been found
      // there.
      return m_materials[wrapper.MaterialName].DocumentMaterial.Density;
    }

    protected override bool SetDoubleValue(CableWrapper wrapper, double value)
    {
      // Writes straight onto the document material object, so every user of that material sees the
      // new density.
      m_materials[wrapper.MaterialName].DocumentMaterial.Density = value;
      return true;
    }
  }
  
  public abstract class CableBulkProperty : PropertyUtils.DoubleSimpleProperty<CableWrapper>
  {
    protected CableDirection m_cableDirection;

    /// <summary>
    /// The group label joins the translated direction with the bulk-properties text, so each
    /// direction gets its own group. The subclass supplies the field name.
    /// </summary>
    public CableBulkProperty(CableDirection cableDirection, Func<string> name) : base(()=> $"{cableDirection.ToTranslatedString()} {Properties.Resources.CableBulkPropertiesText}" , name)
    {
      m_cableDirection = cableDirection;
    }

    protected override INumericPresentation GetDoubleUnit(CableWrapper wrapper, Units units)
    {
      // A null presentation means the value has no length or density unit.
      return null;
    }
  }
  /// <summary>
  /// Reads and writes the break point for the direction given at construction, so one instance is
  /// needed per direction.
  /// </summary>
  public class CableBulkPropertyBreakPoint : CableBulkProperty
  {
    public CableBulkPropertyBreakPoint(CableDirection cableDirection) : base(cableDirection, () => Properties.Resources.CableBulkPropertiesBreakPointText) { }
    protected override Utils.Physics.Interval GetInterval()
    {
      return Utils.Physics.Interval.BreakPointInterval;
    }

    protected override double GetDoubleValue(CableWrapper wrapper)
    {
      return wrapper.GetBreakPoint(m_cableDirection);
    }

    protected override bool SetDoubleValue(CableWrapper wrapper, double value)
    {
      wrapper.SetBreakPoint(value, m_cableDirection);
      return true;
    }
  }
}
