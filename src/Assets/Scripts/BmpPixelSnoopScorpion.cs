public class BmpPixelSnoopScorpion
{
}
