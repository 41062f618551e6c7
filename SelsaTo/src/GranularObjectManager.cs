/*
 * Tracks, per document, which emitter, sensor, template, surface-modifier and body-distribution
 * wrappers are live, so that deletions can be followed by cleanup. The UpdateActive methods load
 * the document's dynamics objects and pass each wrapper's subject to Add. Add dispatches on the
 * custom object's type into the matching set of a lazily created GranularObjectCache. The
 * HandleDestroyed methods walk one cached set, run kind-specific cleanup for wrappers now deleted,
 * and replace the set with the survivors. Only cached wrappers are checked, so an object must have
 * been registered by an Update call before its deletion can be handled.
 */
using System;
using System.Collections.Generic;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Display;

namespace SelsaTo
{
    static class GranularObjectManager
    {
        #region Handling collection members

        /// <summary>
        /// Each document gets its own cache; an entry lasts until ClearCache or Clear removes it.
        /// </summary>
        static IDictionary<Document, GranularObjectCache> DocumentToObjectCache = new Dictionary<Document, GranularObjectCache>();

        /// <summary>
        /// Never returns null: a document seen for the first time gets an empty cache, which is
        /// stored before being returned.
        /// </summary>
        private static GranularObjectCache GetOrCreateCache(Document document)
        {

            GranularObjectCache cache;
            if (DocumentToObjectCache.TryGetValue(document, out cache))
                return cache;


            GranularObjectCache new_cache = new GranularObjectCache();
            DocumentToObjectCache.Add(document, new_cache);
            return new_cache;

        }

        public static void ClearCache(Document document)
        {
            // Removing a document that has no cache does nothing.
            DocumentToObjectCache.Remove(document);
        }
        
        /// <summary>
        /// Drops the caches of every document at once.
        /// </summary>
        public static void Clear()
        {
            DocumentToObjectCache.Clear();
        }

        /// <summary>
        /// Null objects, objects that are not custom objects, deleted custom objects and custom
        /// objects of any other type are ignored. The cache is picked from the master's document
        /// rather than passed in by the caller.
        /// </summary>
        public static void Add(IDocObject ido)
        {
            if (ido == null)
            {
                return;
            }


            if (ido is ICustomObject custom)
            {
                CustomObject master = custom.Master;
                if (master.IsDeleted)
                {
                    return;
                }

                GranularObjectCache cache = GetOrCreateCache(master.Document);
                if (cache != null)
                {
                    // Dispatches on the master's type to the matching wrapper and typed Add
                    // overload; each overload keeps a wrapper only if it is valid.
                    if (master.Type == CustomWrapper<EmitterWrapper>.Type)
                    {
                        cache.Add(DynamicsCustomWrapper<EmitterWrapper>.TryGetWrapper(ido));
                    }
                    else if (master.Type == CustomWrapper<SensorWrapper>.Type)
                    {
                        cache.Add(DynamicsCustomWrapper<SensorWrapper>.TryGetWrapper(ido));
                    }
                    else if (master.Type == CustomWrapper<TemplateWrapper>.Type)
                    {
                        cache.Add(DynamicsCustomWrapper<TemplateWrapper>.TryGetWrapper(ido));
                    }
                    else if (master.Type == CustomWrapper<SurfaceModifierWrapper>.Type)
                    {
                        cache.Add(DynamicsCustomWrapper<SurfaceModifierWrapper>.TryGetWrapper(ido));
                    }
                    else if (master.Type == CustomWrapper<BodyDistributionWrapper>.Type)
                    {
                        cache.Add(DynamicsCustomWrapper<BodyDistributionWrapper>.TryGetWrapper(ido));
                    }
                }
            }
        }

        /// <summary>
        /// Registers every emitter currently in the document so that a later
        /// HandleDestroyedEmitters can notice its deletion. The four methods below do the same for
        /// their own object kinds.
        /// </summary>
        public static void UpdateActiveEmitters(SimulationController controller)
        {
            GranularObjectCache cache = GetOrCreateCache(controller.Document);
            DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(controller.Document);
            if (cache != null)
            {
                foreach (EmitterWrapper emitter in dos.Emitters)
                {
                    // The wrapper is re-derived from its Subject, so the type dispatch in Add
                    // decides which set receives it.
                    Add(emitter.Subject);
                }
            }
        }

