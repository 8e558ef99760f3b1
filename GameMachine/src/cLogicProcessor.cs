/*
 * Drives a ROM's list of game phases each frame: update runs every enabled phase and draw runs
 * every visible one, in list order. Switching phases is staged across several calls.
 * activateGamePhase records the ending and starting phases and sets flags. checkPhaseSwitch then
 * runs leave on the old phase and setup on the new one and enables it. hideEndingPhase hides the
 * old phase once the new one is visible, and a later checkPhaseSwitch unloads the old phase's
 * content. attachToGameROM must be called before any method that reads the phase list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Threading;

namespace GameMachine
{
    public class cLogicProcessor
    {
        private cGameROM gameROM;
        private Game gameClass;
        private bool exiting;
        private List<cGamePhase> backupState, backupVisible;

        // phase switch stuff
        private cGamePhase phaseSwitch_endingPhase;
        private cGamePhase phaseSwitch_startingPhase;
        /// <summary>
        /// Set by activateGamePhase and cleared once checkPhaseSwitch has run leave and setup.
        /// </summary>
        private bool switchNeeded;
        private bool drawSwitchNeeded;
        /// <summary>
        /// Unloading needs both flags: an unload is pending, and hideEndingPhase has hidden the
        /// ending phase.
        /// </summary>
        private bool endingPhaseWaitingUnload;
        private bool canUnloadContent;

        public cLogicProcessor(Game gameClass)
        {
            this.gameClass = gameClass;
            exiting = false;
        }

        public void attachToGameROM(cGameROM gameROM)
        {
            this.gameROM = gameROM;
        }


        public void checkPhaseSwitch()
        {
            if (switchNeeded)
            {
                #region fast switch
                // leave on the ending phase always comes before setup on the starting phase. Both
                // run once per activation because switchNeeded is cleared right after.
                phaseSwitch_endingPhase.leave();

                phaseSwitch_startingPhase.setup();
                phaseSwitch_startingPhase.Enabled = true;

                switchNeeded = false;
                #endregion
            }

            // Content is unloaded only on a checkPhaseSwitch call after hideEndingPhase has set
            // canUnloadContent, so a phase that is still drawn keeps its resources.
            if(endingPhaseWaitingUnload && canUnloadContent)
            {
                phaseSwitch_endingPhase.UnloadContent();
                endingPhaseWaitingUnload = false;
            }
        }

        public void hideEndingPhase()
        {
            // Waits until the starting phase has become visible, which this class never sets
            // itself, so the ending phase stays drawn until its replacement is shown.
            if (drawSwitchNeeded && phaseSwitch_startingPhase != null && phaseSwitch_startingPhase.Visible)
            {
                canUnloadContent = true;
                phaseSwitch_endingPhase.Visible = false;
                drawSwitchNeeded = false;
            }
        }

        public void activateGamePhase(cGamePhase endingPhase, int phaseIndex, bool exclusive)
        {
            int i = 0;

            #region fast switch
            // These flags are acted on later by checkPhaseSwitch and hideEndingPhase, not by this
            // method.
            switchNeeded = true;
            drawSwitchNeeded = true;
            endingPhaseWaitingUnload = true;
            canUnloadContent = false;
            endingPhase.firstRun = true;

            phaseSwitch_endingPhase = endingPhase;

            // iterate through all the gamePhase list items and lookup for names matching
            foreach (cGamePhase phase in gameROM.gamePhases)
            {
                
                // In exclusive mode every other phase is disabled and hidden, including the ending
                // phase if it sits at another index. It is made visible again after the loop.
                if (exclusive && i != phaseIndex)
                {
                    if (phase.Enabled || phase.Visible)
                    {
                        phase.Enabled = false;
                        phase.Visible = false;
                    }
                }
                else if (i == phaseIndex)
                {
                    // The starting phase is hidden here and is only enabled later, by
                    // checkPhaseSwitch.
                    phaseSwitch_startingPhase = phase;
                    phase.Visible = false;

                    // hidden until references are updated and ending phases can give off their resources
                   phase.oneTimeInitialize();
                }
                i++;
            }
            // Keeps the ending phase drawn while the starting phase is still hidden. It is not
            // re-enabled, so in exclusive mode it is drawn without being updated.
            endingPhase.Visible = true;
            #endregion

        }
        /// <summary>
        /// Switches in a single call: leave on the ending phase, then oneTimeInitialize and setup
        /// on the starting phase, with no staged hiding or unloading.
        /// </summary>
        public void activateGamePhaseOLD(cGamePhase endingPhase, int phaseIndex, bool exclusive)
        {
            int i = 0;
            endingPhase.firstRun = true;
            endingPhase.leave();

            // iterate through all the gamePhase list items and lookup for names matching
            foreach (cGamePhase phase in gameROM.gamePhases)
            {
                if (exclusive && i != phaseIndex)
                {
                    phase.Enabled = false;
                    phase.Visible = false;
                }
                else if(i == phaseIndex)
                {
                    phase.Enabled = true;
                    phase.Visible = false;

                    // hidden until references are updated and ending phases can give off their resources
                    phase.oneTimeInitialize();
                    phase.setup();
                }
                i++;
            }
        }

        public bool activateGamePhase(cGamePhase endingPhase, string phaseName, bool exclusive)
        {
            // Finds the first phase whose name matches, ignoring case. If none matches it returns
            // false and changes no state.
            int i = -1;
            bool found = false;

            // iterate through all the gamePhase list items and lookup for names matching
            while (!found && i < gameROM.gamePhases.Count-1)
            {
                i++;
                if (gameROM.gamePhases[i].PhaseName.Equals(phaseName, StringComparison.OrdinalIgnoreCase))
                {
                    found = true;
                }
            }

            if (found)
            {
                activateGamePhase(endingPhase, i, exclusive);
                return true;
            }

            return false;
        }

        public cGamePhase getGamePhase(string phaseName)
        {
            // Same search as activateGamePhase; returns null when no name matches.
            int i = -1;
            bool found = false;

            // iterate through all the gamePhase list items and lookup for names matching
            while (!found && i < gameROM.gamePhases.Count - 1)
            {
                i++;
                if (gameROM.gamePhases[i].PhaseName.Equals(phaseName, StringComparison.OrdinalIgnoreCase))
                {
                    found = true;
                }
            }

            if (found)
            {
                return (gameROM.gamePhases[i]);
            }
            return null;
        }

        public void deleteGamePhase(string phaseName)
        {
            gameROM.deleteGamePhase(phaseName);
        }

        public void suspendAllGamePhases()
        {
            // Keeps which phases were enabled and which were visible, for restoreBackedUpState.
            backupState = gameROM.gamePhases.FindAll(p => p.Enabled);
            // FindAll returns new lists, so clearing the flags below does not empty the saved
            // sets.
            backupVisible = gameROM.gamePhases.FindAll(p => p.Visible);
            foreach (cGamePhase phase in gameROM.gamePhases)
            {
                phase.Visible = false;
                phase.Enabled = false;
            }
        }

        public void restoreBackedUpState()
        {
            // Only the first call after a suspend restores anything. backupState is cleared, so
            // repeat calls do nothing until the next suspend.
            if (backupState != null)
            {
                foreach (cGamePhase phase in backupState)
                    phase.Enabled = true;
                foreach (cGamePhase phase in backupVisible)
                    phase.Visible = true;
                backupState = null;
            }
        }


        public void update(GameTime gameTime)
        {
            // The loop re-reads Count on every step, so phases added or removed during an Update
            // do not raise an enumeration exception.
            for (int i = 0; i < gameROM.gamePhases.Count; i++)
            {
                if (gameROM.gamePhases[i].Enabled)
                {
                    gameROM.gamePhases[i].Update(gameTime);
                }
            }
        }
        public void draw(GameTime gameTime)
        {
            for (int i = 0; i < gameROM.gamePhases.Count; i++)
            {
                if (gameROM.gamePhases[i].Visible)
                {
                    gameROM.gamePhases[i].Draw(gameTime);
                }
            }
        }

        public void exitGame()
        {
            // Guarded so that cleanup and exit run only once, even if this is called again.
            if (!exiting)
            {
                exiting = true;
                foreach (cGamePhase phase in gameROM.gamePhases)
                {
                    phase.finalCleanUp();
                    phase.Visible = false;
                }
                // Blocks the calling thread for one second between cleanup and Exit.
                Thread.Sleep(1000);
                gameClass.Exit();
            }
        }

    }
}
