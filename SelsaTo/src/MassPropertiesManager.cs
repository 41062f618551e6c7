using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;

using SelsaTo.Wrappers.V1;

namespace SelsaTo
{
    /// <summary>
    /// Mass properties of a simulation's rigid bodies. The calculator computes the mass properties
    /// of single design bodies, in the background or on request, and the cache keeps them. This
    /// class turns them into the density weighted mass properties of sub rigid bodies and rigid
    /// bodies, stores those in the cache and tells listeners when posted rigid bodies are done.
    /// </summary>
    public class MassPropertiesManager
    {
        private readonly MassPropertiesCache m_cache;
        private readonly MassPropertiesCalculator m_calculator;
        /// <summary>
        /// Rigid bodies posted and not yet weighted.
        /// </summary>
        private readonly HashSet<RigidBodyWrapper> m_posted = new HashSet<RigidBodyWrapper>();

        /// <summary>
        /// Raised on the UI thread when posted rigid bodies got their mass properties.
        /// </summary>
        public event EventHandler<MassPropertiesEventArgs> MassPropertiesComplete;

        /// <summary>
        /// Arguments of MassPropertiesComplete.
        /// </summary>
        public class MassPropertiesEventArgs : EventArgs
        {
        }

        /// <summary>
        /// While a blocker exists, no manager starts a calculation: requests answer from the cache
        /// only, and completion requests wait until the last blocker is disposed. Used around
        /// write blocks and rendering, which must not run the CAD kernel on a changing document.
        /// </summary>
        public sealed class Blocker : IDisposable
        {
            private static int s_count;
            private bool m_disposed;

            public Blocker()
            {
                Interlocked.Increment(ref s_count);
            }

            internal static bool IsBlocking => Volatile.Read(ref s_count) > 0;

            public void Dispose()
            {
                if (!m_disposed)
                {
                    m_disposed = true;
                    Interlocked.Decrement(ref s_count);
                }
            }
        }

        /// <summary>
        /// Densities are read from the materials of the document, so the material manager of the
        /// simulation is not needed here.
        /// </summary>
        public MassPropertiesManager(MaterialManager materialManager)
        {
            m_cache = new MassPropertiesCache();
            m_calculator = new MassPropertiesCalculator(m_cache);
            m_calculator.CalculationFinishedEvent += OnCalculationFinished;
        }

        public MassPropertiesCache Cache => m_cache;

        public MassPropertiesCalculator Calculator => m_calculator;

        /// <summary>
        /// Starts work on a newly activated document: drops cached rigid bodies that changed since
        /// their state was recorded in oldUpdateStates, then posts all rigid bodies and completes
        /// them in the background.
        /// </summary>
        public void Initiate(DynamicsObjects dos, Dictionary<CustomObject, UpdateState> oldUpdateStates)
        {
            m_cache.RemoveInvalid();
            foreach (RigidBodyWrapper rigidBody in dos.RigidBodies)
            {
                if (oldUpdateStates.TryGetValue(rigidBody.Subject, out UpdateState state) && state != rigidBody.Subject.UpdateState)
                {
                    m_cache.Remove(rigidBody);
                }
            }
            Post(dos.RigidBodies, dos);
            CompleteAsync(dos);
        }

        /// <summary>
        /// Queues the rigid bodies that have no mass properties yet, and the design bodies they
        /// need, for the next completion.
        /// </summary>
        public void Post(IEnumerable<RigidBodyWrapper> rigidBodies, DynamicsObjects dos)
        {
            foreach (RigidBodyWrapper rigidBody in rigidBodies.Where(rigidBody => !m_cache.Has(rigidBody)).ToList())
            {
                lock (m_posted)
                {
                    m_posted.Add(rigidBody);
                }
                foreach (DesignBodyMesh bodyMesh in MassBodies(rigidBody, dos).SelectMany(sub => sub.Value))
                {
                    m_calculator.Post(new DesignBodyKey(bodyMesh));
                }
            }
        }

