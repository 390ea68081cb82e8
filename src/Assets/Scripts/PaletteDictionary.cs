namespace Assets.Scripts
{
    public class PaletteDictionary
    {
    }
}
