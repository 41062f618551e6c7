/*
 * Caches mass properties at three levels: design body meshes in a concurrent dictionary, and sub
 * rigid bodies and rigid bodies keyed by their Subject custom objects. For each rigid body it also
 * keeps the InitialToCurrent matrix captured when its weighted properties were stored. Receive
 * queues actions that PutWeighted later dispatches through SpaceClaimUtils.BeginInvoke, outside
 * the lock, once that rigid body's properties arrive. Put and Remove(DesignBodyKey) raise
 * DesignBodyRemoved when a design body entry is replaced or dropped. Only the callback map is
 * guarded by a lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251.Geometry;

namespace SelsaTo
{
    public class MassPropertiesCache
    {
        /// <summary>
        /// Keyed by the rigid body's Subject rather than the wrapper, so Has and Remove look
        /// entries up through Subject.
        /// </summary>
        private Dictionary<CustomObject, MassPropertiesMomentum> m_bufferedRbMassProperties = new();
        private Dictionary<CustomObject, MassProperties> m_bufferedSubRbMassProperties = new();
        private ConcurrentDictionary<DesignBodyKey, MassProperties> m_bufferedDBodyMeshMassProperties = new();
        /// <summary>
        /// Keyed by the wrapper itself. GetWeightedAndInitialToCurrent needs both this entry and
        /// the Subject entry above.
        /// </summary>
        private Dictionary<RigidBodyWrapper, Matrix> m_bufferedRigidBodyDelta = new();
        /// <summary>
        /// Pending actions per rigid body, locked on this dictionary by every method that reads or
        /// changes it.
        /// </summary>
        private Dictionary<RigidBodyWrapper, List<Action>> m_rigidBodyAddedCallbacks = new();
        public GeometryComplexity GeometryComplexity { get; } = new GeometryComplexity();
	#nullable enable
        /// <summary>
        /// Each constructor sets only one of the two properties.
        /// </summary>
        public class MassPropertiesCacheEvent : EventArgs
        {
            public DesignBodyKey? DesignBodyRemoved{ get; set; }
            public bool AllRemoved { get; set; }
            public MassPropertiesCacheEvent(DesignBodyKey designBodyMesh)
            {
                DesignBodyRemoved = designBodyMesh;
            }
            public MassPropertiesCacheEvent(bool allRemoved)
            {
                AllRemoved = allRemoved;
            }
        }

        public event EventHandler<MassPropertiesCacheEvent> DesignBodyRemoved;

        /// <summary>
        /// If the rigid body already has weighted properties, the action runs at once on the
        /// calling thread while the lock is held. Otherwise it waits for PutWeighted. With a null
        /// wrapper the action is neither run nor stored.
        /// </summary>
        public void Receive(RigidBodyWrapper rigidBodyWrapper, Action callbackAction)
        {
            lock (m_rigidBodyAddedCallbacks)
            {
                if (Has(rigidBodyWrapper))
                {
                    callbackAction?.Invoke();
                }
                else if (rigidBodyWrapper != null)
                {
                    if (!m_rigidBodyAddedCallbacks.ContainsKey(rigidBodyWrapper))
                    {
                        m_rigidBodyAddedCallbacks[rigidBodyWrapper] = new List<Action>();
                    }

                    m_rigidBodyAddedCallbacks[rigidBodyWrapper].Add(callbackAction);
                }
            }
        }

        /// <summary>
        /// Keys are copied with ToList before removal because changing a dictionary while
        /// enumerating its Keys throws. Design body keys with a null DesignBodyMesh are kept. No
        /// event is raised, and GeometryComplexity and pending callbacks are left as they are.
        /// </summary>
        public void RemoveInvalid()
        {
            m_bufferedDBodyMeshMassProperties.Keys.Where(designBodyKey => designBodyKey.DesignBodyMesh != null && !designBodyKey.DesignBodyMesh.IsValid())
                .ToList()
                .ForEach(key => m_bufferedDBodyMeshMassProperties.TryRemove(key, out _));

            m_bufferedSubRbMassProperties.Keys
                .Where(customObject => !customObject.IsValid())
                .ToList()
                .ForEach(customObject => m_bufferedSubRbMassProperties.Remove(customObject));

            m_bufferedRbMassProperties.Keys
                .Where(customObject => !customObject.IsValid())
                .ToList()
                .ForEach(customObject => m_bufferedRbMassProperties.Remove(customObject));

     
            m_bufferedRigidBodyDelta.Keys
                .Where(rigidBody => !rigidBody.IsValid())
                .ToList()
                .ForEach(rigidBody => m_bufferedRigidBodyDelta.Remove(rigidBody));
        }

        public void Put(DesignBodyKey dBodyMesh, MassProperties massProperties, TimeSpan calculationDuration)
        {
            // Listeners are told the old entry is gone before it is overwritten.
            if (Has(dBodyMesh))
            {
                DesignBodyRemoved?.Invoke(this, new MassPropertiesCacheEvent(dBodyMesh));
            }

            if (m_bufferedDBodyMeshMassProperties.ContainsKey(dBodyMesh))
            {
                Logger.Warning(null, "Existing body!");
            }
	   
            // Add per body data
            m_bufferedDBodyMeshMassProperties[dBodyMesh] = massProperties;
        }

        /// <summary>
        /// Stores the rigid body's current InitialToCurrent next to the properties, and
        /// GetWeightedAndInitialToCurrent returns them together later.
        /// </summary>
        public void PutWeighted(RigidBodyWrapper rigidBody, MassPropertiesMomentum massProperties)
        {
            // We overwrite and create mass properties from the RB again. So we know it is correct.
            m_bufferedRbMassProperties[rigidBody.Subject] = massProperties;
            m_bufferedRigidBodyDelta[rigidBody] = rigidBody.InitialToCurrent; ;

            // The dictionaries are written before the lock is taken. A Receive that does not find
            // the entry under the lock has therefore already queued its action by the time this
            // drain runs.
            List<Action> callbackActionToCall = new List<Action>();

            // Check in callback
            lock (m_rigidBodyAddedCallbacks)
            {
                if (m_rigidBodyAddedCallbacks.ContainsKey(rigidBody))
                {
                    // Copying and then removing the list means each queued action is dispatched
                    // once.
                    callbackActionToCall.AddRange(m_rigidBodyAddedCallbacks[rigidBody]);
                    m_rigidBodyAddedCallbacks.Remove(rigidBody);
                }
            }

            // Call the actions ouside the lock
            callbackActionToCall.ForEach(a => SpaceClaimUtils.BeginInvoke(a));
        }

        /// <summary>
        /// Sub rigid bodies have no pending callbacks and no stored matrix.
        /// </summary>
        public void PutWeighted(SubRigidBodyWrapper subRigidBody, MassProperties massProperties)
        {
            m_bufferedSubRbMassProperties[subRigidBody.Subject] = massProperties;
        }

        /// <summary>
        /// Pending actions are discarded without being run, and no DesignBodyRemoved event is
        /// raised.
        /// </summary>
        public void RemoveAll()
        {
            m_bufferedDBodyMeshMassProperties.Clear();
            m_bufferedSubRbMassProperties.Clear();
            m_bufferedRbMassProperties.Clear();
            m_bufferedRigidBodyDelta.Clear();

            lock (m_rigidBodyAddedCallbacks)
            {
                m_rigidBodyAddedCallbacks.Clear();
            }

            GeometryComplexity.Reset();
        }

        /// <summary>
        /// Does nothing for a key that is not cached. Otherwise it removes the entry, notifies
        /// listeners, then updates GeometryComplexity.
        /// </summary>
        public void Remove(DesignBodyKey dBodyMesh)
        {
            if (Has(dBodyMesh))
            {
                m_bufferedDBodyMeshMassProperties.TryRemove(dBodyMesh, out _);
                DesignBodyRemoved?.Invoke(this, new MassPropertiesCacheEvent(dBodyMesh));
                GeometryComplexity.Remove(dBodyMesh.DesignBodyMesh);
            }
        }

        /// <summary>
        /// Actions are only discarded when properties were cached. Actions queued for a rigid body
        /// that is still pending stay queued.
        /// </summary>
        public void Remove(RigidBodyWrapper rigidBody)
        {
            if (Has(rigidBody))
            {
                m_bufferedRbMassProperties.Remove(rigidBody.Subject);
                m_bufferedRigidBodyDelta.Remove(rigidBody);

                // Remove callbacks
                lock (m_rigidBodyAddedCallbacks)
                {
                    if (m_rigidBodyAddedCallbacks.ContainsKey(rigidBody))
                    {
                        m_rigidBodyAddedCallbacks.Remove(rigidBody);
                    }
                }
            }
        }

        public void Remove(SubRigidBodyWrapper subRigidBody)
        {
            if (Has(subRigidBody))
            {
                m_bufferedSubRbMassProperties.Remove(subRigidBody.Subject);
            }
        }

        public bool Has(DesignBodyKey dBodyMesh)
        {
            return dBodyMesh != null && m_bufferedDBodyMeshMassProperties.ContainsKey(dBodyMesh);
        }

        public bool Has(SubRigidBodyWrapper subRigidBody)
        {
            if (subRigidBody == null || subRigidBody.Subject == null)
            {
                return false;
            }

            return m_bufferedSubRbMassProperties.ContainsKey(subRigidBody.Subject);
        }

        /// <summary>
        /// The return value tells whether a cache was found. The out value tells whether the rigid
        /// body is covered, either directly or through every sub rigid body from
        /// SubRigidBodies(true). For example, a body missing from the cache with three sub rigid
        /// bodies, the second of them missing, yields true with out false. With no sub rigid bodies
        /// the out value stays true.
        /// </summary>
        public static bool TryHasRigidBody(RigidBodyWrapper rigidBody, out bool hasMassPropertiesInCache, MassPropertiesCache cache = null)
        {
            hasMassPropertiesInCache = false;

            if (rigidBody != null && rigidBody.Subject != null && rigidBody.Subject.Document != null)
            {
                // A cache passed in by TryHasRigidBodies is reused. Otherwise it is looked up from
                // the document's simulation controller.
                cache ??= StructureUtils.TryGetSimulationController(rigidBody.Subject.Document)?.MassPropertiesManager.Cache;

                if (cache != null)
                {
                    if (cache.Has(rigidBody))
                    {
                        hasMassPropertiesInCache = true;
                    }
                    // Otherwise every sub rigid body has to be in the cache
                    else
                    {

                        hasMassPropertiesInCache = true;
                        // Check all
                        foreach (ICustomObject subRb in rigidBody.SubRigidBodies(true))
                        {
                            var wrapper = CustomWrapper<SubRigidBodyWrapper>.GetWrapper(subRb.Master);
                            // Has all
                            if (!cache.Has(wrapper))
                            {
                                hasMassPropertiesInCache = false;
                                break;
                            }
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An empty sequence returns true with out true. The sequence is enumerated more than once:
        /// by Count, First and the loop.
        /// </summary>
        public static bool TryHasRigidBodies(IEnumerable<RigidBodyWrapper> rigidBodies, out bool hasMassPropertiesInCache)
        {
            hasMassPropertiesInCache = true;

            MassPropertiesCache cache = null;
            // The cache is resolved once from the first body's document. If that fails it stays
            // null, and each TryHasRigidBody call then tries its own lookup.
            if (rigidBodies.Count() > 0 && rigidBodies.First().Subject != null)
            {
                var document = rigidBodies.First().Subject.Document;
                SimulationController controller = document == null ? null : StructureUtils.TryGetSimulationController(document);
                cache = controller?.MassPropertiesManager.Cache;
            }

            foreach (RigidBodyWrapper rigidBody in rigidBodies)
            {
                bool success = TryHasRigidBody(rigidBody, out bool hasMassProperties, cache);

                // TryHasRigidBody sets its out value to false whenever it returns false, so both
                // early exits leave the out value false.
                hasMassPropertiesInCache &= hasMassProperties;
                if (!success)
                {
                    return false;
                }
                else if (!hasMassPropertiesInCache)
                {
                    return false;
                }


            }

            return true;
        }

        public bool Has(RigidBodyWrapper rigidBody)
        {
            if (rigidBody == null || rigidBody.Subject == null)
            {
                return false;
            }

            return m_bufferedRbMassProperties.ContainsKey(rigidBody.Subject);
        }

        /// <summary>
        /// Both the Subject entry and the wrapper entry must exist. Otherwise the result is a null
        /// properties object with an Identity matrix.
        /// </summary>
        public Tuple<MassPropertiesMomentum, Matrix> GetWeightedAndInitialToCurrent(RigidBodyWrapper rigidBody)
        {
            if (rigidBody != null && rigidBody.Subject != null)
            {
                if (m_bufferedRbMassProperties.TryGetValue(rigidBody.Subject, out MassPropertiesMomentum massProperties)
                    && m_bufferedRigidBodyDelta.TryGetValue(rigidBody, out Matrix rigidBodyInitialTransform))
                {
                    return new Tuple<MassPropertiesMomentum, Matrix>(massProperties, rigidBodyInitialTransform);
                }
            }

            return new Tuple<MassPropertiesMomentum, Matrix>(null, Matrix.Identity);
        }

        public MassProperties GetWeighted(SubRigidBodyWrapper subRigidBody)
        {
            if (subRigidBody == null)
            {
                return null;
            }
            return GetWeightedSubRigidBody(subRigidBody);
        }

        /// <summary>
        /// Returns null for a null or uncached key.
        /// </summary>
        public MassProperties Get(DesignBodyKey dBodyMesh)
        {
            if (dBodyMesh == null)
            {
                return null;
            }

            m_bufferedDBodyMeshMassProperties.TryGetValue(dBodyMesh, out MassProperties massProperties);
            return massProperties;
        }
	#nullable restore
        /// <summary>
        /// Returns null when the wrapper or its Subject is null, or when nothing is cached for it.
        /// </summary>
        private MassProperties GetWeightedSubRigidBody(SubRigidBodyWrapper wrapper)
        {
            if (wrapper != null && wrapper.Subject != null)
            {
                m_bufferedSubRbMassProperties.TryGetValue(wrapper.Subject, out MassProperties subRbMassProperties);
                return subRbMassProperties;
            }

            return null;
        }
    }
}
