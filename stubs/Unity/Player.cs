// The start: a short player that does Unity's part: builds the scene, calls Start once, then runs frames.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public static class Player
{
    public static RunOrStay Scene()
    {
        GameObject character = new GameObject("Character");
        character.AddComponent<Animator>();
        RunOrStay runOrStay = character.AddComponent<RunOrStay>();
        new GameObject("Server").AddComponent<TCPVoiceCommandServer>().registrant = runOrStay;
        new GameObject("Cube").AddComponent<Exploder>();
        ForEachScript(script => script.Call("Start"));
        return runOrStay;
    }

    public static void Frame(float deltaTime, params KeyCode[] keys)
    {
        Time.deltaTime = deltaTime;
        Input.last = Input.held;
        Input.held = new HashSet<KeyCode>(keys);
        ForEachScript(script => { script.Call("Update"); script.RunCoroutines(); });
    }

    static void ForEachScript(Action<MonoBehaviour> action)
    {
        foreach (GameObject gameObject in GameObject.scene)
            foreach (Component component in gameObject.components)
                if (component is MonoBehaviour script) action(script);
    }

    // About twenty frames a second; a key pressed in the terminal is held for one frame.
    static void Main()
    {
        Scene();
        while (true)
        {
            List<KeyCode> keys = new List<KeyCode>();
            while (!Console.IsInputRedirected && Console.KeyAvailable)
            {
                ConsoleKey key = Console.ReadKey(true).Key;
                if (Enum.TryParse(key == ConsoleKey.Enter ? "Return" : key.ToString(), out KeyCode code)) keys.Add(code);
            }
            Frame(0.05f, keys.ToArray());
            Thread.Sleep(50);
        }
    }
}
