/*
 * Groups emitter instances that share a technique and texture into one list per depth level. The
 * create and recycle methods add an instance to the chosen level. update advances each alive
 * instance and removes dead ones in the same pass.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;


namespace GameMachine
{
    public class cEmitterDefinition
    {
        public int DepthLevels
        {
            get { return _depthLevels; }
        }       


        private Effect _emitterEffect;
        public Effect EmitterEffect
        {
            get { return _emitterEffect; }            
        }


        private Texture2D _emitterTexture;
        public Texture2D EmitterTexture
        {
            get { return _emitterTexture; }            
        }


        private int _depthLevels;         


        private int _technique;
        public int Technique
        {
            get { return _technique; }            
        }


        /// <summary>
        /// The outer index is the depth level, from 0 to depthLevels - 1; the constructor fills
        /// each level with an empty list so adds at a valid level find a list.
        /// </summary>
        private List<List<cEmitterInstance>> _emitters;
        public List<List<cEmitterInstance>> Emitters
        {
            get { return _emitters; }            
        }


        private string _definitionID;
        public string DefinitionID
        {
            get { return _definitionID; }
            set { _definitionID = value; }
        }

        public cEmitterDefinition(int technique, Texture2D emitterTexture, string definitionID, int depthLevels)
        {
            _technique = technique;
            _emitterTexture = emitterTexture;
            _emitters = new List<List<cEmitterInstance>>(depthLevels);

            for (int i = 0; i < depthLevels; i++)
            {
                _emitters.Add(new List<cEmitterInstance>());
            }

            _definitionID = definitionID;
            _depthLevels = depthLevels;
        }


        public cEmitterInstance createInstance(GraphicsDevice gDevice, cEmitterInstance newInstance, int depthLevel)
        {
            // Initialized with true so it starts running at once, unlike the reserved variant.
            newInstance.initialize(gDevice, true);
            _emitters[depthLevel].Add(newInstance);
            return newInstance;
        }

        /// <summary>
        /// Adds the instance without calling initialize, so it must already hold the state set up
        /// by an earlier initialize.
        /// </summary>
        public cEmitterInstance recycleInstance(GraphicsDevice gDevice, cEmitterInstance newInstance, int depthLevel)
        {
            _emitters[depthLevel].Add(newInstance);
            return newInstance;
        }

        public cEmitterInstance createReservedInstance(GraphicsDevice gDevice, cEmitterInstance newInstance, int depthLevel)
        {
            // Initialized with false, so it sits in its level without starting, and the flag marks
            // it as part of the reserved pool.
            newInstance.initialize(gDevice, false);
            _emitters[depthLevel].Add(newInstance);
            newInstance.belongsToReservedPool = true;
            return newInstance;
        }


        public void update(GameTime gameTime)
        {


            // A NullReferenceException anywhere in the pass ends it quietly, and later instances
            // are not updated until the next call.
            try
            {
                for (int i = 0; i < _emitters.Count; i++)
                {
                    // t advances only after an update, because RemoveAt shifts the next instance
                    // into slot t.
                    for (int t = 0; t < _emitters[i].Count; )
                    {
                        if (_emitters[i][t].Alive)
                        {
                            _emitters[i][t].update(gameTime);
                            t++;
                        }
                        else
                        {
                            _emitters[i].RemoveAt(t);
                        }
                    }
                }
            }
            catch (NullReferenceException) { }
        }       
    }
}
