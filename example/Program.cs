/*
 * Reads JSON from standard input and prints the error message, returning 1, when parsing throws
 * ArgumentException or FormatException. Otherwise it prints each top-level child's name, type and
 * text, then the whole document, and returns 0.
 */
using System;
using System.Linq;
using Belvetra.LinqJsonStar;

namespace Belvetra.LinqJsonStar.Example
{
    static class Program
    {
        static int Main()
        {
            JsonElement json;
            try
            {
                json = JsonElement.Parse(Console.In);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
            foreach (var line in json.Select(e => e.Name + " (" + e.ElementType + "): " + e.ToString()))
            {
                Console.WriteLine(line);
            }
            Console.WriteLine(json.ToString());
            return 0;
        }
    }
}
