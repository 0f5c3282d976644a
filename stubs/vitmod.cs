// Stand-in for the helper mod CrystallineHelper (vitmod): the shared time-stop fields that TimeTrigger writes.
namespace vitmod;

public class TimeCrystal {
    public enum freezeTypes { NONE }
    public static string[] entitiesToIgnore;
    public static float timeScaleToSet = 1f, stopTimer;
    public static int stopStage;
}

public class VitModule {
    public static TimeCrystal.freezeTypes timeStopType;
    public static float timeStopScaleTimer;
}
