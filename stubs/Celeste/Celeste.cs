// Stand-in for Celeste, Monocle, Everest and MonoMod: only what Restless Days calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle {
    public class Entity {
        public Vector2 Position;
        public int Depth;
        public Scene Scene;
        public Entity(Vector2 position = default) => Position = position;
        public Vector2 Center => Position;
        /// <summary>
        /// Only records the owner; Monocle also adds the component to the entity's list and calls
        /// its Added.
        /// </summary>
        public void Add(Component component) => component.Entity = this;
        public virtual void Update() { }
    }

    public class Component {
        public Entity Entity;
        public T SceneAs<T>() where T : Scene => Entity.Scene as T;
    }

    public class Sprite : Component {
        public bool Visible = true;
        public string CurrentAnimationID = "";
        /// <summary>
        /// Accepts any id, where Monocle throws for an animation that was never defined.
        /// </summary>
        public void Play(string id) => CurrentAnimationID = id;
    }

    /// <summary>
    /// Ignores the id and returns an empty sprite; Celeste builds the one registered under that id.
    /// </summary>
    public class SpriteBank { public Sprite Create(string id) => new(); }

    public class Scene {
        public readonly List<Entity> Entities = new();
        /// <summary>
        /// A new tracker over all entities, so GetEntity finds any type; Monocle tracks only types
        /// marked Tracked.
        /// </summary>
        public Tracker Tracker => new() { Entities = Entities };
        public void Add(Entity entity) { Entities.Add(entity); entity.Scene = this; }
        public virtual void Update() { foreach (Entity entity in Entities.ToArray()) entity.Update(); }
    }

    public class Tracker {
        public List<Entity> Entities;
        public T GetEntity<T>() where T : Entity => Entities.OfType<T>().FirstOrDefault();
    }

    public static class Engine {
        public static Scene Scene;
        /// <summary>
        /// Fixed here; Monocle recomputes it each frame from elapsed time.
        /// </summary>
        public static float DeltaTime = 1 / 60f;
    }

    public static class Calc {
        public static Vector2 Approach(Vector2 value, Vector2 target, float maxMove) =>
            Vector2.Distance(value, target) <= maxMove ? target : value + Vector2.Normalize(target - value) * maxMove;
        public static float Angle(this Vector2 vector) => MathF.Atan2(vector.Y, vector.X);
    }
}

namespace Celeste {
    using Monocle;

    public struct AreaKey { public string SID; public string GetSID() => SID; }

    public class Session {
        public AreaKey Area;
        public readonly HashSet<string> Flags = new();
        private readonly Dictionary<string, int> counters = new();
        public bool GetFlag(string flag) => Flags.Contains(flag);
        public void SetFlag(string flag, bool value = true) { if (value) Flags.Add(flag); else Flags.Remove(flag); }
        public int GetCounter(string counter) => counters.GetValueOrDefault(counter);
        public void SetCounter(string counter, int value) => counters[counter] = value;
    }

    public class Level : Scene {
        public enum CameraLockModes { None, BoundsY, FinalBoss }
        public Session Session = new();
        public CameraLockModes CameraLockMode;
        public override void Update() => (On.Celeste.Level.Update ?? ((orig, self) => orig(self)))(_ => base.Update(), this);
    }

    public class EntityData {
        public Vector2 Position;
        public Dictionary<string, object> Values = new();
        public string String(string key) => Values.GetValueOrDefault(key)?.ToString();
        public int Int(string key) => Convert.ToInt32(Values.GetValueOrDefault(key));
    }

    public class Actor : Entity {
        public Actor(Vector2 position) : base(position) { }
        public Vector2 ExactPosition => Position;
        public void MoveToX(float x) => Position.X = x;
        public void MoveToY(float y) => Position.Y = y;
        public void ZeroRemainderX() { }
        public void ZeroRemainderY() { }
    }

    public enum Facings { Right = 1 }

