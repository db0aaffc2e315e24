public interface ISparkleManager
{
}
