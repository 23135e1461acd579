// The host example: Unity's part for the kiosk scripts and no more. It builds the scenes (Scenes.cs), runs the
// frame loop, and takes taps from standard input as "<object> <method> [argument]". End of input or "quit" quits.
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        // Taps are read on their own thread so that a waiting ReadLine never stalls the frame
        // loop. The thread is a background one, so the process can end while ReadLine still waits.
        BlockingCollection<string> taps = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
            {
                taps.Add(line);
            }
            // After this, IsCompleted turns true only once the queue is empty, so taps already
            // queued still run before Quit.
            taps.CompleteAdding();
        }) { IsBackground = true }.Start();
        Engine.Builder = Scenes.Build;
        Engine.Load(0);
        while (!taps.IsCompleted)
        {
            if (taps.TryTake(out string tap))   // one tap a frame, as a finger taps: a layout just shown starts its keys first
            {
                Tap(tap);
            }
            Engine.Frame();
            Thread.Sleep(16);
        }
        Engine.Quit();
    }

    // Calls a public method of a component on the active object, as a button's OnClick would; the argument is an
    // int, a string, or names the object whose component the method takes
    public static void Tap(string line)
    {
        // A limit of three keeps any spaces in the argument, so "A B c d" gives the argument "c
        // d".
        string[] words = line.Trim().Split(' ', 3);
        try
        {
            // A name with no active object gives no components and ends at the log below.
            foreach (Component component in GameObject.Find(words[0])?.GetComponents<Component>() ?? new Component[0])
            {
                MethodInfo method = component.GetType().GetMethod(words.Length > 1 ? words[1] : "");
                if (method != null)
                {
                    ParameterInfo[] parameters = method.GetParameters();
                    string word = words.Length > 2 ? words[2] : "";
                    Type type = parameters.Length > 0 ? parameters[0].ParameterType : null;
                    // A word that is not a number makes int.Parse throw, and the catch below logs
                    // it.
                    object argument = type == typeof(int) ? int.Parse(word) : type == typeof(string) ? word : GameObject.Find(word)?.GetComponent(type);
                    method.Invoke(component, type == null ? null : new[] { argument });
                    return;
                }
            }
            Debug.Log("Nothing active to tap for: " + line);
        }
        catch (Exception e)
        {
            // Unwrapped so the log shows what the tapped method itself threw.
            Debug.LogError(e is TargetInvocationException ? e.InnerException : e);
        }
    }
}
