/*
 * Empty session type, registered through the module's SessionType.
 */
namespace Celeste.Mod.calleVex;

public class CalleVexModuleSession : EverestModuleSession {
}
