/*
 * Four camera edge values, kept as strings, each defaulting to "0".
 */
namespace Scorpion.Entities
{
    public class CameraBox  
    {
        public string Left = "0";
        public string Right = "0";
        public string Up = "0";
        public string Down = "0";
    }
}
