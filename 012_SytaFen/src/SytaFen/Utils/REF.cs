/*
 * Reads and writes properties and fields, calls methods and creates objects by name through
 * reflection. Most lookups take a ref member-info argument that works as a caller-held cache: it
 * is resolved from the object's runtime type only while null, then reused on later calls. Lookups
 * that fail return null or false instead of throwing. Extension overloads give short forms that
 * resolve a fresh member each time.
 */
using System;
using System.Reflection;
using System.Text;

namespace SytaFen.Utils
{
  public static class REF
  {
    /// <summary>
    /// Shared scratch arrays for callers to fill as argument and type lists. Every user sees the
    /// same instances, so contents must be set right before each call.
    /// </summary>
    public static object[]      args1 = new object[1];
    public static Type[]        types1 = new Type[1];
    public static object[]      args2 = new object[2];
    public static Type[]        types2 = new Type[2];

    /// <summary>
    /// IgnoreCase makes every name lookup that uses these flags case-insensitive, and NonPublic
    /// lets it reach private members.
    /// </summary>
    public static BindingFlags bfAll = 
                      BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.IgnoreCase;

    /// <summary>
    /// Once prop is cached, obj is no longer checked and propName is ignored, so the cache must
    /// only be reused with objects of the same type. pars is the index argument list, null for
    /// plain properties.
    /// </summary>
    public static object GetProp(object obj, string propName, ref PropertyInfo prop, object[] pars)
    {
      if(prop == null)
      {
        if (obj == null)
          return null;
        prop = obj.GetType().GetProperty(propName, bfAll);
        if (prop == null)
          return null;
      }
      return prop.GetValue(obj, pars);
    }

    /// <summary>
    /// This lookup passes parameter types but not bfAll, so GetProperty here finds only public
    /// instance or static properties, matched case-sensitively.
    /// </summary>
    public static object GetProp(object obj, string propName, ref PropertyInfo prop, object[] pars, Type[] parTypes)
    {
      if(prop == null)
      {
        if (obj == null)
          return null;
        prop = obj.GetType().GetProperty(propName, parTypes);
        if (prop == null)
          return null;
      }
      return prop.GetValue(obj, pars);
    }

    public static object GetProp(this object obj, string propName, ref PropertyInfo prop)
    {
      return GetProp(obj, propName, ref prop, null);
    }
    public static object GetProp(this object obj, string propName)
    {
      PropertyInfo prop = null;
      return GetProp(obj, propName, ref prop, null);
    }
    /// <summary>
    /// A missing property or a null value both give an empty string.
    /// </summary>
    public static string GetPropStr(object obj, string propName)
    {
      PropertyInfo prop = null;
      object val = GetProp(obj, propName, ref prop, null);
      return val == null ? "" : val.ToString();
    }

    /// <summary>
    /// Reads a static property, hence GetValue with a null target. obj only supplies the assembly
    /// that GetType searches for className.
    /// </summary>
    public static object GetProp(string className, object obj, string propName, ref PropertyInfo prop)
    {
      if(prop == null)
      {
        Type type = GetType(className, obj);
        if (type == null)
          return null;
        prop = type.GetProperty(propName, bfAll);
        if (prop == null)
          return null;
      }
      return prop.GetValue(null, null);
    }
    
    /// <summary>
    /// A null obj or a missing property is a silent no-op when nothing is cached.
    /// </summary>
    public static void SetProp(object obj, string propName, ref PropertyInfo prop, object objVal)
    {
      if(prop == null)
      {
        if (obj == null)
          return;
        prop = obj.GetType().GetProperty(propName, bfAll);
        if (prop == null)
          return;
      }
      prop.SetValue(obj, objVal, null);
    }

    public static object GetField(object obj, string fieldName, ref FieldInfo field)
    {
      if(field == null)
      {
        if (obj == null)
          return null;
        field = obj.GetType().GetField(fieldName, bfAll);
        if (field == null)
          return null;
      }
      return field.GetValue(obj);
    }

    public static object GetField(this object obj, string fieldName)
    {
      FieldInfo field = null;
      return GetField(obj, fieldName, ref field);
    }

