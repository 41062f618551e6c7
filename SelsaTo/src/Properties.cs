/*
 * Provides property-panel entries that show and edit values of particle systems and surface
 * modifiers, and reads and writes body distributions as XML or JSON files. The particle system
 * entries are read-only and format one quantity each from the wrapper. The surface modifier
 * entries turn text into values through a unit or integer parser and change the wrapper only when
 * parsing succeeds. Importing reads a file into plain data, then builds a uniquely named
 * distribution in the document inside a SpaceClaim task. Exporting maps a distribution wrapper to
 * the same plain data before serializing it.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.IO;
using SelsaTo.Wrappers.V1;
using Media3D = System.Windows.Media.Media3D;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml.Serialization;
using System.Windows;
using Newtonsoft.Json;
using System.Windows.Media.Media3D;

namespace SelsaTo
{
  /// <summary>
  /// Read-only entries for a ParticleSystemWrapper, all placed under the ParticleModelOptions
  /// category; each overrides only the value getter.
  /// </summary>
  public class ParticleSystemProperties
  {
    public class ParticleSystemPropertyNumParticles : PropertyUtils.DynamicsReadOnlyProperty<ParticleSystemWrapper>
    {
      /// <summary>
      /// The base constructor receives the category and the display name as delegates returning
      /// resource text, not as ready strings.
      /// </summary>
      public ParticleSystemPropertyNumParticles() : base(() => Properties.Resources.ParticleModelOptions, () => Properties.Resources.NumberOfParticlesText)
      {

      }

      protected sealed override string GetDynamicsValue(ParticleSystemWrapper wrapper)
      {
        // A null wrapper gives null instead of text; otherwise the count is formatted with the "
        // bodies" suffix.
        return wrapper is null ? null : UnitHelper.Format(wrapper.NumParticles, " bodies");
      }
    }

    public class ParticleSystemPropertyTotalMassTon : PropertyUtils.DynamicsReadOnlyProperty<ParticleSystemWrapper>
    {
      public ParticleSystemPropertyTotalMassTon() : base(() => Properties.Resources.ParticleModelOptions, () => Properties.Resources.TotalMassTonText)
      {

      }

      protected sealed override string GetDynamicsValue(ParticleSystemWrapper wrapper)
      {
        if (wrapper is null)
          return null;

        // A new tonne unit is made on each call, so this entry always shows tonnes whatever the
        // document's settings, while the next entry shows the same TotalParticleMass in the
        // document's mass unit.
        var massTon = new MassTonMeasuremntUnit();
        return massTon.Format(wrapper.TotalParticleMass);
      }
    }

    public class ParticleSystemPropertyTotalMass : PropertyUtils.DynamicsReadOnlyProperty<ParticleSystemWrapper>
    {
      public ParticleSystemPropertyTotalMass() : base(() => Properties.Resources.ParticleModelOptions, () => Properties.Resources.TotalMassText)
      {

      }

      protected sealed override string GetDynamicsValue(ParticleSystemWrapper wrapper)
      {
        if (wrapper is null)
          return null;

        // Formatting goes through the document's own unit settings, so the text follows whichever
        // mass unit the document uses; this needs the wrapper's Subject to belong to a document.
        return wrapper.Subject.Document.Units.Mass.Format(wrapper.TotalParticleMass);
      }
    }

    public class ParticleSystemPropertyTotalVolume : PropertyUtils.DynamicsReadOnlyProperty<ParticleSystemWrapper>
    {
      public ParticleSystemPropertyTotalVolume() : base(() => Properties.Resources.ParticleModelOptions, () => Properties.Resources.TotalVolumeText)
      {

      }

      protected sealed override string GetDynamicsValue(ParticleSystemWrapper wrapper)
      {
        if (wrapper is null)
          return null;

        // Uses the document's volume unit in the same way as the mass entry above.
        return wrapper.Subject.Document.Units.Volume.Format(wrapper.TotalParticleVolume);
      }
    }
  }

  /// <summary>
  /// Editable entries for a SurfaceModifierWrapper; each getter formats a wrapper value and each
  /// setter parses text back into it, with labels written as literal English text.
  /// </summary>
  public class SurfaceModifierProperties
  {
    public class SurfaceModifierDensityProperty : PropertyUtils.DynamicsSimpleProperty<SurfaceModifierWrapper>
    {
      public SurfaceModifierDensityProperty() : base(() => Properties.Resources.SurfaceModifierOptionsName, () => "Bump Density")
      {

      }

      protected override string GetDynamicsValue(SurfaceModifierWrapper wrapper, DynamicsObjects cos)
      {
        var ppm = new PointsPerMetreSquareUnit();
        return ppm.Format(wrapper.BumpDensity);
      }

      /// <summary>
      /// Returns true only after a successful parse and assignment; on bad text the wrapper keeps
      /// its old density and false is returned.
      /// </summary>
      protected override bool SetDynamicsValue(SurfaceModifierWrapper wrapper, string value, DynamicsObjects cos)
      {
        var ppm = new PointsPerMetreSquareUnit();

        // The same unit type formats in the getter and parses here, so text the getter produced is
        // read back in that unit.
        if (ppm.TryParse(value, out var result))
        {
          wrapper.BumpDensity = result;
          return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Min width, like the other widths and heights below, is shown and parsed through a millimetre
    /// length unit.
    /// </summary>
    public class SurfaceModifierMinWidtProperty : PropertyUtils.DynamicsSimpleProperty<SurfaceModifierWrapper>
    {
      public SurfaceModifierMinWidtProperty() : base(() => Properties.Resources.SurfaceModifierOptionsName, () => "Min Width")
      {

      }

      protected override string GetDynamicsValue(SurfaceModifierWrapper wrapper, DynamicsObjects cos)
      {
        // The local named ppm holds a millimetre length unit here, not the points-per-area unit of
        // the density entry.
        var ppm = new LengthMilimeterMeasuremntUnit();
        return ppm.Format(wrapper.MinWidth);
      }

      protected override bool SetDynamicsValue(SurfaceModifierWrapper wrapper, string value, DynamicsObjects cos)
      {
        var ppm = new LengthMilimeterMeasuremntUnit();

        if (ppm.TryParse(value, out var result))
        {
          wrapper.MinWidth = result;
          return true;
        }

        return false;
      }
    }

    public class SurfaceModifierMaxWidthProperty : PropertyUtils.DynamicsSimpleProperty<SurfaceModifierWrapper>
    {
      public SurfaceModifierMaxWidthProperty() : base(() => Properties.Resources.SurfaceModifierOptionsName, () => "Max Width")
      {

      }

      protected override string GetDynamicsValue(SurfaceModifierWrapper wrapper, DynamicsObjects cos)
      {
        var unit = new LengthMilimeterMeasuremntUnit();
        return unit.Format(wrapper.MaxWidth);
      }

      protected override bool SetDynamicsValue(SurfaceModifierWrapper wrapper, string value, DynamicsObjects cos)
      {
        var unit = new LengthMilimeterMeasuremntUnit();

        if (unit.TryParse(value, out var result))
        {
          wrapper.MaxWidth = result;
          return true;
        }

        return false;
      }
    }

    public class SurfaceModifierMinHeightProperty : PropertyUtils.DynamicsSimpleProperty<SurfaceModifierWrapper>
    {
      public SurfaceModifierMinHeightProperty() : base(() => Properties.Resources.SurfaceModifierOptionsName, () => "Min Height")
      {

      }

      protected override string GetDynamicsValue(SurfaceModifierWrapper wrapper, DynamicsObjects cos)
      {
        var unit = new LengthMilimeterMeasuremntUnit();
        return unit.Format(wrapper.MinHeight);
      }

      protected override bool SetDynamicsValue(SurfaceModifierWrapper wrapper, string value, DynamicsObjects cos)
      {
        var unit = new LengthMilimeterMeasuremntUnit();

        if (unit.TryParse(value, out var result))
        {
          wrapper.MinHeight = result;
          return true;
        }

        return false;
      }
    }

    public class SurfaceModifierMaxHeightProperty : PropertyUtils.DynamicsSimpleProperty<SurfaceModifierWrapper>
    {
      public SurfaceModifierMaxHeightProperty() : base(() => Properties.Resources.SurfaceModifierOptionsName, () => "Max Height")
      {

      }

      protected override string GetDynamicsValue(SurfaceModifierWrapper wrapper, DynamicsObjects cos)
      {
        var unit = new LengthMilimeterMeasuremntUnit();
        return unit.Format(wrapper.MaxHeight);
      }

      protected override bool SetDynamicsValue(SurfaceModifierWrapper wrapper, string value, DynamicsObjects cos)
      {
        var unit = new LengthMilimeterMeasuremntUnit();

        if (unit.TryParse(value, out var result))
        {
          wrapper.MaxHeight = result;
          return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Max total height follows the same parse-then-assign pattern as the other millimetre entries.
    /// </summary>
    public class SurfaceModifierMaxTotalHeightProperty : PropertyUtils.DynamicsSimpleProperty<SurfaceModifierWrapper>
    {
      public SurfaceModifierMaxTotalHeightProperty() : base(() => Properties.Resources.SurfaceModifierOptionsName, () => "Max Total Height")
      {

      }

      protected override string GetDynamicsValue(SurfaceModifierWrapper wrapper, DynamicsObjects cos)
      {
        var unit = new LengthMilimeterMeasuremntUnit();
        return unit.Format(wrapper.MaxTotalHeight);
      }

      protected override bool SetDynamicsValue(SurfaceModifierWrapper wrapper, string value, DynamicsObjects cos)
      {
       var unit = new LengthMilimeterMeasuremntUnit();

        if (unit.TryParse(value, out var result))
        {
          wrapper.MaxTotalHeight = result;
          return true;
        }

        return false;
      }
    }
 
    public class SurfaceModifierResolutionProperty : PropertyUtils.DynamicsSimpleProperty<SurfaceModifierWrapper>
    {
      public SurfaceModifierResolutionProperty() : base(() => Properties.Resources.SurfaceModifierOptionsName, () => "Resolution")
      {

      }

      protected override string GetDynamicsValue(SurfaceModifierWrapper wrapper, DynamicsObjects cos)
      {
        // Shown with a " Points" suffix, but the setter below needs a bare unsigned integer: "64"
        // parses, while "64 Points", "-1" or "2.5" return false and leave Resolution unchanged.
        return wrapper.Resolution.ToString() + " Points";
      }

      protected override bool SetDynamicsValue(SurfaceModifierWrapper wrapper, string value, DynamicsObjects cos)
      {
        if (uint.TryParse(value, out var result))
        {
          wrapper.Resolution = result;
          return true;
        }

        return false;
      }
    }

    /// <summary>
    /// A checkbox entry under "Texture Options" that passes the flag straight through to IsLocked
    /// in both directions.
    /// </summary>
    public class SurfaceModifierLockTextureProperty : PropertyUtils.BooleanSimpleProperty<SurfaceModifierWrapper>
    {
      public SurfaceModifierLockTextureProperty() : base(() => "Texture Options", () => "Lock Texture")
      {

      }

      protected override bool GetBooleanValue(SurfaceModifierWrapper obj, DynamicsObjects cos)
      {
        return obj.IsLocked;
      }

      protected override void SetBooleanValue(SurfaceModifierWrapper obj, bool value, DynamicsObjects cos)
      {
        obj.IsLocked = value;
      }
    }


    public class SurfaceModifierSeedProperty : PropertyUtils.DynamicsSimpleProperty<SurfaceModifierWrapper>
    {
      public SurfaceModifierSeedProperty() : base(() => "Texture Options", () => "Seed")
      {
      }

      /// <summary>
      /// The seed is shown as a plain number with no suffix, so the displayed text parses back as
      /// it is.
      /// </summary>
      protected override string GetDynamicsValue(SurfaceModifierWrapper wrapper, DynamicsObjects cos)
      {
        return wrapper.Seed.ToString();
      }

      protected override bool SetDynamicsValue(SurfaceModifierWrapper wrapper, string value, DynamicsObjects cos)
      {
        // Only unsigned integers are accepted; anything else returns false and keeps the current
        // seed.
        if (uint.TryParse(value, out var result))
        {
          wrapper.Seed = result;
          return true;
        }

        return false;
      }
    }

  }

  /// <summary>
  /// Converts body distributions between document wrappers and the plain BodyDistributionData shape
  /// that the XML and JSON serializers read and write.
  /// </summary>
  public class DistributionReaderWriter
  {
    /// <summary>
    /// BodyModels is a public field rather than a property; XmlSerializer and Json.NET both handle
    /// public fields, so it is still written and read.
    /// </summary>
    public class BodyDistributionData
    {
      public string Name { get; set; }
      public BodyModelData[] BodyModels;
    }

    public class BodyModelData
    {
      /// <summary>
      /// Stored as a float in files but cut to an int on import, so a weight of 2.9 becomes 2.
      /// </summary>
      public float ProbabilityWeight { get; set; }
      public string Template { get; set; }
      /// <summary>
      /// Export always writes "None" here, and import never reads this value.
      /// </summary>
      public string Material { get; set; }
      public string Name { get; set; }
    };

    /// <summary>
    /// FAIL means the file could not be read; WARNING means a distribution was built but at least
    /// one template name found no match.
    /// </summary>
    public enum ImportResult
    {
      OK,
      FAIL,
      WARNING
    };

    /// <summary>
    /// Reads the file first and touches the document only if that succeeds; distWrapper is null
    /// whenever the result is FAIL.
    /// </summary>
    public static ImportResult ImportDistributionToDocument(string filename, Document mainDoc,
      out BodyDistributionWrapper distWrapper)
    {
      BodyDistributionData distribution = null;
      bool success = ImportDistribution(filename, out distribution);

      // These locals are captured by the task's lambda, which carries its result out; they stay
      // FAIL and null unless the lambda assigns them.
      ImportResult result = ImportResult.FAIL;
      BodyDistributionWrapper _distWrapper = null;
      if (success)
      {
        // The conversion, which creates wrappers in the document's main part, runs inside this
        // task.
        SpaceClaimUtils.ExecuteTask(Properties.Resources.ImportDistributionTaskText, new Task(() =>
        {
          result = ConvertToBodyDistWrapper(distribution, mainDoc, out _distWrapper);
        }));
      }
      else
        result = ImportResult.FAIL;

      // The out parameter is set from a local because C# does not let a lambda capture an out
      // parameter.
      distWrapper = _distWrapper;

      return result;
    }

    /// <summary>
    /// Conversion runs outside the try block, so only errors while creating or writing the file are
    /// reported to the user and turned into false.
    /// </summary>
    public static bool ExportDistributionXML(BodyDistributionWrapper bodyDist, string xmlFile)
    {
      var distributionData = ConvertToDistData(bodyDist);
      try
      {
        using (var writer = new StreamWriter(xmlFile))
        {
          var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(BodyDistributionData));
          xmlSerializer.Serialize(writer, distributionData);
        }
      }
      catch (Exception e)
      {
        Logger.WarnUser(null, Properties.Resources.ExportDistributionErrorText, e.Message);
        return false;
      }

      return true;
    }

    public static bool ExportDistributionJSON(BodyDistributionWrapper bodyDist, string jsonFile)
    {
      var distributionData = ConvertToDistData(bodyDist);
      try
      {
        using (var writer = new StreamWriter(jsonFile))
        {
          // StreamWriter on a path creates the file or overwrites an existing one; the JSON is
          // written indented.
          writer.Write(JsonConvert.SerializeObject(distributionData, Newtonsoft.Json.Formatting.Indented));
        }
      }
      catch (Exception e)
      {
        Logger.WarnUser(null, Properties.Resources.ExportDistributionErrorText, e.Message);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Maps each body model to a data record, storing its template only by name; a model with no
    /// template gets a null template name.
    /// </summary>
    private static BodyDistributionData ConvertToDistData(BodyDistributionWrapper wrapper)
    {
      List<BodyModelData> models = new List<BodyModelData>();
      foreach (var templateSpec in wrapper.BodyModels)
      {
        models.Add(
          new BodyModelData()
          {
            ProbabilityWeight = templateSpec.ProbabilityWeight,
            Name = templateSpec.Name,
            Material = "None",
            Template = templateSpec.TemplateWrapper?.Name
          });
      }

      return new BodyDistributionData()
      {
        BodyModels = models.ToArray(),
        Name = wrapper.Name
      };
    }

    /// <summary>
    /// Adds an increasing suffix until the name is unused: if "Mix" and "Mix_1" exist, the result
    /// is "Mix_2"; a free name is returned unchanged.
    /// </summary>
    private static string GenerateDistributionName(string name, DynamicsObjects dos)
    {
      // This query is lazy, so every Contains call below runs it again over the current
      // BodyDistributions.
      var existingNames = dos.BodyDistributions.Select(x => x.Name);
      var _name = name;

      int counter = 0;

      while (existingNames.Contains(_name))
        _name = name + "_" + (++counter).ToString();

      return _name;
    }

    /// <summary>
    /// Every model in the data becomes a body, even when its template is missing; such a body gets
    /// a null template and the result drops to WARNING instead of stopping the import.
    /// </summary>
    private static ImportResult ConvertToBodyDistWrapper(BodyDistributionData distribution, Document document, out BodyDistributionWrapper wrapper)
    {
      var dynamicsObjects = StructureUtils.LoadDynamicsObjects(document);
      var part = document.MainPart;

      ImportResult result = ImportResult.OK;

      var name = GenerateDistributionName(distribution.Name, dynamicsObjects);
      var bodyDist = BodyDistributionWrapper.Create(part, name);
      foreach (var modelSpec in distribution.BodyModels)
      {
        // Templates are matched by exact name, and the first match is used when several share a
        // name.
        var templates = dynamicsObjects.Templates.Where(x => x.Name == modelSpec.Template).ToList();
        var template = templates.Count > 0 ? templates.First() : null;
        if (template is null)
        {
          Logger.WarnUser(document, string.Format(Properties.Resources.LocateTemplateErrorText, modelSpec.Template, modelSpec.Name, distribution.Name));
          result = ImportResult.WARNING;
        }

        var body = BodyModelWrapper.Create(part, modelSpec.Name, template);
        // The float-to-int cast truncates toward zero, dropping any fraction of the file's weight.
        body.ProbabilityWeight = (int)modelSpec.ProbabilityWeight;
        bodyDist.AddBodyModel(body);
      }

      wrapper = bodyDist;

      return result;
    }

    /// <summary>
    /// Chooses the reader from the extension; the comparison is exact and case-sensitive, so
    /// "data.XML" counts as unsupported.
    /// </summary>
    private static bool ImportDistribution(string filename, out BodyDistributionData bodyDistribution)
    {
      var extension = Path.GetExtension(filename);
      try
      {
        // Path.GetExtension keeps the leading dot, which is why the literals include it.
        if (extension == ".xml")
        {
          using (var reader = new StreamReader(filename))
          {
            var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(BodyDistributionData));

            bodyDistribution = xmlSerializer.Deserialize(reader)
                            as BodyDistributionData;
          }
        }
        else if (extension == ".json")
        {
          using (var stream = new StreamReader(filename))
          {
            bodyDistribution =
              JsonConvert.DeserializeObject<BodyDistributionData>(stream.ReadToEnd());
          }
        }
        else
          throw new Exception(string.Format(Properties.Resources.ImportDistributionLoadErrorText, extension));
      }
      catch (Exception e)
      {
        // Unsupported extensions throw inside the try, so they take the same path as read or parse
        // errors: the user is warned, the output is null and false is returned.
        Logger.WarnUser(null, string.Format(Properties.Resources.ImportDistributionErrorText, filename, e.Message));
        bodyDistribution = null;
        return false;
      }

      return true;
    }
  }
}
