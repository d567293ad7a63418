/*
 * Reflection helpers that read or write properties and fields, call methods and construct objects
 * by name, including non-public members and ignoring case in the overloads that take bfAll. Most
 * overloads take a ref member parameter that works as a cache: when it is null the member is
 * looked up on obj's type and stored, and later calls use the stored member directly. A missing
 * object or member yields null, or false from SetField, while exceptions thrown by the getter,
 * setter or invoked method pass through to the caller.
 */
using System;
using System.Reflection;
using System.Text;
using System.Diagnostics.CodeAnalysis;

namespace SytaFen.Utils {
    public static class REF {
        public static Object[] args1 = new Object[1];
        public static Object[] args2 = new Object[2];
        public static Type[] types1 = new Type[1];
        public static Type[] types2 = new Type[2]; 
        /// <summary>
        /// Includes static, instance, public and non-public members, and matches names regardless
        /// of case.
        /// </summary>
        public static BindingFlags bfAll = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.IgnoreCase;

        /// <summary>
        /// Once prop is set, obj and propName are no longer checked; the cached member is used as
        /// is, so it must belong to obj's type. pars indexes indexed properties, and null means
        /// none.
        /// </summary>
        public static Object GetProp(Object obj, String propName, ref PropertyInfo prop, Object[] pars) {
            if (prop == null) {
                if (obj == null) return null;
                prop = obj.GetType().GetProperty(propName, bfAll);
                if (prop == null) return null;
            }
            return prop.GetValue(obj, pars);
        }
        /// <summary>
        /// Selects among indexed properties by parameter types; the GetProperty(string, Type[])
        /// overload only searches public properties and is case-sensitive, unlike bfAll.
        /// </summary>
        public static Object GetProp(Object obj, String propName, ref PropertyInfo prop, Object[] pars, Type[] parTypes) {
            if (prop == null) {
                if (obj == null) return null;
                prop = obj.GetType().GetProperty(propName, parTypes);
                if (prop == null) return null;
            }
            return prop.GetValue(obj, pars);
        }
        public static Object GetProp(Object obj, String propName, ref PropertyInfo prop) {
            return GetProp(obj, propName, ref prop, null);
        }
        public static Object GetProp(Object obj, String propName) {
            PropertyInfo prop = null;
            return GetProp(obj, propName, ref prop, null);
        }
        /// <summary>
        /// Returns "" for a null object, a missing property or a null value, and otherwise the
        /// value's ToString.
        /// </summary>
        public static String GetPropStr(Object obj, String propName) {
            PropertyInfo prop = null;
            Object o = GetProp(obj, propName, ref prop, null);
            if (o == null) return "";
            return o.ToString();
        }
        /// <summary>
        /// Reads a static property of a type named by className, resolved in obj's assembly, since
        /// GetValue is given a null target.
        /// </summary>
        public static Object GetProp(String className, Object obj, String propName, ref PropertyInfo prop) {
            if (prop == null) {
                Type t = GetType(className, obj);
                if (t == null) return null;
                prop = t.GetProperty(propName, bfAll);
                if (prop == null) return null;
            }
            return prop.GetValue(null, null);
        }

        public static void SetProp(Object obj, String propName, ref PropertyInfo prop, Object objVal) {
            if (prop == null) {
                if (obj == null) return;
                prop = obj.GetType().GetProperty(propName, bfAll);
                if (prop == null) return;
            }
            prop.SetValue(obj, objVal, null);
        }

        /// <summary>
        /// Same caching rule as GetProp: a non-null field is read from obj without any further
        /// lookup.
        /// </summary>
        public static Object GetField(Object obj, String fieldName, ref FieldInfo field) {
            if (field == null) {
                if (obj == null) return null;
                field = obj.GetType().GetField(fieldName, bfAll);
                if (field == null) return null;
            }
            return field.GetValue(obj);
        }
        public static Object GetField(Object obj, String fieldName) {
            FieldInfo field = null;
            return GetField(obj, fieldName, ref field);
        }

