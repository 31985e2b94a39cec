// Stand-in for the Android host: the one UI thread (Looper), Handler, Build and Bundle.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public class Bundle { }

    public static class Build
    {
        public static class VERSION
        {
            public static string Sdk = "19";
        }
    }

    /// <summary>The main looper: one thread that runs everything posted to the UI in order.</summary>
    public static class Looper
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly Thread thread;
        static int pending;

        static Looper()
        {
            thread = new Thread(() =>
            {
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception e) { Console.Error.WriteLine("UI thread: " + e); }
                    finally { Interlocked.Decrement(ref pending); }
                }
            }) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public static bool IsMainThread => Thread.CurrentThread == thread;

        public static void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public static void Run(Action action)
        {
            if (IsMainThread) { action(); return; }
            using var done = new ManualResetEventSlim();
            Exception error = null;
            Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            done.Wait();
            if (error != null) throw error;
        }

        /// <summary>Waits until the UI thread and the services' workers have nothing left to do.</summary>
        public static void Idle()
        {
            for (int i = 0; i < 2000 && (Volatile.Read(ref pending) > 0 || Android.App.IntentService.Running > 0); i++)
                Thread.Sleep(5);
        }
    }

    public class Handler
    {
        public bool Post(Action action)
        {
            Looper.Post(action);
            return true;
        }
    }
}
