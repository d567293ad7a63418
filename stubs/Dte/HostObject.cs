// Stands in for the host's automation objects behind the EnvDTE and CommandBars COM interfaces
// (DTE, Document, Window, CommandBar, ...): a transparent proxy that takes any such interface and
// answers each call from the member of the same name and argument count on a plain object of the
// host's (a property X from get_X/set_X, an event from add_X/remove_X), wrapping what it returns
// into the interface the call declares.
using System;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace DteStandIn
{
  public class HostObject : RealProxy, IRemotingTypeInfo
  {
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
      return new HostObject(type, target).GetTransparentProxy();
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
      foreach (MethodInfo m in target.GetType().GetMethods())
      {
        if (m.Name != called.Name || m.GetParameters().Length != args.Length)
          continue;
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
