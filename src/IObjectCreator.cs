/// <summary>
/// Makes the new objects an ObjectPoolManager fills itself with.
/// </summary>
public interface IObjectCreator<T>
{
	T Create();
}
