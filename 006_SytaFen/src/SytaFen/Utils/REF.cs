/*
 * Reflection helpers that read and write properties and fields, call methods and constructors, and
 * resolve types by name. Most take a ref member-info parameter. The caller keeps it, passes it in
 * as null the first time, and gets back the looked-up member, which later calls reuse without any
 * lookup. Every lookup failure and a null object give null, or false for SetField, instead of an
 * exception. Exceptions thrown by the member itself still propagate.
 */
using System;
using System.Text;
using System.Reflection;

namespace SytaFen.Utils
{
    public static class REF
    {
        /// <summary>
        /// Finds public and non-public, instance and static members, matching names without regard
        /// to case.
        /// </summary>
        public static BindingFlags bfAll = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.IgnoreCase;

        /// <summary>
        /// These arrays are single process-wide instances shared by every caller, so a caller fills
        /// them just before each use.
        /// </summary>
        public static object[] args1 = new object[1];

        public static object[] args2 = new object[2];

        public static Type[] types1 = new Type[1];

        public static Type[] types2 = new Type[2];

        /// <summary>
        /// Once prop is cached, obj's type and propName are no longer checked, so the cached member
        /// must belong to the type of every obj passed later. A null result can mean either a
        /// missing property or a null value.
        /// </summary>
        public static object GetProp(object obj, string propName, ref PropertyInfo prop, object[] pars)
        {
            if (prop == null)
            {
                if (obj == null) return null;
                prop = obj.GetType().GetProperty(propName, bfAll);
                if (prop == null) return null;
            }
            return prop.GetValue(obj, pars);
        }

        /// <summary>
        /// This overload uses GetProperty by name and index parameter types. That lookup finds only
        /// public properties and matches names case-sensitively, unlike bfAll.
        /// </summary>
        public static object GetProp(object obj, string propName, ref PropertyInfo prop, object[] pars, Type[] parTypes)
        {
            if (prop == null)
            {
                if (obj == null) return null;
                prop = obj.GetType().GetProperty(propName, parTypes);
                if (prop == null) return null;
            }
            return prop.GetValue(obj, pars);
        }

        public static object GetProp(object obj, string propName, ref PropertyInfo prop)
        {
            return GetProp(obj, propName, ref prop, null);
        }

        /// <summary>
        /// Caches nothing, so each call does a fresh lookup.
        /// </summary>
        public static object GetProp(object obj, string propName)
        {
            PropertyInfo info = null;
            return GetProp(obj, propName, ref info, null);
        }

        /// <summary>
        /// A null value or missing property gives "". Otherwise the value's ToString is returned;
        /// for example, an int 5 gives "5".
        /// </summary>
        public static string GetPropStr(object obj, string propName)
        {
            PropertyInfo info = null;
            object res = GetProp(obj, propName, ref info, null);
            if (res == null) return "";
            return res.ToString();
        }

        /// <summary>
        /// Reads a static property. GetValue gets a null target, and obj serves only to choose the
        /// assembly for the class name.
        /// </summary>
        public static object GetProp(string className, object obj, string propName, ref PropertyInfo prop)
        {
            if (prop == null)
            {
                Type type = GetType(className, obj);
                if (type == null) return null;
                prop = type.GetProperty(propName, bfAll);
                if (prop == null) return null;
            }
            return prop.GetValue(null, null);
        }

        /// <summary>
        /// Returns silently when obj is null or the property is missing. SetField instead reports
        /// that case as false.
        /// </summary>
        public static void SetProp(object obj, string propName, ref PropertyInfo prop, object objVal)
        {
            if (prop == null)
            {
                if (obj == null) return;
                prop = obj.GetType().GetProperty(propName, bfAll);
                if (prop == null) return;
            }
            prop.SetValue(obj, objVal, null);
        }

        public static object GetField(object obj, string fieldName, ref FieldInfo field)
        {
            if (field == null)
            {
                if (obj == null) return null;
                field = obj.GetType().GetField(fieldName, bfAll);
                if (field == null) return null;
            }
            return field.GetValue(obj);
        }

        public static object GetField(object obj, string fieldName)
        {
            FieldInfo info = null;
            return GetField(obj, fieldName, ref info);
        }

