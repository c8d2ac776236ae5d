// Stands in for the management server that GartaDor agents connect to (not available here): it hosts
// IEvtelinNetworkAgent at net.tcp://<address>:<port>/NetworkAgentService (NetTcpBinding, security
// None), prints each call an agent makes, gives a first-time agent an ID, and calls the agent back
// (ICallBackEvtelinNetworkAgent) with the commands typed on standard input.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using FGGeneral;
using NSWCF3.Evtelin.Agent.Contracts;

namespace ManagementServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class NetworkAgentService : IEvtelinNetworkAgent
    {
        private static ICallBackEvtelinNetworkAgent Agent => OperationContext.Current.GetCallbackChannel<ICallBackEvtelinNetworkAgent>();

        public bool NetworkAgentLogon(string NetworkAgentID, string UniqueID)
        {
            Server.Print("logon: ID " + NetworkAgentID + ", unique ID " + UniqueID);
            Server.RunNext(Agent);
            return true;
        }

        public void NetworkAgentConnectFirstTime(string FQDN, string IPAddress, string UniqueID)
        {
            Server.Print("first-time connect: FQDN " + FQDN + ", IP " + IPAddress + ", unique ID " + UniqueID);
            if (Server.AssignID)
            {
                string id = Guid.NewGuid().ToString();
                Server.Print("assigned ID " + id + ", saved by the agent: " + Agent.NetworkAgentSetNetworkAgentID(id));
            }
            Server.RunNext(Agent);
        }

        public DateTime NetworkAgentGetServerTime()
        {
            Server.Print("keep-alive: server time asked");
            Server.RunNext(Agent);
            return DateTime.Now;
        }

        public void NetworkAgentSendSyslog(string NetworkAgentID, SyslogPacket SyslogData)
        {
            Server.Print("syslog from agent " + NetworkAgentID + ": source " + SyslogData.IPAddress + ", received " + SyslogData.Date +
                ", facility " + SyslogData.Facility + ", severity " + SyslogData.Severity + ", text: " + SyslogData.ToString());
            Server.RunNext(Agent);
        }
    }

    public static class Server
    {
        public static bool AssignID = true;
        public static readonly List<string> Log = new List<string>();
        private static readonly ConcurrentQueue<Tuple<MethodInfo, object[], TaskCompletionSource<object>>> Queue = new ConcurrentQueue<Tuple<MethodInfo, object[], TaskCompletionSource<object>>>();
        private static ServiceHost Host;

        public static void Start(string address, int port)
        {
            var binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue, ReceiveTimeout = TimeSpan.MaxValue };
            Host = new ServiceHost(typeof(NetworkAgentService));
            Host.AddServiceEndpoint(typeof(IEvtelinNetworkAgent), binding, "net.tcp://" + address + ":" + port + "/NetworkAgentService");
            Host.Open();
            Print("listening on net.tcp://" + address + ":" + port + "/NetworkAgentService");
        }

        public static void Stop()
        {
            Host?.Abort();
            Print("stopped");
        }

        public static void Print(string text)
        {
            lock (Log)
                Log.Add(text);
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + text);
        }

        private static IEnumerable<MethodInfo> Operations => typeof(ICallBackEvtelinNetworkAgent).GetMethods();
        private static string Name(MethodInfo op) => op.Name.Substring("NetworkAgent".Length).ToLowerInvariant();

        /// <summary>Parses a typed command and queues it for the agent's next call; the task gives its result.</summary>
        public static Task<object> Command(string line)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            MethodInfo op = Operations.FirstOrDefault(o => Name(o) == words[0].ToLowerInvariant());
            if (op == null)
                throw new ArgumentException("unknown command " + words[0] + " (type help)");
            ParameterInfo[] ps = op.GetParameters();
            if (words.Length - 1 != ps.Length)
                throw new ArgumentException("usage: " + Usage(op));
            var call = Tuple.Create(op, ps.Select((p, i) => Parse(words[i + 1], p.ParameterType)).ToArray(), new TaskCompletionSource<object>());
            Queue.Enqueue(call);
            Print("queued " + Name(op) + ", " + Queue.Count + " waiting for the agent's calls");
            return call.Item3.Task;
        }

        /// <summary>Runs the oldest queued command, one per agent call, so that the call ends before the agent's next tick.</summary>
        internal static void RunNext(ICallBackEvtelinNetworkAgent agent)
        {
            Tuple<MethodInfo, object[], TaskCompletionSource<object>> call;
            if (!Queue.TryDequeue(out call))
                return;
            try
            {
                object result = call.Item1.Invoke(agent, call.Item2);
                Print(Name(call.Item1) + " -> " + Dump(result));
                call.Item3.SetResult(result);
            }
            catch (TargetInvocationException ex)
            {
                Print(Name(call.Item1) + " failed: " + ex.InnerException.Message);
                call.Item3.SetException(ex.InnerException);
            }
        }

        /// <summary>One word per parameter: "null"; a plain value; a list as items split by ';'; a class as Name=value pairs split by ','.</summary>
        private static object Parse(string text, Type type)
        {
            if (text == "null")
                return null;
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type.IsGenericType)
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (string item in text.Split(';'))
                    list.Add(Parse(item, type.GetGenericArguments()[0]));
                return list;
            }
            if (type.IsClass)
            {
                object o = type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : FormatterServices.GetUninitializedObject(type);
                PropertyInfo p = null;
                foreach (string pair in text.Split(','))
                {
                    // A part that names no property belongs to the value before it (an LDAP DN: Username=cn=a,dc=b).
                    string[] kv = pair.Split(new[] { '=' }, 2);
                    PropertyInfo named = type.GetProperty(kv[0], BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (named == null && p != null)
                        p.SetValue(o, p.GetValue(o) + "," + pair);
                    else
                        (p = named).SetValue(o, Parse(kv[1], p.PropertyType));
                }
                return o;
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static string Dump(object o)
        {
            if (o == null)
                return "null";
            if (o is string || o is DateTime || o.GetType().IsPrimitive || o.GetType().IsEnum)
                return o.ToString();
            if (o is byte[])
                return BitConverter.ToString((byte[])o);
            if (o is IEnumerable)
                return "[" + string.Join("; ", ((IEnumerable)o).Cast<object>().Select(Dump)) + "]";
            return "{" + string.Join(", ", o.GetType().GetProperties().Select(p => p.Name + "=" + Dump(p.GetValue(o)))) + "}";
        }

        private static string Usage(MethodInfo op) => Name(op) + string.Concat(op.GetParameters().Select(p => " <" + p.Name + ":" + (p.ParameterType.IsGenericType ? "List<" + p.ParameterType.GetGenericArguments()[0].Name + ">" : p.ParameterType.Name) + ">"));

        private static void Help()
        {
            Console.WriteLine(@"Commands call the agent back, one per ICallBackEvtelinNetworkAgent operation, one word per argument:
null, a plain value, a list as items split by ';', a class as Name=value pairs split by ',', e.g.
  snmpget 127.0.0.1 1.3.6.1.2.1.1.5.0 CommunityRead=public,ProtocolVersion=2,Port=161 3000
Commands are queued; each agent call into this server runs the oldest one, as a Mono service host
can call an agent back only during a call. Under Mono a connected agent asks the server time every
ReconnectTime seconds (the first time 10 s after it connects): a command runs at the next keep-alive.
A command must end within the agent's ReconnectTime and ConnectionTimeout: mind its own timeouts.
disconnect: the agent drops the link before it answers, so the call ends in a timeout here.
Start with 'noid' to leave first-time agents without an ID (give one later with setnetworkagentid).
Also: help, quit.");
            foreach (MethodInfo op in Operations)
                Console.WriteLine("  " + Usage(op));
        }

        /// <summary>mono ManagementServer.exe [address] [port] [noid]; noid leaves first-time agents without an ID.</summary>
        public static void Main(string[] args)
        {
            AssignID = !args.Contains("noid");
            args = args.Where(a => a != "noid").ToArray();
            Start(args.Length > 0 ? args[0] : "127.0.0.1", args.Length > 1 ? int.Parse(args[1]) : 3898);
            Help();
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                try
                {
                    if (line.Trim() == "help")
                        Help();
                    else if (line.Trim() != "")
                        Command(line);
                }
                catch (Exception ex)
                {
                    Print(ex.Message);
                }
            }
            if (line == null)
                Thread.Sleep(Timeout.Infinite);
            Stop();
        }
    }
}
