// Stand-in for the game's Monocle engine: a plain replacement written from the mod's callers,
// holding only what the mod, the example and the tests use. It does no real rendering: a draw
// prints a line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle
{
    public static class Engine
    {
        /// <summary>
        /// Fixed at 1/60. In Monocle, DeltaTime is recomputed every frame from elapsed time and the
        /// time rate; here each Update advances coroutine waits and timers by exactly 1/60 s.
        /// </summary>
        public static float DeltaTime = 1f / 60f;
        public static int Width = 1920;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackedAttribute : Attribute
    {
        public TrackedAttribute(bool inherited = false) { }
    }

    public class Scene
    {
        public readonly List<Entity> Entities = new List<Entity>();
        public readonly Tracker Tracker;
        private readonly List<Entity> toAdd = new List<Entity>();
        private readonly List<Entity> toRemove = new List<Entity>();

        public Scene() {
            Tracker = new Tracker(this);
        }

        public void Add(Entity entity) {
            toAdd.Add(entity);
        }

        public void Remove(Entity entity) {
            toRemove.Add(entity);
        }

        /// <summary>
        /// Runs through the hooks attached to On.Monocle.Scene.BeforeUpdate; the innermost one
        /// applies the pending adds and removes.
        /// </summary>
        public void BeforeUpdate() {
            On.Monocle.Scene.Run(this, scene => scene.UpdateLists());
        }

        protected void UpdateLists() {
            foreach (Entity entity in toRemove) {
                Entities.Remove(entity);
                entity.Scene = null;
            }
            toRemove.Clear();
            List<Entity> added = new List<Entity>(toAdd);
            toAdd.Clear();
            foreach (Entity entity in added) {
                Entities.Add(entity);
                entity.Added(this);
            }
            foreach (Entity entity in added) {
                entity.Awake(this);
            }
        }

        /// <summary>
        /// Updates every entity in list order. Monocle skips entities whose Active flag is false,
        /// and this stub's Entity has no such flag.
        /// </summary>
        public void Update() {
            foreach (Entity entity in Entities.ToList()) {
                entity.Update();
            }
        }

        public void Render() {
            foreach (Entity entity in Entities.Where(e => e.Visible).ToList()) {
                entity.Render();
            }
        }
    }

    public class Tracker
    {
        private readonly Scene scene;

        public Tracker(Scene scene) {
            this.scene = scene;
        }

        /// <summary>
        /// Scans for every entity that is a T, subclasses included, with no [Tracked] mark needed.
        /// Monocle's Tracker keeps lists only for tracked types, and includes subclasses only under
        /// Tracked(true); this stub's TrackedAttribute ignores its argument.
        /// </summary>
        public List<Entity> GetEntities<T>() where T : Entity {
            return scene.Entities.Where(e => e is T).ToList();
        }
    }

    public class Entity
    {
        public Vector2 Position;
        public Scene Scene;
        public bool Visible = true;
        public bool Collidable = true;
        public int Depth;
        public int Tag;
        public readonly List<Component> Components = new List<Component>();
        public Collider Collider;

        public Entity() { }

        public Entity(Vector2 position) {
            Position = position;
        }

        public float X { get => Position.X; set => Position.X = value; }
        public float Y { get => Position.Y; set => Position.Y = value; }
        public float Top => Y + Collider.Position.Y;
        public Vector2 Center => Position + Collider.Position + new Vector2(Collider.Width, Collider.Height) / 2f;

        public void Add(Component component) {
            Components.Add(component);
            component.Entity = this;
        }

        public void Remove(Component component) {
            Components.Remove(component);
        }

        public void RemoveSelf() {
            Scene?.Remove(this);
        }

        public virtual void Added(Scene scene) {
            Scene = scene;
        }

        public virtual void Awake(Scene scene) { }

        public virtual void Update() {
            foreach (Component component in Components.ToList()) {
                component.Update();
            }
        }

        public virtual void Render() {
            foreach (Component component in Components.ToList()) {
                component.Render();
            }
        }

        public bool CollideCheck(Entity other) {
            return other != this && other.Collidable && Collider != null && other.Collider != null
                && Collider.Overlaps(Position, other.Collider, other.Position);
        }

        public bool CollideCheck<T>() where T : Entity {
            return Scene.Entities.Any(e => e is T && CollideCheck(e));
        }
    }

    public class Component
    {
        public Entity Entity;

        public virtual void Update() { }

        public virtual void Render() { }
    }

    public class Collider
    {
        public float Width;
        public float Height;
        public Vector2 Position;

        /// <summary>
        /// Rectangle overlap of this collider placed at an entity position with another one;
        /// touching edges do not overlap.
        /// </summary>
        public bool Overlaps(Vector2 at, Collider other, Vector2 otherAt) {
            Vector2 a = at + Position, b = otherAt + other.Position;
            return a.X < b.X + other.Width && b.X < a.X + Width && a.Y < b.Y + other.Height && b.Y < a.Y + Height;
        }
    }

    public class Hitbox : Collider
    {
        public Hitbox(float width, float height, float x = 0f, float y = 0f) {
            Width = width;
            Height = height;
            Position = new Vector2(x, y);
        }
    }

    /// <summary>
    /// A texture of the mod's Gameplay atlas; its size comes from the PNG header.
    /// </summary>
    public class MTexture
    {
        public readonly string AtlasPath;
        public readonly int Width;
        public readonly int Height;

        internal MTexture(string atlasPath, string file) {
            AtlasPath = atlasPath;
            byte[] header = File.ReadAllBytes(file);
            Width = header[16] << 24 | header[17] << 16 | header[18] << 8 | header[19];
            Height = header[20] << 24 | header[21] << 16 | header[22] << 8 | header[23];
        }

        public void Draw(Vector2 position, Vector2 origin, Color color) {
            Console.WriteLine($"draw {AtlasPath} at {Calc.Text(position - origin)} alpha {color.A / 255f:0.##}");
        }
    }

    public class Atlas
    {
        private readonly string root;

        public Atlas(string root) {
            this.root = root;
        }

        public MTexture this[string path] => new MTexture(path, Path.Combine(root, path + ".png"));
    }

    public class Image : Component
    {
        public MTexture Texture;
        public Color Color = Color.White;

        public Image(MTexture texture) {
            Texture = texture;
        }

        public float Width => Texture.Width;
        public float Height => Texture.Height;

        public override void Render() {
            Texture.Draw(Entity.Position, Vector2.Zero, Color);
        }
    }

    public class Sprite : Image
    {
        public Sprite(MTexture texture) : base(texture) { }
    }

    /// <summary>
    /// Steps its routine once a frame; a yielded float waits that many seconds.
    /// </summary>
    public class Coroutine : Component
    {
        private readonly IEnumerator routine;
        private readonly bool removeOnComplete;
        private float waitTimer;

        public Coroutine(IEnumerator functionCall, bool removeOnComplete = true) {
            routine = functionCall;
            this.removeOnComplete = removeOnComplete;
        }

        /// <summary>
        /// Any yielded value other than a float, including a nested IEnumerator, is only a
        /// one-frame pause. Monocle's Coroutine runs a yielded enumerator to its end before
        /// resuming.
        /// </summary>
        public override void Update() {
            if (waitTimer > 0f) {
                waitTimer -= Engine.DeltaTime;
            } else if (!routine.MoveNext()) {
                if (removeOnComplete) {
                    Entity.Remove(this);
                }
            } else if (routine.Current is float seconds) {
                waitTimer = seconds;
            }
        }
    }

    public class Camera
    {
        public Vector2 Position;
        public float X => Position.X;
        public float Y => Position.Y;
    }

    public static class Calc
    {
        public static float LerpSnap(float value1, float value2, float amount, float snapThreshold = 0.1f) {
            float value = value1 + (value2 - value1) * amount;
            return Math.Abs(value - value2) < snapThreshold ? value2 : value;
        }

        public static float Range(Random random, float min, float max) {
            return min + (float) random.NextDouble() * (max - min);
        }

        public static Vector2 Floor(Vector2 value) {
            return new Vector2(MathF.Floor(value.X), MathF.Floor(value.Y));
        }

        public static string Text(Vector2 value) {
            return FormattableString.Invariant($"({value.X:0.##}, {value.Y:0.##})");
        }
    }

    public static class Ease
    {
        public static float CubeOut(float t) {
            return 1f - (1f - t) * (1f - t) * (1f - t);
        }
    }
}
