/*
 * Helpers that link custom objects to the call strings of the FMI function tree held by
 * ModificationManager. A custom object is mapped to a type name, which is joined to a call string
 * with a dot and looked up in the tree for its function type or unit. Enum values can carry an
 * FMIStringAttribute whose text replaces their name.
 */
using SelsaTo;
using SelsaTo.Extensibility;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

static class FMIUtils
{
    /// <summary>
    /// Maps a custom object's wrapper type to a fixed type name, except constraints, which use the
    /// wrapper's own AgXTypeName. An unmatched type, or a constraint with no wrapper, gives the
    /// empty string.
    /// </summary>
    public static string GetTypeStringFromCustomObject(ICustomObject cObj)
    {
        string typeString = "";
        if (cObj.Type == CustomWrapper<RigidBodyWrapper>.Type)
            typeString = "RigidBody";
        else if (cObj.Type == CustomWrapper<ConstraintWrapper>.Type)
        {
            var constrWrapper = ConstraintWrapper.TryGetWrapper(cObj, false);
            if (constrWrapper != null)
                typeString = constrWrapper.AgXTypeName;
        }
        else if (cObj.Type == CustomWrapper<SimulationWrapper>.Type)
            typeString = "Simulation";
        else if (cObj.Type == CustomWrapper<ConveyorBeltWrapper>.Type)
            typeString = "SurfaceVelocityConveyorBelt";
        else if (cObj.Type == CustomWrapper<EmitterWrapper>.Type)
            typeString = "ParticleEmitter";
        else if (cObj.Type == CustomWrapper<SensorWrapper>.Type)
            typeString = "MeasurementSensor";

        return typeString;
    }

    public static List<string> GetFMICallStringsFromCustomObject(ICustomObject cObj)
    {
        // The type name comes from CallTree.GetTypeStringFromCustomObject, not from the method
        // above. An empty name returns null instead of a list, so callers must handle null.
        var callTree = ModificationManager.FunctionTree;
        string typeString = CallTree.GetTypeStringFromCustomObject(cObj);
        return typeString != "" ? callTree.GetAllCallStringsUnderObjectType(typeString) : null;
    }

    /// <summary>
    ///  Get the FMIStringAttribute from an enum type, defaults to the .ToString() value if no attribute is present
    /// </summary>
    /// <typeparam name="T"> Enum type </typeparam>
    /// <param name="enumerationValue"> The enum value to examine </param>
    /// <returns>the FMIStringAttribute of the enum, else the enum-type .ToString()</returns>
    public static string GetFMIStringAttribute<T>(this T enumerationValue) where T : struct
    {
        Type type = enumerationValue.GetType();
        if (!type.IsEnum)
        {
            throw new ArgumentException("EnumerationValue must be of Enum type", "enumerationValue");
        }

        //Tries to find an FMIStringAttribute on the enum type
        MemberInfo[] memberInfo = type.GetMember(enumerationValue.ToString());
        // Only the first member found by that name, and the first FMIStringAttribute on it, are
        // used. For example, a member marked [FMIString("x")] returns "x", while an unmarked
        // member returns its own name.
        if (memberInfo != null && memberInfo.Length > 0)
        {
            Object[] attribs = memberInfo[0].GetCustomAttributes(typeof(FMIStringAttribute), false);
            if (attribs != null && attribs.Length > 0)
            {
                return ((FMIStringAttribute)attribs[0]).Text;
            }
        }
        return enumerationValue.ToString();
    }

    /// <summary>
    /// Attribute read by GetFMIStringAttribute; Text is the string returned in place of the enum
    /// member's name.
    /// </summary>
    public class FMIStringAttribute : Attribute
    {
        public string Text;
        public FMIStringAttribute(string text)
        {
            Text = text;
        }
    }

    public static CallTree.FunctionType GetFunctionTypeFromCallString(ICustomObject obj, string callString)
    {
        string typeString = CallTree.GetTypeStringFromCustomObject(obj);

        var pulledString = typeString + "." + callString;

        return ModificationManager.FunctionTree.GetFunctionTypeFromCallString(pulledString);
    }

    public static CallTree.FunctionType GetFunctionTypeFromCallString(string preText, string callString)
    {
        // Builds the same dotted key as the ICustomObject overload, but takes the prefix directly.
        // For example, "Simulation" and "X" look up "Simulation.X".
        var pulledString = preText + "." + callString;

        return ModificationManager.FunctionTree.GetFunctionTypeFromCallString(pulledString);
    }

    public static CallTree.FunctionType GetFunctionTypeFromCallString(string callString)
    {
        // The call string is passed on unchanged, so it must already hold the full dotted key.
        return ModificationManager.FunctionTree.GetFunctionTypeFromCallString(callString);
    }
    public static CallTree.Unit GetFunctionUnitFromCallString(ICustomObject obj, string callString)
    {
        // Builds the same dotted key as GetFunctionTypeFromCallString but asks the tree for the
        // unit instead.
        string typeString = CallTree.GetTypeStringFromCustomObject(obj);

        var pulledString = typeString + "." + callString;

        return ModificationManager.FunctionTree.GetFunctionUnitFromCallString(pulledString);
    }
}
