/*
 * Keeps a named, expandable group whose members are rigid bodies, nested groups and Python
 * scripts, stored together as their subject custom objects in one list. A member's kind is found
 * by trying each wrapper type on it, and the recursive getters walk nested groups to collect
 * bodies or scripts at any depth. Add and remove methods change the list and then Commit; all but
 * RemoveGroup also prune members that are null or no longer valid. UpdateWithCO prunes, rebuilds a
 * bounding-box rendering from every nested rigid body, and commits only when pruning removed
 * something.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Display;



using agxCollide;
using Box = SpaceClaim.Api.V251.Geometry.Box;

namespace SelsaTo.Wrappers.V1
{
    public class BodyGroupWrapper : DynamicsCustomWrapper<BodyGroupWrapper>, IIdentifiableName
  {
    /// <summary>
    /// Static counter shared by every group in the process; each generated name uses it up, and it
    /// is never reset.
    /// </summary>
    private static int m_numGenerated = 1;

    /// <summary>
    /// Holds the members' subject custom objects, not their wrappers, so one list can mix bodies,
    /// groups and scripts.
    /// </summary>
    private List<ICustomObject> m_members;
    private string m_name;
    private bool m_isExpanded;

    public BodyGroupWrapper(CustomObject co)
      : base(co)
    {
      m_members = new List<ICustomObject>();
    }

    private BodyGroupWrapper(Part part)
      : base(part)
    {
      m_members = new List<ICustomObject>();
      DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(part.Document);
      m_name = GenerateName(dos);
      m_isExpanded = true;

      // Commit runs after the name and expanded flag are set, so the first committed state already
      // carries them.
      Commit();
    }

    public static BodyGroupWrapper Create(Part part)
    {
      return new BodyGroupWrapper(part);
    }


    /// <summary>
    /// Builds the default name plus the counter and recurses with the next number while the
    /// document already has that name. Example: with the counter at 3 and the name ending in 3
    /// taken, the first call moves the counter to 4 and recurses, and the second returns the name
    /// ending in 4, leaving the counter at 5.
    /// </summary>
    private static String GenerateName(DynamicsObjects dos)
    {
      string name = SelsaTo.Properties.Resources.DefaultGroupName + m_numGenerated.ToString();
      m_numGenerated++;
      if (dos.HasGroupName(name))
        return GenerateName(dos);
      return name;
    }

    public class Updater : VersionUtils.Updater<BodyGroupWrapper>
    {
      public override void Commit()
      {
        m_wrapper.Commit();
      }
    }

    public List<RigidBodyWrapper> GetRigidBodies()
    {
      List< RigidBodyWrapper> rbs = new List<RigidBodyWrapper>();
      foreach (var cobj in m_members)
      {
        // A member that is not a rigid body yields null here and is skipped.
        RigidBodyWrapper rigidBody = DynamicsCustomWrapper<RigidBodyWrapper>.TryGetWrapper(cobj, false);
        if (rigidBody != null)
          rbs.Add(rigidBody);
      }

      return rbs;
    }

    public List<BodyGroupWrapper> GetGroups()
    {
      List<BodyGroupWrapper> bgs = new List<BodyGroupWrapper>();
      foreach (var cobj in m_members)
      {
        BodyGroupWrapper bodyGroup = DynamicsCustomWrapper<BodyGroupWrapper>.TryGetWrapper(cobj, false);
        if (bodyGroup != null)
          bgs.Add(bodyGroup);
      }

      return bgs;
    }

    public List<PythonScriptWrapper> GetPythonScripts()
    {
      List<PythonScriptWrapper> scripts = new List<PythonScriptWrapper>();
      foreach (var cobj in m_members)
      {
        PythonScriptWrapper script = DynamicsCustomWrapper<PythonScriptWrapper>.TryGetWrapper(cobj, false);
        if (script != null)
          scripts.Add(script);
      }

      return scripts;
    }

    public List<ICustomObject> GetAllChildren()
    {
      // Invalid members are pruned without a commit before the list is handed out.
      RemoveDeletedChildren(false);
      // Returns the live member list, not a copy, so a caller's change alters the group directly.
      return m_members;
    }

    public void AddBody(RigidBodyWrapper body)
    {
      // The Contains check keeps each body in the list at most once.
      if (!m_members.Contains(body.Subject))
        m_members.Add(body.Subject);
      RemoveDeletedChildren(false);

      Commit();
    }

    public bool HasGroup( BodyGroupWrapper group)
    {
      return m_members.Contains(group.Subject);
    }

    public void AddGroup(BodyGroupWrapper group)
    {
      // A group is never added to itself.
      if (group.Subject == Subject)
        return;

      // If the incoming group directly holds this group, that link is removed first so the two
      // groups do not contain each other.
      if( group.HasGroup( this ) )
      {
        group.RemoveGroup( this );
      }

      if( ! HasGroup( group ) )
        m_members.Add(group.Subject);
      RemoveDeletedChildren(false);

      Commit();
    }

    public void AddScript(PythonScriptWrapper script)
    {
      if (!m_members.Contains(script.Subject))
        m_members.Add(script.Subject);
      RemoveDeletedChildren(false);

      Commit();
    }

    public void RemoveBody(RigidBodyWrapper body)
    {
      m_members.Remove(body.Subject);
      RemoveDeletedChildren(false);

      Commit();
    }

    public void RemoveGroup(BodyGroupWrapper group)
    {
      // Unlike the other add and remove methods, this one does not prune invalid members before
      // committing.
      m_members.Remove(group.Subject);
      Commit();
    }

    public void RemoveScript(PythonScriptWrapper script)
    {
      m_members.Remove(script.Subject);
      RemoveDeletedChildren(false);

      Commit();
    }

    /// <summary>
    /// True if any rigid body reports enabled, any nested group does so recursively, or any direct
    /// script is enabled; a group with no members returns false.
    /// </summary>
    public bool GetHierarchicalEnable(DynamicsObjects dos)
    {
      foreach (var rb in GetRigidBodies())
        if (rb.GetHierarchicalEnable(dos))
          return true;
      foreach (var group in GetGroups())
        if (group.GetHierarchicalEnable(dos))
          return true;
      foreach (var script in GetPythonScripts())
        if (script.Enable)
          return true;

      return false;
    }

    /// <summary>
    /// Pushes the flag down to nested groups and rigid bodies only; scripts are left as they are
    /// and nothing is committed here.
    /// </summary>
    public void SetEnable(bool enable, DynamicsObjects dos)
    {
      foreach (ICustomObject cobj in m_members)
      {
        BodyGroupWrapper group = DynamicsCustomWrapper<BodyGroupWrapper>.TryGetWrapper(cobj, false);
        if (group != null)
          group.SetEnable(enable, dos);
        RigidBodyWrapper body = DynamicsCustomWrapper<RigidBodyWrapper>.TryGetWrapper(cobj, false);
        if (body != null)
          body.SetEnable(enable, dos);
      }
    }

    /// <summary>
    /// Mirror of GetHierarchicalEnable: true if any descendant is disabled, so a group with mixed
    /// children returns true from both queries.
    /// </summary>
    public bool GetHierarchicalDisable(DynamicsObjects dos)
    {
      foreach (var rb in GetRigidBodies())
        if (rb.GetHierarchicalDisable(dos))
          return true;
      foreach (var group in GetGroups())
        if (group.GetHierarchicalDisable(dos))
          return true;
      foreach (var script in GetPythonScripts())
        if (!script.Enable)
          return true;

      return false;
    }

    public override void UpdateWithCO(DynamicsObjects dos)
    {
      // The pruned count decides the commit, so an update that finds no invalid members does not
      // commit.
      bool commit = RemoveDeletedChildren(false) > 0;
      UpdateRendering(dos);
      if (commit)
        Commit();
    }

    public Box GetBoundingBox()
    {
      // Starts empty and unions each nested body's box; a group without rigid bodies at any depth
      // returns Box.Empty.
      Box bb = Box.Empty;
      foreach (RigidBodyWrapper body in GetRigidBodiesRecursive())
        bb |= body.GetBoundingBox();
      return bb;
    }

    public void UpdateRendering(DynamicsObjects dos)
    {
      SimulationController controller = Controller;
      // The box is hidden for an empty group, without a controller, or while the simulation runs.
      if (m_members.Count == 0 || controller == null || controller.IsRunning)
        Rendering = null;
      else
        Rendering = MeshUtils.GetBoundingBoxGraphic(GetBoundingBox());
    }

    /// <summary>
    /// Remove any child items that are either null or invalid
    /// </summary>
    public int RemoveDeletedChildren(bool commit)
    {
      // Invalid members are gathered first and removed afterwards, because removing from a List
      // while a foreach enumerates it throws.
      List<ICustomObject> deleted = new List<ICustomObject>();
      foreach (ICustomObject cobj in m_members)
      {
        if (cobj == null || !SpaceClaimUtils.IsValid(cobj))
          deleted.Add(cobj);
      }

      foreach (ICustomObject cobj in deleted)
        m_members.Remove(cobj);

      if (commit)
        Commit();

      return deleted.Count;
    }

    /// <summary>
    /// Gets all the rigid bodies in this and all child groups.
    /// </summary>
    /// <returns></returns>
    public List<RigidBodyWrapper> GetRigidBodiesRecursive()
    {
      // GetRigidBodies builds a new list, so appending nested bodies leaves the member list
      // unchanged.
      var rbs = GetRigidBodies();

      foreach (var group in GetGroups())
        rbs.AddRange(group.GetRigidBodiesRecursive());

      return rbs;
    }

    public List<PythonScriptWrapper> GetPythonScriptsRecursive()
    {
      var scripts = GetPythonScripts();

      foreach (var group in GetGroups())
        scripts.AddRange(group.GetPythonScriptsRecursive());

      return scripts;
    }

    public bool HasNullObjects
    {
      // Counts only null entries; members that are non-null but invalid do not make this true.
      get { return m_members.Where(cobj => cobj == null).Count() > 0; }
    }

    #region IIdentifiableName
    public string IdentifierName
    {
      get
      {
        return Name;
      }
    }

    public string Name
    {
      get
      {
        return m_name;
      }
      set
      {
        // Renaming commits at once; IdentifierName reads the same field.
        m_name = value;
        Commit();
      }
    }
    #endregion


    #region IExpandible
    public bool Expanded
    {
      get
      {
        return m_isExpanded;
      }
      set
      {
        // Unlike Name, changing the expanded flag does not commit.
        m_isExpanded = value;
      }
    }
    #endregion
  }
}
