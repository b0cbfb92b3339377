// How an instanced model draws its instances; the name is the effect technique it picks.
namespace Abi_2_Library.InstancedModelProcessor
{
    public enum InstancingTechnique
    {
        HardwareInstancing,
        Hardware,
    }
}
