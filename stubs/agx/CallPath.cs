// Stands in for the physics engine's .NET bindings: evaluation of call strings such as
// "position.x" or "motor.speed" on bodies, constraints, simulations and conveyor belts.
namespace agx
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// A call string is a dotted chain of function names. Each name is looked up on the value reached
    /// so far as a method without arguments (name, getName, isName, getName1D) or a property; the last name of a
    /// write is looked up as setName(value) or a writable property. A leading name equal to the object's
    /// type name is skipped. Values reached through a getter are written back with the matching setter.
    /// </summary>
    internal static class CallPath
    {
        private static string Cap(string s)
        {
            return s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);
        }

        private static List<string> Segments(object target, string path)
        {
            List<string> segs = (path ?? "").Split('.').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
            if (segs.Count > 1 && target != null && string.Equals(segs[0], target.GetType().Name, StringComparison.OrdinalIgnoreCase))
                segs.RemoveAt(0);
            return segs;
        }

        private static object Step(object o, string name)
        {
            Type t = o.GetType();
            foreach (string n in new[] { name, "get" + Cap(name), "is" + Cap(name), "get" + Cap(name) + "1D" })
            {
                MethodInfo m = t.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(x => x.Name == n && x.GetParameters().Length == 0 && x.ReturnType != typeof(void));
                if (m != null)
                    return m.Invoke(o, null);
            }
            PropertyInfo p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (p != null && p.CanRead && p.GetIndexParameters().Length == 0)
                return p.GetValue(o, null);
            throw new MissingMemberException(t.Name, name);
        }

        private static bool TryWrite(object o, string name, object value)
        {
            Type t = o.GetType();
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(x => x.Name == "set" + Cap(name)))
            {
                ParameterInfo[] ps = m.GetParameters();
                object v;
                if (ps.Length == 1 && TryConvert(value, ps[0].ParameterType, out v))
                {
                    m.Invoke(o, new[] { v });
                    return true;
                }
            }
            PropertyInfo p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            object pv;
            if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0 && TryConvert(value, p.PropertyType, out pv))
            {
                p.SetValue(o, pv, null);
                return true;
            }
            return false;
        }

        private static bool TryConvert(object value, Type type, out object result)
        {
            result = null;
            if (value == null)
                return !type.IsValueType;
            if (type.IsInstanceOfType(value))
            {
                result = value;
                return true;
            }
            if ((type.IsPrimitive || type.IsEnum) && (value is IConvertible))
            {
                try
                {
                    result = type.IsEnum ? Enum.ToObject(type, Convert.ToInt32(value)) : Convert.ChangeType(value, type);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>The value at the end of the call string; throws when a name is not found.</summary>
        public static object Get(object target, string path)
        {
            object o = target;
            foreach (string s in Segments(target, path))
            {
                if (o == null)
                    throw new NullReferenceException(path);
                o = Step(o, s);
            }
            return o;
        }

        public static double GetDouble(object target, string path)
        {
            object v = Get(target, path);
            return v is IConvertible ? Convert.ToDouble(v) : double.NaN;
        }

        public static bool IsReadable(object target, string path)
        {
            if (target == null || Segments(target, path).Count == 0)
                return false;
            try
            {
                return Get(target, path) is IConvertible;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Writes value at the end of the call string; false when the last name has no setter.</summary>
        public static bool Set(object target, string path, object value)
        {
            List<string> segs = Segments(target, path);
            if (target == null || segs.Count == 0)
                return false;
            List<object> chain = new List<object> { target };
            for (int i = 0; i < segs.Count - 1; i++)
                chain.Add(Step(chain[i], segs[i]));
            if (!TryWrite(chain[segs.Count - 1], segs[segs.Count - 1], value))
                return false;
            for (int i = segs.Count - 2; i >= 0; i--)
                TryWrite(chain[i], segs[i], chain[i + 1]);
            return true;
        }

        public static bool IsWritable(object target, string path)
        {
            List<string> segs = Segments(target, path);
            if (target == null || segs.Count == 0)
                return false;
            try
            {
                object o = target;
                for (int i = 0; i < segs.Count - 1; i++)
                    o = Step(o, segs[i]);
                string set = "set" + Cap(segs[segs.Count - 1]);
                PropertyInfo p = o.GetType().GetProperty(segs[segs.Count - 1], BindingFlags.Public | BindingFlags.Instance);
                return o.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Any(m => m.Name == set && m.GetParameters().Length == 1)
                    || (p != null && p.CanWrite);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
