/*
 * Queues models with their world matrices between begin and end, and renders the queue in end.
 * When begin received a mask effect, end first draws every queued model with it into the
 * post-processing mask. It then draws them all with the main effect and runs the edge-detection
 * post process. Each mesh part is bound and drawn by hand, using the texture from the part's
 * BasicEffect. The queue is emptied at end, so models must be queued again each frame.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameMachine
{
    public class cModelBatch
    {
        /// <summary>
        /// One queued draw: the model plus the world matrix it was queued with.
        /// </summary>
        public struct sRenderInfo
        {
            public Model model;
            public Matrix worldMatrix;
            public void setValues(Model model, Matrix worldMatrix)
            {
                this.model = model;
                this.worldMatrix = worldMatrix;
            }

            public sRenderInfo(Model model, Matrix worldMatrix)
            {
                this.model = model;
                this.worldMatrix = worldMatrix;
            }
        }

        protected List<sRenderInfo> modelsPool;
        /// <summary>
        /// Counts queued entries alongside modelsPool.Count; each draw raises it and end resets it
        /// to 0.
        /// </summary>
        protected int modelsInPool;
        public int ModelsInPool
        {
            get { return modelsInPool; }
            set { modelsInPool = value; }
        }

        protected Effect effectToUse;
        protected Effect secondaryEffect;
        
        protected cGraphicProcessor gProcessor;
        /// <summary>
        /// Set only by the two-effect begin and cleared in end, so the mask pass covers a single
        /// batch.
        /// </summary>
        protected bool usingMask;
        
        public cModelBatch(cGraphicProcessor gProcessor)
        {
            modelsPool = new List<sRenderInfo>();
            this.gProcessor = gProcessor;
            this.modelsInPool = 0;
        }

        public void begin(Effect effect)
        {
            effectToUse = effect; 
        }

        public void begin(Effect effect, Effect maskEffect)
        {            
            effectToUse = effect;
            secondaryEffect = maskEffect;
            usingMask = true;
        }

        public virtual void draw(Model model, Vector3 position, Vector3 rotation, float scale)
        {             
            // Scale, then yaw-pitch-roll (Y, X, Z), then translation: with scale 2, no rotation
            // and position (10,0,0), a local point (1,0,0) lands at (12,0,0).
            Matrix modelWorldMatrix = Matrix.CreateScale(scale) * Matrix.CreateFromYawPitchRoll(rotation.Y, rotation.X, rotation.Z) * Matrix.CreateTranslation(position);
            modelsPool.Add(new sRenderInfo(model, modelWorldMatrix));
            modelsInPool++;                   
        }

        public virtual void draw(Model model, Matrix worldMatrix)
        {
            modelsPool.Add(new sRenderInfo(model, worldMatrix));
            modelsInPool++;
        }

        /// <summary>
        /// begin must run before end, because both passes read the effects it stored.
        /// </summary>
        public virtual void end()
        {
            if (usingMask)
            {
                gProcessor.beginPostProcessingMaskCreation();
                
                // View and projection are set once per pass; only World changes per model.
                secondaryEffect.Parameters["View"].SetValue(gProcessor.cameraView);
                secondaryEffect.Parameters["Projection"].SetValue(gProcessor.cameraProjection);
                secondaryEffect.Techniques[0].Passes[0].Apply();


                for (int iRenderModel = 0; iRenderModel < modelsPool.Count; iRenderModel++)
                {
                    sRenderInfo renderModel = modelsPool[iRenderModel];
                                            
                    secondaryEffect.Parameters["World"].SetValue(renderModel.worldMatrix);
                    
                    // Apply runs again after World changes so the new value reaches the device
                    // before the model's parts draw.
                    secondaryEffect.Techniques[0].Passes[0].Apply();

                    for (int iMesh = 0; iMesh < renderModel.model.Meshes.Count; iMesh++)
                    {
                        for (int iMeshPart = 0; iMeshPart < renderModel.model.Meshes[iMesh].MeshParts.Count; iMeshPart++)
                        {
                            // The cast throws unless the part's effect is a BasicEffect; that
                            // effect only supplies the texture, bound to sampler 0, while drawing
                            // uses the batch's effect.
                            gProcessor.graphicsDevice.Textures[0] = ((BasicEffect)renderModel.model.Meshes[iMesh].MeshParts[iMeshPart].Effect).Texture;
                            gProcessor.graphicsDevice.Indices = renderModel.model.Meshes[iMesh].MeshParts[iMeshPart].IndexBuffer;
                            gProcessor.graphicsDevice.SetVertexBuffer(renderModel.model.Meshes[iMesh].MeshParts[iMeshPart].VertexBuffer);
                            // The whole vertex buffer is bound: the part's vertex offset is the
                            // base vertex and StartIndex selects its triangles.
                            gProcessor.graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, renderModel.model.Meshes[iMesh].MeshParts[iMeshPart].VertexOffset, 0, renderModel.model.Meshes[iMesh].MeshParts[iMeshPart].NumVertices, renderModel.model.Meshes[iMesh].MeshParts[iMeshPart].StartIndex, renderModel.model.Meshes[iMesh].MeshParts[iMeshPart].PrimitiveCount);
                        }
                    }
                }

                gProcessor.stopPostProcessingMaskCreation();
            }


            // Main pass: every queued model is drawn again with the primary effect, whether or not
            // a mask pass ran.
            effectToUse.Parameters["View"].SetValue(gProcessor.cameraView);
            effectToUse.Parameters["Projection"].SetValue(gProcessor.cameraProjection);
            effectToUse.Techniques[0].Passes[0].Apply();
            
            for (int iRenderModel = 0; iRenderModel < modelsPool.Count; iRenderModel++)
            {
                sRenderInfo renderModel = modelsPool[iRenderModel];

                effectToUse.Parameters["World"].SetValue(renderModel.worldMatrix); 
                effectToUse.Techniques[0].Passes[0].Apply();
               
                for (int iMesh = 0; iMesh < renderModel.model.Meshes.Count; iMesh++)
                {
                    for (int iMeshPart = 0; iMeshPart < renderModel.model.Meshes[iMesh].MeshParts.Count; iMeshPart++)
                    {
                        gProcessor.graphicsDevice.Textures[0] = ((BasicEffect)renderModel.model.Meshes[iMesh].MeshParts[iMeshPart].Effect).Texture;
                        gProcessor.graphicsDevice.Indices = renderModel.model.Meshes[iMesh].MeshParts[iMeshPart].IndexBuffer;
                        gProcessor.graphicsDevice.SetVertexBuffer(renderModel.model.Meshes[iMesh].MeshParts[iMeshPart].VertexBuffer);
                        gProcessor.graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, renderModel.model.Meshes[iMesh].MeshParts[iMeshPart].VertexOffset, 0, renderModel.model.Meshes[iMesh].MeshParts[iMeshPart].NumVertices, renderModel.model.Meshes[iMesh].MeshParts[iMeshPart].StartIndex, renderModel.model.Meshes[iMesh].MeshParts[iMeshPart].PrimitiveCount);
                    }
                }                                             
            }                        
            
            
            
            // Clearing here makes each begin/end pair start from an empty queue.
            modelsPool.Clear();
            modelsInPool = 0;

            if (usingMask)
            {
                // Edge detection runs after the main pass and uses the mask built above; resetting
                // usingMask keeps a later one-effect begin from repeating the mask pass.
                gProcessor.applyEdgeDetectionPostProcess();
                usingMask = false;
            }
        }        
    }
}
