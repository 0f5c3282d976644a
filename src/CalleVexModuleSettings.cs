/*
 * Empty settings type, registered through the module's SettingsType.
 */
namespace Celeste.Mod.calleVex;

public class CalleVexModuleSettings : EverestModuleSettings {
}
