using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using Document = SpaceClaim.Api.V251.Document;

namespace SelsaTo
{
	public class MaterialManager
	{
		// AGX and RE does not work well with too small densities or Youngs modulus
		public const double DEFAULT_GRANULAR_DENSITY = 1000.0;
		public const double DEFAULT_STEEL_DENSITY = 7800.0; // In kg/m3.
		public const double DEFAULT_YOUNGS_MODULUS = 200.0E9;
		public const double DEFAULT_RESTITUTION = 0.2;
		public const double DEFAULT_FRICTION = 0.15;
		public const double DEFAULT_ADHESION = 0.0;
		public const double DEFAULT_ADHESIVE_OVERLAP = 0.0;
		public const double DEFAULT_DAMPING = 0.0225;
		public const bool DEFAULT_CALCULATE_DAMPING = true;
		public const bool DEFAULT_DIRECT_SOLVE = false;
		public const bool DEFAULT_USE_RIGID_CONTACTS = false;
		public const double DEFAULT_PENETRATION_THRESHOLD = 0.01;
		public const double DEFAULT_MIN_ELASTIC_REST_LENGTH = 0.001;
		public const double DEFAULT_MAX_ELASTIC_REST_LENGTH = 0.010;
		private const double MINIMUM_DENSITY_ERROR_CHECK = 1.0;
		public const double DEFAULT_ROLLING_RESISTANCE_COEFFICIENT = 0.200;
		public const double DEFAULT_TWISTING_RESISTANCE_COEFFICIENT = 0.001;
		public const double DEFAULT_ROLLING_RESISTANCE_COMPLIANCE = 0.0000001;
		public const double DEFAULT_TWISTING_RESISTANCE_COMPLIANCE = 0.0000001;
		public const agx.FrictionModel.SolveType DEFAULT_SOLVE_TYPE = agx.FrictionModel.SolveType.SPLIT;

		/// <summary>
		/// This is static but reassigned by every constructor call, so all instances share the
		/// default material of the most recently created manager.
		/// </summary>
		private static agx.Material m_defaultMaterial = null;

		private Dictionary<Material, agx.Material> m_scMaterials;

		// Maps the contact material UUID string to the material pair it was created from.
		// We use contact material ID/UUID stored in MaterialPairWrapper.
		private Dictionary<string, MaterialPairWrapper> m_contactsToMaterialPairs;

		public static double CalculateDamping( DynamicsObjects dos )
		{
			return CalculateDamping( dos.SimWrapper );
		}

		public static double CalculateDamping( SimulationWrapper simWrapper )
		{
			// Damping is a fixed 4.5 divided by the simulation frequency, so at 60 Hz the result
			// is 0.075 and at 100 Hz it is 0.045. A zero frequency would divide by zero.
			return 4.5 / simWrapper.Frequency;
		}

		public MaterialManager()
		{
			m_defaultMaterial = CreateAgXMaterial( Properties.Resources.DefaultMaterialName );
		}

