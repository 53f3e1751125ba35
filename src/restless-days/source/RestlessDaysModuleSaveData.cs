/*
 * Empty save data type that the module registers with Everest.
 */
namespace Celeste.Mod.RestlessDays;

public class RestlessDaysModuleSaveData : EverestModuleSaveData {
    public RestlessDaysModuleSaveData() { }
}
