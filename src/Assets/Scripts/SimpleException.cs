using System;

namespace Assets.Scripts
{
    /// <summary>An error whose message is shown to the user as it is.</summary>
    public class SimpleException : Exception
    {
        public SimpleException(string message) : base(message)
        {
        }

        public SimpleException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
