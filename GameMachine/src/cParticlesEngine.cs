/*
 * Renders GPU particle emitters grouped by emitter definition and by depth level. setEffect must
 * run before draw, since it caches the shader parameter handles that draw sets. Definitions are
 * registered under a string id. addEmitterInstance and addReservedEmitterInstance look a
 * definition up by that id and let it create or recycle an instance at a depth level, with
 * reserved ones also kept in ReservedInstances. update advances every definition. draw sets camera
 * and time values and draws the particles of each live, visible instance at one depth level from
 * its ring buffer, between setupRenderState and restoreRenderState.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace GameMachine
{
    public class cParticlesEngine
    {
        /// <summary>
        /// Null until setEffect; the param_ fields below are handles into this effect and are
        /// refreshed together whenever it is replaced.
        /// </summary>
        private Effect currentEffect = null;
        private EffectParameter param_WorldScale;
        private EffectParameter param_Position;
        private EffectParameter param_View;
        private EffectParameter param_Projection;
        private EffectParameter param_Texture;
        private EffectParameter param_ViewportScale;
        private EffectParameter param_CurrentTime;
        private EffectParameter param_TimeToLive;
        private EffectParameter param_particleSize;

        /// <summary>
        /// Each definition owns its instances split by depth level, reached as
        /// Emitters[depthLevel].
        /// </summary>
        private List<cEmitterDefinition> emitterDefinitions;
        private cGraphicProcessor graphicsProcessor;
        private VertexDeclaration particleVertexDeclaration;
        private List<cEmitterInstance> _reservedInstances;
        /// <summary>
        /// Sent to the shader as WorldScale for every definition; starts at 1.
        /// </summary>
        private float _worldScale;
        /// <summary>
        /// Number of depth levels given to each definition; draw clamps any higher level to the
        /// last one.
        /// </summary>
        private int _depthLevels;
        /// <summary>
        /// Holds the device states saved by setupRenderState until restoreRenderState puts them
        /// back.
        /// </summary>
        private RenderStateBackup renderStateBackup;

        public List<cEmitterInstance> ReservedInstances
        {
            get
            {
                return _reservedInstances;
            }
        }
        public float WorldScale
        {
            get
            {
                return _worldScale;
            }
            set
            {
                _worldScale = value;
            }
        }
        public int DepthLevels
        {
            get
            {
                return _depthLevels;
            }
        }

        public cParticlesEngine(cGraphicProcessor gProcessor, int depthLevels)
        {
            emitterDefinitions = new List<cEmitterDefinition>();
            graphicsProcessor = gProcessor;
            _reservedInstances = new List<cEmitterInstance>();
            _depthLevels = depthLevels;
            _worldScale = 1.0f;
        }

        /// <summary>
        /// Handles are looked up by name once here; draw sets values through them, so it relies on
        /// this call having been made.
        /// </summary>
        public void setEffect(Effect effect)
        {
            currentEffect = effect;
            param_WorldScale = currentEffect.Parameters["WorldScale"];
            param_Position = currentEffect.Parameters["Position"];
            param_View = currentEffect.Parameters["View"];
            param_Projection = currentEffect.Parameters["Projection"];
            param_Texture = currentEffect.Parameters["Texture"];
            param_ViewportScale = currentEffect.Parameters["ViewportScale"];
            param_CurrentTime = currentEffect.Parameters["CurrentTime"];
            param_TimeToLive = currentEffect.Parameters["TimeToLive"];
            param_particleSize = currentEffect.Parameters["particleSize"];
        }

        /// <summary>
        /// Each definition is sized with _depthLevels at the time of this call. A duplicate id is
        /// still added, but lookups stop at the first match.
        /// </summary>
        public void addEmitterDefinition(int technique, Texture2D emitterTexture, string definitionID)
        {
            cEmitterDefinition emitterDefinition = new cEmitterDefinition(technique, emitterTexture, definitionID, _depthLevels);
            emitterDefinitions.Add(emitterDefinition);
        }

        /// <summary>
        /// Linear search by id, first match wins; the instance's Recycled flag chooses between
        /// creating new buffers and reusing its own. Returns null when no definition has that id.
        /// </summary>
        public cEmitterInstance addEmitterInstance(string definitionID, cEmitterInstance emitterInstance, int depthLevel)
        {
            for (int i = 0; i != emitterDefinitions.Count; ++i)
            {
                if (emitterDefinitions[i].DefinitionID == definitionID)
                {
                    if (!emitterInstance.Recycled)
                    {
                        return emitterDefinitions[i].createInstance(graphicsProcessor.graphicsDevice, emitterInstance, depthLevel);
                    }
                    else
                    {
                        return emitterDefinitions[i].recycleInstance(graphicsProcessor.graphicsDevice, emitterInstance, depthLevel);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same id lookup as addEmitterInstance, but the created instance is also appended to
        /// ReservedInstances; an unknown id returns null and adds nothing.
        /// </summary>
        public cEmitterInstance addReservedEmitterInstance(string definitionID, cEmitterInstance emitterInstance, int reservedSlot, int depthLevel)
        {
            for (int i = 0; i != emitterDefinitions.Count; ++i)
            {
                if (emitterDefinitions[i].DefinitionID == definitionID)
                {
                    cEmitterInstance instance = emitterDefinitions[i].createReservedInstance(graphicsProcessor.graphicsDevice, emitterInstance, depthLevel);
                    _reservedInstances.Add(instance);
                    return instance;
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces the list with a new empty one of that capacity, so instances added earlier drop
        /// out of ReservedInstances.
        /// </summary>
        public void reserveInstanceSlots(int numOfReservations)
        {
            _reservedInstances = new List<cEmitterInstance>(numOfReservations);
        }

        public void update(GameTime gameTime)
        {
            for (int i = 0; i < emitterDefinitions.Count; i++)
            {
                emitterDefinitions[i].update(gameTime);
            }
        }

        public void draw(int depthLevel)
        {
            // Levels past the end draw the last level; e.g. with 3 levels, a request for 5 draws
            // level 2.
            if (depthLevel >= _depthLevels)
            {
                depthLevel = _depthLevels - 1;
            }
            // Additive blending with read-only depth; the caller's states are saved first so
            // restoreRenderState can put them back at the end.
            setupRenderState();
            VertexBuffer vertexBuffer;
            for (int i = 0; i < emitterDefinitions.Count; i++)
            {
                // Shared values are set again for each definition, since each has its own texture
                // and technique.
                param_WorldScale.SetValue(_worldScale);
                param_Position.SetValue(graphicsProcessor.cameraPosition);
                param_View.SetValue(graphicsProcessor.cameraView);
                param_Projection.SetValue(graphicsProcessor.cameraProjection);
                param_Texture.SetValue(emitterDefinitions[i].EmitterTexture);

                // For an aspect ratio of 16/9 the X scale is 0.5 / 1.7778 = 0.28125, and Y is
                // fixed at -0.5.
                param_ViewportScale.SetValue(
                                    new Vector2(0.5f / graphicsProcessor.graphicsDevice.Viewport.AspectRatio, -0.5f));

                // Technique is an index into the effect's technique list.
                currentEffect.CurrentTechnique = currentEffect.Techniques[emitterDefinitions[i].Technique];

                for (int j = 0; j < emitterDefinitions[i].Emitters[depthLevel].Count; ++j)
                {
                    if (emitterDefinitions[i].Emitters[depthLevel][j].Alive && !emitterDefinitions[i].Emitters[depthLevel][j].Hidden)
                    {
                        int particlesToDraw = emitterDefinitions[i].Emitters[depthLevel][j].AliveParticles;
                        // Instances with no live particles issue no draw call.
                        if (particlesToDraw != 0)
                        {
                            vertexBuffer = emitterDefinitions[i].Emitters[depthLevel][j].VertexBuffer;

                            // Age, lifetime and size differ per instance, so they are set here
                            // rather than per definition.
                            param_CurrentTime.SetValue(emitterDefinitions[i].Emitters[depthLevel][j].Age);
                            param_TimeToLive.SetValue(emitterDefinitions[i].Emitters[depthLevel][j].ParticlesTimeToLive);
                            param_particleSize.SetValue(emitterDefinitions[i].Emitters[depthLevel][j].ParticlesSize);

                            graphicsProcessor.graphicsDevice.SetVertexBuffer(vertexBuffer);
                            graphicsProcessor.graphicsDevice.Indices = emitterDefinitions[i].Emitters[depthLevel][j].IndexBuffer;

                            for (int pass = 0; pass < currentEffect.CurrentTechnique.Passes.Count; ++pass)
                            {
                                currentEffect.CurrentTechnique.Passes[pass].Apply();

                                cEmitterInstance e = emitterDefinitions[i].Emitters[depthLevel][j];
                                // Each particle uses 4 vertices and 6 indices, and the live run
                                // starts at LockIndex; leftover counts live particles that run
                                // past the buffer end. E.g. MaxParticles 100, LockIndex 90 and 25
                                // alive give leftover 15: 10 drawn from slot 90, then 15 from slot
                                // 0.
                                int leftover = particlesToDraw - (e.MaxParticles - e.LockIndex);

                                // The whole run fits before the end, so one call from slot
                                // LockIndex draws particlesToDraw * 2 triangles.
                                if (leftover <= 0)
                                {
                                    graphicsProcessor.graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                               0, e.LockIndex * 4, particlesToDraw * 4,
                                                               e.LockIndex * 6, particlesToDraw * 2);
                                }
                                else
                                {
                                    // Draw only the tail up to the end of the buffer here; the
                                    // wrapped part follows from slot 0. particlesToDraw is kept
                                    // whole for the next pass.
                                    int tailToDraw = particlesToDraw - leftover;
                                    graphicsProcessor.graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                               0, e.LockIndex * 4, tailToDraw * 4,
                                                               e.LockIndex * 6, tailToDraw * 2);
                                    graphicsProcessor.graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                               0, 0, leftover * 4, 0, leftover * 2);
                                }
                            }
                        }
                    }
                }
            }
            restoreRenderState();
        }

        public void setupRenderState()
        {
            // Only blend and depth-stencil states are saved; the vertex buffer and indices set
            // during drawing stay as they are.
            renderStateBackup.blendState = graphicsProcessor.graphicsDevice.BlendState;
            renderStateBackup.depthStencilState = graphicsProcessor.graphicsDevice.DepthStencilState;
            graphicsProcessor.graphicsDevice.BlendState = BlendState.Additive;
            graphicsProcessor.graphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
        }

        public void restoreRenderState()
        {
            graphicsProcessor.graphicsDevice.BlendState = renderStateBackup.blendState;
            graphicsProcessor.graphicsDevice.DepthStencilState = renderStateBackup.depthStencilState;
        }

        /// <summary>
        /// A value type held in a field, so each setupRenderState call overwrites the previous
        /// backup in place.
        /// </summary>
        public struct RenderStateBackup
        {
            public VertexDeclaration vertexDeclaration;
            public BlendState blendState;
            public DepthStencilState depthStencilState;
        }
    }
}
