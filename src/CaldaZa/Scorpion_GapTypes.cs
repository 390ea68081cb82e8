namespace CaldaZa
{
    public static class BlitzStructure
    {
    }

    public struct Scorpion_ParallaxSlice
    {
    }

    public struct SVXHeader
    {
    }

    public struct ILBM_BMHDHeader
    {
    }
}