        /// <summary>
        /// Returns true only when a field was found, or was already cached, and assigned.
        /// </summary>
        public static bool SetField(object obj, string fieldName, object value, ref FieldInfo field)
        {
            if (field == null)
            {
                if (obj == null) return false;
                field = obj.GetType().GetField(fieldName, bfAll);
                if (field == null) return false;
            }
            field.SetValue(obj, value);
            return true;
        }

        public static bool SetField(object obj, string fieldName, object value)
        {
            FieldInfo field = null;
            return SetField(obj, fieldName, value, ref field);
        }

        /// <summary>
        /// Nothing is cached here. obj may be null for static fields.
        /// </summary>
        public static object GetField(Type type, string fieldName, object obj)
        {
            if (type == null) return null;
            FieldInfo field = type.GetField(fieldName, bfAll);
            if (field == null) return null;
            return field.GetValue(obj);
        }

        /// <summary>
        /// Matches on the field type's full name and returns the first match in the order GetFields
        /// yields.
        /// </summary>
        public static FieldInfo FindField(object obj, string fieldType)
        {
            if (obj == null) return null;

            foreach (FieldInfo field in obj.GetType().GetFields(bfAll))
                if (field.FieldType.FullName == fieldType) return field;
            return null;
        }

        /// <summary>
        /// The parTypes array selects one overload by its parameter types.
        /// </summary>
        public static object CallMethod(object obj, string methodName, ref MethodInfo method, object[] pars, Type[] parTypes)
        {
            if (method == null)
            {
                if (obj == null) return null;
                method = obj.GetType().GetMethod(methodName, bfAll, null, parTypes, null);
                if (method == null) return null;
            }
            return method.Invoke(obj, pars);
        }

        /// <summary>
        /// This lookup by name alone throws AmbiguousMatchException when several overloads share
        /// the name.
        /// </summary>
        public static object CallMethod(object obj, string methodName, ref MethodInfo method, object[] pars)
        {
            if (method == null)
            {
                if (obj == null) return null;
                method = obj.GetType().GetMethod(methodName, bfAll);
                if (method == null) return null;
            }
            return method.Invoke(obj, pars);
        }

        public static object CallMethod(object obj, string methodName, object[] pars)
        {
            MethodInfo info = null;
            return CallMethod(obj, methodName, ref info, pars);
        }

        /// <summary>
        /// Type.GetConstructor with a type array finds only public instance constructors. The type
        /// is resolved by name through GetType below.
        /// </summary>
        public static object CallCtor(object obj, string className, ref ConstructorInfo constr, object[] pars, Type[] parTypes)
        {
            if (constr == null)
            {
                Type type = GetType(className, obj);
                if (type == null) return null;
                constr = type.GetConstructor(parTypes);
                if (constr == null) return null;
            }
            return constr.Invoke(pars);
        }

        /// <summary>
        /// With obj, the class name is qualified with obj's assembly name, for example
        /// "Ns.Cls,AsmName, Version=..., Culture=..., PublicKeyToken=...". Without obj,
        /// Type.GetType searches only the calling assembly and mscorlib. Either way it returns null
        /// when not found.
        /// </summary>
        public static Type GetType(string className, object obj)
        {
            if (obj != null) return Type.GetType(className + "," + obj.GetType().Assembly.FullName);
            else return Type.GetType(className);
        }

        /// <summary>
        /// Works only for a module already loaded in the process, since GetModuleHandle does not
        /// load anything. The module's file path is read into a 260-character buffer, then the
        /// assembly name is read from that file. Any failure, including a file that is not a .NET
        /// assembly, returns "".
        /// </summary>
        public static string AsmQualifiedName(string asmName)
        {
            try
            {
                IntPtr hAsm = WIN.GetModuleHandle(asmName);
                if (hAsm == IntPtr.Zero) return "";
                StringBuilder path = new StringBuilder(260);
                if (WIN.GetModuleFileName(hAsm, path, path.Capacity) == 0) return "";
                AssemblyName name = AssemblyName.GetAssemblyName(path.ToString());
                if (name != null) return name.FullName;
            }
            catch
            {
            }
            return "";
        }
    }
}
