public interface IViewModel
{
}
