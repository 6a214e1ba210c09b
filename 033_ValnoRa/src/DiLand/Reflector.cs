/*
 * Wraps reflection calls that create objects and reach members by name, including non-public ones.
 * Every member helper funnels into InvokeMember, which adds Public and NonPublic to the caller's
 * flags, so each wrapper only picks the member kind and Instance or Static.
 */
using System;
using System.Reflection;
using System.Resources;

namespace ValnoRa.DiLand
{
    /// <summary>
    /// Holds only static helpers; the private constructor keeps it from being instantiated.
    /// </summary>
    public sealed class Reflector
    {
        private Reflector()
        {
        }

        public static object CreateInstance(Assembly assembly, string name,
           params object[] parameters)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            // If the assembly has no type of that name, GetType returns null and
            // Activator.CreateInstance then throws ArgumentNullException.
            return CreateInstance(assembly.GetType(name), parameters);
        }

        public static object CreateInstance(Type type, params object[] parameters)
        {
            // NonPublic lets this reach private and internal constructors; the constructor is
            // chosen by matching the parameter array, so passing none selects a parameterless one.
            return Activator.CreateInstance(type, BindingFlags.Public |
                BindingFlags.NonPublic | BindingFlags.Instance, null, parameters, null);
        }

        public static object InvokeMethod(Type type, string name, object instance,
            params object[] parameters)
        {
            return InvokeMember(type, name, instance, BindingFlags.InvokeMethod
                | BindingFlags.Instance, parameters);
        }

        public static object GetProperty(Type type, string name, object instance)
        {
            return InvokeMember(type, name, instance, BindingFlags.Instance
                | BindingFlags.GetProperty);
        }

        public static object SetProperty(Type type, string name, object instance,
            object value)
        {
            // The value travels as the single argument of the setter call.
            return InvokeMember(type, name, instance, BindingFlags.SetProperty
                | BindingFlags.Instance, value);
        }

        public static object GetField(Type type, string name, object instance)
        {
            return InvokeMember(type, name, instance, BindingFlags.GetField
                | BindingFlags.Instance);
        }

        public static object SetField(Type type, string name, object instance,
            object value)
        {
            return InvokeMember(type, name, instance, BindingFlags.SetField
                | BindingFlags.Instance, value);
        }

        public static object InvokeStaticMethod(Type type, string name, params object[]
            parameters)
        {
            // A null target together with Static limits lookup to static methods of the type.
            return InvokeMember(type, name, null, BindingFlags.InvokeMethod
                | BindingFlags.Static, parameters);
        }

        public static object InvokeMember(Type type, string name, object instance,
            BindingFlags flags, params object[] parameters)
        {
            return type.InvokeMember(name, BindingFlags.Public | BindingFlags.NonPublic |
                flags, null, instance, parameters);
        }
    }
}