    /// <summary>
    /// Returns false only when the field cannot be found. Once the field is cached, SetValue runs
    /// unconditionally.
    /// </summary>
    public static bool SetField(object obj, string fieldName, object value, ref FieldInfo field)
    {
      if (field == null)
      {
        if (obj == null)
          return false;
        field = obj.GetType().GetField(fieldName, bfAll);
        if (field == null)
          return false;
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
    /// obj may be null to read a static field of type.
    /// </summary>
    public static object GetField(Type type, string fieldName, object obj)
    {
      if (type == null)
        return null;
      FieldInfo field = type.GetField(fieldName, bfAll);
      if (field == null)
        return null;
      return field.GetValue(obj);
    }

    /// <summary>
    /// Returns the first field whose declared type's full name equals fieldType exactly, in the
    /// order GetFields reports them, or null.
    /// </summary>
    public static FieldInfo FindField(object obj, string fieldType)
    {
      if (obj == null)
        return null;
      FieldInfo[] ff = obj.GetType().GetFields(bfAll);
      foreach (FieldInfo f in ff)
        if (f.FieldType.FullName == fieldType)
          return f;
      return null;
    }



    /// <summary>
    /// Matching by parTypes allows overloaded methods. Example: parTypes {typeof(int)} picks
    /// Foo(int) over Foo(string).
    /// </summary>
    public static object CallMethod(object obj, string methodName, ref MethodInfo method, 
      object[] pars, Type[] parTypes)
    {
      if(method == null)
      {
        if (obj == null)
          return null;
        method = obj.GetType().GetMethod(methodName, bfAll, 
          null, parTypes, null);
        if (method == null)
          return null;
      }
      return method.Invoke(obj, pars);
    }

    /// <summary>
    /// Without parameter types, GetMethod throws AmbiguousMatchException when the name is
    /// overloaded, so this form suits only unique names.
    /// </summary>
    public static object CallMethod(this object obj, string methodName, ref MethodInfo method, params object[] pars)
    {
      if(method == null)
      {
        if (obj == null)
          return null;
        method = obj.GetType().GetMethod(methodName, bfAll);
        if (method == null)
          return null;
      }
      return method.Invoke(obj, pars);
    }

    public static object CallMethod(this object obj, string methodName, params object[] pars)
    {
      MethodInfo method = null;
      return CallMethod(obj, methodName, ref method, pars);
    }

    /// <summary>
    /// Constructor lookup uses public instance constructors matching parTypes, and constr caches it
    /// like the other ref arguments.
    /// </summary>
    public static object CallCtor( object obj, string className, ref ConstructorInfo constr,
      object[] pars, Type[] parTypes)
    {
      if(constr == null)
      {
        Type type = GetType(className, obj);
        if (type == null)
          return null;
        constr = type.GetConstructor(parTypes);
        if (constr == null)
          return null;
      }
      return constr.Invoke(pars);
    }

    /// <summary>
    /// Appending obj's assembly full name makes Type.GetType search that assembly. With a bare name
    /// it looks only in the calling assembly and mscorlib, returning null otherwise.
    /// </summary>
    public static Type GetType(string className, object obj)
    {
      if (obj == null)
        return Type.GetType(className);
      else
        return Type.GetType(className + "," + obj.GetType().Assembly.FullName);
    }

    /// <summary>
    /// Turns the name of an already loaded module into its assembly full name. It goes from module
    /// handle to file path, then reads the assembly metadata from that file. Any failure, including
    /// an unloaded module or a non-managed file, yields an empty string.
    /// </summary>
    public static string AsmQualifiedName(string asmName)
    {
      try
      {
        IntPtr hmod = WIN.GetModuleHandle(asmName);
        if(hmod == IntPtr.Zero)
          return "";
        // 260 characters is the classic Windows path limit. A return of 0 from GetModuleFileName
        // signals failure.
        StringBuilder fileName = new StringBuilder(260);
        if(WIN.GetModuleFileName(hmod, fileName, fileName.Capacity) == 0)
          return "";
        AssemblyName asmName2 = AssemblyName.GetAssemblyName(fileName.ToString());
        if(asmName2 != null)
          return asmName2.FullName;
      }
      catch{}
      return "";
    }

  }
}
