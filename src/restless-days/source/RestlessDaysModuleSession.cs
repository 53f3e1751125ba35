/*
 * Empty session type that the module registers with Everest.
 */
namespace Celeste.Mod.RestlessDays;

public class RestlessDaysModuleSession : EverestModuleSession {
    public RestlessDaysModuleSession() { }
}
