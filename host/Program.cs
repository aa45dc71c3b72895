// dotnet run --project host [-- MonoBehaviourName]: starts the game and reads typed commands from standard input.
using System;

public static class Program
{
    public static int Main(string[] args)
    {
        GameHost host = new GameHost();
        host.Start(args.Length > 0 ? args[0] : "TestMainMenu");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (!host.Command(line, Console.Out))
                break;
        }
        return 0;
    }
}
