public static class MegadriveOps
{
}
