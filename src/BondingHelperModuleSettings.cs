/*
 * Settings type registered by the module; it holds no fields of its own.
 */
namespace Celeste.Mod.BondingHelper
{
    public class BondingHelperModuleSettings : EverestModuleSettings
    {
    }
}
