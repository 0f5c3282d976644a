// Stand-in for XNA/FNA: the graphics device records what is drawn, and into which target, instead of rasterising.
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework {
    public record struct Vector2(float X, float Y) {
        public static readonly Vector2 Zero = new(), One = new(1, 1);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
        public static Vector2 operator *(Vector2 a, float s) => new(a.X * s, a.Y * s);
        public static Vector2 operator /(Vector2 a, float s) => a * (1 / s);
    }

    public record struct Color(float R, float G, float B, float A) {
        public static readonly Color White = new(1, 1, 1, 1), Black = new(0, 0, 0, 1), Transparent = new();
        public static Color operator *(Color c, float s) => new(c.R * s, c.G * s, c.B * s, c.A * s);
    }

    public record struct Rectangle(int X, int Y, int Width, int Height);

    public class GraphicsDeviceManager {
        public GraphicsDevice GraphicsDevice = new();
    }
}

namespace Microsoft.Xna.Framework.Graphics {
    public enum SpriteSortMode { Deferred }
    public enum SpriteEffects { None }

    public record BlendState(string Name) {
        public static readonly BlendState Additive = new("Additive"), AlphaBlend = new("AlphaBlend");
    }

    public class Texture2D {
        public string Name;
        public int Width, Height;
        public override string ToString() => Name;
    }

    public class RenderTarget2D : Texture2D { }

    public record Drawn(Texture2D Texture, Vector2 Position, Color Color, float Rotation, Vector2 Origin, float Scale, BlendState Blend, RenderTarget2D Target);

    public class GraphicsDevice {
        public readonly List<Drawn> Drawn = [];
        public RenderTarget2D Target;
        public void SetRenderTarget(RenderTarget2D target) => Target = target;
        /// <summary>
        /// Ignores the color and drops the recorded draws of the current target, where XNA fills
        /// that target with the color.
        /// </summary>
        public void Clear(Color color) => Drawn.RemoveAll(d => d.Target == Target);
    }

    public class SpriteBatch(GraphicsDevice device) {
        private BlendState blend;
        public void Begin(SpriteSortMode sortMode, BlendState blendState) => blend = blendState;
        public void End() => blend = null;
        /// <summary>
        /// Records even outside Begin/End, with a null blend, where XNA throws; the source
        /// rectangle, effects and depth are ignored.
        /// </summary>
        public void Draw(Texture2D texture, Vector2 position, Rectangle? source, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float depth) =>
            device.Drawn.Add(new(texture, position, color, rotation, origin, scale, blend, device.Target));
    }
}