		/// <summary>
		/// Return all materials which has more than one instance with the same name.
		/// If the same documents are loaded in different applications then it could be a false positive
		/// because of the overwriting. Thus, compare the material value between all duplicates found.
		/// </summary>
		/// <param name="document"></param>
		/// <returns></returns>
		public Dictionary<string, Material> GetAllDuplicatedMaterials( Document document )
		{
			var collidingMaterials = new Dictionary<string, Material>();
			var materials = new Dictionary<string, Material>();
		
			// The materials of the document and of every document it references. The scan runs
			// only when some name is repeated. Each name is compared against its first
			// occurrence, and only the last differing occurrence is kept.
			var documentMaterials = new[] { document }.Concat( document.GetReferencedDocuments( true ) ).SelectMany( d => d.Materials ).ToList();
			if( documentMaterials.Select( pair => pair.Key ).Distinct().Count() != documentMaterials.Count )
			{
				foreach ( var pair in documentMaterials)
				{
					var newMaterial = new Material( pair.Value );
					if ( !materials.ContainsKey( pair.Key ) )
						materials.Add( pair.Key, new Material( pair.Value ) );

					if ( !materials[ pair.Key ].PropertiesEqual( newMaterial ) )
						collidingMaterials[ pair.Key ] = new Material( pair.Value );
				}
			}
			return collidingMaterials;
		}
		public static IDictionary<string, Material> LoadDocumentMaterials(Document document)
		{
			var materials = new Dictionary<string, Material>();
			materials.Add( Properties.Resources.DefaultMaterialName, null );

			var part = document.MainPart;
			LoadMaterialsFromDocument(document, materials);

			return materials;
		}
		public static IDictionary<string, Material> LoadMaterials(Document document)
		{
			var materials = new Dictionary<string, Material>();
			materials.Add( Properties.Resources.DefaultMaterialName, null );

			var part = document.MainPart;
			LoadMaterialsFromDynamicsObjects(part, materials);
			LoadMaterialsFromPart(part, materials);

			return materials;
		}
		public static void LoadMaterialsFromDynamicsObjects(IPart mainPart, IDictionary<string, Material> materials)
		{
			var dos = StructureUtils.LoadDynamicsObjects(mainPart.Document);

			foreach (var cable in dos.Cables)
			{
				// Cables whose material name is not in the document are skipped and fall back to
				// no entry.
				if (mainPart.Document.Materials.ContainsKey(cable.MaterialName) && !materials.ContainsKey(cable.MaterialName))
					materials.Add(cable.MaterialName, new Material(mainPart.Document.Materials[cable.MaterialName]));
			}

			if (!StructureUtils.HasParticleSystem(mainPart.Document))
				return;

			// Materials for particle system, emitter, sensor and particle distributions:
			var checkedMaterial = CheckAndSelectMaterial(mainPart, materials, new Material(dos.ParticleSystems.First().Material));
			materials[checkedMaterial.Name] = checkedMaterial;

			foreach (var emitter in dos.Emitters)
			{
				checkedMaterial = CheckAndSelectMaterial(mainPart, materials, new Material(emitter.ParticleMaterial));
				materials[checkedMaterial.Name] = checkedMaterial;
			}

			foreach (var sensor in dos.Sensors)
			{
				checkedMaterial = CheckAndSelectMaterial(mainPart, materials, new Material(sensor.SwitchMaterial));
				materials[checkedMaterial.Name] = checkedMaterial;
			}

			foreach (var pDistribution in dos.ParticleDistributions)
			{
				foreach (var pModel in pDistribution.ParticleModels)
				{
					checkedMaterial = CheckAndSelectMaterial(mainPart, materials, new Material(pModel.Material));
					materials[checkedMaterial.Name] = checkedMaterial;
				}
			}
		}
		private static void LoadMaterialsFromPart(IPart part, IDictionary<string, Material> materials)
		{
			if (!part.IsValid())
				return;

			Material material = new Material(part.Master.Material); 
			if (part.Master.Material != null)
			{
				material = CheckAndSelectMaterial(part, materials, material);
				materials[material.Name] = material;
			}
			foreach (var bodyMesh in part.BodyMeshes())
			{
				if (!bodyMesh.IsDeleted && bodyMesh.Material != null)
				{
					material = CheckAndSelectMaterial(part, materials, bodyMesh.Material);
					// The body mesh material itself is stored, not the result of the check, so the
					// check here only serves to raise the warning.
					materials[bodyMesh.Material.Name] = bodyMesh.Material;
				}
			}

			foreach (var component in part.Components)
			{
				if (!component.IsDeleted)
					LoadMaterialsFromPart(component.Content, materials);
			}
		}

		private static void LoadMaterialsFromDocument(Document doc, IDictionary<string, Material> materials)
		{
			foreach(var i in doc.Materials)
			{
				Material material = new Material(i.Value);
				// If it has the same material name, then it is the existing material.
				var checkedMaterial = CheckAndSelectMaterial(doc.MainPart, materials, material);
				materials[i.Key] = checkedMaterial;
			}
		}

		private static Material CheckAndSelectMaterial(IPart part, IDictionary<string, Material> materials, Material material)
		{
			// If it has the same material name, then it is the existing material. Need to ignore the selected "previous" material.
			if (material == null || !materials.ContainsKey(material.Name) || materials[material.Name] == null)
				return material;

			// A clash only produces a warning. The incoming material is still returned, and
			// callers store it, so the last material with a given name wins.
			if (materials.ContainsKey(material.Name) && !materials[material.Name].PropertiesEqual(material))
			{
				var previousDocument = material.DocumentMaterial.Document;
				var existingDocument = materials[material.Name].DocumentMaterial.Document;
				var activeWindow = SpaceClaim.Api.V251.Window.ActiveWindow;
				var context = activeWindow == null ? null : StructureUtils.TryGetSimulationController( activeWindow );

				// Need to compare documents because the material from document needs to be ignored if it is the same as the one from particle distribution, sensor etc.
				// So the "wrong" problem is when the document with particle distributions is the one being selected.
				if( previousDocument != existingDocument )
					SpaceClaimUtils.ReportDocObj( context, part, StatusMessageType.Warning, Properties.Resources.MaterialPropertiesDifferWarningMessage, material.Name, previousDocument.Path, existingDocument.Path );
				else
					SpaceClaimUtils.ReportDocObj( context, part, StatusMessageType.Warning, Properties.Resources.MaterialPropertiesDifferSingleDocumentWarningMessage, material.Name, previousDocument.Path );
			}
		
			return material;
		}

