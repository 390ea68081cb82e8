/*
 * A marker interface: it declares no members, so implementing it adds only the type.
 */
namespace Scorpion.Entities
{
    public interface IHasPaletteLine
    {
    }
}
