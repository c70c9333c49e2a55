// Stand-in for the Unity player, the host's part: runs frames on the calling thread, with a main-thread
// SynchronizationContext, and takes text commands: show, click, type, drag, quit.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine.Networking;
using UnityEngine.UIElements;

namespace UnityEngine
{
    public static class Player
    {
        private static readonly MainThreadContext context = new MainThreadContext();
        private static readonly List<(MonoBehaviour owner, IEnumerator routine, float resumeAt)> routines = new List<(MonoBehaviour, IEnumerator, float)>();

        public static bool HasQuit { get; internal set; }

        // Runs frames until Application.Quit, quit or the end of standard input; one command a line.
        public static void Run()
        {
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            Console.WriteLine("Komutlar: show | click NE | type NE METİN | drag NE DX DY | quit");
            while (!HasQuit && !lines.IsCompleted)
            {
                Frame();
                if (lines.TryTake(out string line, 16))
                {
                    Settle();
                    if (line.Trim() == "quit")
                    {
                        break;
                    }
                    Command(line.Trim());
                }
            }
        }

        private static void Command(string line)
        {
            string[] words = line.Split(' ', 2);
            string rest = words.Length > 1 ? words[1] : "";
            try
            {
                switch (words[0])
                {
                    case "show":
                        Console.Write(Screen());
                        break;
                    case "click":
                        Click(rest);
                        break;
                    case "type":
                        string[] field = rest.Split(' ', 2);
                        Type(field[0], field.Length > 1 ? field[1] : "");
                        break;
                    case "drag":
                        string[] drag = rest.Split(' ');
                        Drag(string.Join(" ", drag.SkipLast(2)), float.Parse(drag[^2]), float.Parse(drag[^1]));
                        break;
                    case "":
                        break;
                    default:
                        Console.WriteLine("Bilinmeyen komut: " + words[0]);
                        break;
                }
            }
            catch (Exception e) when (e is InvalidOperationException || e is FormatException || e is IndexOutOfRangeException)
            {
                Console.WriteLine(e.Message);
            }
        }

        // One frame: the posts queued before it, Start and Update of each enabled component, coroutines.
        public static void Frame()
        {
            OnMain(() =>
            {
                context.RunPending();
                foreach (GameObject gameObject in Snapshot())
                {
                    foreach (Component component in gameObject.Snapshot())
                    {
                        if (!component.enabledNow || !gameObject.activeInHierarchy)
                        {
                            continue;
                        }
                        // Each component gets Start just before its own first Update, so an
                        // earlier component's Update can run before a later one's Start; Unity
                        // runs a frame's pending Start calls before its Update calls.
                        if (!component.started)
                        {
                            component.started = true;
                            component.Send("Start");
                        }
                        if (component.enabledNow)
                        {
                            component.Send("Update");
                        }
                    }
                }
                var due = routines.Where(r => Time.time >= r.resumeAt).ToList();
                routines.RemoveAll(r => due.Contains(r));
                foreach (var (owner, routine, _) in due)
                {
                    Resume(owner, routine);
                }
            });
        }

        // Frames until the condition holds or the time runs out.
        public static bool WaitUntil(Func<bool> condition, float seconds = 5f)
        {
            float end = Time.time + seconds;
            while (!condition())
            {
                if (Time.time > end)
                {
                    return false;
                }
                Frame();
                Thread.Sleep(10);
            }
            return true;
        }

        // Frames until no web request has been running for a few frames.
        public static void Settle()
        {
            int quiet = 0;
            WaitUntil(() => (quiet = UnityWebRequest.inFlight == 0 ? quiet + 1 : 0) > 5);
        }

        public static void Click(string what)
        {
            VisualElement element = Find(what);
            if (!element.enabledInHierarchy)
            {
                throw new InvalidOperationException("Etkin değil: " + what);
            }
            Vector2 centre = Centre(element);
            OnMain(() =>
            {
                element.Dispatch(new PointerDownEvent { position = centre });
                Captured(element).Dispatch(new PointerUpEvent { position = centre });
                element.Dispatch(new ClickEvent());
                (element as Button)?.Click();
            });
        }

        public static void Type(string what, string text)
        {
            VisualElement element = Find(what);
            OnMain(() =>
            {
                if (element is TextField field)
                {
                    field.value = text;
                }
                else if (element is DropdownField dropdown && dropdown.choices.Contains(text))
                {
                    dropdown.value = text;
                }
                else
                {
                    throw new InvalidOperationException("Yazılamaz: " + what + " " + text);
                }
            });
        }

        public static void Drag(string what, float dx, float dy)
        {
            VisualElement element = Find(what);
            Vector2 start = Centre(element);
            var end = new Vector2(start.x + dx, start.y + dy);
            OnMain(() =>
            {
                element.Dispatch(new PointerDownEvent { position = start });
                Captured(element).Dispatch(new PointerMoveEvent { position = end });
                Captured(element).Dispatch(new PointerUpEvent { position = end });
            });
        }

