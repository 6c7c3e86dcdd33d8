// Stand-in for Firebase (Firebase, Firebase.DynamicLinks, Firebase.Extensions): dependencies are always
// available, the host's `link` command delivers a received dynamic link, and task continuations can
// run on the loop's thread.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Stubs;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public class FirebaseApp
    {
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            return Task.FromResult(DependencyStatus.Available);
        }
    }
}

namespace Firebase.DynamicLinks
{
    public class ReceivedDynamicLink
    {
        public Uri Url { get; internal set; }
    }

    public class ReceivedDynamicLinkEventArgs : EventArgs
    {
        public ReceivedDynamicLink ReceivedDynamicLink { get; internal set; }
    }

    /// <summary>
    /// A link opened before anyone subscribes is held, as the link that launched the app is, and
    /// handed to the first handler. Handlers run on the loop's thread.
    /// </summary>
    public static class DynamicLinks
    {
        class State
        {
            public EventHandler<ReceivedDynamicLinkEventArgs> handlers;
            public List<string> held = new List<string>();
        }

        public static event EventHandler<ReceivedDynamicLinkEventArgs> DynamicLinkReceived
        {
            add
            {
                World world = World.Current;
                world.Post(() =>
                {
                    State state = world.Service<State>();
                    state.handlers += value;
                    foreach (string url in state.held)
                    {
                        Raise(state, url);
                    }
                    state.held.Clear();
                });
            }
            remove
            {
                World world = World.Current;
                world.Post(() => world.Service<State>().handlers -= value);
            }
        }

        /// <summary>
        /// The device opens a link (the host's `link` command).
        /// </summary>
        public static void Open(string url)
        {
            World world = World.Current;
            world.Post(() =>
            {
                State state = world.Service<State>();
                if (state.handlers == null)
                {
                    state.held.Add(url);
                }
                else
                {
                    Raise(state, url);
                }
            });
        }

        /// <summary>
        /// A long dynamic link carries its deep link in the "link" parameter; that is what arrives.
        /// </summary>
        static void Raise(State state, string url)
        {
            Uri uri = new Uri(url);
            foreach (string pair in uri.Query.TrimStart('?').Split('&'))
            {
                if (pair.StartsWith("link="))
                {
                    url = Uri.UnescapeDataString(pair.Substring(5));
                }
            }
            var args = new ReceivedDynamicLinkEventArgs() { ReceivedDynamicLink = new ReceivedDynamicLink() { Url = new Uri(url) } };
            state.handlers(null, args);
        }
    }
}

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        /// <summary>
        /// Runs the continuation on the loop's thread, in the first frame after the task ends.
        /// </summary>
        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
        {
            World world = World.Current;
            return task.ContinueWith(t => world.Post(() => continuation(t)));
        }
    }
}
