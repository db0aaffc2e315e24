// Stand-in for Prime31's P31Error (an error a plugin reports through its manager's failure events).
namespace Prime31
{
	public class P31Error
	{
		public P31Error(string message)
		{
			this.message = message;
		}

		public string message { get; private set; }

		public override string ToString()
		{
			return message;
		}
	}
}
