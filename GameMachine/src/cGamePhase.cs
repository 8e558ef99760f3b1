/*
 * Abstract base for a game phase. It holds the owning cGameMachine, a name and an integer GUID
 * fixed at construction, plus enabled, visible and first-run flags. It declares the lifecycle
 * methods that subclasses implement: one-time initialization, setup, per-frame update and draw,
 * content unloading and final cleanup.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace GameMachine
{
    public abstract class cGamePhase
    {
        public bool firstRun = true;

        protected cGameMachine gm;

        public bool Enabled { set; get; }
        public bool Visible { set; get; }
        public string PhaseName { set; get; }

        protected bool alreadyInitialized;

        private int _GUID;

        public int GUID { get { return _GUID; } }

        public virtual void leave() { }
        public abstract void oneTimeInitialize();
        public abstract void setup();
        public abstract void Update(GameTime gameTime);
        public abstract void Draw(GameTime gameTime);
        public virtual void UnloadContent()
        {
            // The default unload clears alreadyInitialized, so once its content is unloaded the
            // phase again counts as not initialized.
            allowReinitialize();
        }
        public abstract void finalCleanUp();

        public cGamePhase(cGameMachine gm, string phaseName, int GUID)
        {
            this.gm = gm;
            PhaseName = phaseName;
            _GUID = GUID;
        }

        public void allowReinitialize()
        {
            alreadyInitialized = false;
        }
    }
}