        /// <summary>
        /// Calculates the queued design bodies in the background; the posted rigid bodies are then
        /// weighted and MassPropertiesComplete is raised.
        /// </summary>
        public void CompleteAsync(DynamicsObjects dos)
        {
            if (Blocker.IsBlocking)
            {
                SpaceClaimUtils.BeginInvoke(() => CompleteAsync(dos));
                return;
            }
            m_calculator.Complete(dos);
        }

        /// <summary>
        /// Calculates the queued design bodies and weights the posted rigid bodies before it
        /// returns.
        /// </summary>
        public void CompleteSynchronous(DynamicsObjects dos)
        {
            if (Blocker.IsBlocking)
            {
                SpaceClaimUtils.BeginInvoke(() => CompleteSynchronous(dos));
                return;
            }
            m_calculator.CompleteSynchronous(dos);
            // The calculator raises no event when it had nothing to calculate.
            WeighPosted(dos);
        }

        /// <summary>
        /// Stops the background calculation; queued work stays queued.
        /// </summary>
        public void Stop()
        {
            m_calculator.Cancel();
        }

        /// <summary>
        /// Forgets all mass properties and all posted rigid bodies.
        /// </summary>
        public void RemoveAll()
        {
            m_calculator.Cancel();
            lock (m_posted)
            {
                m_posted.Clear();
            }
            m_cache.RemoveAll();
        }

        /// <summary>
        /// Forgets the mass properties of the design bodies, sub rigid bodies and rigid bodies of a
        /// component that changed.
        /// </summary>
        public void RemoveAll(Component component, DynamicsObjects dos)
        {
            RemoveComponent(component, dos, true);
        }

        /// <summary>
        /// Forgets the mass properties of the design bodies and sub rigid bodies of a component
        /// that changed, keeping those of its rigid bodies.
        /// </summary>
        public void RemoveChildrenNoRigidBody(Component component, DynamicsObjects dos)
        {
            RemoveComponent(component, dos, false);
        }

        /// <summary>
        /// Forgets the mass properties of the component's design bodies and of the sub rigid bodies
        /// made from it, and with removeRigidBodies those of their rigid bodies.
        /// </summary>
        private void RemoveComponent(Component component, DynamicsObjects dos, bool removeRigidBodies)
        {
            foreach (DesignBodyMesh bodyMesh in component.Content.BodyMeshes())
            {
                m_cache.Remove(new DesignBodyKey(bodyMesh));
            }
            foreach (SubRigidBodyWrapper subRigidBody in dos.ICompToSubRigidBodies.Values.Where(sub => sub.Component?.Master == component).ToList())
            {
                Remove(subRigidBody, dos, true, removeRigidBodies, false);
            }
        }

        /// <summary>
        /// Forgets the mass properties of a rigid body, and with removeSubRigidBodies those of its
        /// sub rigid bodies.
        /// </summary>
        public void Remove(RigidBodyWrapper rigidBody, bool removeSubRigidBodies)
        {
            m_cache.Remove(rigidBody);
            if (removeSubRigidBodies && rigidBody != null)
            {
                foreach (SubRigidBodyWrapper subRigidBody in rigidBody.SubRigidBodyWrappers)
                {
                    m_cache.Remove(subRigidBody);
                }
            }
        }

        /// <summary>
        /// Forgets mass properties that depend on a sub rigid body: its own (removeSubRigidBody),
        /// those of its rigid body (removeRigidBody) and those of its design bodies
        /// (removeDesignBodies). A null sub rigid body is ignored.
        /// </summary>
        public void Remove(SubRigidBodyWrapper subRigidBody, DynamicsObjects dos, bool removeSubRigidBody, bool removeRigidBody, bool removeDesignBodies)
        {
            if (subRigidBody == null)
            {
                return;
            }
            if (removeSubRigidBody)
            {
                m_cache.Remove(subRigidBody);
            }
            if (removeRigidBody)
            {
                m_cache.Remove(dos.GetRigidBodyWrapperFromSubRigidBody(subRigidBody));
            }
            if (removeDesignBodies && subRigidBody.Component != null)
            {
                foreach (DesignBodyMesh bodyMesh in subRigidBody.Component.BodyMeshes())
                {
                    m_cache.Remove(new DesignBodyKey(bodyMesh));
                }
            }
        }

