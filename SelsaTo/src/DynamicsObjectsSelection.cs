/*
 * Sorts what is selected in a SpaceClaim window, or a single document object, into typed sets of
 * dynamics wrappers. Both Load overloads fetch the document's DynamicsObjects once through
 * StructureUtils.LoadDynamicsObjects and pass each object to Add. Add updates the selection-count
 * flags, walks related components through AddFromComponent, resolves a geometry wrapper from a
 * design body or mesh, and finally matches a custom object's master against the wrapper kinds in a
 * fixed order, stopping at the first match. The sets grow over repeated Add calls and keep one
 * entry per wrapper by the wrappers' own equality.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms.Integration;

using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra.Double;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using SpaceClaim.Api.V251.Display;
using SpaceClaim.Api.V251.Extensibility;
using Window = SpaceClaim.Api.V251.Window;

using Newtonsoft.Json;

using SelsaTo;
using SelsaTo.Wrappers.V1;
using SelsaTo.Extensibility;



namespace SelsaTo
{
    /// <summary>
    /// All fields are public and filled in place by Add. An instance holds the result of one or
    /// more loads and has no reset, so a fresh selection needs a new instance.
    /// </summary>
    public class DynamicsObjectsSelection
    {
        /// <summary>
        /// Each of the sets from here through BodyDistributions is filled only when a custom
        /// object's master matches that kind in Add's lookup chain, that is, only for wrappers
        /// selected as themselves.
        /// </summary>
        public HashSet<BodyGroupWrapper> BodyGroups = new HashSet<BodyGroupWrapper>();
        public HashSet<CableWrapper> Cables = new HashSet<CableWrapper>();
        public HashSet<ConstraintWrapper> Constraints = new HashSet<ConstraintWrapper>();
        public HashSet<ConveyorBeltWrapper> ConveyorBelts = new HashSet<ConveyorBeltWrapper>();
        public HashSet<GeometryWrapper> Geometries = new HashSet<GeometryWrapper>();
        public HashSet<HookWrapper> Hooks = new HashSet<HookWrapper>();
        public HashSet<MaterialPairWrapper> MaterialPairs = new HashSet<MaterialPairWrapper>();
        public HashSet<RigidBodyWrapper> RigidBodies = new HashSet<RigidBodyWrapper>();
        public HashSet<SubRigidBodyWrapper> SubRigidBodies = new HashSet<SubRigidBodyWrapper>();
        public HashSet<ObserverWrapper> Observers = new HashSet<ObserverWrapper>();
        public HashSet<PythonScriptWrapper> PythonScripts = new HashSet<PythonScriptWrapper>();
        public HashSet<EmitterWrapper> Emitters = new HashSet<EmitterWrapper>();
        public HashSet<ParticleSystemWrapper> ParticleSystems = new HashSet<ParticleSystemWrapper>();
        public HashSet<SensorWrapper> Sensors = new HashSet<SensorWrapper>();
        public HashSet<SurfaceModifierWrapper> SurfaceModifiers = new HashSet<SurfaceModifierWrapper>();
        public HashSet<TemplateWrapper> Templates = new HashSet<TemplateWrapper>();
        public HashSet<BodyModelWrapper> BodyModels = new HashSet<BodyModelWrapper>();
        public HashSet<BodyDistributionWrapper> BodyDistributions = new HashSet<BodyDistributionWrapper>();

        public HashSet<RigidBodyWrapper> RigidBodiesFromTemplates = new HashSet<RigidBodyWrapper>();

        /// <summary>
        /// Holds every directly selected body group plus all groups nested below it.
        /// AddBodyGroupChildren also uses it as its visited set, which stops the recursion.
        /// </summary>
        public HashSet<BodyGroupWrapper> BodyGroupsWithChildBodyGroups = new HashSet<BodyGroupWrapper>();

        /// <summary>
        /// Union of base and attachment meshes of selected constraints. The two sets below keep
        /// them apart. Attachment meshes are collected only when the constraint also has a base.
        /// </summary>
        public HashSet<DesignBodyMesh> BodyMeshesFromConstraints = new HashSet<DesignBodyMesh>();
        public HashSet<DesignBodyMesh> BodyMeshesFromConstraintBases = new HashSet<DesignBodyMesh>();
        public HashSet<DesignBodyMesh> BodyMeshesFromConstraintAttachments = new HashSet<DesignBodyMesh>();

        /// <summary>
        /// Geometry wrappers found from a selected design body or mesh, or from one containing the
        /// selected object, plus geometry wrappers selected directly.
        /// </summary>
        public HashSet<GeometryWrapper> GeometriesWithGeometriesFromDesignObjects = new HashSet<GeometryWrapper>();
        
        /// <summary>
        /// Only rigid bodies reached through selected body groups, gathered recursively by
        /// GetRigidBodiesRecursive.
        /// </summary>
        public HashSet<RigidBodyWrapper> RigidBodiesFromBodyGroups = new HashSet<RigidBodyWrapper>();
        /// <summary>
        /// The group-derived rigid bodies above plus rigid bodies selected directly.
        /// </summary>
        public HashSet<RigidBodyWrapper> RigidBodiesWithRigidBodiesFromBodyGroups = new HashSet<RigidBodyWrapper>();
        /// <summary>
        /// Rigid bodies selected directly plus those that SpaceClaimUtils.GetRBFromComponent finds
        /// for visited components.
        /// </summary>
        public HashSet<RigidBodyWrapper> RigidBodiesWithRigidBodiesFromDesignObjects = new HashSet<RigidBodyWrapper>();
        
        /// <summary>
        /// Sub rigid bodies of visited components that own body meshes, plus every sub rigid body
        /// of a directly selected rigid body.
        /// </summary>
        public HashSet<SubRigidBodyWrapper> SubRigidBodiesFromRidigBodiesAndDesignObjects = new HashSet<SubRigidBodyWrapper>();
        /// <summary>
        /// Narrower than the set above: only sub rigid bodies found while walking a component, part
        /// or part content that was itself selected, not one reached as the ancestor of another
        /// object.
        /// </summary>
        public HashSet<SubRigidBodyWrapper> SubRigidBodiesWithSubRigidBodiesFromComponents = new HashSet<SubRigidBodyWrapper>();

        /// <summary>
        /// Custom-object masters gathered from every route: selected custom objects, geometry
        /// subjects, and sub rigid body subjects from selected components.
        /// </summary>
        public HashSet<CustomObject> CustomObjectsWithCustomObjectsFromDesignObjects = new HashSet<CustomObject>();

        /// <summary>
        /// Every wrapper matched in the lookup chain except body groups, sub rigid bodies and
        /// interaction wrappers, which are kept only in their own fields.
        /// </summary>
        public HashSet<IDynamicsCustomWrapper> IDynamicsCustomWrappers = new HashSet<IDynamicsCustomWrapper>();

        /// <summary>
        /// Both single wrappers are overwritten, so after a multi-object load they hold the last
        /// simulation and the last interaction seen.
        /// </summary>
        public SimulationWrapper SimulationWrapper;

        public InteractionWrapper InteractionWrapper;

        /// <summary>
        /// A component's best name from StructureUtils.BestNameOf always overwrites this. A sub
        /// rigid body name or rigid body name is used only while the field is still empty, so the
        /// first such fallback wins.
        /// </summary>
        public string GoodMergeName = "";

        /// <summary>
        /// Add moves these from none to single to multiple, and multiple never changes back. Null
        /// objects leave the flags untouched, so an empty load keeps HasNoSelection true.
        /// </summary>
        public bool HasNoSelection = true;
        public bool HasSingleSelection = false;
        public bool HasMultipleSelection = false;

        /// <summary>
        /// Records the rigid body and sub rigid body tied to a component, then may descend into its
        /// children. It descends when the component has neither a sub rigid body nor body meshes,
        /// acting as a plain container, or when recursive is true. Every recursive call passes
        /// true, so once it descends it visits the whole subtree. For example, a top-level
        /// component with a sub rigid body and meshes, called with recursive false, is recorded
        /// without visiting its children.
        /// </summary>
        private void AddFromComponent(IComponent component, bool directlyFromComponent, DynamicsObjects dos, bool recursive = false)
        {
            if (component != null && component.Content != null)
            {
                // The rigid body is recorded whether or not a sub rigid body is found below.
                var rb = SpaceClaimUtils.GetRBFromComponent(component, dos);
                if (rb != null)
                {

                    RigidBodiesWithRigidBodiesFromDesignObjects.Add(rb);
                }

                SubRigidBodyWrapper sub = dos.GetSubRigidBodyFromComponent(component);

                // A sub rigid body counts only if the component actually holds body meshes.
                if (sub != null && component.BodyMeshes().Count > 0)
                {

                    SubRigidBodiesFromRidigBodiesAndDesignObjects.Add(sub);
                    // False when the component was reached as the ancestor of another selected
                    // object, so its sub rigid body goes only into the broader set.
                    if (directlyFromComponent)
                    {
                        SubRigidBodiesWithSubRigidBodiesFromComponents.Add(sub);
                        CustomObjectsWithCustomObjectsFromDesignObjects.Add(sub.Subject);
                    }
                }

                if ((sub == null && component.BodyMeshes().Count == 0) || recursive)
                {
                    // recursively add sub components to structure
                    foreach (IComponent c in component.Content.Components)
                    {
                        AddFromComponent(c, directlyFromComponent, dos, true);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one selected object. The component, ancestor and geometry steps all run for every
        /// object. The custom-object chain then returns at the first wrapper kind that matches. If
        /// none matches, the master stays only in the custom-object set.
        /// </summary>
        public void Add(IDocObject docObject, DynamicsObjects dos)
        {
            if (docObject == null || dos == null)
            {
                return;
            }


            if (!HasSingleSelection && !HasMultipleSelection)
            {
                HasSingleSelection = true;
                HasNoSelection = false;
            }
            else if (HasSingleSelection && !HasMultipleSelection)
            {
                HasSingleSelection = false;
                HasMultipleSelection = true;
            }

            // For a part, each top-level component is walked. The main part uses recursive mode so
            // its whole tree is covered. Other parts descend only through plain container
            // components.
            var part = docObject as IPart;
            if (part != null)
            {

                var isMainPart = part == part.Document.MainPart;
                foreach (var component in part.Components)
                {

                    AddFromComponent(component, true, dos, isMainPart);
                }

            }
            

            // A selected component is walked with directlyFromComponent true and also supplies the
            // merge name.
            var component0 = docObject as IComponent;
            if (component0 != null && component0.Content != null)
            {
                AddFromComponent(component0, true, dos);

                
                var name = StructureUtils.BestNameOf(component0.Master.Name, component0.Content.Master.Name);
                if (name != null)
                {
                    GoodMergeName = name;
                }

                

                var sub = dos.GetSubRigidBodyFromComponent(component0);
                if (sub != null && GoodMergeName == "")
                {
                    GoodMergeName = sub.Name;
                }
            }

            // GetAncestor may throw ArgumentException, which here means there is no such ancestor.
            IComponent componentParent = null;
            try
            {
                componentParent = docObject.GetAncestor<IComponent>();
            }
            catch (System.ArgumentException)
            {
                componentParent = null;
            }
            

            // For objects that are not components, such as bodies or faces, the enclosing
            // component is walked. The false flag keeps its sub rigid body out of the
            // direct-selection sets.
            if (component0 == null && componentParent != null)
            {
                AddFromComponent(componentParent, false, dos);

                
            }

            // Geometry is looked up from the selected design body, or the one containing it,
            // first. The design mesh route is tried only when that finds nothing. Both build a
            // DesignBodyKey from ToDesignBodyMesh.
            var geometry = default(GeometryWrapper);
            var designBody = docObject as IDesignBody;

            if (designBody == null)
            {
                try
                {
                    designBody = docObject.GetAncestor<IDesignBody>();
                }
                catch (System.ArgumentException)
                {
                    designBody = null;
                }
            }
            if (designBody != null)
            {
                DesignBodyKey key = new DesignBodyKey(designBody.ToDesignBodyMesh());
                geometry = dos.GetGeometryFromDesignBodyMesh(key);

            }
            
            var designMesh = docObject as IDesignMesh;
            if (geometry == null && designMesh == null)
            {
                try
                {
                    designMesh = docObject.GetAncestor<IDesignMesh>();
                }
                catch (System.ArgumentException)
                {
                    designMesh = null;
                }
            }
            

            if (geometry == null && designMesh != null)
            {
                DesignBodyKey key = new DesignBodyKey(designMesh.ToDesignBodyMesh());
                geometry = dos.GetGeometryFromDesignBodyMesh(key);
            }

            if (geometry != null)
            {
                GeometriesWithGeometriesFromDesignObjects.Add(geometry);
                CustomObjectsWithCustomObjectsFromDesignObjects.Add(geometry.Subject);
            }

            // The order of the lookups below decides the category when a master could match more
            // than one. For example, a master that resolves as a body group is never checked as a
            // rigid body.
            if (docObject is ICustomObject)
            {
                var master = (docObject as ICustomObject).Master;
                if (master != null)
                {
                    CustomObjectsWithCustomObjectsFromDesignObjects.Add(master);
                }

                // A null master has no wrapper to look up, so nothing more is added for it.
                if (master == null)
                {
                    return;
                }

                var bodyGroup = dos.GetBufferedBodyGroupWrapper(master);
                if (bodyGroup != null)
                {
                    BodyGroups.Add(bodyGroup);
                    // GetRigidBodiesRecursive is called once for each set. AddBodyGroupChildren
                    // then records the nested groups.
                    RigidBodiesWithRigidBodiesFromBodyGroups.UnionWith(bodyGroup.GetRigidBodiesRecursive());
                    RigidBodiesFromBodyGroups.UnionWith(bodyGroup.GetRigidBodiesRecursive());
                    AddBodyGroupChildren(bodyGroup);
                    
                    return;
                }

                var cable = dos.GetBufferedCableWrapper(master);
                if (cable != null)
                {
                    Cables.Add(cable);
                    IDynamicsCustomWrappers.Add(cable);
                    
                    return;
                }

                var constraint = dos.GetBufferedConstraintWrapper(master);
                if (constraint != null)
                {
                    Constraints.Add(constraint);

                    // A constraint without a base adds no meshes at all, even if it has an
                    // attachment.
                    var baseComponent = constraint.Base;
                    if (baseComponent != null)
                    {
                        BodyMeshesFromConstraints.UnionWith(baseComponent.BodyMeshes());
                        BodyMeshesFromConstraintBases.UnionWith(baseComponent.BodyMeshes());
                        if (constraint.Attachment != null)
                        {

                            BodyMeshesFromConstraints.UnionWith(constraint.Attachment.BodyMeshes());
                            BodyMeshesFromConstraintAttachments.UnionWith(constraint.Attachment.BodyMeshes());
                        } 


                    }
                    IDynamicsCustomWrappers.Add(constraint);
                    
                    return;
                }

                var script = dos.GetBufferedPythonScriptWrapper(master);
                if (script != null)
                {
                    PythonScripts.Add(script);
                    IDynamicsCustomWrappers.Add(script);
                    
                    return;
                }

                var observer = dos.GetBufferedObserverWrapper(master);
                if (observer != null)
                {
                    Observers.Add(observer);
                    IDynamicsCustomWrappers.Add(observer);
                    
                    return;
                }

                var convBelt = dos.GetBufferedConveyorBeltWrapper(master);
                if (convBelt != null)
                {
                    ConveyorBelts.Add(convBelt);
                    IDynamicsCustomWrappers.Add(convBelt);
                    
                    return;
                }

                var template = dos.GetBufferedTemplateWrapper(master);
                if (template != null)
                {
                    Templates.Add(template);
                    IDynamicsCustomWrappers.Add(template);
                    return;
                }

                var bodyModel = dos.GetBufferedBodyModelWrapper(master);
                if (bodyModel != null)
                {
                    BodyModels.Add(bodyModel);
                    IDynamicsCustomWrappers.Add(bodyModel);
                    return;
                }


                var bodyDist = dos.GetBufferedBodyDistributionWrapper(master);
                if (bodyDist != null)
                {
                    BodyDistributions.Add(bodyDist);
                    IDynamicsCustomWrappers.Add(bodyDist);
                    return;
                }
                var geom = dos.GetBufferedGeometryWrapper(master);
                if (geom != null)
                {
                    Geometries.Add(geom);
                    GeometriesWithGeometriesFromDesignObjects.Add(geom);
                    IDynamicsCustomWrappers.Add(geom);
                    
                    return;
                }

                var hook = dos.GetBufferedHooksWrapper(master);
                if (hook != null)
                {
                    Hooks.Add(hook);
                    IDynamicsCustomWrappers.Add(hook);
                    
                    return;
                }

                var matPair = dos.GetBufferedMaterialPairWrapper(master);
                if (matPair != null)
                {
                    MaterialPairs.Add(matPair);
                    IDynamicsCustomWrappers.Add(matPair);
                    
                    return;
                }

                // A directly selected rigid body feeds three rigid body sets and brings along all
                // its sub rigid body wrappers.
                var rb = dos.GetBufferedRigidBodyWrapper(master);


                if (rb != null)
                {
                    RigidBodies.Add(rb);
                    RigidBodiesWithRigidBodiesFromBodyGroups.Add(rb);
                    RigidBodiesWithRigidBodiesFromDesignObjects.Add(rb);

                    SubRigidBodiesFromRidigBodiesAndDesignObjects.UnionWith(rb.SubRigidBodyWrappers);
                    if (GoodMergeName == "")
                    {
                        GoodMergeName = rb.Name;
                    }

                    IDynamicsCustomWrappers.Add(rb);
                    
                    return;
                }

                // Selected sub rigid bodies are kept only here, not in IDynamicsCustomWrappers.
                var subRb = dos.GetBufferedSubRigidBodyWrapper(master);
                if (subRb != null)
                {
                    SubRigidBodies.Add(subRb);
                    return;
                }


                // The remaining kinds are matched by comparing master.Type with each wrapper's
                // registered type instead of a buffered lookup in the dynamics objects. Simulation
                // and interaction wrappers are kept only if TryGetWrapper returns one.
                if (master.Type == CustomWrapper<SimulationWrapper>.Type)
                {
                    var simWrapper = DynamicsCustomWrapper<SimulationWrapper>.TryGetWrapper(master, false);
                    if (simWrapper != null)
                    {
                        SimulationWrapper = simWrapper;
                        IDynamicsCustomWrappers.Add(simWrapper);
                        return;
                    }
                }

                if (master.Type == CustomWrapper<InteractionWrapper>.Type)
                {
                    var interWrapper = DynamicsCustomWrapper<InteractionWrapper>.TryGetWrapper(master, false);
                    if (interWrapper != null)
                    {
                        InteractionWrapper = interWrapper;
                        return;
                    }
                }

                // Emitters, particle systems and sensors are taken from the buffered getters of
                // the dynamics objects. Surface modifiers come straight from TryGetWrapper.
                if (master.Type == CustomWrapper<EmitterWrapper>.Type)
                {
                    var emitter = dos.GetBufferedEmitter(master);
                    Emitters.Add(emitter);
                    IDynamicsCustomWrappers.Add(emitter);
                    return;
                }

                if (master.Type == CustomWrapper<ParticleSystemWrapper>.Type)
                {
                    var particularSystem = dos.GetBufferedParticleSystem(master);
                    ParticleSystems.Add(particularSystem);
                    IDynamicsCustomWrappers.Add(particularSystem);
                    return;
                }

                if (master.Type == CustomWrapper<SensorWrapper>.Type)
                {
                    var sensor = dos.GetBufferedSensor(master);
                    Sensors.Add(sensor);
                    IDynamicsCustomWrappers.Add(sensor);
                    return;
                }

                if (master.Type == CustomWrapper<SurfaceModifierWrapper>.Type)
                {
                    var surfaceMod = DynamicsCustomWrapper<SurfaceModifierWrapper>.TryGetWrapper(master, false);
                    SurfaceModifiers.Add(surfaceMod);
                    IDynamicsCustomWrappers.Add(surfaceMod);
                    return;
                }
                
            }

            
            
        }

        /// <summary>
        /// Depth-first walk over GetGroups. The visited check means a group reachable through
        /// several parents is handled once, and cycles end. For example, if groups A and B both
        /// contain C, and A is selected, C is added and walked only once.
        /// </summary>
        private void AddBodyGroupChildren(BodyGroupWrapper bodyGroup)
        {
            if (BodyGroupsWithChildBodyGroups.Contains(bodyGroup))
            {
                return;
            }
            BodyGroupsWithChildBodyGroups.Add(bodyGroup);


            foreach (var cBg in bodyGroup.GetGroups())
            {
                AddBodyGroupChildren(cBg);
            }
        }

        /// <summary>
        /// Loads the window's current selection, or only its preselection when preselection is
        /// true. It returns early, without loading dynamics objects, when there is no window or
        /// context, or when the selection is empty outside preselection mode. The one
        /// dynamics-objects load is shared by every selected object.
        /// </summary>
        public void Load(Window window, bool preselection=false)
        {
            if (window == null) { return; }
            var context = window.ActiveContext;
            if (context == null) { return; }
            if (context.Selection.Count == 0 && !preselection) { return; }
            var dos = StructureUtils.LoadDynamicsObjects(window.Document);

            if (preselection)
            {
                // Preselection is a single object. Add ignores it when it is null.
                Add(context.Preselection, dos);
            }
            else if (context.Selection != null)
            {
                foreach (var s in context.Selection)
                {
                    Add(s, dos);
                }
            }

            
        }

        /// <summary>
        /// Loads one object from its own document and does nothing when the object or its document
        /// is null.
        /// </summary>
        public void Load(IDocObject docObject)
        {
            if (docObject == null || docObject.Document == null) { return; }
            var dos = StructureUtils.LoadDynamicsObjects(docObject.Document);

            Add(docObject, dos);
        }
    }
}
