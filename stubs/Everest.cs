// Stand-in for the Everest mod loader: module registration, logging and custom map entities.
using System.Reflection;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod {
    public enum LogLevel { Verbose, Debug, Info, Warn, Error }

    public static class Logger {
        private static readonly Dictionary<string, LogLevel> Levels = [];
        public static void SetLogLevel(string tag, LogLevel level) => Levels[tag] = level;

        public static void Log(LogLevel level, string tag, string message) {
            if (level >= Levels.GetValueOrDefault(tag)) Console.WriteLine($"({level}) [{tag}] {message}");
        }
    }

    public class EverestModuleSettings { }
    public class EverestModuleSession { }
    public class EverestModuleSaveData { }

    public abstract class EverestModule {
        public abstract Type SettingsType { get; }
        public abstract Type SessionType { get; }
        public abstract Type SaveDataType { get; }
        public EverestModuleSettings _Settings;
        public EverestModuleSession _Session;
        public EverestModuleSaveData _SaveData;
        public abstract void Load();
        public abstract void Unload();
    }

    public static class Everest {
        private static readonly List<EverestModule> Modules = [];

        public static void Register(EverestModule module) {
            module._Settings = (EverestModuleSettings) Activator.CreateInstance(module.SettingsType);
            module._Session = (EverestModuleSession) Activator.CreateInstance(module.SessionType);
            module._SaveData = (EverestModuleSaveData) Activator.CreateInstance(module.SaveDataType);
            Modules.Add(module);
            module.Load();
        }

        // Builds a map entity through the (EntityData, Vector2) constructor of the mods' type whose [CustomEntity] lists its name.
        public static Entity LoadCustomEntity(EntityData data, Vector2 offset) => (Entity) Activator.CreateInstance(Modules.SelectMany(m => m.GetType().Assembly.GetTypes())
            .First(t => t.GetCustomAttribute<CustomEntityAttribute>()?.IDs.Contains(data.Name) == true), data, offset);
    }
}

namespace Celeste.Mod.Entities {
    public class CustomEntityAttribute(params string[] ids) : Attribute {
        public string[] IDs => ids;
    }
}
