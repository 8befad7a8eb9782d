using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Remoting
{
    /// <summary>
    /// Client-side proxy of the object registered under ContractID on the transport's server.
    /// Members and events are named by their C# names; case is ignored.
    /// </summary>
    public class Remotable : IDisposable
    {
        private readonly Dictionary<string, EventLink> events = new Dictionary<string, EventLink>(StringComparer.OrdinalIgnoreCase);

        public Remotable()
        {
        }

        public Remotable(string name, IClientTransport transport)
        {
            ContractID = name;
            Transport = transport;
        }

        public string ContractID { get; set; }

        public IClientTransport Transport { get; private set; }

        public virtual void SetTransport(IClientTransport transport)
        {
            Transport = transport;
        }

        /// <summary>
        /// Detaches every event forwarder from the server object.
        /// </summary>
        public virtual void Dispose()
        {
            lock (events)
            {
                foreach (EventLink link in events.Values)
                    link.Detach();
                events.Clear();
            }
        }

        protected string GetMemberName([CallerMemberName] string name = null)
        {
            return name;
        }

        protected void SubscribeEvent(Delegate handler, [CallerMemberName] string name = null)
        {
            AddHandler(name, handler, false);
        }

        /// <summary>
        /// Subscribes a handler that runs before the handlers already subscribed.
        /// </summary>
        public void SubscribeEventFirstCalled(string name, Delegate handler)
        {
            AddHandler(name, handler, true);
        }

        protected void UnsubscribeEvent(Delegate handler, [CallerMemberName] string name = null)
        {
            lock (events)
            {
                EventLink link;
                if (!events.TryGetValue(name, out link) || !link.Remove(handler))
                    return;
                link.Detach();
                events.Remove(name);
            }
        }

        private void AddHandler(string name, Delegate handler, bool first)
        {
            lock (events)
            {
                EventLink link;
                if (!events.TryGetValue(name, out link))
                {
                    link = new EventLink(this, Transport.GetService(ContractID), name);
                    events.Add(name, link);
                }
                link.Add(handler, first);
            }
        }

        protected void DoRemoteFunction(string member, params object[] args)
        {
            Call(member, args, typeof(object)).GetAwaiter().GetResult();
        }

        protected T DoRemoteFunction<T>(string member, params object[] args)
        {
            return (T)Call(member, args, typeof(T)).GetAwaiter().GetResult();
        }

        protected Task DoRemoteFunctionAsync(string member, params object[] args)
        {
            return Task.Run(() => Call(member, args, typeof(object)));
        }

        protected async Task<T> DoRemoteFunctionAsync<T>(string member, params object[] args)
        {
            return (T)await Task.Run(() => Call(member, args, typeof(T)));
        }

        /// <summary>
        /// Calls the server object's public method of that name and argument count with the
        /// arguments as they are, awaits a returned task, and converts the result to type.
        /// </summary>
        private async Task<object> Call(string member, object[] args, Type type)
        {
            object target = Transport.GetService(ContractID);
            args = args ?? new object[0];
            MethodInfo method = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => string.Equals(m.Name, member, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Length);
            if (method == null)
                throw new MissingMethodException(target.GetType().FullName, member);

            object result;
            try
            {
                result = method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }

            if (result is Task task)
            {
                await task.ConfigureAwait(false);
                Type returnType = method.ReturnType;
                result = returnType.IsGenericType ? returnType.GetProperty("Result").GetValue(task) : null;
            }
            return Convert(result, type, Transport);
        }

        /// <summary>
        /// Converts a value for the other side: a surrogate-marked type through its implicit
        /// operator to the surrogate, arrays and lists element by element, a value not assignable
        /// to type through an implicit operator to type; Remotable results get the transport.
        /// </summary>
        internal static object Convert(object value, Type type, IClientTransport transport)
        {
            if (value == null)
                return null;

            HasSurrogateTypeAttribute surrogate = value.GetType().GetCustomAttribute<HasSurrogateTypeAttribute>();
            if (surrogate != null)
                value = Implicit(value, surrogate.Type);

            if (value is IEnumerable items && !(value is string) && !(value is byte[]) &&
                (type.IsArray || (type.IsGenericType && type.GetGenericArguments().Length == 1 && typeof(IEnumerable).IsAssignableFrom(type))))
            {
                Type elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                List<object> converted = items.Cast<object>().Select(i => Convert(i, elementType, transport)).ToList();
                IList list = type.IsArray
                    ? Array.CreateInstance(elementType, converted.Count)
                    : (IList)Activator.CreateInstance(type.IsInterface ? typeof(List<>).MakeGenericType(elementType) : type);
                for (int i = 0; i < converted.Count; i++)
                {
                    if (type.IsArray)
                        list[i] = converted[i];
                    else
                        list.Add(converted[i]);
                }
                value = list;
            }

            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value != null && !target.IsInstanceOfType(value))
                value = Implicit(value, target);

            if (value is Remotable remotable && transport != null)
                remotable.SetTransport(transport);
            return value;
        }

        /// <summary>
        /// Applies the implicit operator from the value's type to type, declared on either of the
        /// two; the value stays as it is when there is none.
        /// </summary>
        private static object Implicit(object value, Type type)
        {
            MethodInfo op = value.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static)
                .Concat(type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(m => m.Name == "op_Implicit" && type.IsAssignableFrom(m.ReturnType) &&
                    m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            return op == null ? value : op.Invoke(null, new[] { value });
        }

        /// <summary>
        /// One server event seen by one proxy: the client's handlers and the forwarder attached to
        /// the server object's event of that name.
        /// </summary>
        private class EventLink
        {
            private readonly Remotable owner;
            private readonly object target;
            private readonly EventInfo serverEvent;
            private readonly Delegate forwarder;
            private readonly List<Delegate> handlers = new List<Delegate>();
            private Task queue = Task.CompletedTask;

            public EventLink(Remotable owner, object target, string name)
            {
                this.owner = owner;
                this.target = target;
                serverEvent = target.GetType().GetEvent(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (serverEvent == null)
                    throw new MissingMemberException(target.GetType().FullName, name);

                ParameterExpression[] parameters = serverEvent.EventHandlerType.GetMethod("Invoke").GetParameters()
                    .Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
                Expression body = Expression.Call(Expression.Constant(this), typeof(EventLink).GetMethod(nameof(Raise)),
                    Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object)))));
                forwarder = Expression.Lambda(serverEvent.EventHandlerType, body, parameters).Compile();
                serverEvent.AddEventHandler(target, forwarder);
            }

            public void Add(Delegate handler, bool first)
            {
                lock (handlers)
                    handlers.Insert(first ? 0 : handlers.Count, handler);
            }

            /// <summary>
            /// True when the last handler is gone.
            /// </summary>
            public bool Remove(Delegate handler)
            {
                lock (handlers)
                    return handlers.Remove(handler) && handlers.Count == 0;
            }

            public void Detach()
            {
                serverEvent.RemoveEventHandler(target, forwarder);
            }

            /// <summary>
            /// Called on the server's thread; the client's handlers run later, in order, off that
            /// thread, so a handler may call the server again.
            /// </summary>
            public void Raise(object[] args)
            {
                Delegate[] current;
                lock (handlers)
                {
                    current = handlers.ToArray();
                    queue = queue.ContinueWith(_ => Deliver(current, args), TaskScheduler.Default);
                }
            }

            private void Deliver(Delegate[] current, object[] args)
            {
                foreach (Delegate handler in current)
                {
                    ParameterInfo[] parameters = handler.GetType().GetMethod("Invoke").GetParameters();
                    object[] values = parameters.Select((p, i) => Convert(i < args.Length ? args[i] : null, p.ParameterType, owner.Transport)).ToArray();
                    try
                    {
                        handler.DynamicInvoke(values);
                    }
                    catch (TargetInvocationException)
                    {
                        // A failing client handler must not stop the others.
                    }
                }
            }
        }
    }
}
