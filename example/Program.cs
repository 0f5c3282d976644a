// Does Everest's part with the stand-ins in stubs/: registers the mod, runs each job and prints what came out.
using Celeste;
using Celeste.Mod;
using Celeste.Mod.calleVex;
using Monocle;
using vitmod;

// Sets the content roots that every atlas lookup below reads its PNG files from, so it must come
// first.
GFX.Load();
var module = new CalleVexModule();
Everest.Register(module);
Console.WriteLine($"Registered: {CalleVexModule.Settings}, {CalleVexModule.Session}, {CalleVexModule.SaveData}");
// The device's own list: clearing it here also clears the device's record.
var drawn = Engine.Graphics.GraphicsDevice.Drawn;
(Engine.Scene, Engine.DeltaTime) = (new() { TimeActive = 3 }, 1 / 60f);
var mountain = new MountainModel { Rings = { new() { Texture = MTN.Mountain["NTMC/0-Lobbies/space"].Texture }, new() { Texture = GFX.Game["util/bloomgradient"].Texture } } };

void Render(string when) {
    Console.WriteLine($"-- {when}");
    foreach (var sid in new[] { "NTMC/1-Maps/garrodex", "Celeste/1-ForsakenCity" }) {
        drawn.Clear();
        new OuiChapterPanel { Area = new(sid), Position = new(100, 50) }.Render();
        Console.WriteLine($"Panel of {sid} draws:\n  {string.Join("\n  ", drawn.Select(d => $"{d.Texture} at ({d.Position.X:0}, {d.Position.Y:0}) turned {d.Rotation:0.00}"))}");
    }
    // Draws into render targets are then grouped by target, blend and texture; the panels' screen
    // draws have no target and drop out.
    for (var frame = 0; frame < 3; frame++) mountain.BeforeRender(Engine.Scene);
    foreach (var g in drawn.Where(d => d.Target != null).GroupBy(d => $"{d.Target} holds {d.Blend.Name} draws of {d.Texture}")) Console.WriteLine($"{g.Key}: {g.Count()}, first in {g.First().Color}");
    drawn.Clear();
    mountain.Render();
    Console.WriteLine($"Mountain rings draw: {string.Join(", ", drawn.Select(d => d.Texture))}");
}

Render("mod loaded");
var (room, player) = (new Scene(), new Player());
room.Add(player);
// Position (0, 0) plus offset (100, 0) puts this trigger over x 100 to 116 and the next over 132
// to 148, so x 108, 140 and 180 fall in the first, the second and neither.
room.Add(Everest.LoadCustomEntity(new() { Name = "calleVex/TimeTrigger", Width = 16, Height = 16, Values = { ["timeScale"] = "0.5", ["entityTypesToIgnore"] = "Spring,Bumper" } }, new(100, 0)));
room.Add(Everest.LoadCustomEntity(new() { Name = "calleVex/TimeTrigger", Position = new(32, 0), Width = 16, Height = 16, Values = { ["timeScale"] = 2f } }, new(100, 0)));
foreach (var x in new[] { 108, 140, 180 }) {
    player.Position = new(x, 8);
    // The player was added first, so it sets each trigger's PlayerIsInside before the triggers
    // update in this pass.
    room.Update();
    Console.WriteLine($"Player at x {x}: scale {TimeCrystal.timeScaleToSet}, ignore {(TimeCrystal.entitiesToIgnore is { } ignore ? $"[{string.Join("|", ignore)}]" : "null")}, "
        + $"stopTimer {TimeCrystal.stopTimer}, stopStage {TimeCrystal.stopStage}, {VitModule.timeStopType}, timeStopScaleTimer {VitModule.timeStopScaleTimer}");
}
module.Unload();
Render("after Unload (vanilla)");
