// Stand-in for the GameMaker game runner, which loads both parts and can't be had here: it does the
// runner's part and no more. It registers its own four callbacks with both parts, calls the public
// static methods named on standard input, one `Class.Method argument` a line, and prints what they
// return and the async events that the background calls send back.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Newtonsoft.Json;

namespace Host
{
    public static class Runner
    {
        // The maps that the parts create, by number, and each map whose async event has fired.
        public static readonly ConcurrentDictionary<int, ConcurrentDictionary<string, object>> Maps = new();
        public static readonly BlockingCollection<ConcurrentDictionary<string, object>> Events = new();
        private static int lastMap;

        // Plain unmanaged functions, as the runner's are: a pointer made from a delegate would be
        // handed back to the parts as that delegate, of a type that isn't theirs. Strings come as
        // the parts' delegates marshal them, and bool as a four-byte number.
        [UnmanagedCallersOnly]
        private static void EventPreformAsync(int map, int event_type)
        {
            ConcurrentDictionary<string, object> fired = Maps[map];
            Console.WriteLine("event " + event_type + ": " + JsonConvert.SerializeObject(fired, Formatting.None));
            Events.Add(fired);
        }

        [UnmanagedCallersOnly]
        private static int DsMapCreate(int n)
        {
            int map = Interlocked.Increment(ref lastMap);
            Maps[map] = new ConcurrentDictionary<string, object>();
            return map;
        }

        [UnmanagedCallersOnly]
        private static int DsMapAddDouble(int map, IntPtr key, double value)
        {
            return Maps[map].TryAdd(Marshal.PtrToStringAnsi(key), value) ? 1 : 0;
        }

        [UnmanagedCallersOnly]
        private static int DsMapAddString(int map, IntPtr key, IntPtr value)
        {
            return Maps[map].TryAdd(Marshal.PtrToStringAnsi(key), Marshal.PtrToStringAnsi(value)) ? 1 : 0;
        }

        public static unsafe void RegisterCallbacks()
        {
            char* async = (char*)(delegate* unmanaged<int, int, void>)&EventPreformAsync;
            char* create = (char*)(delegate* unmanaged<int, int>)&DsMapCreate;
            char* addNumber = (char*)(delegate* unmanaged<int, IntPtr, double, int>)&DsMapAddDouble;
            char* addString = (char*)(delegate* unmanaged<int, IntPtr, IntPtr, int>)&DsMapAddString;
            MiteRix.MiteRix.RegisterCallbacksSQL(async, create, addNumber, addString);
            STT.STT.RegisterCallbacksSTT(async, create, addNumber, addString);
        }

        public static void Main()
        {
            RegisterCallbacks();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    Console.WriteLine(Call(line));
                }
                catch (Exception e)
                {
                    Console.WriteLine((e is TargetInvocationException ? e.InnerException : e).Message);
                }
            }
        }

        private static object Call(string line)
        {
            string[] call = line.Split(' ', 2);
            string[] name = call[0].Split('.', 2);
            string methodName = name[name.Length - 1];
            Type part = name[0] switch
            {
                "MiteRix" => typeof(MiteRix.MiteRix),
                "STT" => typeof(STT.STT),
                _ => throw new ArgumentException("Unknown class: " + name[0])
            };
            MethodInfo method = part.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static)
                ?? throw new MissingMethodException(part.FullName, methodName);
            object[] arguments = method.GetParameters().Length == 0 ? null : new object[] { call.Length > 1 ? call[1] : "" };
            return method.Invoke(null, arguments);
        }
    }
}
