/*
 * Wraps a DesignBodyMesh so it can serve as a dictionary or set key. Two keys match when both are
 * empty, when they share the same mesh object, or when both wrap design bodies with the same
 * DesignBody. GetHashCode follows the same split, so equal keys hash alike.
 */
using System.Windows.Forms;

using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251.Geometry;

using agx;

namespace SelsaTo
{
  public class DesignBodyKey
  {
    private string m_name;

    public DesignBodyKey( DesignBodyMesh designBody )
    {
      DesignBodyMesh = designBody;
      // The name is copied once here, so ToString keeps reporting this value. A null mesh gives an
      // empty name.
      m_name = designBody != null ? designBody.Name : "";
    }

    public DesignBodyMesh DesignBodyMesh { get; private set; }

    public bool Equals(DesignBodyKey obj) {
     //Check for equal references
     if (DesignBodyMesh == null && obj.DesignBodyMesh == null)
      return true;
     else if (DesignBodyMesh != null && obj.DesignBodyMesh != null) {
      //Check for equal references
      if (DesignBodyMesh == obj.DesignBodyMesh)
        return true;
      else if (DesignBodyMesh.IsDesignBody && obj.DesignBodyMesh.IsDesignBody)
        return DesignBodyMesh.DesignBody == obj.DesignBodyMesh.DesignBody;
      else if (DesignBodyMesh.IsDesignMesh && obj.DesignBodyMesh.IsDesignMesh)
        return DesignBodyMesh == obj.DesignBodyMesh;
      else
        return false;
     }
     // Reached when exactly one of the two keys has a mesh, so they can never match.
     return false;
    }

    public override bool Equals(object obj)
    {
      return obj is DesignBodyKey && Equals(obj as DesignBodyKey);
    }

    public override int GetHashCode()
    {
      // All keys without a mesh share one hash.
      if (DesignBodyMesh == null)
        return 0;
      // Design bodies hash by their DesignBody, matching Equals, so two wrappers of one body land
      // in the same bucket.
      if (DesignBodyMesh.IsDesignBody)
        return DesignBodyMesh.DesignBody.GetHashCode();
      else
        return DesignBodyMesh.GetHashCode();
    }

    public override string ToString()
    {
      return "DesignBodyMesh.Name: " + m_name;
    }
  } // class DesignBodyKey

}
