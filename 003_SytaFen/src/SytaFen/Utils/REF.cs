/*
 * Looks up properties, fields, methods and constructors by name through reflection, then reads,
 * writes or invokes them. It returns null, "" or false when the object, type or member cannot be
 * found. Most overloads take a ref member-info cache: when the cache is null, the member is
 * resolved from the object's runtime type and stored, and later calls with the same variable skip
 * the lookup. Types named by string are resolved in the assembly of a given object.
 * AsmQualifiedName uses the WIN kernel32 wrappers to get the assembly full name of a module that
 * is already loaded.
 */
namespace SytaFen.Utils
{
    using System;
    using System.Reflection;
    using System.Text;

    public static class REF
    {
        /// <summary>
        /// Preallocated argument and type arrays for one or two entries. Because they are public
        /// static, every caller in the process shares them, and contents set by one caller stay
        /// until they are overwritten.
        /// </summary>
        public static object[] args1 = new object[1];
        public static object[] args2 = new object[2];
        public static Type[] types1 = new Type[1];
        public static Type[] types2 = new Type[2];
        /// <summary>
        /// Lookup flags used by most methods here: names match without regard to case, and instance
        /// and static, public and non-public members are all searched.
        /// </summary>
        public static BindingFlags bfAll = BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Once prop is set, both the lookup and the null check of obj are skipped and the cached
        /// property is read from obj directly, so the property must belong to obj's type. pars
        /// holds index arguments and is null for an ordinary property.
        /// </summary>
        public static object GetProp(object obj, string propName, ref PropertyInfo prop, object[] pars)
        {
            if (prop == null)
            {
                if (obj == null)
                {
                    return null;
                }
                prop = obj.GetType().GetProperty(propName, bfAll);
                if (prop == null)
                {
                    return null;
                }
            }
            return prop.GetValue(obj, pars);
        }

        public static object GetProp(object obj, string propName, ref PropertyInfo prop, object[] pars, Type[] parTypes)
        {
            if (prop == null)
            {
                if (obj == null)
                {
                    return null;
                }
                // This GetProperty overload matches by index parameter types and does not use
                // bfAll, so it only finds public properties whose name matches in exact case.
                prop = obj.GetType().GetProperty(propName, parTypes);
                if (prop == null)
                {
                    return null;
                }
            }
            return prop.GetValue(obj, pars);
        }

        public static object GetProp(object obj, string propName, ref PropertyInfo prop)
        {
            return GetProp(obj, propName, ref prop, (object[])null);
        }

        /// <summary>
        /// Uses a local cache, so the property is looked up again on every call.
        /// </summary>
        public static object GetProp(object obj, string propName)
        {
            PropertyInfo prop = null;
            return GetProp(obj, propName, ref prop, (object[])null);
        }

        /// <summary>
        /// A null obj, a missing property and a null value all give "".
        /// </summary>
        public static string GetPropStr(object obj, string propName)
        {
            PropertyInfo prop = null;
            object value = GetProp(obj, propName, ref prop, (object[])null);
            if (value == null)
            {
                return "";
            }
            return value.ToString();
        }

        /// <summary>
        /// Resolves className through GetType, so obj only chooses which assembly is searched. The
        /// value is read with a null target, so only a static property can be read this way.
        /// </summary>
        public static object GetProp(string className, object obj, string propName, ref PropertyInfo prop)
        {
            if (prop == null)
            {
                Type type = GetType(className, obj);
                if (type == null)
                {
                    return null;
                }
                prop = type.GetProperty(propName, bfAll);
                if (prop == null)
                {
                    return null;
                }
            }
            return prop.GetValue(null, null);
        }

        /// <summary>
        /// Does nothing when obj is null or the property is missing, whereas SetField reports the
        /// same cases by returning false.
        /// </summary>
        public static void SetProp(object obj, string propName, ref PropertyInfo prop, object objVal)
        {
            if (prop == null)
            {
                if (obj == null)
                {
                    return;
                }
                prop = obj.GetType().GetProperty(propName, bfAll);
                if (prop == null)
                {
                    return;
                }
            }
            prop.SetValue(obj, objVal, null);
        }

        public static object GetField(object obj, string fieldName, ref FieldInfo field)
        {
            if (field == null)
            {
                if (obj == null)
                {
                    return null;
                }
                field = obj.GetType().GetField(fieldName, bfAll);
                if (field == null)
                {
                    return null;
                }
            }
            return field.GetValue(obj);
        }

