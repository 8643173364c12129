// Part of the stand-in for the Android host: starts the app and feeds it standard input.
using WelbeTraHost;

new AppHost().Run(Console.In, Console.Out);
