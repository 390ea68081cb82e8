namespace Assets.Scripts.VM
{
    public enum MathOpTypes
    {
    }
}
