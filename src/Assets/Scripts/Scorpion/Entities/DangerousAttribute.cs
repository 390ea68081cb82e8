/*
 * Marker attribute with no members, so it carries nothing beyond its presence.
 */
using System;

namespace Scorpion.Entities
{
    internal class DangerousAttribute : Attribute
    {
    }
}
