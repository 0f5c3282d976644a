/*
 * Registers the mod with Everest and exposes settings, session and save data through static
 * accessors that cast the base fields via the instance stored by the constructor. Load attaches a
 * chapter panel render hook and the mountain hooks, and Unload detaches the same pair.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.calleVex;

public class CalleVexModule : EverestModule {
    public static CalleVexModule Instance { get; private set; }

    public override Type SettingsType => typeof(CalleVexModuleSettings);
    public static CalleVexModuleSettings Settings => (CalleVexModuleSettings) Instance._Settings;

    public override Type SessionType => typeof(CalleVexModuleSession);
    public static CalleVexModuleSession Session => (CalleVexModuleSession) Instance._Session;

    public override Type SaveDataType => typeof(CalleVexModuleSaveData);
    public static CalleVexModuleSaveData SaveData => (CalleVexModuleSaveData) Instance._SaveData;

    public CalleVexModule() {
        Instance = this;
        Logger.SetLogLevel(nameof(CalleVexModule), LogLevel.Info);
    }

    public override void Load() {
        On.Celeste.OuiChapterPanel.Render += OuiChapterPanelOnRender;
        
        Misc.MountainModelRenderHooks.Load();
    }

    public override void Unload() {
        On.Celeste.OuiChapterPanel.Render -= OuiChapterPanelOnRender;
        
        Misc.MountainModelRenderHooks.Unload();
    }

    private static void OuiChapterPanelOnRender(On.Celeste.OuiChapterPanel.orig_Render orig, OuiChapterPanel self) {
        // Calling orig first draws the ring over the normal panel, and only this one area SID gets
        // it.
        orig(self);
        if(self.Area.SID != "NTMC/1-Maps/garrodex") return;
        
        var texture = GFX.Gui["areas/NTMC/garrodex/shrimp"];
        var center = self.Position + new Vector2(430f, 360f);
        const int count = 24;
        const float radius = 420f;
        for (var i = 0; i < count; i++) {
            // Each of the 24 sprites is spaced 2π/24 apart, e.g. i = 6 adds π/2. Halving
            // TimeActive makes one lap take 4π seconds, about 12.6, and the same angle spins each
            // sprite as it orbits.
            var time = Engine.Scene.TimeActive / 2 + MathF.PI * 2 * i / count;
            var pos = new Vector2(MathF.Cos(time), MathF.Sin(time)) * radius;
            var halfSize = new Vector2(texture.Width, texture.Height) / 2;
            texture.Draw(center + pos, halfSize, Color.White, 1, time);
        }
    }
}
