// The Windows stand-in's own machinery, written for this project (no Windows runtime exists on Linux):
// the one UI thread, the console that stands for the user's hands and voice, and the printed output.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.UI.Xaml;

namespace StandIn
{
    // The one UI thread: a single-threaded SynchronizationContext loop. Every event, continuation and
    // dispatcher call runs on it. Async void methods count as running operations until they end.
    internal static class UiThread
    {
        private sealed class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback callback, object state)
            {
                // The base class queues to the thread pool; here every post runs on the one UI
                // thread, in order.
                Enqueue(() => callback(state), state);
            }

            public override void Send(SendOrPostCallback callback, object state)
            {
                // Called on the UI thread itself, the callback runs at once, because waiting there
                // for the queue would never return.
                if (Thread.CurrentThread == thread)
                {
                    callback(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                Enqueue(() => { try { callback(state); } finally { done.Set(); } });
                done.Wait();
            }

            public override void OperationStarted()
            {
                // The base class does nothing here; this count is what keeps IsIdle false while an
                // async void method runs.
                Interlocked.Increment(ref operations);
            }

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref operations);
            }

            public override SynchronizationContext CreateCopy()
            {
                // The base class returns a new context; every copy must be this one so that it
                // still posts to the loop.
                return this;
            }
        }

        private static readonly BlockingCollection<(Action Action, object Resumes)> queue = new BlockingCollection<(Action, object)>();
        private static readonly Context context = new Context();
        private static Thread thread;
        private static int operations;
        private static int pending;
        private static volatile bool exiting;
        private static volatile bool polling;
        private static readonly Dictionary<object, (int Point, DateTime Since)> awaiting = new Dictionary<object, (int, DateTime)>();

        // The program polls: the last thing run resumed an async method that awaits again where it was, after
        // a wait there longer than a moment (a loop that waits for the user, not a pause in work for the screen)
        public static bool IsPolling => polling;

        public static bool IsIdle => Volatile.Read(ref pending) == 0 && Volatile.Read(ref operations) == 0;

        public static bool IsQueueEmpty => Volatile.Read(ref pending) == 0;

        public static bool IsCurrent => Thread.CurrentThread == thread;

        public static void Enqueue(Action action, object resumes = null)
        {
            Interlocked.Increment(ref pending);
            queue.Add((action, resumes));
        }

        // Where an async method awaits: the state of its state machine (-1 running, -2 done); -1 for no method
        private static int AwaitPoint(object method)
        {
            object machine = method?.GetType().GetField("StateMachine")?.GetValue(method);
            return machine?.GetType().GetField("<>1__state")?.GetValue(machine) is int point ? point : -1;
        }

        // Runs the loop on the calling thread until Exit; an exception that nothing handles is raised as
        // Application.UnhandledException and, when that does not handle it, ends the program as a crash.
        public static void Run(Action start)
        {
            thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(context);
            Enqueue(start);
            Console.Start();

            foreach ((Action action, object resumes) in queue.GetConsumingEnumerable())
            {
                object method = (resumes as Delegate)?.Target;
                int point = AwaitPoint(method);
                bool waited = method != null && awaiting.TryGetValue(method, out var since) && since.Point == point && (DateTime.UtcNow - since.Since).TotalMilliseconds >= 80;
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    if (!Application.RaiseUnhandledException(exception))
                    {
                        Output.Flush();
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception).Throw();
                    }
                }
                finally
                {
                    int now = AwaitPoint(method);
                    polling = waited && now == point;
                    if (now >= 0)
                        awaiting[method] = (now, DateTime.UtcNow);
                    else if (method != null)
                        awaiting.Remove(method);
                    Interlocked.Decrement(ref pending);
                }
                if (exiting && queue.Count == 0)
                    break;
            }
            Output.Flush();
        }

        public static void Exit()
        {
            exiting = true;
            queue.Add((() => { }, null));
            Interlocked.Increment(ref pending);
        }
    }

    // What the program prints.
    internal static class Output
    {
        private static readonly object gate = new object();

        public static DateTime LastWrite { get; private set; } = DateTime.UtcNow;

        public static void WriteLine(string text)
        {
            lock (gate)
            {
                LastWrite = DateTime.UtcNow;
                System.Console.Out.WriteLine(text);
                System.Console.Out.Flush();
            }
        }

        public static void Flush()
        {
            lock (gate)
                System.Console.Out.Flush();
        }
    }

    // The console: its input lines are the user's hands and voice. An open dialog or picker takes the
    // next line as its answer; a line that is no command is an answer that waits for its dialog or picker;
    // commands run when the program waits for the user, never while it works.
    internal static class Console
    {
        private const int Patience = 1000; // ms between commands while the program waits in a task: speech, a run, a polling loop
        private const int Silence = 35000; // ms without output after which, at the end of input, a program that only waits ends

        private static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        private static readonly string[] verbs = { "tap", "doubletap", "type", "select", "slide", "say", "resize", "show" };
        private static readonly ConcurrentQueue<TaskCompletionSource<string>> answers = new ConcurrentQueue<TaskCompletionSource<string>>();
        private static volatile bool ended;
        private static int waits;

        // The stand-in's waits for the user that are under way: speech playing, the display kept active for a run
        public static void Waits(int change)
        {
            Interlocked.Add(ref waits, change);
        }

        // Raised on the UI thread for each "say PHRASE" line: what the microphone hears.
        public static event Action<string> Heard;

        // The user's next input line, as the answer of a dialog or picker; null at the end of input.
        public static Task<string> ReadAnswerAsync()
        {
            var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            answers.Enqueue(answer);
            return answer.Task;
        }

        public static void Start()
        {
            new Thread(Read) { IsBackground = true, Name = "console input" }.Start();
            new Thread(Pump) { IsBackground = true, Name = "console pump" }.Start();
        }

        private static void Read()
        {
            string line;
            while ((line = System.Console.In.ReadLine()) != null)
                lines.Enqueue(line);
            ended = true;
        }

        private static void Pump()
        {
            DateTime lastCommand = DateTime.UtcNow;
            DateTime idleSince = DateTime.MaxValue;

            while (true)
            {
                Thread.Sleep(10);

                if (!answers.IsEmpty && UiThread.IsQueueEmpty)
                {
                    if (lines.TryDequeue(out string answer) || ended && lines.IsEmpty)
                    {
                        answers.TryDequeue(out var waiting);
                        if (answer != null)
                            Output.WriteLine("> " + answer);
                        waiting.TrySetResult(answer);
                        lastCommand = DateTime.UtcNow;
                    }
                    continue;
                }

                bool idle = UiThread.IsIdle;
                idleSince = idle ? (idleSince == DateTime.MaxValue ? DateTime.UtcNow : idleSince) : DateTime.MaxValue;
                bool settled = idle && (DateTime.UtcNow - idleSince).TotalMilliseconds >= 30;
                bool waitsForUser = UiThread.IsQueueEmpty && (Volatile.Read(ref waits) > 0 || UiThread.IsPolling);
                bool patient = waitsForUser && (DateTime.UtcNow - lastCommand).TotalMilliseconds >= Patience;

                bool answerWaits = lines.TryPeek(out string next) && !IsCommand(next);
                if (!lines.IsEmpty && !answerWaits && (settled || patient))
                {
                    lines.TryDequeue(out string command);
                    lastCommand = DateTime.UtcNow;
                    idleSince = DateTime.MaxValue;
                    UiThread.Enqueue(() => Run(command));
                }
                else if (ended && (lines.IsEmpty || answerWaits) && answers.IsEmpty && (settled ||
                    (DateTime.UtcNow - Output.LastWrite).TotalMilliseconds >= Silence && (DateTime.UtcNow - lastCommand).TotalMilliseconds >= Silence))
                {
                    UiThread.Enqueue(() => Application.Current?.Exit());
                    return;
                }
            }
        }

        private static bool IsCommand(string line)
        {
            string text = line.Trim();
            return text.StartsWith("#") || verbs.Contains(text.Split(' ')[0].ToLowerInvariant());
        }

        // Runs one command line: tap, doubletap, type, select, slide, say, resize or show.
        private static void Run(string line)
        {
            Output.WriteLine("> " + line);
            string text = line.Trim();
            if (text.StartsWith("#"))
                return;

            string[] parts = text.Split(' ', 2);
            string verb = parts[0].ToLowerInvariant();
            string rest = parts.Length > 1 ? parts[1].Trim() : "";

            if (verb == "say")
            {
                Heard?.Invoke(rest);
                return;
            }
            if (verb == "resize")
            {
                // The user drags the window to WIDTH HEIGHT: the page is laid out at that size
                string[] size = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (Window.Current?.Content is Windows.UI.Xaml.Controls.ContentControl { Content: FrameworkElement page })
                {
                    page.StandInWidth = double.Parse(size[0], CultureInfo.InvariantCulture);
                    page.StandInHeight = double.Parse(size[1], CultureInfo.InvariantCulture);
                    page.RaiseSizeChanged();
                }
                return;
            }

            string[] target = rest.Split(' ', 2);
            string argument = target.Length > 1 ? target[1] : "";
            object element = Find(target[0], out bool shown);
            if (element == null)
            {
                Output.WriteLine($"There is no element '{target[0]}' to {verb}.");
                return;
            }
            if (!shown && verb != "show")
            {
                Output.WriteLine($"{target[0]} is not shown.");
                return;
            }
            if (element is Windows.UI.Xaml.Controls.Control control && !control.IsEnabled && verb != "show")
            {
                Output.WriteLine($"{target[0]} is not enabled.");
                return;
            }
            if (element is not FrameworkElement frameworkElement)
            {
                Output.WriteLine($"{target[0]}: {element}");
                return;
            }

            switch (verb)
            {
                case "tap": frameworkElement.StandInTap(); break;
                case "doubletap": frameworkElement.StandInDoubleTap(); break;
                case "type": frameworkElement.StandInType(argument.Replace("\\n", "\r")); break;
                case "select": frameworkElement.StandInSelect(argument); break;
                case "slide": frameworkElement.StandInSlide(double.Parse(argument, CultureInfo.InvariantCulture)); break;
                case "show": Output.WriteLine($"{target[0]}: {frameworkElement.StandInShow()}"); break;
            }
        }

        // The element of that name, or "NAME[INDEX]", the item at that index in a list; "NAME[INDEX][INNER]"
        // is the element at that index inside the item. It is shown unless it, or an element it lies in, is
        // collapsed, or it lies in a closed popup (a menu flyout's items lie in the button that opens it).
        private static object Find(string name, out bool shown)
        {
            string[] indexes = name.Split('[');
            (object found, shown) = Descendants(Window.Current?.Content, true).FirstOrDefault(element => (element.Item1 as FrameworkElement)?.Name == indexes[0]);
            foreach (string index in indexes.Skip(1))
            {
                found = (found as FrameworkElement)?.StandInItem(int.Parse(index.TrimEnd(']'), CultureInfo.InvariantCulture));
                shown = shown && !(found is UIElement { Visibility: Visibility.Collapsed });
            }
            return found;
        }

        private static IEnumerable<(object, bool)> Descendants(object root, bool shown)
        {
            if (root == null)
                yield break;
            shown = shown && !(root is UIElement { Visibility: Visibility.Collapsed });
            yield return (root, shown);
            if (root is FrameworkElement element)
            {
                foreach (object child in element.StandInChildren())
                    foreach (var descendant in Descendants(child, shown && !(root is Windows.UI.Xaml.Controls.Primitives.Popup { IsOpen: false })))
                        yield return descendant;
            }
        }
    }
}
