namespace Assets.Scripts.ScorpionImage
{
    public interface IScorpionImage
    {
    }
}
