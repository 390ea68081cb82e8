namespace Assets.Scripts.Containers.ContainerInterfaces
{
    public interface IRetroAnimatorPropertyContainer
    {
    }
}
