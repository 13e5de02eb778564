// Stand-in for the parts of the Android runtime (Mono.Android) that the head calls: the activity
// the system creates, its attribute, the saved-state bundle, configuration flags and the resource
// id update the generated Resource class runs.
using System;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    /// <summary>A screen of the app. The system (here the launcher) creates it and calls OnCreate.</summary>
    public class Activity
    {
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public void Finish() => IsFinishing = true;
    }

    /// <summary>Declares an activity in the manifest; MainLauncher marks the one the launcher starts.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }
}

namespace Android.OS
{
    /// <summary>State saved by the system between two creations of an activity; null on a first start.</summary>
    public class Bundle
    {
    }
}

namespace Android.Content.PM
{
    /// <summary>Configuration changes an activity handles itself instead of being recreated.</summary>
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>
        /// On a phone this copies the ids of library resources into the app's Resource class.
        /// The stand-in has no compiled resources, so there are no ids to update.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}
