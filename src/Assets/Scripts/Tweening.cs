namespace Assets.Scripts
{
    public static class Tweening
    {
        public enum EaseType
        {
        }
    }
}
