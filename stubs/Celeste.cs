// Stand-in for the game Celeste: its atlases, the chapter panel, the mountain model and its rings, map entities, triggers and the player.
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste;

public static class GFX {
    public static Atlas Game, Gui;

    // Content roots: the mod's folder, found by its everest.yaml, and its stubs/ for the game's own art.
    public static void Load() {
        var mod = AppContext.BaseDirectory;
        while (!File.Exists(mod + "/everest.yaml")) mod = Path.GetDirectoryName(mod);
        string[] roots = [mod, mod + "/stubs"];
        (Game, Gui, MTN.Mountain) = (new("Gameplay", roots), new("Gui", roots), new("Mountain", roots));
    }
}

public static class MTN {
    public static Atlas Mountain;
}

public record struct AreaKey(string SID);

public class OuiChapterPanel : Entity {
    public AreaKey Area;
    /// <summary>
    /// Draws one placeholder named chapter panel at Position as the panel's body, where the game's
    /// panel draws its full card.
    /// </summary>
    public void Render() => On.Celeste.OuiChapterPanel.Chain(self => Monocle.Draw.SpriteBatch.Draw(new() { Name = "chapter panel" }, Position, null, Color.White, 0, Vector2.Zero, 1, 0, 0))(this);
}

public class MountainModel {
    public readonly List<Ring> Rings = [];
    // The model's own pass draws to the screen again.
    public void BeforeRender(Scene scene) => On.Celeste.MountainModel.Chain((self, s) => Engine.Graphics.GraphicsDevice.SetRenderTarget(null))(this, scene);
    public void Render() => Rings.ForEach(ring => ring.Draw());
}

public class Ring {
    public VirtualTexture Texture;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Draw() => Monocle.Draw.SpriteBatch.Draw(Texture.Texture_Safe, Vector2.Zero, null, Color.White, 0, Vector2.Zero, 1, 0, 0);
}

public class EntityData {
    public string Name;
    public Vector2 Position;
    public int Width, Height;
    public Dictionary<string, object> Values = [];
    public string Attr(string key, string defaultValue = "") => Values.TryGetValue(key, out var value) ? value.ToString() : defaultValue;
    public float Float(string key, float defaultValue = 0) => Values.TryGetValue(key, out var value) ? Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture) : defaultValue;
}

public class Trigger : Entity {
    public bool PlayerIsInside;
    public float Width, Height;
    public Trigger(EntityData data, Vector2 offset) => (Position, Width, Height) = (data.Position + offset, data.Width, data.Height);
}

public class Player : Entity {
    public override void Update() {
        // Only sets PlayerIsInside from the position against each trigger's rectangle; the game's
        // player also calls the triggers' OnEnter, OnStay and OnLeave.
        foreach (Trigger t in Scene.Tracker.GetEntitiesTrackIfNeeded<Trigger>())
            t.PlayerIsInside = Position.X >= t.Position.X && Position.Y >= t.Position.Y && Position.X < t.Position.X + t.Width && Position.Y < t.Position.Y + t.Height;
    }
}