        /// <summary>
        /// After undo or redo: forgets the mass properties of geometries and sub rigid bodies whose
        /// state is no longer the one their mass properties were calculated for, and with
        /// removeRigidBodies those of their rigid bodies. The current states are then recorded.
        /// </summary>
        public void RemoveIfModified(DynamicsObjects dos, bool removeRigidBodies)
        {
            foreach (GeometryWrapper geometry in dos.Geometries)
            {
                if (!geometry.MassPropertiesUpToDate)
                {
                    m_cache.Remove(new DesignBodyKey(geometry.DesignBodyMesh));
                    IComponent component = geometry.DesignBodyMesh.Parent?.Parent as IComponent;
                    if (component != null)
                    {
                        Remove(dos.GetSubRigidBodyFromComponent(component), dos, true, removeRigidBodies, false);
                    }
                    geometry.MassPropertiesUpdateState = geometry.Subject.UpdateState;
                }
            }
            foreach (SubRigidBodyWrapper subRigidBody in dos.ICompToSubRigidBodies.Values)
            {
                if (!subRigidBody.MassPropertiesUpToDate)
                {
                    Remove(subRigidBody, dos, true, removeRigidBodies, false);
                    subRigidBody.MassPropertiesUpdateStates = subRigidBody.Subject.UpdateState;
                }
            }
        }

        /// <summary>
        /// The mass properties of the sub rigid body's solid. False when it has not exactly one
        /// solid that counts for the mass, or, while blocked, when nothing is cached.
        /// </summary>
        public bool GetOrCalculate(SubRigidBodyWrapper subRigidBody, out MassProperties massProperties)
        {
            if (m_cache.Has(subRigidBody) || Blocker.IsBlocking)
            {
                massProperties = m_cache.GetWeighted(subRigidBody);
                return massProperties != null;
            }

            List<DesignBodyMesh> bodyMeshes = MassBodies(subRigidBody, StructureUtils.LoadDynamicsObjects(subRigidBody.Subject.Document));
            massProperties = bodyMeshes.Count == 1 ? m_calculator.GetOrCalculate(new DesignBodyKey(bodyMeshes[0])) : null;
            if (massProperties != null)
            {
                m_cache.PutWeighted(subRigidBody, massProperties);
            }
            return massProperties != null;
        }

        /// <summary>
        /// The weighted mass properties of the rigid body and the body's initial-to-current
        /// transform at the time they were calculated; calculated now when missing, except while
        /// blocked. Null mass properties with the identity when there are none.
        /// </summary>
        public Tuple<MassPropertiesMomentum, Matrix> GetOrCalculateWeightedAndInitialToCurrent(RigidBodyWrapper rigidBody, DynamicsObjects dos)
        {
            if (!m_cache.Has(rigidBody) && !Blocker.IsBlocking && rigidBody != null)
            {
                Weigh(rigidBody, dos);
            }
            return m_cache.GetWeightedAndInitialToCurrent(rigidBody);
        }

        /// <summary>
        /// The rigid body's principal frame at its centre of mass, in the body's initial placement;
        /// the identity when it has no mass properties.
        /// </summary>
        public Matrix GetRigidBodyCenter(RigidBodyWrapper rigidBody, DynamicsObjects dos)
        {
            Tuple<MassPropertiesMomentum, Matrix> weighted = GetOrCalculateWeightedAndInitialToCurrent(rigidBody, dos);
            if (weighted.Item1 == null)
            {
                return Matrix.Identity;
            }
            return weighted.Item2.Inverse * weighted.Item1.CenterOfMass;
        }

        /// <summary>
        /// Makes sure every geometry of the simulation has a calculation time for colouring by
        /// complexity: geometries without one are calculated again now.
        /// </summary>
        public void RefreshGeometryComplexity(DynamicsObjects dos)
        {
            foreach (GeometryWrapper geometry in dos.Geometries)
            {
                DesignBodyMesh bodyMesh = geometry.DesignBodyMesh;
                if (bodyMesh != null && bodyMesh.IsValid() && !m_cache.GeometryComplexity.HasCalculationColor(bodyMesh))
                {
                    DesignBodyKey key = new DesignBodyKey(bodyMesh);
                    m_cache.Remove(key);
                    m_calculator.Post(key);
                }
            }
            m_calculator.CompleteSynchronous(dos);
        }

