// A short game that does a game's part: it makes the engine once the device exists, installs its
// ROM and runs the phases each frame, drawing into the engine's base render target.
using System;
using GameMachine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ExampleGame
{
    public class ExampleGame : Game
    {
        private readonly GraphicsDeviceManager graphics;
        private cGameMachine gm;
        private readonly int frames;

        /// <param name="frames">frames to run before exiting; 0 runs until the window closes</param>
        public ExampleGame(int frames)
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            this.frames = frames;
        }

        /// <summary>
        /// LoadContent runs once the graphics device exists and before the first Update, so gm is
        /// in place for Update and Draw.
        /// </summary>
        protected override void LoadContent()
        {
            gm = new cGameMachine(this, graphics);
            gm.installGameROM(new ExampleROM(gm, this));
        }

        protected override void Update(GameTime gameTime)
        {
            gm.logicProcessor.checkPhaseSwitch();
            gm.logicProcessor.update(gameTime);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            // Everything from the Clear through hideEndingPhase draws into the target bound here,
            // and only then does renderFinalImage run.
            gm.graphicProcessor.setBaseRenderTarget();
            GraphicsDevice.Clear(Color.CornflowerBlue);
            gm.logicProcessor.draw(gameTime);
            gm.logicProcessor.hideEndingPhase();
            gm.graphicProcessor.renderFinalImage();
            base.Draw(gameTime);
            // Converts game time to frames at 60 per second, so frames = 120 exits once 2 s of
            // game time have passed. This matches real frame counts under MonoGame's default fixed
            // 60 Hz step.
            if (frames > 0 && gameTime.TotalGameTime.TotalSeconds * 60 >= frames)
                Exit();
        }

        public static void Main(string[] args)
        {
            // The optional first argument is the frame count. A non-numeric one makes int.Parse
            // throw before the game starts.
            using (var game = new ExampleGame(args.Length > 0 ? int.Parse(args[0]) : 0))
                game.Run();
        }
    }

    public class ExampleROM : cGameROM
    {
        public ExampleROM(cGameMachine gm, Game game) : base(gm, game) { }

        public override void flashROM()
        {
            _bootIndex = 0;
            _gamePhases.Add(new TitlePhase(gm));
        }
    }

    public class TitlePhase : cGamePhase
    {
        /// <summary>
        /// Counts Update calls, and Draw shows the count, so the text advances only as often as
        /// Update runs.
        /// </summary>
        private int updates;

        public TitlePhase(cGameMachine gm) : base(gm, "Title", 1) { }

        public override void oneTimeInitialize() { }
        public override void setup() { }
        public override void finalCleanUp() { }

        public override void Update(GameTime gameTime)
        {
            updates++;
        }

        public override void Draw(GameTime gameTime)
        {
            cGraphicProcessor g = gm.graphicProcessor;
            g.spriteBatchBegin();
            g.drawColoredRectangle(new Rectangle(60, 60, 680, 120), Color.DarkSlateBlue);
            g.drawShadowedText(g.currentFont, "GameMachine example", new Vector2(80, 80), 2, Color.White, Color.Black);
            g.drawText("Frame " + updates, new Vector2(80, 120), Color.Gold);
            g.spriteBatchEnd();
        }
    }
}
