/* Stand-in for the Unity engine: the exception thrown for a missing reference (SeatReach throws it for a missing clip). */
using System;

namespace UnityEngine
{
    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }
}