		/// <summary>
		/// Get material(s) from a component searching iterative upwards and downwards.
		/// </summary>
		/// <param name="component">Start component to search from</param>
		/// <param name="materials">HashSet that stores the found materials</param>
		public static void GetMaterialFromComponentUpAndDown(IComponent component, HashSet<Material> materials)
		{
			var materialsFromComponentAndDown = new HashSet<Material>();
			// Go downwards
			if (GetMaterialFromComponentAndDown(component, materialsFromComponentAndDown))
			{
				// Solid body found, go upwards to get parent material
				var tempMaterial = GetMaterialFromComponentAndUp(component.Parent.Parent as IComponent);
				// When no ancestor has a material, null is added to the set.
				materials.Add(tempMaterial);
			}

			// Add all materials not null to the final list
			materials.UnionWith(materialsFromComponentAndDown);
		}

		private static bool GetMaterialFromComponentAndDown(IComponent component, HashSet<Material> materials, bool foundSolidWithoutMaterial = false, bool foundComponentWithMaterial = false)
		{
			if (!component.IsValid())
				return foundSolidWithoutMaterial;

			// Cannot have a material on a component while a material become available. The materials would get too few and would get overwritten.
			if (!Material.IsDefaultMaterial(component.Content?.Master?.Material))
			{
				foundComponentWithMaterial = true;
				materials.Add(new Material(component.Content?.Master?.Material));
			}

			foreach (var dBodyMesh in component.BodyMeshes())
			{
				if (!Material.IsDefaultMaterial(dBodyMesh.Material))
					materials.Add(dBodyMesh.Material);
				else if(!foundComponentWithMaterial)
					foundSolidWithoutMaterial = true;
			}

			foreach (var iComponent in component.Content?.Components ?? new List<IComponent>())
			{
				// foundComponentWithMaterial is passed down but never returned. Sibling subtrees
				// start from the caller's value, while the solid-without-material flag accumulates
				// across all subtrees.
				foundSolidWithoutMaterial = GetMaterialFromComponentAndDown(iComponent, materials, foundSolidWithoutMaterial, foundComponentWithMaterial);
			}

			return foundSolidWithoutMaterial;
		}

		public static Material GetMaterialFromComponentAndUp(IComponent component)
		{
			if (!component.IsValid())
				return null;

			// Cannot have a material on a component while a material become available. The materials would get too few and would get overwritten.
			if (!Material.IsDefaultMaterial(component.Content?.Master?.Material))
				return new Material(component.Content?.Master?.Material);

			if (!component.Parent.IsValid())
			{
				return null;
			}
			// Parent.Parent skips the part level to reach the owning component. The walk ends at
			// the first non-default material or at an invalid parent.
			return GetMaterialFromComponentAndUp(component.Parent.Parent as IComponent);
		}

		/// <summary>
		/// Search for a material
		/// First in the dbm then upwards in parents
		/// </summary>
		/// <param name="dBodyMesh">Design body mesh to search material from</param>
		/// <returns>Material or null if no material found</returns>
		public static Material GetMaterialFromDesignBodyMesh(DesignBodyMesh dBodyMesh)
		{
			if (!dBodyMesh.IsValid())
				return null;

			// The design body mesh has a material attached
			if (!Material.IsDefaultMaterial(dBodyMesh.Material))
			{
				return dBodyMesh.Material;
			}

			if (!dBodyMesh.Parent.IsValid())
				return null;

			return GetMaterialFromComponentAndUp(dBodyMesh.Parent.Parent as IComponent);
		}

