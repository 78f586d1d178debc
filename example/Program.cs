// The start: does Unity's part for the game. It registers the scenes, loads the first one and runs
// frames in real time (about 30 a second), taking typed lines from standard input:
//   key NAME                     presses a KeyCode for one frame
//   click OBJECT [METHOD [ARG]]  sends the pointer events to the named active object, then calls its
//                                public METHOD (on the first component that has it), as a wired Button does;
//                                "" is an empty argument
//   mouse BUTTON X Y             clicks mouse BUTTON (0 left, 1 right) at a screen point
//   drag X1 Y1 X2 Y2             holds the left button from one point to the other
//   scroll AMOUNT                turns the mouse wheel for one frame
//   wait SECONDS                 lets the game run
//   show                         prints the active objects with their texts (TextMesh too), images, buttons, animators and GUI boxes
//   quit                         ends (so does the end of input)
// An argument names another first scene (BlueprintEditor).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
    private const float FRAME_TIME = 1f / 30f;

    public static int Main(string[] args)
    {
        Scenes.Register();
        Host.LoadFirst(args.Length > 0 ? args[0] : "LoadAssets");

        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.Add("quit");
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        double waitUntil = 0;
        while (!Host.QuitRequested)
        {
            string command;
            if (clock.Elapsed.TotalSeconds >= waitUntil && lines.TryTake(out command))
            {
                waitUntil = clock.Elapsed.TotalSeconds + Commands.Run(command);
            }
            Host.RunFrame(FRAME_TIME);
            Thread.Sleep((int)(FRAME_TIME * 1000));
        }
        Host.SendApplicationQuit();
        Scenes.OnQuit();
        return 0;
    }
}
