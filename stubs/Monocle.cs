// Stand-in for the Monocle engine: engine state, scenes and entities, atlases read from PNG files, textures and render targets.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using static System.Buffers.Binary.BinaryPrimitives;

namespace Monocle;

public static class Engine {
    public static GraphicsDeviceManager Graphics = new();
    public static Scene Scene;
    public static float DeltaTime;
}

public static class Draw {
    public static SpriteBatch SpriteBatch = new(Engine.Graphics.GraphicsDevice);
}

public static class Calc {
    public static Random Random = new();
    public const float DegToRad = MathF.PI / 180;
}

public class Scene {
    public float TimeActive;
    public readonly List<Entity> Entities = [];
    public Tracker Tracker => new(this);

    public void Add(Entity entity) {
        entity.Scene = this;
        Entities.Add(entity);
    }

    public void Update() {
        foreach (var entity in Entities) entity.Update();
        TimeActive += Engine.DeltaTime;
    }
}

public class Tracker(Scene scene) {
    public List<Entity> GetEntitiesTrackIfNeeded<T>() => scene.Entities.Where(e => e is T).ToList();
}

public class Entity {
    public Vector2 Position;
    public Scene Scene;
    public virtual void Update() { }
}

public class Atlas(string name, params string[] roots) {
    public MTexture this[string id] {
        get {
            var path = $"Graphics/Atlases/{name}/{id}";
            var png = File.ReadAllBytes(roots.Select(root => Path.Combine(root, path + ".png")).First(File.Exists));
            // Takes width and height from the PNG header's IHDR fields at bytes 16 and 20 and
            // rereads the file on every lookup, where Monocle serves textures from atlases it
            // loaded once.
            return new(new() { Name = path, Texture_Safe = new() { Name = path, Width = ReadInt32BigEndian(png.AsSpan(16)), Height = ReadInt32BigEndian(png.AsSpan(20)) } });
        }
    }
}

public class MTexture(VirtualTexture texture) {
    public VirtualTexture Texture => texture;
    public int Width => texture.Texture_Safe.Width;
    public int Height => texture.Texture_Safe.Height;
    public Rectangle ClipRect => new(0, 0, Width, Height);

    public void Draw(Vector2 position, Vector2 origin, Color color, float scale, float rotation) =>
        Monocle.Draw.SpriteBatch.Draw(texture.Texture_Safe, position, ClipRect, color, rotation, origin, scale, SpriteEffects.None, 0);
}

public class VirtualTexture {
    public string Name;
    public Texture2D Texture_Safe { get; init; }
}

public class VirtualRenderTarget {
    public RenderTarget2D Target;
    public static implicit operator RenderTarget2D(VirtualRenderTarget target) => target.Target;
}

public static class VirtualContent {
    public static VirtualRenderTarget CreateRenderTarget(string name, int width, int height) => new() { Target = new() { Name = name, Width = width, Height = height } };
}
