namespace Abi_2_Library.InstancedModelProcessor
{
    /// <summary>
    /// How an instanced model draws its instances; the name is the effect technique it picks.
    /// </summary>
    public enum InstancingTechnique
    {
        HardwareInstancing,
        Hardware,
    }
}
