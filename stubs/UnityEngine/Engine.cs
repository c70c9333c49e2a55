// Stand-in for the Unity engine: logging, preferences, time, maths, resources, JSON and awaitable operations.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.UIElements;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in this dictionary for the life of the process, whereas Unity's
        /// PlayerPrefs persist between runs.
        /// </summary>
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue)
        {
            return values.TryGetValue(key, out object value) ? (int)value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value;
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }

        /// <summary>
        /// This does nothing in this stub, while Unity's Save writes the preferences to disk.
        /// </summary>
        public static void Save()
        {
        }
    }

    public static class Application
    {
        public static void Quit()
        {
            // This only sets a flag that the test player reads, whereas Unity's Quit ends the
            // running player.
            Player.HasQuit = true;
        }
    }

    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        /// <summary>
        /// This gives the seconds since this class's stopwatch started, read afresh at each access,
        /// while Unity's Time.time holds the start of the current frame and does not change within
        /// it.
        /// </summary>
        public static float time => (float)clock.Elapsed.TotalSeconds;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);

        public static Vector2 operator -(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x - b.x, a.y - b.y);
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public bool Contains(Vector2 point)
        {
            return point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
        }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }
    }

    public static class Resources
    {
        // Reads Resources/<path>.uxml beside the running program.
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".uxml");
            // Other types and missing files give null, while Unity's Resources.Load finds assets
            // of any type.
            return typeof(T) == typeof(VisualTreeAsset) && File.Exists(file) ? (T)(Object)new VisualTreeAsset(file) : null;
        }
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            Converters = { new NullAsZero() }
        };

        public static string ToJson(object obj)
        {
            return JsonSerializer.Serialize(obj, obj.GetType(), options);
        }

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, options);
        }

        // As Unity's, a null read into an int field leaves it 0.
        private sealed class NullAsZero : JsonConverter<int>
        {
            public override bool HandleNull => true;

            public override int Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                return reader.TokenType == JsonTokenType.Null ? 0 : reader.GetInt32();
            }

            public override void Write(Utf8JsonWriter writer, int value, JsonSerializerOptions options)
            {
                writer.WriteNumberValue(value);
            }
        }
    }

    public class AsyncOperation
    {
        private readonly Task task;

        internal AsyncOperation(Task task)
        {
            this.task = task;
        }

        public Awaiter GetAwaiter()
        {
            return new Awaiter(task);
        }

        // Resumes on the thread whose SynchronizationContext awaited it: the main thread.
        public readonly struct Awaiter : INotifyCompletion
        {
            private readonly Task task;

            internal Awaiter(Task task)
            {
                this.task = task;
            }

            public bool IsCompleted => task.IsCompleted;

            public void OnCompleted(Action continuation)
            {
                SynchronizationContext context = SynchronizationContext.Current;
                task.ContinueWith(_ =>
                {
                    if (context != null)
                    {
                        context.Post(state => continuation(), null);
                    }
                    else
                    {
                        continuation();
                    }
                }, TaskScheduler.Default);
            }

            public void GetResult()
            {
            }
        }
    }
}