    public class Player : Actor {
        public Vector2 Speed;
        public Facings Facing = Facings.Right;
        public bool Dead;
        public Player(Vector2 position) : base(position) { }
        /// <summary>
        /// Only marks the player dead; Celeste's Die also spawns the dead body and effects.
        /// </summary>
        public void Die(Vector2 direction) => Dead = true;
        public void FinalBossPushLaunch(int dir) =>
            (On.Celeste.Player.FinalBossPushLaunch ?? ((orig, self, d) => orig(self, d)))((self, d) => self.Speed.X = 280f * d, this, dir);
    }

    public class FinalBoss : Entity {
        public int Hits;
        public void OnPlayer(Player player) => Hits++;
        public override void Update() => (On.Celeste.FinalBoss.Update ?? ((orig, self) => orig(self)))(_ => base.Update(), this);
    }

    public class TheoCrystal : Actor {
        public Sprite sprite = new();
        public bool dead;
        public Vector2 Speed;
        public bool AllowPushing = true;
        public TheoCrystal(Vector2 position) : base(position) => Add(sprite);
        public Level Level => Scene as Level;
        public override void Update() => (On.Celeste.TheoCrystal.Update ?? ((orig, self) => orig(self)))(_ => base.Update(), this);
        public void Die() => (On.Celeste.TheoCrystal.Die ?? ((orig, self) => orig(self)))(self => self.dead = true, this);
    }

    public class CameraLocker : Component { }
    public class DeathEffect : Component { public DeathEffect(Color color, Vector2 offset) { } }
    public static class GFX { public static SpriteBank SpriteBank = new(); }
    public enum RumbleStrength { Strong }
    public enum RumbleLength { Medium }
    public static class Input { public static void Rumble(RumbleStrength strength, RumbleLength length) { } }
    public static class SlashFx { public static void Burst(Vector2 position, float direction) { } }
    public static class Audio { public static void Play(string path, Vector2 position) { } }
}

namespace Celeste.Mod {
    public abstract class EverestModule {
        public EverestModuleSettings _Settings;
        public EverestModuleSession _Session;
        public EverestModuleSaveData _SaveData;
        public abstract Type SettingsType { get; }
        public abstract Type SessionType { get; }
        public abstract Type SaveDataType { get; }
        public abstract void Load();
        public abstract void Unload();
    }

    public class EverestModuleSettings { }
    public class EverestModuleSession { }
    public class EverestModuleSaveData { }
    public enum LogLevel { Verbose }

    public static class Logger {
        public static readonly Dictionary<string, LogLevel> Levels = new();
        public static void SetLogLevel(string tag, LogLevel level) => Levels[tag] = level;
    }
}

namespace Celeste.Mod.Entities {
    public class CustomEntityAttribute : Attribute {
        public string[] IDs;
        public CustomEntityAttribute(params string[] ids) => IDs = ids;
    }
}

namespace MonoMod.Utils { internal class Placeholder { } }

// Each hooked method runs its handler here, if any, with its plain body as orig.
namespace On.Celeste {
    using C = global::Celeste;

    public static class Player {
        public delegate void orig_FinalBossPushLaunch(C.Player self, int dir);
        /// <summary>
        /// A plain field, where MonoMod's generated On classes expose events.
        /// </summary>
        public static Action<orig_FinalBossPushLaunch, C.Player, int> FinalBossPushLaunch;
    }

    public static class FinalBoss {
        public delegate void orig_Update(C.FinalBoss self);
        public static Action<orig_Update, C.FinalBoss> Update;
    }

    public static class TheoCrystal {
        public delegate void orig_Update(C.TheoCrystal self);
        public static Action<orig_Update, C.TheoCrystal> Update;
        public delegate void orig_Die(C.TheoCrystal self);
        public static Action<orig_Die, C.TheoCrystal> Die;
    }

    public static class Level {
        public delegate void orig_Update(C.Level self);
        public static Action<orig_Update, C.Level> Update;
    }

    public static class CameraLocker {
        public delegate void orig_EntityAdded(C.CameraLocker self, Monocle.Scene scene);
    }
}
