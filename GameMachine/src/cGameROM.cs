/*
 * Abstract base that owns a game's list of phases along with the machine and game it belongs to.
 * The constructor creates an empty phase list and then calls the subclass's flashROM, which
 * therefore runs before any subclass constructor body and sees only the fields this base has
 * already set. Phases can be removed by name.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GameMachine
{
    public abstract class cGameROM
    {
        protected cGameMachine gm;
        protected int _bootIndex = 1;
        protected List<cGamePhase> _gamePhases;
        protected Game gameClass;

        public abstract void flashROM();

        public List<cGamePhase> gamePhases { get { return _gamePhases; } }

        public int bootIndex { get { return _bootIndex; } }

        public cGameROM(cGameMachine gameMachine, Game gameClass)
        {
            gm = gameMachine;
            this.gameClass = gameClass;

            _gamePhases = new List<cGamePhase>();

            flashROM();
        }

        public void deleteGamePhase(string phaseName)
        {
            // Case-insensitive linear search. Only the first matching phase is removed, and if
            // nothing matches the list is left unchanged.
            int i = -1;
            bool found = false;

            // iterate through all the gamePhase list items and lookup for names matching
            while (!found && i < gamePhases.Count - 1)
            {
                i++;
                if (gamePhases[i].PhaseName.Equals(phaseName, StringComparison.OrdinalIgnoreCase))
                {
                    found = true;
                }
            }

            if (found)
            {
                _gamePhases.RemoveAt(i);
            }
        }

    }
}
