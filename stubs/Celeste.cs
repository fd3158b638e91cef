// Stand-in for the game itself: a plain replacement written from the mod's callers, holding only
// what the mod, the example and the tests use. It has no physics beyond Actor.MoveV, no audio and
// no renderer: sounds and draws print a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Xml.Linq;
using Celeste.Mod.Entities;
using Celeste.Mod.Helpers;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    /// <summary>
    /// One level of a map file: its name, its bounds in world pixels and its entities.
    /// </summary>
    public class LevelData
    {
        public string Name;
        public Rectangle Bounds;
        public List<EntityData> Entities = new List<EntityData>();

        public LevelData(JsonElement map) {
            Name = map.GetProperty("level").GetString();
            int[] bounds = map.GetProperty("bounds").EnumerateArray().Select(v => v.GetInt32()).ToArray();
            Bounds = new Rectangle(bounds[0], bounds[1], bounds[2], bounds[3]);
            foreach (JsonElement e in map.GetProperty("entities").EnumerateArray()) {
                Entities.Add(new EntityData {
                    Name = e.GetProperty("name").GetString(),
                    ID = Int(e, "id"),
                    Position = new Vector2(Int(e, "x"), Int(e, "y")),
                    Width = Int(e, "width"),
                    Height = Int(e, "height"),
                    Nodes = e.TryGetProperty("nodes", out JsonElement nodes)
                        ? nodes.EnumerateArray().Select(n => new Vector2(n[0].GetSingle(), n[1].GetSingle())).ToArray() : new Vector2[0],
                    Values = e.TryGetProperty("values", out JsonElement values)
                        ? values.EnumerateObject().ToDictionary(v => v.Name, v => (object) v.Value.ToString()) : new Dictionary<string, object>()
                });
            }
        }

        private static int Int(JsonElement e, string key) {
            return e.TryGetProperty(key, out JsonElement value) ? value.GetInt32() : 0;
        }
    }

    public class EntityData
    {
        public string Name;
        public int ID;
        public Vector2 Position;
        public Vector2[] Nodes;
        public int Width;
        public int Height;
        public Dictionary<string, object> Values;

        public Vector2[] NodesOffset(Vector2 offset) {
            return Nodes.Select(n => n + offset).ToArray();
        }

        public string Attr(string key, string defaultValue = "") {
            return Values.TryGetValue(key, out object value) ? value.ToString() : defaultValue;
        }

        public int Int(string key, int defaultValue = 0) {
            return Values.ContainsKey(key) ? int.Parse(Attr(key), CultureInfo.InvariantCulture) : defaultValue;
        }

        public float Float(string key, float defaultValue = 0f) {
            return Values.ContainsKey(key) ? float.Parse(Attr(key), CultureInfo.InvariantCulture) : defaultValue;
        }

        public bool Bool(string key, bool defaultValue = false) {
            return Values.ContainsKey(key) ? bool.Parse(Attr(key)) : defaultValue;
        }

        public T Enum<T>(string key, T defaultValue = default) where T : struct {
            return Values.ContainsKey(key) ? (T) System.Enum.Parse(typeof(T), Attr(key)) : defaultValue;
        }
    }

    public record struct EntityID(string Level, int ID);

    public class Session
    {
        public readonly HashSet<string> Flags = new HashSet<string>();
        public readonly Dictionary<string, int> Counters = new Dictionary<string, int>();
        public readonly HashSet<EntityID> DoNotLoad = new HashSet<EntityID>();

        public bool GetFlag(string flag) {
            return Flags.Contains(flag);
        }

        public void SetFlag(string flag, bool setTo = true) {
            if (setTo) {
                Flags.Add(flag);
            } else {
                Flags.Remove(flag);
            }
        }

        public int GetCounter(string counter) {
            return Counters.GetValueOrDefault(counter);
        }

        public void SetCounter(string counter, int value) {
            Counters[counter] = value;
        }
    }

    /// <summary>
    /// Builds each entity of its level by name, with offset = the bounds' top-left, skipping those
    /// in Session.DoNotLoad; a retry is a new Level with the same Session.
    /// </summary>
    public class Level : Scene
    {
        public Session Session;
        public Rectangle Bounds;
        public Camera Camera = new Camera();

        private static readonly Dictionary<string, Type> vanilla = new Dictionary<string, Type> {
            ["player"] = typeof(Player), ["solid"] = typeof(Solid), ["jumpThru"] = typeof(JumpThru), ["swapBlock"] = typeof(SwapBlock)
        };

        public Level(LevelData data, Session session) {
            Session = session;
            Bounds = data.Bounds;
            Vector2 offset = new Vector2(Bounds.Left, Bounds.Top);
            Camera.Position = offset;
            Dictionary<string, Type> types = new Dictionary<string, Type>(vanilla);
            foreach (Type type in FakeAssembly.GetFakeEntryAssembly().GetTypes()) {
                foreach (string id in type.GetCustomAttributes<CustomEntityAttribute>().SelectMany(a => a.IDs)) {
                    types[id] = type;
                }
            }
            foreach (EntityData entity in data.Entities) {
                EntityID id = new EntityID(data.Name, entity.ID);
                if (!session.DoNotLoad.Contains(id)) {
                    Type type = types[entity.Name];
                    ConstructorInfo withID = type.GetConstructor(new[] { typeof(EntityData), typeof(Vector2), typeof(EntityID) });
                    Add((Entity) (withID != null ? withID.Invoke(new object[] { entity, offset, id }) : Activator.CreateInstance(type, entity, offset)));
                }
            }
            UpdateLists();
        }
    }

    public delegate void Collision(CollisionData data);

    public struct CollisionData
    {
        public Platform Hit;
    }

    public class Platform : Entity
    {
        public Platform(EntityData data, Vector2 offset, float height) : base(data.Position + offset) {
            Collider = new Hitbox(data.Width, height);
        }
    }

    public class Solid : Platform
    {
        public Solid(EntityData data, Vector2 offset) : base(data, offset, data.Height) { }
    }

    public class JumpThru : Platform
    {
        public JumpThru(EntityData data, Vector2 offset) : base(data, offset, 5f) { }
    }

    public class SwapBlock : Solid
    {
        public Entity path;

        public SwapBlock(EntityData data, Vector2 offset) : base(data, offset) {
            path = new Entity(Position);
        }

        public override void Added(Scene scene) {
            base.Added(scene);
            scene.Add(path);
        }
    }

    public class Actor : Entity
    {
        public bool IgnoreJumpThrus;
        private float movementCounter;

        public Actor(Vector2 position) : base(position) { }

        /// <summary>
        /// Moves a pixel at a time, keeping the sub-pixel rest, and stops before a collidable Solid
        /// or, moving down, a JumpThru it was not already inside unless IgnoreJumpThrus.
        /// </summary>
        public bool MoveV(float moveV, Collision onCollide = null) {
            movementCounter += moveV;
            int move = (int) Math.Round(movementCounter);
            movementCounter -= move;
            for (int sign = Math.Sign(move); move != 0; move -= sign) {
                List<Entity> inside = Scene.Entities.Where(e => e is JumpThru && CollideCheck(e)).ToList();
                Y += sign;
                Entity hit = Scene.Entities.FirstOrDefault(e => CollideCheck(e)
                    && (e is Solid || e is JumpThru && sign > 0 && !IgnoreJumpThrus && !inside.Contains(e)));
                if (hit != null) {
                    Y -= sign;
                    movementCounter = 0f;
                    onCollide?.Invoke(new CollisionData { Hit = (Platform) hit });
                    return true;
                }
            }
            return false;
        }
    }

    public class Player : Actor
    {
        public bool Dead;

        public Player(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Collider = new Hitbox(8f, 11f, -4f, -11f);
        }

        /// <summary>
        /// Fires every other entity's PlayerCollider it overlaps, and each trigger's OnEnter once
        /// on entering and OnLeave on leaving.
        /// </summary>
        public override void Update() {
            base.Update();
            if (Dead) {
                return;
            }
            foreach (Entity entity in Scene.Entities.Where(e => e != this).ToList()) {
                foreach (PlayerCollider collider in entity.Components.OfType<PlayerCollider>().ToList()) {
                    collider.Check(this);
                }
                if (entity is Trigger trigger && CollideCheck(trigger) != trigger.Triggered) {
                    trigger.Triggered = !trigger.Triggered;
                    if (trigger.Triggered) {
                        trigger.OnEnter(this);
                    } else {
                        trigger.OnLeave(this);
                    }
                }
            }
        }

        /// <summary>
        /// Only prints the line; the game's Player.Bounce also launches the player upward and
        /// changes its movement state, so nothing here follows from a bounce.
        /// </summary>
        public void Bounce(float fromY) {
            Console.WriteLine(FormattableString.Invariant($"player bounces from y {fromY}"));
        }

        /// <summary>
        /// Ignores evenIfInvincible, registerDeathInStats and the invincible assist. In Celeste, a
        /// player with SaveData.Instance.Assists.Invincible set does not die unless
        /// evenIfInvincible is passed; in this stub the player always dies.
        /// </summary>
        public void Die(Vector2 direction, bool evenIfInvincible = false, bool registerDeathInStats = true) {
            if (!Dead) {
                Dead = true;
                Console.WriteLine($"player dies at {Calc.Text(Position)}");
            }
        }
    }

    public class PlayerCollider : Component
    {
        private readonly Action<Player> onCollide;
        private readonly Collider collider;

        /// <summary>
        /// featherCollider is ignored: Check always uses collider or the entity's own. In Celeste
        /// the feather collider is used instead while the player is in feather flight.
        /// </summary>
        public PlayerCollider(Action<Player> onCollide, Collider collider = null, Collider featherCollider = null) {
            this.onCollide = onCollide;
            this.collider = collider;
        }

        public void Check(Player player) {
            if (Entity.Collidable && player.Collider.Overlaps(player.Position, collider ?? Entity.Collider, Entity.Position)) {
                onCollide(player);
            }
        }
    }

    public class Trigger : Entity
    {
        public bool Triggered;

        public Trigger(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Collider = new Hitbox(data.Width, data.Height);
            Visible = false;
        }

        public virtual void OnEnter(Player player) { }

        public virtual void OnLeave(Player player) { }
    }

    public class MirrorReflection : Component { }

    public static class GFX
    {
        private static readonly string root = Path.Combine(AppContext.BaseDirectory, "Graphics");
        public static readonly Atlas Game = new Atlas(Path.Combine(root, "Atlases", "Gameplay"));
        public static readonly SpriteBank SpriteBank = new SpriteBank(Path.Combine(root, "Sprites.xml"));
    }

    /// <summary>
    /// Sprites of the mod's Sprites.xml; a sprite shows the first frame of its start animation.
    /// </summary>
    public class SpriteBank
    {
        private readonly XElement sprites;

        public SpriteBank(string file) {
            sprites = XDocument.Load(file).Root;
        }

        public Sprite Create(string id) {
            XElement sprite = sprites.Element(id) ?? throw new KeyNotFoundException("no sprite " + id);
            XElement start = sprite.Elements().First(a => (string) a.Attribute("id") == (string) sprite.Attribute("start"));
            return new Sprite(GFX.Game[(string) sprite.Attribute("path") + (string) start.Attribute("path") + "00"]);
        }
    }

    public static class Audio
    {
        public static void Play(string path, Vector2? position = null) {
            Console.WriteLine($"sound {path}");
        }
    }

    public class SaveData
    {
        public static SaveData Instance = new SaveData();
        public Assists Assists;
    }

    public struct Assists
    {
        public bool Invincible;
    }

    public class Celeste
    {
        /// <summary>
        /// Only prints. In the game, Celeste.Freeze sets the engine's freeze timer so the following
        /// updates pause; here later frames keep updating at once.
        /// </summary>
        public static void Freeze(float time) {
            Console.WriteLine(FormattableString.Invariant($"freeze {time}s"));
        }
    }

    public static class Tags
    {
        public static readonly int HUD = 1;
        public static readonly int FrozenUpdate = 2;
    }

    public static class ActiveFont
    {
        public static void Draw(string text, Vector2 position, Color color) {
            Console.WriteLine($"text \"{text}\" at {Calc.Text(position)}");
        }
    }
}
