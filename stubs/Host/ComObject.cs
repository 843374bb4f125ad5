// Stand-in plumbing for the SSMS host: one proxy object that answers, through the real interop
// interfaces it is given, the members the plug-in calls, keeps the handlers added to its events,
// and throws NotSupportedException for every member it does not model.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace SsmsStandIn
{
    public sealed class ComObject : RealProxy, IRemotingTypeInfo
    {
        private readonly Type[] _types;
        private readonly Dictionary<string, Func<object[], object>> _members = new Dictionary<string, Func<object[], object>>();
        private readonly Dictionary<string, Delegate> _handlers = new Dictionary<string, Delegate>();
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public ComObject(params Type[] types) : base(types[0])
        {
            _types = types;
        }

        public object Proxy => GetTransparentProxy();

        public T As<T>() => (T)Proxy;

        public ComObject On(string member, Func<object[], object> body)
        {
            _members[member] = body;
            return this;
        }

        public ComObject Get(string property, Func<object> value) => On("get_" + property, _ => value());

        public ComObject Property(string name, object initial = null)
        {
            _values[name] = initial;
            return Get(name, () => _values[name]).Do("set_" + name, args => _values[name] = args[0]);
        }

        public object this[string property] => _values[property];

        public ComObject Do(string method, Action<object[]> body) => On(method, args => { body(args); return null; });

        public int HandlerCount(string eventName) => _handlers.TryGetValue(eventName, out var handler) && handler != null ? handler.GetInvocationList().Length : 0;

        public void Fire(string eventName, params object[] args)
        {
            _handlers.TryGetValue(eventName, out var handler);
            try
            {
                handler?.DynamicInvoke(args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        public override IMessage Invoke(IMessage message)
        {
            var call = (IMethodCallMessage)message;
            var args = call.Args;
            var name = call.MethodName;
            try
            {
                object result = null;
                // Handlers are kept by event name alone, not per interface as COM connection
                // points keep them, so two interfaces with an event of the same name would share
                // one handler list here.
                if (name.StartsWith("add_"))
                    _handlers[name.Substring(4)] = Delegate.Combine(_handlers.TryGetValue(name.Substring(4), out var h) ? h : null, (Delegate)args[0]);
                else if (name.StartsWith("remove_"))
                    _handlers[name.Substring(7)] = Delegate.Remove(_handlers.TryGetValue(name.Substring(7), out var h) ? h : null, (Delegate)args[0]);
                else if (_members.TryGetValue(name, out var body))
                    result = body(args);
                else if (name == "GetHashCode")
                    result = RuntimeHelpers.GetHashCode(this);
                else if (name == "Equals")
                    result = args[0] != null && RemotingServices.IsTransparentProxy(args[0]) && RemotingServices.GetRealProxy(args[0]) == this;
                else if (name == "ToString")
                    result = _types[0].Name;
                else
                    throw new NotSupportedException($"The SSMS stand-in does not model {call.MethodBase.DeclaringType?.Name}.{name}");
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
            catch (Exception e)
            {
                return new ReturnMessage(e, call);
            }
        }

        public string TypeName { get; set; }

        public bool CanCastTo(Type fromType, object o) => _types.Any(fromType.IsAssignableFrom);
    }
}
