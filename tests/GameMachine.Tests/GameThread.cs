using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using GameMachine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

/// <summary>
/// A game as a game that uses the engine makes it: a window with a device, content in "Content".
/// </summary>
public sealed class TestGame : Game
{
    public readonly GraphicsDeviceManager Graphics;

    public TestGame()
    {
        Graphics = new GraphicsDeviceManager(this) { PreferredBackBufferWidth = 320, PreferredBackBufferHeight = 240 };
        Content.RootDirectory = "Content";
    }
}

/// <summary>
/// MonoGame binds its OpenGL context to the thread that made the game, so one thread makes the
/// test game and runs every test's body on it.
/// </summary>
public static class GameThread
{
    static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
    static TestGame game;

    static GameThread()
    {
        var thread = new Thread(() =>
        {
            game = new TestGame();
            game.RunOneFrame();
            foreach (Action action in work.GetConsumingEnumerable())
                action();
        });
        thread.IsBackground = true;
        thread.Start();
    }

    public static void Run(Action<TestGame> body)
    {
        ExceptionDispatchInfo failure = null;
        using (var done = new ManualResetEventSlim())
        {
            work.Add(() =>
            {
                try { body(game); }
                catch (Exception e) { failure = ExceptionDispatchInfo.Capture(e); }
                finally { done.Set(); }
            });
            done.Wait();
        }
        failure?.Throw();
    }

    /// <summary>
    /// A machine made the way a game makes it, in the test game.
    /// </summary>
    public static void RunWithMachine(Action<TestGame, cGameMachine> body)
    {
        Run(g => body(g, new cGameMachine(g, g.Graphics)));
    }

    /// <summary>
    /// The pixels of the render target that is set now (the machine's base target after
    /// setBaseRenderTarget), or of the back buffer where none is.
    /// </summary>
    public static Color[] Pixels(GraphicsDevice device)
    {
        var bindings = device.GetRenderTargets();
        if (bindings.Length == 0)
        {
            var back = new Color[device.PresentationParameters.BackBufferWidth * device.PresentationParameters.BackBufferHeight];
            device.GetBackBufferData(back);
            return back;
        }
        var target = (RenderTarget2D)bindings[0].RenderTarget;
        var data = new Color[target.Width * target.Height];
        target.GetData(data);
        // Reading binds the target's texture behind the device's back: forget the bound textures
        // so the next draw binds its own again.
        device.Textures[0] = null;
        device.Textures[1] = null;
        return data;
    }

    /// <summary>
    /// The machine's base target after draw ran inside an open sprite batch on black.
    /// </summary>
    public static Color[] Drawn(cGraphicProcessor g, Action draw)
    {
        g.setBaseRenderTarget();
        g.graphicsDevice.Clear(Color.Black);
        g.spriteBatchBegin();
        draw();
        g.spriteBatchEnd();
        return Pixels(g.graphicsDevice);
    }

    /// <summary>
    /// How many pixels of a 320-wide image inside area match.
    /// </summary>
    public static int Count(Color[] pixels, Rectangle area, Func<Color, bool> match)
    {
        int n = 0;
        for (int y = area.Top; y < area.Bottom; y++)
            for (int x = area.Left; x < area.Right; x++)
                if (match(pixels[y * 320 + x]))
                    n++;
        return n;
    }
}

[CollectionDefinition("Game", DisableParallelization = true)]
public class GameCollection
{
}