        /// <summary>
        /// Returns false only when the object or field can't be found; a value of the wrong type
        /// makes SetValue throw instead.
        /// </summary>
        public static Boolean SetField(Object obj, String fieldName, Object value, ref FieldInfo field) {
            if (field == null) {
                if (obj == null) return false;
                field = obj.GetType().GetField(fieldName, bfAll);
                if (field == null) return false;
            }
            field.SetValue(obj, value);
            return true;
        }

        public static Boolean SetField(Object obj, String fieldName, Object value) {
            FieldInfo field = null;
            return SetField(obj, fieldName, value, ref field);
        }

        /// <summary>
        /// Pass a null obj to read a static field of type.
        /// </summary>
        public static Object GetField(Type type, String fieldName, Object obj) {
            if (type == null) return null;
            FieldInfo field = type.GetField(fieldName, bfAll);
            if (field == null) return null;
            return field.GetValue(obj);
        }

        /// <summary>
        /// Returns the first field, in GetFields order, whose type's full name equals fieldType,
        /// such as "System.String".
        /// </summary>
        public static FieldInfo FindField(Object obj, String fieldType) {
            if (obj == null) return null;
            FieldInfo[] fields = obj.GetType().GetFields(bfAll);
            foreach (FieldInfo f in fields) {
                if (f.FieldType.FullName == fieldType) {
                    return f;
                }
            }
            return null;
        }

        /// <summary>
        /// parTypes picks one overload by its parameter types; the overload without it looks up by
        /// name alone, and GetMethod throws if several overloads share that name.
        /// </summary>
        public static Object CallMethod(Object obj, String methodName, ref MethodInfo method, Object[] pars, Type[] parTypes) {
            if (method == null) {
                if (obj == null) return null;
                method = obj.GetType().GetMethod(methodName, bfAll, null, parTypes, null);
                if (method == null) return null;
            }
            return method.Invoke(obj, pars);
        }

        public static Object CallMethod(Object obj, String methodName, ref MethodInfo method, Object[] pars) {
            if (method == null) {
                if (obj == null) return null;
                method = obj.GetType().GetMethod(methodName, bfAll);
                if (method == null) return null;
            }
            return method.Invoke(obj, pars);
        }

        public static Object CallMethod(Object obj, String methodName, Object[] pars) {
            MethodInfo method = null;
            return CallMethod(obj, methodName, ref method, pars);
        }

        /// <summary>
        /// GetConstructor(Type[]) only finds public instance constructors.
        /// </summary>
        public static Object CallCtor(Object obj, String className, ref ConstructorInfo constr, Object[] pars, System.Type[] parTypes) {
            if (constr == null) {
                Type t = GetType(className, obj);
                if (t == null) return null;
                constr = t.GetConstructor(parTypes);
                if (constr == null) return null;
            }
            return constr.Invoke(pars);
        }

        /// <summary>
        /// With obj given, className is qualified by obj's assembly, so Type.GetType can find types
        /// outside the calling assembly and the core library.
        /// </summary>
        public static Type GetType(String className, Object obj) {
            if (obj == null)
                return Type.GetType(className);
            return Type.GetType(className + "," + obj.GetType().Assembly.FullName);
        }

        /// <summary>
        /// Turns the name of a module loaded in the process into its assembly's full name,
        /// returning "" if it isn't loaded or any step fails.
        /// </summary>
        public static String AsmQualifiedName(String asmName) {
            try {
                IntPtr inst = WIN.GetModuleHandle(asmName);
                if (inst == IntPtr.Zero) return "";
                StringBuilder sb = new StringBuilder(260);
                // GetModuleFileName returns 0 on failure; the buffer holds 260 characters.
                if (WIN.GetModuleFileName(inst, sb, sb.Capacity) == 0) return "";
                AssemblyName an = AssemblyName.GetAssemblyName(sb.ToString());
                if (an != null) return an.FullName;
            } catch { }
            return "";
        }
    }

}