        private void OnCalculationFinished(object sender, MassPropertiesCalculator.FinnishedEventArgs e)
        {
            WeighPosted(e.DynamicsObjects);
        }

        /// <summary>
        /// Weighs the posted rigid bodies that are still part of the simulation and raises
        /// MassPropertiesComplete when any were weighed.
        /// </summary>
        private void WeighPosted(DynamicsObjects dos)
        {
            List<RigidBodyWrapper> posted;
            lock (m_posted)
            {
                posted = m_posted.ToList();
                m_posted.Clear();
            }

            bool weighed = false;
            foreach (RigidBodyWrapper rigidBody in posted)
            {
                if (!m_cache.Has(rigidBody) && rigidBody.IsValid() && dos.RigidBodies.Contains(rigidBody))
                {
                    Weigh(rigidBody, dos);
                    weighed = true;
                }
            }

            if (weighed)
            {
                MassPropertiesComplete?.Invoke(this, new MassPropertiesEventArgs());
            }
        }

        /// <summary>
        /// Sums the density scaled mass properties of the rigid body's solids and stores the result,
        /// or null when no solid counts, with the body's current initial-to-current transform. Sub
        /// rigid bodies made of one solid get that solid's mass properties stored as well.
        /// </summary>
        private void Weigh(RigidBodyWrapper rigidBody, DynamicsObjects dos)
        {
            MassPropertiesMomentum total = null;
            foreach (KeyValuePair<SubRigidBodyWrapper, List<DesignBodyMesh>> sub in MassBodies(rigidBody, dos))
            {
                foreach (DesignBodyMesh bodyMesh in sub.Value)
                {
                    MassProperties massProperties = m_calculator.GetOrCalculate(new DesignBodyKey(bodyMesh));
                    MassPropertiesMomentum momentum = MassPropertiesMomentum.Create(massProperties);
                    if (momentum != null)
                    {
                        total += MaterialManager.GetDensity(MaterialManager.GetMaterialFromDesignBodyMesh(bodyMesh)) * momentum;
                        if (sub.Value.Count == 1)
                        {
                            m_cache.PutWeighted(sub.Key, massProperties);
                        }
                    }
                }
            }
            m_cache.PutWeighted(rigidBody, total);
        }

        /// <summary>
        /// The enabled sub rigid bodies of the rigid body, each with the solids that count for its
        /// mass.
        /// </summary>
        private static Dictionary<SubRigidBodyWrapper, List<DesignBodyMesh>> MassBodies(RigidBodyWrapper rigidBody, DynamicsObjects dos)
        {
            Dictionary<SubRigidBodyWrapper, List<DesignBodyMesh>> bodies = new Dictionary<SubRigidBodyWrapper, List<DesignBodyMesh>>();
            foreach (SubRigidBodyWrapper subRigidBody in rigidBody.SubRigidBodyWrappers)
            {
                if (subRigidBody.GetHierarchicalEnable(dos))
                {
                    bodies[subRigidBody] = MassBodies(subRigidBody, dos);
                }
            }
            return bodies;
        }

        /// <summary>
        /// The closed design bodies of the sub rigid body whose geometry is enabled and used in
        /// mass properties.
        /// </summary>
        private static List<DesignBodyMesh> MassBodies(SubRigidBodyWrapper subRigidBody, DynamicsObjects dos)
        {
            return subRigidBody.Component.BodyMeshes().Where(bodyMesh =>
            {
                if (bodyMesh == null || bodyMesh.Master == null || !bodyMesh.IsDesignBody || !bodyMesh.IsClosed())
                {
                    return false;
                }
                GeometryWrapper geometry = dos.GetGeometryFromDesignBodyMesh(new DesignBodyKey(bodyMesh));
                return geometry != null && geometry.GetHierarchicalEnable(dos) && geometry.UseInMassProperties;
            }).ToList();
        }
    }
}
