/*
 * Helpers for setting up and inspecting granular (particle emitter) simulations on the active
 * document. CreateEmitterOnDesignSolid attaches an emitter to a mesh body and separates it from
 * its own particles through two collision groups. RemoveEmitterGroupFromCoupledSolid later
 * detaches the emitter group from that body. EstimateCharacteristicDiameterInCurrentDocument
 * averages the particle diameters of enabled emitters, and CalculateImpactThreshold turns that
 * diameter into a speed. The remaining helpers filter material pairs and flag template geometries
 * for rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;

namespace SelsaTo
{
    class GranularUtils
    {
        /// <summary>
        /// Does nothing when no simulation is active. Otherwise it creates the emitter,
        /// resynchronizes the structure and only then loads the dynamics objects, so the new
        /// emitter and the body's geometry wrapper are present in that snapshot.
        /// </summary>
        public static void CreateEmitterOnDesignSolid(DesignBodyMesh body, double particleRadius, double massflow)
        {
            DynamicsObjects activeDynamicsObjects;

            if (SimulationController.ActiveSimulationOrNull != null)
            {
                Document doc = body.Document;

                EmitterWrapper emitter = EmitterWrapper.Create(doc.MainPart, body);
                SimulationController.ActiveSimulationOrNull.StructureSynchronization();

                activeDynamicsObjects = StructureUtils.LoadDynamicsObjects(doc);
                GeometryWrapper geometryWrapper = activeDynamicsObjects.GetGeometryFromDesignBodyMesh(new DesignBodyKey(body));
                GeometryGroupManagerWrapper ggm = activeDynamicsObjects.GeomGroupManager;

                // The out value is not used; the group is fetched by name afterwards, so a
                // "Particles" group that already existed is picked up as well.
                GroupWrapper tempAdd = null;
                ggm.AddGroup("Particles", out tempAdd);
                GroupWrapper particleGroupWrapper = ggm.GetGroupByName("Particles");
                emitter.AddCollisionGroup(particleGroupWrapper);

                tempAdd = null;
                ggm.AddGroup("Emitter", out tempAdd);
                GroupPairWrapper tempGroupPair;
                // The no-collision setting is applied only when AddGroupPair reports success;
                // emitted particles (group "Particles") then do not collide with the solid they
                // come from (group "Emitter").
                if (ggm.AddGroupPair("Emitter", "Particles", out tempGroupPair))
                {
                    tempGroupPair.ShouldCollide = false;
                }
                geometryWrapper.AddCollisionGroup(ggm.GetGroupByName("Emitter"));
                // An infinite lifetime means particles are never removed because of age, and the
                // rate takes the massflow value as given.
                emitter.ParticleLifeTime = Double.PositiveInfinity;
                emitter.EmitterRate = massflow;
                emitter.ParticleRadius = particleRadius;
                emitter.ParticleMaterial = null;
            }
        }

        /// <summary>
        /// Returns 0 when there is no active simulation, no emitters, no particle systems or no
        /// enabled emitter. An emitter with a distribution adds one diameter per particle model,
        /// otherwise its own radius counts once. Example: a distribution with radii 0.01 and 0.02
        /// plus a plain emitter of radius 0.03 gives (0.02 + 0.04 + 0.06) / 3 = 0.04.
        /// </summary>
        public static double EstimateCharacteristicDiameterInCurrentDocument()
        {
            var sim1 = SimulationController.ActiveSimulationOrNull;
            if (sim1 != null)
            {
                DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(sim1.Document);
                double result = 0.0;
                int count = 0;

                if (dos.DesignBodyMeshesToEmitters.Count > 0 && dos.ParticleSystems.Count() > 0)
                {
                    foreach (var emitter in dos.DesignBodyMeshesToEmitters.Values)
                    {
                        if (emitter.GetHierarchicalEnable(dos))
                        {
                            if (emitter.ParticleDistribution != null)
                            {
                                foreach (var pm in emitter.ParticleDistribution.ParticleModels)
                                {
                                    result += 2.0 * pm.ParticleRadius;
                                    count++;
                                }
                            }
                            else
                            {
                                result += 2.0 * emitter.ParticleRadius;
                                count++;
                            }
                        }
                    }
                    if (count > 0) { result /= count; }
                    return result;
                }
            }
            return 0.0;
        }

        /// <summary>
        /// Distance covered per time step scaled by the error fraction, i.e. a speed. Example:
        /// diameter 0.04, error 0.1, step 0.01 gives 0.4; a zero time step yields infinity or NaN.
        /// </summary>
        public static double CalculateImpactThreshold(double timeStep, double characteristicDiameter, double errorThreshold)
        {
            return characteristicDiameter * errorThreshold / timeStep;
        }

        /// <summary>
        /// Undoes only the "Emitter" group assignment made by CreateEmitterOnDesignSolid; the
        /// groups themselves and their pair setting stay in the group manager.
        /// </summary>
        public static void RemoveEmitterGroupFromCoupledSolid(DynamicsObjects dos, EmitterWrapper wrapper)
        {
            if (wrapper.DesignBodyMesh != null && SpaceClaimUtils.IsValid(wrapper.DesignBodyMesh))
            {
                GeometryWrapper geometryWrapper = dos.GetGeometryFromDesignBodyMesh(new DesignBodyKey(wrapper.DesignBodyMesh));
                if (geometryWrapper != null)
                {
                    GroupWrapper toBeRemoved = dos.GeomGroupManager.GetGroupByName("Emitter");
                    if (toBeRemoved != null)
                    {
                        geometryWrapper.RemoveCollisionGroup(toBeRemoved);
                    }
                }
            }
        }

        /// <summary>
        /// Gets all the non-iterative material pairs for a given DOS.
        /// </summary>
        public static IList<MaterialPairWrapper> GetNSSNonIterativeMaterialPairs(DynamicsObjects dos)
        {
            //Get all materials from emitters using a single rigid body. Then filter out the non-NSS material pairs
            IEnumerable<Material> nssMaterials = dos.Emitters
                .Where(em => em.Mode == EmitterWrapper.EmitterMode.RIGID_BODIES && em.BodyDistribution != null)
                .SelectMany(em => em.BodyDistribution.BodyModels)
                .Where(model => model != null)
                .SelectMany(model => TemplateData.GetMaterialsFromTemplate(model.TemplateWrapper).ToList());

            // Keeps a pair when either of its materials comes from a rigid-body emitter template
            // and its friction solve type is anything other than ITERATIVE.
            return dos.MaterialPairs.Where(cm => nssMaterials.Contains(cm.MaterialA) || nssMaterials.Contains(cm.MaterialB)).Where(cm => cm.SolveType != agx.FrictionModel.SolveType.ITERATIVE).ToList();
        }

        /// <summary>
        /// Templates whose contents are not valid are skipped; for the others, every geometry of
        /// every sub rigid body is flagged dirty.
        /// </summary>
        public static void SetTemplateGeometriesAsDirty(DynamicsObjects dos)
        {
            foreach (var temp in dos.Templates)
            {
                if (temp.ContentsAreValid)
                {
                    foreach (var srbw in temp.RigidBodyWrapper.SubRigidBodyWrappers)
                    {
                        var geoms = dos.GetGeometriesFromSubRigidBody(((CustomWrapper)srbw).Subject);

                        foreach (var geo in geoms)
                        {
                            geo.IsDirty = true;
                        }
                    }
                }
            }
        }
    }
}
