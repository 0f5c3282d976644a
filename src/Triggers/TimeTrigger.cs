/*
 * Map trigger that, while the player is inside it, writes its time scale and ignored entity types
 * into vitmod's static TimeCrystal and VitModule time-stop fields. It restores defaults once no
 * trigger holds the player. Each instance repeats the same scan of all tracked triggers every
 * frame, so the outcome doesn't depend on which instance updates.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using vitmod;

// ReSharper disable RedundantAssignment

namespace Celeste.Mod.calleVex.Triggers;

[CustomEntity("calleVex/TimeTrigger")]
public class TimeTrigger : Trigger {
    private readonly string[] EntityTypesIgnore;
    private readonly float TimeScale;

    public TimeTrigger(EntityData data, Vector2 offset) : base(data, offset) {
        // An empty attribute still yields one empty-string entry, not an empty array.
        EntityTypesIgnore = data.Attr("entityTypesToIgnore", "").Split(',');
        TimeScale = data.Float("timeScale");
    }

    public override void Update() {
        var triggers = Scene.Tracker.GetEntitiesTrackIfNeeded<TimeTrigger>();
        if (triggers is null || triggers.Count == 0) {
            return;
        }

        var foundAny = false;
        foreach (Entity entity in triggers) {
            if (entity is TimeTrigger { PlayerIsInside: true } trigger) {
                trigger.SetTime();
                foundAny = true;
                // When triggers overlap, the first in tracker order wins.
                break;
            }
        }
        
        if (!foundAny)
            ResetTime();
    }

    /// <summary>
    /// SetTime and ResetTime write the same six fields, so each frame overwrites every value the
    /// other set.
    /// </summary>
    private void SetTime() {
        TimeCrystal.entitiesToIgnore = EntityTypesIgnore;
        TimeCrystal.timeScaleToSet = TimeScale;
        TimeCrystal.stopTimer = -1f;
        TimeCrystal.stopStage = 1;
        VitModule.timeStopType = TimeCrystal.freezeTypes.NONE;
        VitModule.timeStopScaleTimer = 1f;
    }

    private static void ResetTime() {
        TimeCrystal.entitiesToIgnore = null;
        TimeCrystal.timeScaleToSet = 1f;
        TimeCrystal.stopTimer = 0f;
        TimeCrystal.stopStage = 0;
        VitModule.timeStopType = TimeCrystal.freezeTypes.NONE;
        VitModule.timeStopScaleTimer = 0f;
    }
}
