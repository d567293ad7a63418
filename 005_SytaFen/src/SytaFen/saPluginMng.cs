/*
 * Implements the plugin manager the host reaches through COM. LoadPlugins scans a folder tree for
 * .dll files and records in a list each class that implements IPlugin, together with its
 * PluginInfo details. The host then reads the count and the text properties by index and calls
 * ExecutePlugin with an index into that same list. Repeated LoadPlugins calls append to the list,
 * so an index refers to loading order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using SytaFen;

namespace SytaFen
{
  [ComVisible(true)]
  [Guid("C1D6079D-B018-4ACE-9515-943FE3371A08")]
  public class saPluginMng : IsaPluginManager
  {
    /// <summary>
    /// Field names double as the property names GetPluginProp accepts, matched by reflection with
    /// exact case.
    /// </summary>
    internal class PluginData
    {
      public Type pluginType;
      public string AssemblyName;
      public string TypeName;
      public string Name;
      public string MenuImage;
      public string Version;
      public string Author;
      public string Copyright;
      public string License;
      public string WebSite;
      public string Description;
      public string Active;
    }

    List<PluginData> Plugins;

    public saPluginMng()
    {
      Plugins = new List<PluginData>();
    }

    /// <summary>
    /// During a scan, a dependency that fails to resolve is looked up as its name plus .dll beside
    /// this manager's own assembly. Returning null lets resolution fail normally.
    /// </summary>
    static private Assembly LoadFromSameFolder(object sender, ResolveEventArgs args)
    {
      string folderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      string assemblyPath = Path.Combine(folderPath, new AssemblyName(args.Name).Name + ".dll");
      if (!File.Exists(assemblyPath))
      {
        return null;
      }
      return Assembly.LoadFrom(assemblyPath);
    }

    public void LoadPlugins(string dirName)
    {
      AppDomain currentDomain = AppDomain.CurrentDomain;
      ResolveEventHandler resolveEventHandler = new ResolveEventHandler(saPluginMng.LoadFromSameFolder);
      // The handler is attached only for the scan and is removed in finally, even if a file fails
      // to load.
      currentDomain.AssemblyResolve += resolveEventHandler;
      try
      {
        // Subfolders are included. A file that can't be loaded, or whose types can't be listed,
        // throws out of the whole call and leaves the plugins found before it in the list.
        foreach (string fileName in Directory.GetFiles(dirName, "*.dll", SearchOption.AllDirectories))
        {
          Assembly plug = Assembly.LoadFile(fileName);
          foreach (Type pt in plug.GetTypes())
          {
            foreach (Type inter in pt.GetInterfaces())
            {
              // Compares by GUID rather than by type identity, so a plugin built against its own
              // copy of this assembly still matches.
              if (inter.GUID == typeof(IPlugin).GUID)
              {
                PluginInfo pi = null;
                // Only the first PluginInfo attribute is used, inherited ones included.
                foreach (object ca in pt.GetCustomAttributes(typeof(PluginInfo), true))
                {
                  pi = ca as PluginInfo;
                  break;
                }
                PluginData pd = new PluginData();
                pd.pluginType = pt;
                pd.AssemblyName = fileName;
                pd.TypeName = pt.FullName;
                if (pi != null)
                {
                  pd.Name = pi.Name;
                  pd.Version = pi.Version;
                  pd.Author = pi.Author;
                  pd.Copyright = pi.Copyright;
                  pd.License = pi.License;
                  pd.WebSite = pi.WebSite;
                  pd.Description = pi.Description;
                  pd.Active = pi.Active;
                  pd.MenuImage = pi.MenuImage;
                }
                else
                {
                  // Without the attribute, the full type name becomes the name and the other
                  // fields stay null.
                  pd.Name = pd.TypeName;
                }
                Plugins.Add(pd);
              }
            }
          }
        }
      }
      finally
      {
        currentDomain.AssemblyResolve -= resolveEventHandler;
      }
    }

    public bool ExecutePlugin(int pluginIdx, IntPtr saIntf)
    {
      // Wraps the host's IUnknown pointer as ISytaFenant, then creates a new plugin instance
      // through its public parameterless constructor on every call.
      ISytaFenant sailib = (ISytaFenant)Marshal.GetObjectForIUnknown(saIntf);
      IPlugin plugObj = (IPlugin)Activator.CreateInstance(Plugins[pluginIdx].pluginType);
      return plugObj.ExecutePlugin(sailib);
    }

    public int GetPluginCount()
    {
      return Plugins.Count;
    }

    public string GetPluginProp(int pluginIdx, string propName)
    {
      // An out-of-range index throws. An unknown name returns a message text instead of throwing,
      // and a null field returns an empty string.
      PluginData pd = Plugins[pluginIdx];
      FieldInfo fi = typeof(PluginData).GetField(propName);
      if (fi == null)
      {
        return "Property " + propName + " not found";
      }
      object val = fi.GetValue(pd);
      if (val == null)
      {
        return "";
      }
      return val.ToString();
    }
  }
}
