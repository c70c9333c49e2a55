// Stand-in for the Firebase Realtime Database SDK and its service: one in-memory tree for each database
// URL, shared by every app on that URL. Integers come back as long.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Firebase.Database
{
    public sealed class FirebaseDatabase
    {
        private static readonly Dictionary<string, FirebaseDatabase> databases = new Dictionary<string, FirebaseDatabase>();

        internal readonly Dictionary<string, object> tree = new Dictionary<string, object>();
        private readonly List<(string path, EventHandler<ValueChangedEventArgs> handler)> listeners = new List<(string, EventHandler<ValueChangedEventArgs>)>();

        public DatabaseReference RootReference => new DatabaseReference(this, "");

        public static FirebaseDatabase GetInstance(FirebaseApp app)
        {
            lock (databases)
            {
                string url = app.Options.DatabaseUrl.ToString();
                if (!databases.TryGetValue(url, out FirebaseDatabase database))
                {
                    databases[url] = database = new FirebaseDatabase();
                }
                return database;
            }
        }

        internal DataSnapshot Snapshot(string path)
        {
            lock (tree)
            {
                return new DataSnapshot(Normalize(DataSnapshot.Find(tree, path)));
            }
        }

        internal void Set(string path, object value)
        {
            lock (tree)
            {
                string[] keys = Split(path);
                Dictionary<string, object> node = tree;
                foreach (string key in keys.SkipLast(1))
                {
                    if (!(node.TryGetValue(key, out object next) && next is Dictionary<string, object>))
                    {
                        node[key] = next = new Dictionary<string, object>();
                    }
                    node = (Dictionary<string, object>)next;
                }
                value = Normalize(value);
                if (value == null)
                {
                    node.Remove(keys[^1]);
                }
                else
                {
                    node[keys[^1]] = value;
                }
            }
        }

        internal void Listen(string path, EventHandler<ValueChangedEventArgs> handler)
        {
            lock (tree)
            {
                listeners.Add((path, handler));
            }
            // Calls the new handler at once, on the caller's thread; the SDK raises the first
            // event later, once the data has loaded.
            handler(this, new ValueChangedEventArgs(Snapshot(path)));
        }

        internal void Unlisten(string path, EventHandler<ValueChangedEventArgs> handler)
        {
            lock (tree)
            {
                listeners.Remove((path, handler));
            }
        }

        // Tells each listener at, under or above a changed path.
        internal void Changed(IEnumerable<string> paths)
        {
            (string path, EventHandler<ValueChangedEventArgs> handler)[] told;
            lock (tree)
            {
                told = listeners.Where(l => paths.Any(p => Related(l.path, p))).ToArray();
            }
            foreach (var (path, handler) in told)
            {
                handler(this, new ValueChangedEventArgs(Snapshot(path)));
            }
        }

        internal static string Join(string path, string child)
        {
            return string.Join("/", Split(path).Concat(Split(child)));
        }

        internal static string[] Split(string path)
        {
            return (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
        }

        private static bool Related(string a, string b)
        {
            return a == b || a == "" || b == "" || a.StartsWith(b + "/") || b.StartsWith(a + "/");
        }

        // A copy of the value as the database keeps it: nodes as dictionaries, integers as long.
        private static object Normalize(object value)
        {
            switch (value)
            {
                case IDictionary<string, object> node:
                    var copy = new Dictionary<string, object>();
                    foreach (var (key, child) in node)
                    {
                        object kept = Normalize(child);
                        if (kept != null)
                        {
                            copy[key] = kept;
                        }
                    }
                    return copy.Count > 0 ? copy : null;
                case int or long or short or byte:
                    return Convert.ToInt64(value);
                case float or double:
                    double number = Convert.ToDouble(value);
                    return number == Math.Floor(number) ? (object)(long)number : number;
                default:
                    return value;
            }
        }
    }

    public sealed class DatabaseReference
    {
        private readonly FirebaseDatabase database;
        private readonly string path;

        internal DatabaseReference(FirebaseDatabase database, string path)
        {
            this.database = database;
            this.path = path;
        }

        public event EventHandler<ValueChangedEventArgs> ValueChanged
        {
            add => database.Listen(path, value);
            remove => database.Unlisten(path, value);
        }

        public DatabaseReference Child(string pathString)
        {
            return new DatabaseReference(database, FirebaseDatabase.Join(path, pathString));
        }

        public Task<DataSnapshot> GetValueAsync()
        {
            // Completes at once with the in-memory value, while the SDK's task can complete later,
            // after reading from the server.
            return Task.FromResult(database.Snapshot(path));
        }

        // Keys are paths under this reference; a null value deletes.
        public Task UpdateChildrenAsync(IDictionary<string, object> update)
        {
            lock (database.tree)
            {
                foreach (var (key, value) in update)
                {
                    database.Set(FirebaseDatabase.Join(path, key), value);
                }
            }
            database.Changed(update.Keys.Select(key => FirebaseDatabase.Join(path, key)).ToList());
            return Task.CompletedTask;
        }

        public Task<DataSnapshot> RunTransaction(Func<MutableData, TransactionResult> transaction)
        {
            TransactionResult result;
            lock (database.tree)
            {
                // Runs the handler exactly once on the current value, while the SDK may run it
                // several times, first often with null local data, and again on conflict.
                result = transaction(new MutableData { Value = database.Snapshot(path).Value });
                if (result.success)
                {
                    database.Set(path, result.data.Value);
                }
            }
            if (result.success)
            {
                database.Changed(new[] { path });
            }
            return Task.FromResult(database.Snapshot(path));
        }
    }

    public sealed class DataSnapshot
    {
        internal DataSnapshot(object value)
        {
            Value = value;
        }

        public object Value { get; }
        public bool Exists => Value != null;

        public DataSnapshot Child(string path)
        {
            return new DataSnapshot(Find(Value, path));
        }

        internal static object Find(object node, string path)
        {
            foreach (string key in FirebaseDatabase.Split(path))
            {
                if (!(node is Dictionary<string, object> children && children.TryGetValue(key, out node)))
                {
                    return null;
                }
            }
            return node;
        }
    }

    public sealed class ValueChangedEventArgs : EventArgs
    {
        internal ValueChangedEventArgs(DataSnapshot snapshot)
        {
            Snapshot = snapshot;
        }

        public DataSnapshot Snapshot { get; }
        /// <summary>
        /// Always null in this stub, since no listen here is ever cancelled; the SDK sets it when a
        /// listen fails.
        /// </summary>
        public DatabaseError DatabaseError { get; }
    }

    public sealed class DatabaseError
    {
        public string Message { get; }
    }

    public sealed class MutableData
    {
        public object Value { get; set; }
    }

    public sealed class TransactionResult
    {
        internal bool success;
        internal MutableData data;

        public static TransactionResult Success(MutableData resultData)
        {
            return new TransactionResult { success = true, data = resultData };
        }

        public static TransactionResult Abort()
        {
            return new TransactionResult();
        }
    }
}