        public static object GetField(object obj, string fieldName)
        {
            FieldInfo field = null;
            return GetField(obj, fieldName, ref field);
        }

        public static bool SetField(object obj, string fieldName, object value, ref FieldInfo field)
        {
            if (field == null)
            {
                if (obj == null)
                {
                    return false;
                }
                field = obj.GetType().GetField(fieldName, bfAll);
                if (field == null)
                {
                    return false;
                }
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
        /// Does no caching, and with a null obj only a static field can be read.
        /// </summary>
        public static object GetField(Type type, string fieldName, object obj)
        {
            if (type == null)
            {
                return null;
            }
            FieldInfo field = type.GetField(fieldName, bfAll);
            if (field == null)
            {
                return null;
            }
            return field.GetValue(obj);
        }

        /// <summary>
        /// Compares the field type's full name exactly, for example "System.Int32". It returns the
        /// first match in the order GetFields yields, and reflection does not define that order.
        /// </summary>
        public static FieldInfo FindField(object obj, string fieldType)
        {
            if (obj == null)
            {
                return null;
            }
            foreach (FieldInfo field in obj.GetType().GetFields(bfAll))
            {
                if (field.FieldType.FullName == fieldType)
                {
                    return field;
                }
            }
            return null;
        }

        public static object CallMethod(object obj, string methodName, ref MethodInfo method, object[] pars, Type[] parTypes)
        {
            if (method == null)
            {
                if (obj == null)
                {
                    return null;
                }
                // parTypes chooses among overloads by exact parameter types, and the search uses
                // bfAll.
                method = obj.GetType().GetMethod(methodName, bfAll, null, parTypes, null);
                if (method == null)
                {
                    return null;
                }
            }
            return method.Invoke(obj, pars);
        }

        /// <summary>
        /// Looks up the method by name alone. If the name has several overloads, GetMethod throws
        /// AmbiguousMatchException; the parTypes overload chooses by signature instead.
        /// </summary>
        public static object CallMethod(object obj, string methodName, ref MethodInfo method, object[] pars)
        {
            if (method == null)
            {
                if (obj == null)
                {
                    return null;
                }
                method = obj.GetType().GetMethod(methodName, bfAll);
                if (method == null)
                {
                    return null;
                }
            }
            return method.Invoke(obj, pars);
        }

        public static object CallMethod(object obj, string methodName, object[] pars)
        {
            MethodInfo method = null;
            return CallMethod(obj, methodName, ref method, pars);
        }

        /// <summary>
        /// The type is found in obj's assembly when obj is given. GetConstructor(Type[]) only finds
        /// public instance constructors that match parTypes.
        /// </summary>
        public static object CallCtor(object obj, string className, ref ConstructorInfo constr, object[] pars, Type[] parTypes)
        {
            if (constr == null)
            {
                Type type = GetType(className, obj);
                if (type == null)
                {
                    return null;
                }
                constr = type.GetConstructor(parTypes);
                if (constr == null)
                {
                    return null;
                }
            }
            return constr.Invoke(pars);
        }

        /// <summary>
        /// With an object, the class name is joined to that object's assembly full name to form an
        /// assembly-qualified name, such as "Ns.Cls," followed by "Asm, Version=..., Culture=...,
        /// PublicKeyToken=...". Without an object, Type.GetType only finds a namespace-qualified
        /// name in this assembly or mscorlib. In both cases a type that is not found gives null.
        /// </summary>
        public static Type GetType(string className, object obj)
        {
            if (obj != null)
            {
                return Type.GetType(className + "," + obj.GetType().Assembly.FullName);
            }
            return Type.GetType(className);
        }

        /// <summary>
        /// Works only for a module already loaded in the process, since GetModuleHandle loads
        /// nothing. Any failure gives "", including an exception from reading a file that is not an
        /// assembly.
        /// </summary>
        public static string AsmQualifiedName(string asmName)
        {
            try
            {
                IntPtr module = WIN.GetModuleHandle(asmName);
                if (module == IntPtr.Zero)
                {
                    return "";
                }
                // 260 characters is the classic MAX_PATH limit. GetModuleFileName returns 0 on
                // failure.
                StringBuilder fileName = new StringBuilder(260);
                if (WIN.GetModuleFileName(module, fileName, fileName.Capacity) == 0u)
                {
                    return "";
                }
                AssemblyName assemblyName = AssemblyName.GetAssemblyName(fileName.ToString());
                if (assemblyName != null)
                {
                    return assemblyName.FullName;
                }
            }
            catch
            {
            }
            return "";
        }
    }
}
