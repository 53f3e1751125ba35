/*
 * Empty settings type that the module registers with Everest.
 */
namespace Celeste.Mod.RestlessDays;

public class RestlessDaysModuleSettings : EverestModuleSettings {
	public RestlessDaysModuleSettings() { }
}
