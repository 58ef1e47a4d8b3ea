using System;

namespace Scrpts.Example
{
    /// <summary>
    /// Plays the game in a console: one typed command a line (drag FROM TO, level N, phone TEXT,
    /// quit); after each, what the screen would show.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            using var scene = new Scene(AppContext.BaseDirectory, Console.Out);
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit") scene.Execute(line);
        }
    }
}
