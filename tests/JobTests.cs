/*
 * Checks the module's draws and its writes to vitmod through the stubs. The constructor loads the
 * atlases, sets Engine.Scene at TimeActive 3, registers a new module and clears the recorded
 * draws. xUnit disposes each test's instance afterwards, which unloads the module, so every test
 * runs between one Register and one Unload.
 */
using Celeste;
using Celeste.Mod;
using Celeste.Mod.calleVex;
using Celeste.Mod.calleVex.Triggers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using vitmod;
using Xunit;

// One class, so its tests run one at a time: the mod's hooks and particles are static.
public class JobTests : IDisposable {
    private readonly CalleVexModule Module = new();
    /// <summary>
    /// The same list object as the device's, so Clear here empties the device's record too.
    /// </summary>
    private readonly List<Drawn> Drawn = Engine.Graphics.GraphicsDevice.Drawn;

    public JobTests() {
        GFX.Load();
        Engine.Scene = new() { TimeActive = 3 };
        Everest.Register(Module);
        Drawn.Clear();
    }

    public void Dispose() => Module.Unload();

    [Fact]
    public void EverestRegistersModuleWithItsTypes() {
        Assert.IsType<CalleVexModuleSettings>(CalleVexModule.Settings);
        Assert.IsType<CalleVexModuleSession>(CalleVexModule.Session);
        Assert.IsType<CalleVexModuleSaveData>(CalleVexModule.SaveData);
    }

    [Fact]
    public void GarrodexPanelDrawsTurningRingOverItself() {
        var panel = new OuiChapterPanel { Area = new("NTMC/1-Maps/garrodex"), Position = new(100, 50) };
        panel.Render();
        // One panel body plus 24 ring draws; for i 0 the angle is 1.5 radians and the draw sits
        // near (559.7, 828.9), 420 from (530, 410).
        Assert.Equal(25, Drawn.Count);
        // The body comes first, so the hook calls orig before drawing the ring.
        Assert.Equal("chapter panel", Drawn[0].Texture.Name);
        for (var i = 0; i < 24; i++) {
            var (d, a) = (Drawn[i + 1], 1.5f + MathF.PI * 2 * i / 24);
            Assert.Equal((a, Color.White, 1f, "Graphics/Atlases/Gui/areas/NTMC/garrodex/shrimp"), (d.Rotation, d.Color, d.Scale, d.Texture.Name));
            Assert.Equal(530 + 420 * MathF.Cos(a), d.Position.X, 0.01f);
            Assert.Equal(410 + 420 * MathF.Sin(a), d.Position.Y, 0.01f);
        }
        Drawn.Clear();
        new OuiChapterPanel { Area = new("Celeste/1-ForsakenCity") }.Render();
        Module.Unload();
        panel.Render();
        // After Clear, the Forsaken City panel and the unhooked garrodex panel each add only their
        // body draw.
        Assert.Equal(2, Drawn.Count);
    }