        public static void UpdateActiveSensors(SimulationController controller)
        {
            GranularObjectCache cache = GetOrCreateCache(controller.Document);
            DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(controller.Document);
            if (cache != null)
            {
                foreach (SensorWrapper sensor in dos.Sensors)
                {
                    Add(sensor.Subject);
                }
            }
        }

        public static void UpdateActiveBodyDistributions(SimulationController controller)
        {
            GranularObjectCache cache = GetOrCreateCache(controller.Document);
            DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(controller.Document);
            if (cache != null)
            {
                foreach (BodyDistributionWrapper bodyDistribution in dos.BodyDistributions)
                {
                    Add(bodyDistribution.Subject);
                }
            }
        }
        public static void UpdateActiveTemplateWrappers(SimulationController controller)
        {
            GranularObjectCache cache = GetOrCreateCache(controller.Document);
            DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(controller.Document);
            if (cache != null)
            {
                foreach (TemplateWrapper template in dos.Templates)
                {
                    Add(template.Subject);
                }
            }
        }
        public static void UpdateActiveSurfaceModifiers(SimulationController controller)
        {
            GranularObjectCache cache = GetOrCreateCache(controller.Document);
            DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(controller.Document);
            if (cache != null)
            {
                // Surface modifiers are read from the values of the mesh-keyed dictionary.
                foreach (SurfaceModifierWrapper surfaceModifier in dos.DesignBodyMeshesToSurfaceModifiers.Values)
                {
                    Add(surfaceModifier.Subject);
                }
            }
        }

        /// <summary>
        /// Splits cached emitters into survivors and deleted ones. A deleted emitter has its
        /// emitter group removed from the coupled solid, and null entries are dropped. The set is
        /// rebuilt rather than edited in the loop, because changing a HashSet while enumerating it
        /// throws InvalidOperationException.
        /// </summary>
        public static void HandleDestroyedEmitters(DynamicsObjects dos)
        {
            GranularObjectCache cache = GetOrCreateCache(dos.Document);
            if (cache != null)
            {
                HashSet<EmitterWrapper> known_emitters = new HashSet<EmitterWrapper>();
                foreach (EmitterWrapper emitter in cache.ActiveEmitters)
                {
                    if (emitter != null)
                    {
                        if (emitter.IsDeleted)
                        {
                            GranularUtils.RemoveEmitterGroupFromCoupledSolid(dos, emitter);
                        }
                        else
                        {
                            known_emitters.Add(emitter);
                        }
                    }
                    
                }
                // Deleted emitters are left out of the new set, so their cleanup runs only once.
                cache.ActiveEmitters = known_emitters;
            }
        }

        public static void HandleDestroyedSensors(DynamicsObjects dos)
        {
            GranularObjectCache cache = GetOrCreateCache(dos.Document);
            if (cache != null)
            {
                HashSet<SensorWrapper> knownValidSensors = new HashSet<SensorWrapper>();
                foreach (SensorWrapper sensor in cache.ActiveSensorWrappers)
                {
                    if (sensor != null)
                    {
                        // A deleted sensor with a mesh frees its geometry by clearing IsSensor
                        // when that geometry is still valid, and is then left out of the rebuilt
                        // set.
                        if (sensor.IsDeleted && sensor.DesignBodyMesh != null)
                        {
                            GeometryWrapper geo = dos.GetGeometryFromDesignBodyMesh(new DesignBodyKey(sensor.DesignBodyMesh));
                            if (geo.IsValid())
                            {
                                geo.IsSensor = false;
                            }
                        }
                        else
                        {
                            knownValidSensors.Add(sensor);
                        }
                    }
                    
                }
                cache.ActiveSensorWrappers = knownValidSensors;
            }
        }

