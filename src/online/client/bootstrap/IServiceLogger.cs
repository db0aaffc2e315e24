/*
 * Leveled logging contract in which each level has a plain message form and a Format form that
 * also takes a params argument array.
 */
namespace online.client.bootstrap
{
    public interface IServiceLogger
    {
		void Debug(string message);
		void DebugFormat(string message, params object[] args);

		void Info(string message);
		void InfoFormat(string message, params object[] args);

		void Warn(string message);
		void WarnFormat(string message, params object[] args);

		void Error(string message);
		void ErrorFormat(string message, params object[] args);
    }
}