		/// <summary>
		/// Gets the bulk material used by RE and AGX given an SC material. Useful
		/// for particles and non-contact or non-RE created materials.
		/// </summary>
		private agx.Material CreateAgXMaterial( string name )
		{
			var m = new agx.Material( name );

			// Note: This value is always overwritigten by the documents material density if it exists, otherwise 1000.0 is used.
			m.getBulkMaterial().setDensity( DEFAULT_GRANULAR_DENSITY );
		
			// Note: This value is always overwritigten by the documents material density if it exists, otherwise 200.0E9 is used.
			m.getBulkMaterial().setYoungsModulus( DEFAULT_YOUNGS_MODULUS );

			// Note: This value is always overwritigten by the default contact material in the SC material pair GUI, otherwise 0.0 is used here.
			m.getSurfaceMaterial().setRoughness( DEFAULT_FRICTION );
		
			// 'setViscosity may gives all Assemblies the same viscosity. It should be unique for different kind of fluids'.
			m.getBulkMaterial().setViscosity( 0.8 );

			return m;
		}

		/// <summary>
		/// Returns the density of the specified SpaceClaim material, in kg/m3.
		/// Returns a default value (7800) if material is invalid
		/// </summary>
		/// <param name="material"></param>
		/// <returns>The density in kg/m3.</returns>
		public static double GetDensity( Material material )
		{
			if ( material == null || material.DocumentMaterial == null )
				return DEFAULT_STEEL_DENSITY;

			// Densities below 1.0 kg/m3 are treated as input errors. For example, 0.5 returns
			// 7800.
			if ( material.DocumentMaterial.Density < MINIMUM_DENSITY_ERROR_CHECK )
				return DEFAULT_STEEL_DENSITY;

			return material.DocumentMaterial.Density;
		}

		/// <summary>
		/// Get density, set to default if error in input data
		/// </summary>
		/// <param name="material"></param>
		/// <returns></returns>
		public static double TryGetGranularDensity( Material material )
		{
			if ( material == null || material.DocumentMaterial == null )
				return DEFAULT_GRANULAR_DENSITY;

			// This uses the same 1.0 threshold, but the fallback is the 1000 granular default
			// instead of steel.
			if ( material.DocumentMaterial.Density < MINIMUM_DENSITY_ERROR_CHECK )
				return DEFAULT_GRANULAR_DENSITY;

			return material.DocumentMaterial.Density;
		}

		public agx.Material GetOrCreateAgXMaterial(Material material)
		{
			string name = Material.NameOrDefaultMaterialName(material);

			agx.Material agxMaterial = m_defaultMaterial;
			// A null material never gets an entry in the cache and always resolves to the shared
			// default agx material.
			if (material != null && !m_scMaterials.TryGetValue(material, out agxMaterial))
			{
				agxMaterial = CreateAgXMaterial(name);
				m_scMaterials.Add(material, agxMaterial);
			}

			// The agx.Material is cashed so we need to update the name.
			agxMaterial.setName(name);

			// The density from the document overrides the granular default set in
			// CreateAgXMaterial. Any value below 1.0 is replaced by the steel default, and the
			// user is warned.
			if (material?.IsValid() == true)
			{
				var density = material.DocumentMaterial.Density;
				if (density < MINIMUM_DENSITY_ERROR_CHECK)
				{
					var message = string.Format(Properties.Resources.InvalidDensityText, name, density, DEFAULT_STEEL_DENSITY);
					Logger.WarnUser(material.DocumentMaterial.Document, message);
					density = DEFAULT_STEEL_DENSITY;
				}

				agxMaterial.getBulkMaterial().setDensity(density);
			}

			return agxMaterial;
		}

		public string GenerateIdentifier(MaterialPairWrapper materialPair)
		{
			return ( materialPair.Subject.Document?.MainPart?.DisplayName ?? "" ) + 
				Material.NameOrDefaultMaterialName( materialPair.MaterialA ) + MaterialPairs.DELIMITER +
				Material.NameOrDefaultMaterialName( materialPair.MaterialB );
		}

		public string GenerateIdentifier(IDocObject docObject, Material material)
		{
			var doc = docObject.Document?.MainPart?.DisplayName ?? "";
			var name = Material.NameOrDefaultMaterialName(material);
			var density = GetDensity(material);
			return doc + name + "BULK_MATERIAL" + density;
		}

