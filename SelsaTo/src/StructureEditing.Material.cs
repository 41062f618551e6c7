/*
 * Wraps a SpaceClaim DocumentMaterial so that materials can be named, compared and hashed by name.
 * A resource default name stands in for missing, invalid or blank-named materials. Equals, the ==
 * and != operators and GetHashCode all key on DocumentMaterial.Name. PropertiesEqual is a separate
 * check that compares the material property dictionaries, but compares only the density entry by
 * value. Static helpers give a name or an empty string for null input and test whether a material
 * counts as the default one.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using SelsaTo.Wrappers.V1;
using SelsaTo.Properties;
using MathNet.Numerics.LinearAlgebra.Factorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows.Interop;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo
{
    public class Material
    {
        public Material(DocumentMaterial baseMaterial)
        {
            this.DocumentMaterial = baseMaterial;
        }

        public DocumentMaterial DocumentMaterial { get; private set; }

        public string Name
        {
            get
            {
                // Falls back to the default name when the material is invalid or its name is null
                // or whitespace, so a blank raw name is never returned here.
                return IsValid() && DocumentMaterial != null && !string.IsNullOrWhiteSpace(DocumentMaterial.Name) ? DocumentMaterial.Name : SelsaTo.Properties.Resources.DefaultMaterialName;
            }
        }

        public static string NameOrDefaultMaterialName(Material material)
        {
            return material == null ? SelsaTo.Properties.Resources.DefaultMaterialName : material.Name;
        }

        public static string NameOrEmptyString(Material material)
        {
            if (material == null)
            {
                return "";
            }

            // Unlike Name, this does not check IsValid, and it gives an empty string instead of
            // the default name.
            return material.DocumentMaterial != null && !string.IsNullOrWhiteSpace(material.DocumentMaterial.Name) ? material.DocumentMaterial.Name : "";
        }

        public static string NameOrEmptyString(DocumentMaterial material)
        {

            return material != null && !string.IsNullOrWhiteSpace(material.Name) ? material.Name : "";
        }

        public Boolean IsDeleted {
            get { return DocumentMaterial == null || DocumentMaterial.IsDeleted; }
        }

        public override string ToString()
        {
            if (!string.IsNullOrWhiteSpace(this.Name))
            {
                return this.Name;
            }
            else
            {
                return SelsaTo.Properties.Resources.DefaultMaterialName;
            }
        }

        #region Checkers
        public Boolean IsValid()
        {
            if (DocumentMaterial == null)
            {
                return false;
            }
            else
            {
                return SpaceClaimUtils.IsValid(DocumentMaterial);
            }
        }

        public bool Equals(Material material)
        {
            if (object.ReferenceEquals(this, material))
            {
                return true;
            }

            if (material == null)
            {
                return false;
            }

            if (material.DocumentMaterial == null && DocumentMaterial == null)
            {
                return true;
            }

            if (material.DocumentMaterial == null || DocumentMaterial == null)
            {
                return false;
            }

            // Two wrappers of different DocumentMaterial objects that are both named "Steel" are
            // equal; names are compared with ordinal string equality.
            return this.DocumentMaterial.Name == material.DocumentMaterial.Name;
        }
        
        public bool PropertiesEqual(Material material)
        {
            if (material == null)
            {
                return false;
            }

            // Also covers both sides wrapping null, which counts as equal.
            if (ReferenceEquals(material.DocumentMaterial, DocumentMaterial))
            {
                return true;
            }

            if (material.DocumentMaterial == null)
            {
                return false;
            }

            if (DocumentMaterial == null)
            {
                return false;
            }

            return ReferenceEquals(DocumentMaterial.Properties, material.DocumentMaterial.Properties) || EqualDictionariesByValues(DocumentMaterial.Properties, material.DocumentMaterial.Properties);
        }

        private bool EqualDictionariesByValues(IDictionary<string, MaterialProperty> dict1, IDictionary<string, MaterialProperty> dict2)
        {
            if (dict1.Count != dict2.Count)
            {
                return false;
            }

            foreach (var pair in dict1)
            {
                if (dict2.ContainsKey(pair.Key))
                {
                    if (dict1[pair.Key] == dict2[pair.Key])
                    {
                        continue;
                    }

                    if (dict2[pair.Key] == null)
                    {
                        return false;
                    }

                    // Only keys in MOMENTUM_SOLID_MATERIAL_PROPERTIES are compared by value; any
                    // other key only needs to exist in both dictionaries with a non-null value in
                    // dict2. Example: two dictionaries with equal General.Density.Mass entries but
                    // different values under a second key still compare equal.
                    if (!MOMENTUM_SOLID_MATERIAL_PROPERTIES.Contains(pair.Key))
                    {
                        continue;
                    }

                    if (dict1[pair.Key].Equals(dict2[pair.Key]))
                    {
                        continue;
                    }

                    // Entries that are not Equals still match when their Value and Units are both
                    // equal.
                    if ((dict2[pair.Key].Value == dict1[pair.Key].Value) && (dict2[pair.Key].Units == dict1[pair.Key].Units))
                    {
                        continue;
                    }

                    return false;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        #endregion
        #region OperatorOverloads
        public static bool operator ==(Material material1, Material material2)
        {
            if (object.ReferenceEquals(material1, material2))
            {
                return true;
            }
            // Both-null was handled by the reference check above, so a null left side here means
            // only one side is null.
            if ((object)material1 == null)
            {
                return false;
            }
            return material1.Equals(material2);
        }
        
        public static bool operator !=(Material material1, Material material2)
        {
            return !(material1 == material2);
        }
        #endregion
        #region AutoGenerated
        public override bool Equals(object obj)
        {
            return Equals(obj as Material);
        }

        public override int GetHashCode()
        {
            // Hash values follow Equals: a null DocumentMaterial hashes to 0, a null name to 1,
            // and otherwise the name's hash is used, so equal materials share a hash.
            if (DocumentMaterial == null)
            {
                return 0;
            }

            if (DocumentMaterial.Name == null)
            {
                return 1;
            }

            return this.DocumentMaterial.Name.GetHashCode();
        }

        #endregion
        #region GeneratedMaterial
        readonly HashSet<string> MOMENTUM_SOLID_MATERIAL_PROPERTIES = new HashSet<string>() { "General.Density.Mass" };

        #endregion

        internal static bool IsDefaultMaterial(Material material)
        {
            // Because Name falls back to the default name, an invalid or blank-named material also
            // counts as default here.
            return material == null || material.Name == SelsaTo.Properties.Resources.DefaultMaterialName;
        }

        internal static bool IsDefaultMaterial(DocumentMaterial material)
        {
            return material == null || IsDefaultMaterial(new Material(material));
        }
    }
}
