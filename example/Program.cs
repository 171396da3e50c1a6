// The host's part of starting the game: register the scenes and popups, load the first scene,
// run the frame loop; the log is printed as it is written.
using System;
using System.Globalization;
using UnityStandIn;

public static class Program
{
    public static int Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 3f;
        Host.Reset("cylevex-prefs.txt");
        Scenes.RegisterAll();
        Host.LoadScene("MAIN_MENU");
        Host.RunFor(seconds);
        return 0;
    }
}
