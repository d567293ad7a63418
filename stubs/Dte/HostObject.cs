// Stands in for the host's automation objects behind the EnvDTE and CommandBars COM interfaces
// (DTE, Document, Window, CommandBar, ...): a transparent proxy that takes any such interface and
// answers each call from the member of the same name and argument count on a plain object of the
// host's (a property X from get_X/set_X, an event from add_X/remove_X), wrapping what it returns
// into the interface the call declares. A host object has one proxy, equal only to itself, as a
// COM object has one identity.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace DteStandIn
{
  public class HostObject : RealProxy, IRemotingTypeInfo
  {
    static readonly ConditionalWeakTable<object, object> proxies = new ConditionalWeakTable<object, object>();
    readonly object target;

    HostObject(Type type, object target) : base(type)
    {
      this.target = target;
    }

    public static T Wrap<T>(object target)
    {
      return (T)Wrap(typeof(T), target);
    }

    public static object Wrap(Type type, object target)
    {
      if (target == null || !type.IsInterface || type.IsInstanceOfType(target))
        return target;
      return proxies.GetValue(target, t => new HostObject(type, t).GetTransparentProxy());
    }

    // The host object behind a proxy (the object itself if it is none).
    public static object Target(object o)
    {
      HostObject p = RemotingServices.IsTransparentProxy(o) ? RemotingServices.GetRealProxy(o) as HostObject : null;
      return p == null ? o : p.target;
    }

    public string TypeName { get; set; }

    // A COM object answers casts to any of its interfaces.
    public bool CanCastTo(Type fromType, object o)
    {
      return true;
    }

    public override IMessage Invoke(IMessage msg)
    {
      IMethodCallMessage call = (IMethodCallMessage)msg;
      MethodInfo called = (MethodInfo)call.MethodBase;
      object[] args = call.Args;
      if (called.Name == "Equals" && args.Length == 1)
        return new ReturnMessage(target.Equals(Target(args[0])), args, args.Length, call.LogicalCallContext, call);
      foreach (MethodInfo m in target.GetType().GetMethods())
      {
        if (m.Name != called.Name || m.GetParameters().Length != args.Length)
          continue;
        // An optional argument the caller left out comes as Missing: the host object sees null.
        for (int i = 0; i < args.Length; i++)
          if (args[i] == Missing.Value)
            args[i] = null;
        try
        {
          object result = m.Invoke(target, args);
          return new ReturnMessage(Wrap(called.ReturnType, result), args, args.Length, call.LogicalCallContext, call);
        }
        catch (TargetInvocationException e)
        {
          return new ReturnMessage(e.InnerException, call);
        }
      }
      return new ReturnMessage(new NotImplementedException(target.GetType().Name + " has no " + called.Name), call);
    }
  }
}