		private void SetContactMaterial(agx.ContactMaterial contactMaterial, MaterialPairWrapper materialPair, agx.IterativeProjectedConeFriction direct, agx.IterativeProjectedConeFriction split, agx.IterativeProjectedConeFriction iterative, DynamicsObjects dos)
		{
			contactMaterial.setRestitution( materialPair.Restitution );
			contactMaterial.setFrictionCoefficient( materialPair.Friction );
			contactMaterial.setAdhesion( materialPair.Adhesion, materialPair.AdhesiveOverlap );
			contactMaterial.setYoungsModulus( materialPair.YoungsModulus );
			contactMaterial.setMinMaxElasticRestLength( materialPair.MinElasticRestLength, materialPair.MaxElasticRestLength );
			contactMaterial.setRollingResistanceCoefficient( materialPair.RollingResistanceCoefficient );
			contactMaterial.setTwistingResistanceCoefficient( materialPair.TwistingResistanceCoefficient );
			contactMaterial.setRollingResistanceCompliance( DEFAULT_ROLLING_RESISTANCE_COMPLIANCE );
			contactMaterial.setTwistingResistanceCompliance( DEFAULT_TWISTING_RESISTANCE_COMPLIANCE );

			var dampingValue = materialPair.Damping;
			if ( materialPair.CalculateDamping )
			{
				 // When automatic damping is on, it replaces the stored pair damping with the
				 // value computed from the frequency.
				 dampingValue = CalculateDamping( dos );
			}
			contactMaterial.setDamping( dampingValue );

			// Note: This value is always overwritigten by the default contact material in the SC material pair GUI, otherwise 'SPLIT' is used here.
			if ( materialPair.SolveType == agx.FrictionModel.SolveType.DIRECT || materialPair.DirectSolve )
			{
				contactMaterial.setFrictionModel( direct );
			}
			else if ( materialPair.SolveType == agx.FrictionModel.SolveType.SPLIT )
			{
				contactMaterial.setFrictionModel( split );
			}
			else if ( materialPair.SolveType == agx.FrictionModel.SolveType.ITERATIVE )
			{
				contactMaterial.setFrictionModel( iterative );
			}
		}

		public void Initialize(agxSDK.Simulation simulation, Document document)
		{
			m_scMaterials = new Dictionary<Material, agx.Material>();

			var mainPart = document.MainPart;

			agx.IterativeProjectedConeFriction directSolveContactModel = new agx.IterativeProjectedConeFriction();
			directSolveContactModel.setSolveType( agx.FrictionModel.SolveType.DIRECT );

			agx.IterativeProjectedConeFriction splitSolveContactModel = new agx.IterativeProjectedConeFriction();
			splitSolveContactModel.setSolveType( agx.FrictionModel.SolveType.SPLIT );

			agx.IterativeProjectedConeFriction iterativeSolveContactModel = new agx.IterativeProjectedConeFriction();
			iterativeSolveContactModel.setSolveType( agx.FrictionModel.SolveType.ITERATIVE );

			// The default material name is always the first key and maps to null. Because of that,
			// every material also gets a pair with the default agx material.
			var materials = LoadMaterials(document).Values;

			for (int i = 0; i < materials.Count; i++)
			{
				// Creates m_scMaterials[materials[i]].
				var current = materials.ElementAt(i);
				GetOrCreateAgXMaterial(current);

				// j starts at i, so each unordered pair is visited exactly once and every material
				// is also paired with itself. With three materials this makes 3 + 2 + 1 = 6 pairs.
				for (int j = i; j < materials.Count; j++)
				{
					var refMaterial = materials.ElementAt(j);
					MaterialPairWrapper.GetOrCreate(mainPart, current, refMaterial);
				}
			}

			m_contactsToMaterialPairs = new Dictionary<string, MaterialPairWrapper>();

			foreach( var customObject in mainPart.CustomObjects )
			{
				if( customObject.IsDeleted || customObject.Type != MaterialPairWrapper.Type )
					continue;

				MaterialPairWrapper materialPair = MaterialPairWrapper.GetWrapper( customObject );
				if( materialPair == null )
					continue;

				agx.Material reMaterial1 = m_defaultMaterial;
				agx.Material reMaterial2 = m_defaultMaterial;

				if (materialPair.MaterialA != null)
					reMaterial1 = m_scMaterials.ContainsKey(materialPair.MaterialA) ? m_scMaterials[materialPair.MaterialA] : null;

				if (materialPair.MaterialB != null)
					reMaterial2 = m_scMaterials.ContainsKey(materialPair.MaterialB) ? m_scMaterials[materialPair.MaterialB] : null;

				if (reMaterial1 != null && reMaterial2 != null)
				{
					var contactMaterial = simulation.getMaterialManager().getOrCreateContactMaterial(reMaterial1, reMaterial2);

					try
					{
						// The UUID is derived from the main part display name and both material
						// names, so the same pair gives the same UUID on every run. The UUID
						// lookup in GetMaterialPair depends on this.
						agx.Uuid uniqueUuid = agx.Uuid.generateFromString(GenerateIdentifier(materialPair));
						contactMaterial.setUuid(uniqueUuid);
					}
					catch (TypeInitializationException)
					{
						Logger.Warning(document, "Can't create a new UUID for material pair " + reMaterial1.getName() + " and " + reMaterial2.getName() + ". Use existing contact material UUID " + contactMaterial.getUuid().str());
					}

					agx.Uuid id = contactMaterial.getUuid();
					string strId = id.str();
					// Pairs whose identifier produces the same UUID share one contact material.
					// Only the first pair found configures it and is recorded, and later ones are
					// skipped.
					if (m_contactsToMaterialPairs.ContainsKey(strId))
						continue;
					contactMaterial.setUseContactAreaApproach(true);
					SetContactMaterial(contactMaterial, materialPair, directSolveContactModel, splitSolveContactModel, iterativeSolveContactModel, StructureUtils.LoadDynamicsObjects(document));
					m_contactsToMaterialPairs[strId] = materialPair;
				}
			}
		}

