// Stand-in for Unity's player loop (Unity is the host and is not rebuilt here): runs frames on one
// thread (queued input, Start, Update, coroutines) under a TaskScheduler of its own, so that
// tasks' ContinueWith callbacks come back on the loop in a later frame, as on Unity's main thread.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Host
    {
        public const float frameTime = 0.02f;
        public static Action scene;
        internal static bool loading;
        public static event Action frame;
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        static readonly LoopScheduler scheduler = new LoopScheduler();
        static readonly List<Action> posted = new List<Action>();

        public static void post(Action a)
        {
            lock (posted)
            {
                posted.Add(a);
            }
        }

        // Unity logs what a script throws and goes on.
        internal static void safe(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
        }

        // Runs a now on the loop's scheduler (TaskScheduler.Current is the loop's).
        public static void call(Action a)
        {
            scheduler.run(new Task(a));
        }

        // Builds the scene anew: every object and coroutine of the old one is gone.
        public static void load()
        {
            behaviours.Clear();
            coroutines.Clear();
            loading = true;
            try
            {
                scene?.Invoke();
            }
            finally
            {
                loading = false;
            }
        }

        static void runFrame(float dt)
        {
            Time.advance(dt);
            Coroutine[] running = coroutines.ToArray();
            call(() =>
            {
                List<Action> now;
                lock (posted)
                {
                    now = new List<Action>(posted);
                    posted.Clear();
                }
                now.ForEach(a => safe(a));
                scheduler.runQueued();
                safe(() => frame?.Invoke());
                foreach (MonoBehaviour b in behaviours.ToArray())
                {
                    if (b.gameObject.activeSelf && behaviours.Contains(b))
                    {
                        b.frameUpdate();
                    }
                }
                foreach (Coroutine c in running)
                {
                    if (coroutines.Contains(c))
                    {
                        c.step();
                    }
                }
            });
        }

        // Tests: steps the stand-in's clock by frames.
        public static void step(float seconds)
        {
            for (int frames = (int)Math.Round(seconds / frameTime); frames > 0; frames--)
            {
                runFrame(frameTime);
            }
        }

        // The start: frames in real time until quit says so.
        public static void run(Func<bool> quit)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            double last = 0;
            while (!quit())
            {
                Thread.Sleep(TimeSpan.FromSeconds(frameTime));
                double now = clock.Elapsed.TotalSeconds;
                runFrame((float)(now - last));
                last = now;
            }
        }

        class LoopScheduler : TaskScheduler
        {
            readonly List<Task> queued = new List<Task>();

            public void run(Task t)
            {
                if (t.Status == TaskStatus.Created)
                {
                    t.RunSynchronously(this);
                }
                else
                {
                    TryExecuteTask(t);
                }
                if (t.IsFaulted)
                {
                    Debug.Log(t.Exception.InnerException);
                }
            }

            public void runQueued()
            {
                Task[] now;
                lock (queued)
                {
                    now = queued.ToArray();
                    queued.Clear();
                }
                foreach (Task t in now)
                {
                    run(t);
                }
            }

            protected override void QueueTask(Task task)
            {
                lock (queued)
                {
                    queued.Add(task);
                }
            }

            protected override bool TryExecuteTaskInline(Task task, bool wasQueued)
            {
                return TryExecuteTask(task);
            }

            protected override IEnumerable<Task> GetScheduledTasks()
            {
                lock (queued)
                {
                    return queued.ToArray();
                }
            }
        }
    }
}
