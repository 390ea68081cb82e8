public interface IContainerBase
{
}