		/// <summary>
		/// Returns the MaterialPair (if any) of the incoming AGX ContactMaterial.
		/// </summary>
		/// <returns>MaterialPair or null if the contact material was created via a script.</returns>
		public MaterialPairWrapper GetMaterialPair( agx.ContactMaterial agxMaterial )
		{
			if( m_contactsToMaterialPairs.ContainsKey( agxMaterial.getUuid().str() ))
				return m_contactsToMaterialPairs[ agxMaterial.getUuid().str() ];

			return null;
		}

		/// <summary>
		/// Loads the materials defined in a serialized material pairs XML file.
		/// </summary>
		/// <param name="file"></param>
		/// <returns></returns>
		public bool LoadMaterialsFromXML( string file )
		{
			var controller = SimulationController.ActiveSimulationOrNull;
			if( SimulationController.ActiveSimulationOrNull == null )
				return false;

			if( !MaterialPairsReaderWriter.LoadFromXMLFile( file ) )
				return false;

			var doc = controller.Document;

			try
			{
				SpaceClaimUtils.ExecuteTask( "LoadMaterialsFromXML", () =>
				{
					foreach( var m in MaterialPairsReaderWriter.Materials )
					{
						DocumentMaterial docMaterial = null;
						// An existing document material has only its density updated. Otherwise a
						// new document material is created with the name and density taken from
						// the XML.
						if( doc.Materials.TryGetValue( m.getName(), out docMaterial ) )
						{
							// Only things that differ between documents is the density.
							doc.Materials[ m.getName() ].Density = m.getBulkMaterial().getDensity();
						}else
						{
							var sceneMaterial = new Material( DocumentMaterial.Create( doc, m.getName(), m.getBulkMaterial().getDensity() ) );
						}
					}

					foreach(var contactMaterial in MaterialPairsReaderWriter.ContactMaterials )
					{
						DocumentMaterial material = null;
						// A contact pair is imported only when both of its material names resolve
						// in the document after the material step above.
						if( doc.Materials.TryGetValue( contactMaterial.getMaterial1().getName(), out material ) )
						{
							DocumentMaterial material2 = null;
							if( doc.Materials.TryGetValue( contactMaterial.getMaterial2().getName(), out material2 ) )
							{
								var mat1 = new Material( material );
								var mat2 = new Material( material2 );
								var matPair = MaterialPairWrapper.GetOrCreateFromContactMaterial( doc.MainPart, mat1, mat2, contactMaterial );

								matPair.UpdateMaterialStrings();
							}
						}
					}
				}, false );
			}
			catch( Exception e )
			{
				Logger.WarnUser( null, "LoadFromXml Error: writing loaded material: " + e.Message );
				return false;
			}

			// Loaded data is cleared only on success. The early returns and the exception path
			// leave it in place.
			MaterialPairsReaderWriter.ClearLoadedMaterials();

			return true;
		}
	}
}