        // The screen as text: each displayed element, indented by depth.
        public static string Screen()
        {
            var text = new StringBuilder();
            foreach (VisualElement element in Root()?.Children() ?? Enumerable.Empty<VisualElement>())
            {
                Print(element, 0, text);
            }
            return text.ToString();
        }

        // Destroys each object not kept by DontDestroyOnLoad.
        public static void UnloadScene()
        {
            foreach (GameObject gameObject in Snapshot().Where(g => !g.kept))
            {
                Object.Destroy(gameObject);
            }
            routines.Clear();
            VisualElement.captures.Clear();
            HasQuit = false;
        }

        internal static void Resume(MonoBehaviour owner, IEnumerator routine)
        {
            bool running = false;
            try
            {
                running = owner != null && owner.gameObject.activeInHierarchy && OnMain(routine.MoveNext);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            if (running)
            {
                // Only WaitForSeconds delays here: any other yielded value, a nested coroutine or
                // a WaitUntil included, counts as no wait, while Unity would wait on it.
                float wait = routine.Current is WaitForSeconds delay ? delay.seconds : 0f;
                routines.Add((owner, routine, Time.time + wait));
            }
        }

        private static void Print(VisualElement element, int depth, StringBuilder text)
        {
            if (element.style.display.value == DisplayStyle.None)
            {
                return;
            }
            text.Append(new string(' ', depth * 2)).Append(element.GetType().Name);
            if (!string.IsNullOrEmpty(element.name))
            {
                text.Append(" #").Append(element.name);
            }
            string shown = element is TextField field && field.isPasswordField ? new string('*', field.value.Length) : Text(element);
            if (shown != null)
            {
                text.Append(" \"").Append(shown.Replace("\n", "\\n")).Append('"');
            }
            if (element is DropdownField dropdown)
            {
                text.Append(" [").Append(string.Join(" | ", dropdown.choices)).Append(']');
            }
            if (!element.enabledInHierarchy)
            {
                text.Append(" [disabled]");
            }
            if (element.style.position.value == Position.Absolute)
            {
                text.Append($" @{element.worldBound.x},{element.worldBound.y}");
            }
            text.AppendLine();
            foreach (VisualElement child in element.Children())
            {
                Print(child, depth + 1, text);
            }
        }

        private static string Text(VisualElement element)
        {
            return (element as TextElement)?.text ?? (element as TextField)?.value ?? (element as DropdownField)?.value;
        }

        // By name, else by text; "#N" at the end takes the Nth match; the front-most window first.
        private static VisualElement Find(string what)
        {
            int n = 1;
            Match numbered = Regex.Match(what, @"^(.*?)\s*#(\d+)$");
            if (numbered.Success)
            {
                what = numbered.Groups[1].Value;
                n = int.Parse(numbered.Groups[2].Value);
            }
            var shown = (Root()?.Children().Reverse() ?? Enumerable.Empty<VisualElement>()).SelectMany(Displayed).ToList();
            var matches = shown.Where(e => e.name == what).ToList();
            if (matches.Count == 0)
            {
                matches = shown.Where(e => Text(e) == what).ToList();
            }
            return matches.Count >= n ? matches[n - 1] : throw new InvalidOperationException("Bulunamadı: " + what);
        }

        private static IEnumerable<VisualElement> Displayed(VisualElement element)
        {
            if (element.style.display.value == DisplayStyle.None)
            {
                return Enumerable.Empty<VisualElement>();
            }
            return element.Children().SelectMany(Displayed).Prepend(element);
        }

        private static VisualElement Root()
        {
            return Object.FindFirstObjectByType<UIDocument>()?.rootVisualElement;
        }

        private static Vector2 Centre(VisualElement element)
        {
            Rect box = element.worldBound;
            return new Vector2(box.x + box.width / 2, box.y + box.height / 2);
        }

        private static VisualElement Captured(VisualElement element)
        {
            return VisualElement.captures.TryGetValue(0, out VisualElement captured) ? captured : element;
        }

        private static GameObject[] Snapshot()
        {
            lock (Object.scene)
            {
                return Object.scene.ToArray();
            }
        }

        private static void OnMain(Action step)
        {
            OnMain(() =>
            {
                step();
                return true;
            });
        }

        private static T OnMain<T>(Func<T> step)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                return step();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly Queue<(SendOrPostCallback callback, object state)> posts = new Queue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (posts)
                {
                    posts.Enqueue((d, state));
                }
            }

            // Only the posts queued before this frame began, so a Task.Yield loop lets frames go on.
            internal void RunPending()
            {
                int count;
                lock (posts)
                {
                    count = posts.Count;
                }
                for (int i = 0; i < count; i++)
                {
                    (SendOrPostCallback callback, object state) post;
                    lock (posts)
                    {
                        post = posts.Dequeue();
                    }
                    try
                    {
                        post.callback(post.state);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e);
                    }
                }
            }
        }
    }
}
