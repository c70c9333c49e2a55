// Stand-in for the Firebase SDK's app (namespace Firebase): apps made from options, dependencies present.
using System;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available
    }

    public sealed class AppOptions
    {
        public Uri DatabaseUrl { get; set; }
    }

    public sealed class FirebaseApp : IDisposable
    {
        private FirebaseApp(AppOptions options)
        {
            Options = options;
        }

        public static FirebaseApp DefaultInstance { get; private set; }
        public AppOptions Options { get; }

        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            // Reports Available without any check, while the SDK can also report missing or
            // outdated dependencies.
            return Task.FromResult(DependencyStatus.Available);
        }

        public static FirebaseApp Create(AppOptions options)
        {
            return DefaultInstance = new FirebaseApp(options);
        }

        public void Dispose()
        {
            if (DefaultInstance == this)
            {
                DefaultInstance = null;
            }
        }
    }
}
