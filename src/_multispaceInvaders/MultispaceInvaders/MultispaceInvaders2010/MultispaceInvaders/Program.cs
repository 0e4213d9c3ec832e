namespace GARRINIX.Multispaceinvaders.Core
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (MultispaceInvaders game = new MultispaceInvaders())
            {
                game.Run();
            }
        }
    }
}
