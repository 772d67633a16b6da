// Stand-in for the BepInEx mod loader: a plain stand-in, not the loader. It keeps the plug-in
// attribute, the plug-in base class with its logger, and the folder that plug-ins sit in.
using System;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.Name = Name;
        }

        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(metadata == null ? GetType().Name : metadata.Name);
        }

        protected ManualLogSource Logger { get; }
    }

    public static class Paths
    {
        /// <summary>
        /// The folder of the running program, where the plug-in and its files are copied.
        /// </summary>
        public static string PluginPath
        {
            get { return AppContext.BaseDirectory; }
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data)
        {
            Console.WriteLine($"[Info   :{SourceName}] {data}");
        }
    }
}