        public static void HandleDestroyedTemplateWrappers(DynamicsObjects dos)
        {
            GranularObjectCache cache = GetOrCreateCache(dos.Document);
            if (cache != null)
            {
                // Template data comes from the document's simulation controller. When there is no
                // document, controller, simulation data or template data, the method returns
                // before the set is rebuilt, so deleted templates stay cached for a later call.
                TemplateData data = dos.Document == null ? null : StructureUtils.TryGetSimulationController(dos.Document)?.SimulationData?.TemplateData;
                if (data == null)
                {
                    return;
                }

                HashSet<TemplateWrapper> knownValidWrappers = new HashSet<TemplateWrapper>();
                foreach (TemplateWrapper tw in cache.ActiveTemplateWrappers)
                {
                    if (tw != null)
                    {
                        if (tw.IsDeleted)
                        {
                            // Clears the stored template data for the deleted wrapper.
                            data.ClearTemplateData(tw);
                        }
                        else
                        {
                            knownValidWrappers.Add(tw);
                        }
                    }
                }
                cache.ActiveTemplateWrappers = knownValidWrappers;
            }
        }
        public static void HandleDestroyedBodyDistributions(DynamicsObjects dos)
        {
            GranularObjectCache cache = GetOrCreateCache(dos.Document);
            if (cache != null)
            {
                HashSet<BodyDistributionWrapper> known_bodyDistributions = new HashSet<BodyDistributionWrapper>();
                foreach (BodyDistributionWrapper bodyDistribution in cache.ActiveBodyDistributions)
                {
                    if (bodyDistribution != null)
                    {
                        if (bodyDistribution.IsDeleted)
                        {
                            // Each still-valid body model of a deleted distribution is flagged
                            // Invalid; the distribution itself is dropped from the set.
                            foreach (BodyModelWrapper bodyModel in bodyDistribution.BodyModels)
                            {
                                if (bodyModel.IsValid())
                                {
                                    bodyModel.Invalid = true;
                                }
                            }
                        }
                        else
                        {
                            known_bodyDistributions.Add(bodyDistribution);
                        }
                    }
                    
                }
                cache.ActiveBodyDistributions = known_bodyDistributions;
            }
        }
        public static void HandleDestroyedSurfaceModifiers(DynamicsObjects dos)
        {
            GranularObjectCache cache = GetOrCreateCache(dos.Document);
            if (cache != null)
            {
                HashSet<SurfaceModifierWrapper> knownValidSurfaceModifierWrappers = new HashSet<SurfaceModifierWrapper>();
                foreach (SurfaceModifierWrapper surfaceModifier in cache.ActiveSurfaceModifierWrappers)
                {
                    if (surfaceModifier != null)
                    {
                        // For a deleted modifier whose face is still valid, the owning geometry is
                        // marked dirty when it can be found, and the modifier leaves the set.
                        if (surfaceModifier.IsDeleted && surfaceModifier.DesignBodyMeshFace.IsValid())
                        {
                            GeometryWrapper geo = dos.GetGeometryFromDesignBodyMesh(new DesignBodyKey(surfaceModifier.DesignBodyMesh));
                            if (geo != null)
                            {
                                geo.IsDirty = true;
                            }
                        }
                        else
                        {
                            knownValidSurfaceModifierWrappers.Add(surfaceModifier);
                        }
                    }
                    
                }
                cache.ActiveSurfaceModifierWrappers = knownValidSurfaceModifierWrappers;
            }
        }

        /// <summary>
        /// Holds the per-document sets of live wrappers, one set per object kind. The
        /// HandleDestroyed methods replace these public fields with rebuilt sets.
        /// </summary>
        public class GranularObjectCache
        {
            public  HashSet<EmitterWrapper> ActiveEmitters = new HashSet<EmitterWrapper>();
            public HashSet<TemplateWrapper> ActiveTemplateWrappers = new HashSet<TemplateWrapper>();
            public HashSet<BodyDistributionWrapper> ActiveBodyDistributions = new HashSet<BodyDistributionWrapper>();
            public HashSet<SurfaceModifierWrapper> ActiveSurfaceModifierWrappers = new HashSet<SurfaceModifierWrapper>();
            public HashSet<SensorWrapper> ActiveSensorWrappers = new HashSet<SensorWrapper>();

            /// <summary>
            /// The Add overloads keep only wrappers that report IsValid, so invalid ones never
            /// reach the destruction checks.
            /// </summary>
            public void Add(EmitterWrapper wrapper)
            {
                if (wrapper.IsValid())
                {
                    ActiveEmitters.Add(wrapper);
                }
            }

            public void Add(SensorWrapper wrapper)
            {
                if (wrapper.IsValid())
                {
                    ActiveSensorWrappers.Add(wrapper);
                }
            }            

            public void Add(TemplateWrapper wrapper)
            {
                if (wrapper.IsValid())
                {
                    ActiveTemplateWrappers.Add(wrapper);
                }
            }

            public void Add(SurfaceModifierWrapper wrapper)
            {
                if (wrapper.IsValid())
                {
                    ActiveSurfaceModifierWrappers.Add(wrapper);
                }
            }

            public void Add(BodyDistributionWrapper wrapper)
            {
                if (wrapper.IsValid())
                {
                    ActiveBodyDistributions.Add(wrapper);
                }
            }
        }
        #endregion
    }

}
