// Plays the native core's part for an add-in that serves it menus: it creates the add-in
// assembly's IBars class (as the core creates it by COM) and fills the product's menus, tool bar
// and their window through IBars, as the core does at start. Clicks then reach the native core
// stand-ins (PostMessage, PrefsShow), which record them.
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;

namespace SsmsHost
{
  public class Core
  {
    public readonly object Bars;
    readonly Type api;

    Core(object bars, Type api)
    {
      Bars = bars;
      this.api = api;
    }

    // Null when the assembly serves no menus.
    public static Core Start(Assembly addIn, IntPtr window)
    {
      // An add-in with a start-up hook (IsaDTEInit) is started through it first, as the core does.
      Type init = addIn.GetTypes().FirstOrDefault(t => t.IsClass && t.GetInterface("SytaFen.IsaDTEInit") != null);
      if (init != null)
        Console.WriteLine("IsaDTEInit.Initialize: " + init.GetInterface("SytaFen.IsaDTEInit").GetMethod("Initialize").Invoke(Activator.CreateInstance(init), null));
      Type type = addIn.GetTypes().FirstOrDefault(t => t.IsClass && t.GetInterface("SytaFen.IBars") != null);
      if (type == null)
        return null;
      Core core = new Core(Activator.CreateInstance(type), type.GetInterface("SytaFen.IBars"));
      IntPtr icon = new Bitmap(16, 16).GetHbitmap();
      core.Call("SetMenuWnd", window);
      core.Call("SetMenuItem", "Format\tCtrl+K, Ctrl+F", 0, 0, 60915, 0, 0, icon);
      core.Call("SetMenuItem", "", 0, 1, 0, 0, 0, IntPtr.Zero);
      core.Call("SetMenuItem", "Code", 0, 2, 60950, 0, 7001, IntPtr.Zero);
      core.Call("SetMenuItem", "Comment", 7001, 0, 60925, 8, 0, IntPtr.Zero);
      core.Call("SetMenuItem", "Uncomment", 7001, 1, 60926, 1, 0, IntPtr.Zero);
      core.Call("SetToolbarItem", "Format", 60915, 0, icon);
      core.Call("UpdateMenus", window, true, true, true);
      return core;
    }

    public object Call(string method, params object[] args)
    {
      return api.GetMethod(method).Invoke(Bars, args);
    }
  }
}
