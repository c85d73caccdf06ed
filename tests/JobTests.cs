/*
 * Drives the RunOrStay character through the stub player and checks what it does by reading the
 * Animator's stored parameters, the captured console output, or whether a speech WAV file appears.
 * Each test instance first runs thirteen seconds of empty frames, which advances any timed moves
 * or coroutines left over from an earlier test, and only then redirects Console output into its
 * own writer. Tests then act in one of three ways: they call Handle directly, press keys through
 * Player.Frame, or send text to the local TCP server.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// The jobs through the player's scene and frames; the port is fixed, so the scene is built once.
public class JobTests
{
    static readonly RunOrStay runOrStay;
    static readonly Animator anim;
    static readonly string speech;
    /// <summary>
    /// xUnit creates a new instance for each test, so each test sees only the output written after
    /// its own constructor.
    /// </summary>
    readonly StringWriter output = new StringWriter();

    static JobTests()
    {
        // Four levels up from the test output folder reaches the folder above tests and stubs, so
        // ../espeak/speech.wav then resolves to stubs/espeak/speech.wav.
        Directory.SetCurrentDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/Unity"));
        speech = Path.GetFullPath("../espeak/speech.wav");
        runOrStay = Player.Scene();
        anim = runOrStay.GetComponent<Animator>();
    }

    public JobTests()
    {
        Frames(13);
        // Synchronized, because output also arrives from another thread: the server test's Until
        // runs no frames while "handling" still appears.
        Console.SetOut(TextWriter.Synchronized(output));
    }

    static void Frames(float seconds, params KeyCode[] keys)
    {
        // Steps of 0.1 s while t < seconds, so Frames(0.2f) runs two frames and Frames(3.05f) runs
        // 31, which is 3.1 s of frame time.
        for (float t = 0; t < seconds; t += 0.1f) Player.Frame(0.1f, keys);
    }

    static void Until(Func<bool> done)
    {
        // This waits up to 100 polls 100 ms apart, about ten seconds. The final assert makes a
        // timeout fail the test.
        for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
        Assert.True(done());
    }

    static void Send(NetworkStream stream, string text)
    {
        // UTF-8, so the ľ in doľava is sent as two bytes.
        byte[] data = Encoding.UTF8.GetBytes(text);
        stream.Write(data, 0, data.Length);
    }

    static TcpClient Connect()
    {
        // A refused connection is retried while i < 50; at i = 50 the filter is false, and the
        // 51st failure propagates.
        for (int i = 0; ; i++)
            try { return new TcpClient("127.0.0.1", 7171); }
            catch (SocketException) when (i < 50) { Thread.Sleep(100); }
    }

    void Says(Action speak)
    {
        // Deleting first means only a file written by this call can end the wait, and the
        // 5000-byte floor asks for more than a bare header.
        File.Delete(speech);
        speak();
        Until(() => File.Exists(speech) && new FileInfo(speech).Length > 5000);
    }

    [Fact]
    public void ServerHandlesOnCarriageReturnAndTakesTheNextClient()
    {
        // The first half, sent without a carriage return, must produce no "handling" within half a
        // second.
        using (TcpClient client = Connect())
        {
            Send(client.GetStream(), "dopr");
            Thread.Sleep(500);
            Assert.DoesNotContain("handling", output.ToString());
            Send(client.GetStream(), "ava\r");
            Until(() => output.ToString().Contains("handling doprava"));
        }
        // The first client is closed before this point, so the server must accept a second
        // connection, whose command is checked only by the "emul 3" text.
        using (TcpClient client = Connect()) Send(client.GetStream(), "doľava\r");
        Until(() => output.ToString().Contains("emul 3"));
    }

    [Fact]
    public void PovedzSpeaks() => Says(() => runOrStay.Handle("povedz dobry den"));

    [Fact]
    public void SKeySaysAhojOncePerPress()
    {
        Says(() => Player.Frame(0.1f, KeyCode.S));
        File.Delete(speech);
        // S stays held, so the stub's GetKeyDown finds it in both last and held, and no speech
        // file may appear within a second.
        Player.Frame(0.1f, KeyCode.S);
        Thread.Sleep(1000);
        Assert.False(File.Exists(speech));
    }

    [Fact]
    public void WalkCommandsMoveForOneSecond()
    {
        // Each command must keep its parameter set after nine 0.1 s frames and must reset it to 0
        // after two more.
        foreach (var (command, parameter, value) in new[] { ("dopredu", "Forward", 1f), ("doprava", "Turn", 1f), ("dolava", "Turn", -1f) })
        {
            runOrStay.Handle(command);
            Frames(0.9f);
            Assert.Equal(value, anim.parameters[parameter]);
            Frames(0.2f);
            Assert.Equal(0f, anim.parameters[parameter]);
        }
    }

    [Fact]
    public void UnknownCommandChangesNothing()
    {
        // Joining the key/value pairs gives a snapshot to compare after the unknown command.
        string before = string.Join(",", anim.parameters);
        runOrStay.Handle("skoc");
        Frames(0.5f);
        Assert.Equal(before, string.Join(",", anim.parameters));
        Assert.DoesNotContain("emul", output.ToString());
    }

    [Fact]
    public void BumExplodesTheCube()
    {
        runOrStay.Handle("bum");
        Player.Frame(0.1f);
        Assert.Contains("Cube explodes", output.ToString());
    }

    [Fact]
    public void HeldKeysSetAnimatorUntilLetGo()
    {
        foreach (var (key, parameter, held, free) in new (KeyCode, string, object, object)[] {
            (KeyCode.UpArrow, "Forward", 1f, 0f), (KeyCode.LeftArrow, "Turn", -1f, 0f),
            (KeyCode.DownArrow, "Crouch", true, false), (KeyCode.Return, "OnGround", false, true) })
        {
            // Each key is held for one frame, then a frame with no keys must restore the free
            // value; Return is the one that drives OnGround false.
            Player.Frame(0.1f, key);
            Assert.Equal(held, anim.parameters[parameter]);
            Player.Frame(0.1f);
            Assert.Equal(free, anim.parameters[parameter]);
        }
    }

    [Fact]
    public void LLooksAround()
    {
        Player.Frame(0.1f, KeyCode.L);
        Assert.Equal(1f, anim.parameters["Turn"]);
        // L is held only for this first 31-frame block. The later blocks expect Turn to go left,
        // right, left, then 0.
        Frames(3.05f, KeyCode.L);
        foreach (float turn in new[] { -1f, 1f, -1f, 0f })
        {
            Assert.Equal(turn, anim.parameters["Turn"]);
            Frames(3.05f);
        }
    }
}
