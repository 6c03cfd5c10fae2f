namespace Alternex
{
#if WINDOWS || XBOX
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main(string[] args)
		{
			using (GWGame game = new GWGame())
			{
				game.Run();
			}
		}
	}
#endif
}