    [Fact]
    public void SpaceRingDrawsDriftingFog() {
        Engine.DeltaTime = 10;
        var (glow, clock, space) = (GFX.Game["util/bloomgradient"], GFX.Game["bgs/NTMC/lobby/clockA"], MTN.Mountain["NTMC/0-Lobbies/space"].Texture);
        var mountain = new MountainModel { Rings = { new() { Texture = space }, new() { Texture = glow.Texture } } };
        // Within a texture's size of the target; moved by velocity × DeltaTime, or by that + (limit + size) or − (limit + 2 × size) where it wrapped.
        void Moved(float now, float before, float size, float limit, float min, float max) {
            var d = now - before;
            Assert.InRange(now, -size, limit + size);
            Assert.InRange(d > max * 10 ? d - limit - size : d < min * 10 ? d + limit + 2 * size : d, min * 10, max * 10);
        }
        Drawn[] before = null;
        for (var frame = 0; frame < 8; frame++) {
            mountain.BeforeRender(Engine.Scene);
            var fog = Drawn.Where(d => d.Target != null).ToArray();
            // The count stays 190 although Drawn is not cleared in the loop, so each pass removes
            // its previous fog draws.
            Assert.Equal((190, "ntmc-fog-target", 2048, 623), (fog.Length, fog[0].Target.Name, fog[0].Target.Width, fog[0].Target.Height));
            for (var i = 0; i < 190; i++) {
                var (d, clocks) = (fog[i], i >= 150);
                var texture = clocks ? clock : glow;
                // Colours are premultiplied: alpha 0.5 expects (0.5, 0.5, 0.5, 0.5) for glow and
                // (0, 0, 0, 0.5) for a clock.
                Assert.Equal((texture.Texture.Name, clocks ? BlendState.AlphaBlend : BlendState.Additive, (clocks ? Color.Black : Color.White) * d.Color.A, clocks ? new Vector2(24, 24) : Vector2.Zero),
                    (d.Texture.Name, d.Blend, d.Color, d.Origin));
                Assert.InRange(d.Color.A, 0.33f, 0.65f);
                if (before == null) continue;
                Moved(d.Position.X, before[i].Position.X, texture.Width, 2048, clocks ? -35 : -80, clocks ? -15 : -30);
                Moved(d.Position.Y, before[i].Position.Y, texture.Height, 623, clocks ? -5 : -10, clocks ? 5 : 10);
                Assert.InRange(before[i].Rotation - d.Rotation, 0, clocks ? 20 * MathF.PI : 0);
            }
            before = fog;
        }
        Drawn.Clear();
        mountain.Render();
        Module.Unload();
        mountain.BeforeRender(Engine.Scene);
        mountain.Render();
        // While loaded, the space ring draws the fog target in its place; after Unload it draws
        // its own texture, and the glow ring draws glow both times.
        Assert.Equal(["ntmc-fog-target", glow.Texture.Name, space.Name, glow.Texture.Name], Drawn.Select(d => d.Texture.Name));
    }

    [Fact]
    public void TimeTriggerSetsTimeStopWhilePlayerInside() {
        var (room, player) = (new Scene(), new Player());
        room.Add(player);
        // This trigger spans x 100 to 116 and the next 108 to 124, so x 104, 112, 120 and 130 are
        // in the first, both, the second and none.
        room.Add(Everest.LoadCustomEntity(new() { Name = "calleVex/TimeTrigger", Width = 16, Height = 16, Values = { ["timeScale"] = "0.5", ["entityTypesToIgnore"] = "Spring,Bumper" } }, new(100, 0)));
        room.Add(Everest.LoadCustomEntity(new() { Name = "calleVex/TimeTrigger", Position = new(8, 0), Width = 16, Height = 16, Values = { ["timeScale"] = 2f } }, new(100, 0)));
        Assert.All(room.Entities.Skip(1), e => Assert.IsType<TimeTrigger>(e));
        // Inside the first, inside both (the first in tracker order applies), inside the second only, inside none.
        string[] first = ["Spring", "Bumper"];
        foreach (var (x, scale, ignore) in new[] { (104f, 0.5f, first), (112f, 0.5f, first), (120f, 2f, [""]), (130f, 1f, null) }) {
            player.Position = new(x, 8);
            room.Update();
            var inside = ignore != null;
            Assert.Equal(ignore, TimeCrystal.entitiesToIgnore);
            // Inside a trigger, stopTimer, stopStage and timeStopScaleTimer are expected at −1, 1
            // and 1; outside, they are 0, with scale 1 and null ignores.
            Assert.Equal((scale, inside ? -1 : 0, inside ? 1 : 0, TimeCrystal.freezeTypes.NONE, inside ? 1 : 0),
                (TimeCrystal.timeScaleToSet, TimeCrystal.stopTimer, TimeCrystal.stopStage, VitModule.timeStopType, VitModule.timeStopScaleTimer));
        }
    }
}
