using System;

// Starts scene 0 and plays the commands read from standard input, printing the status after each.
public static class Program
{
    public static void Main()
    {
        Host.Start();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0) continue;
            Console.WriteLine("> " + line.Trim());
            string error = Host.Execute(line);
            if (error != null) Console.WriteLine(error);
            Console.WriteLine(Host.Status());
        }
    }
}
