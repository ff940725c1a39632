using System;
using GoogleConnect;

namespace Example
{
    /// <summary>
    /// The caller's part: Authenticate with the credentials given as the first argument, then one
    /// operation a line from standard input, "Name request-xml", until the input ends.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var connector = new GoogleConnector();
            Console.WriteLine(connector.InvokeGoogle("Authenticate", args.Length > 0 ? args[0] : ""));

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                int space = line.IndexOf(' ');
                string name = space < 0 ? line : line.Substring(0, space);
                string request = space < 0 ? "" : line.Substring(space + 1);
                Console.WriteLine(connector.InvokeGoogle(name, request));
            }
        }
    }
}
