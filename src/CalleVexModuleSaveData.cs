/*
 * Empty save data type, registered through the module's SaveDataType.
 */
namespace Celeste.Mod.calleVex;

public class CalleVexModuleSaveData : EverestModuleSaveData {
}
