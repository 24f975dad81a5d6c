// Runs one short example of a part: dotnet run --project examples -- <part>
using System;
using System.Collections.Generic;

static class Program
{
    /// <summary>
    /// Maps each command-line name to its example. The usage text is built from these keys, so a
    /// new entry appears there too.
    /// </summary>
    static readonly Dictionary<string, Action> s_examples = new Dictionary<string, Action>
    {
        ["splatform"] = SplatformExample.Run,
        ["softrefs"] = SoftRefsExample.Run,
        ["steam"] = SteamExample.Run,
        ["gui"] = GuiExample.Run,
        ["groundcontact"] = GroundContactExample.Run,
        ["healthbarplus"] = HealthBarPlusExample.Run,
        ["quanodex"] = QuanoDexExample.Run,
    };

    static int Main(string[] args)
    {
        // Exactly one argument is accepted, matched case-sensitively. Anything else prints usage
        // and returns 1; a run example returns 0.
        if (args.Length != 1 || !s_examples.TryGetValue(args[0], out var example))
        {
            Console.WriteLine("usage: dotnet run --project examples -- <" + string.Join("|", s_examples.Keys) + ">");
            return 1;
        }
        example();
        return 0;
    }
}
