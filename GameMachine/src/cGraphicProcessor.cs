namespace GameMachine {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    using Microsoft.Xna.Framework.Storage;
    using Microsoft.Xna.Framework.Content;
    using SkinnedModel;
    using Microsoft.Xna.Framework.Media;

    /// <summary>
    /// Graphic class encapsulator for the XNA Framework 3D and 2D rendering.<br/>
    /// Only on instance can exist at any time.
    /// </summary>
    public class cGraphicProcessor{
        public enum DrawPreventionMode {
            none,
            simple
        }

        #region Private Constants
        /// <summary>
        /// Far clip plane distance
        /// </summary>
        private const float FAR_CLIP_PLANE = 4000f;
        #endregion

        #region Private members
		private GraphicsDevice _gDevice;
        PresentationParameters backupPresentationParameters;
        private GraphicsDeviceManager _gDeviceManager;

		private SpriteBatch	_spriteBatch;
        
        private GameWindow _gameWindow;

        private bool spriteBatchOpened = false;

        /// <summary>
        /// Holds all 2d strings to be displayed in window
        /// </summary>
        private List<cDeferredString> debugStrings;
        
        /// <summary>
        /// Future proofing for quality level control
        /// </summary>
        private cEffectsProcessor _effectsProcessor;

        /// <summary>
        /// Single instance of a modelbatch.
        /// </summary>
        private cModelBatch _modelBatch;

        /// <summary>
        /// The current matrix transformation the camera applies
        /// </summary>
        private Matrix _cameraView;

        /// <summary>
        /// The current projection transformation the camera applies
        /// </summary>
        private Matrix _cameraProjection;

        /// <summary>
        /// The camera's position in world Coordinates
        /// </summary>
        private Vector3 _cameraPosition = Vector3.Backward * 10;

        /// <summary>
        /// The camera's rotation vector, encoding each axis as radians the camera rotates
        /// </summary>
        private Vector3 cameraRotation = Vector3.Zero;
        
        /// <summary>
        /// The vector coresponding to the camera's forward vector, calculated on view update.
        /// </summary>
        private Vector3 _cameraForward = -Vector3.UnitZ;
        
        /// <summary>
        /// The vector coresponding to the camera's up vector, calculated on view update.
        /// </summary>
        private Vector3 _cameraUp = Vector3.Up;
 
        /// <summary>
        /// The point the camera is targeting.
        /// </summary>
        private Vector3 cameraTarget;

        #region PostProcessor Members
        /*
         * POST - PROCESSING
         * EFFECT - PROCESSING
         * MULTIPLE - PASS - RENDERING
         */

        public Effect normalDepthRenderEffect;

        /// <summary>
        /// The 2-pass post-process effect that is completed after all other drawing operations<br/>
        /// This effect performs a edge-detection that is masked by a previous mask
        /// (produced by calls to beginPostProcessingMaskCreation(), stopPostProcessingMaskCreation())
        /// </summary>
        public Effect postProcessEffect;

        /// <summary>
        /// The effect parameter that references the texture used as a mask in the FrameEdgeDetection effect
        /// </summary>
        public EffectParameter pp_eff_par_MaskImage;
        #endregion

        #region fxgui bloom effect members
        public Effect bloomExtractEffect;
        public Effect bloomMergeEffect;
        public Effect bloomVBlurEffect;
        public Effect bloomHBlurEffect;
        #endregion

        #region Color Correction
        /// <summary>
        /// The effect used for performing custom color correction to rendered sprites and such that don't use the post process.
        /// </summary>
        private Effect colorCorrectEffect;
        #endregion

        #region Custom Primitive Cache
        private cCustomPrimitive cachedPrimitive;
        #endregion
		
		#region Blending Modes Members
		/// <summary>
		/// Member that saves user/default blending mode
		/// </summary>
		private BlendState exBlendState;
		#endregion

        #region PostProcessor Render Target Members
        
        /// <summary>
        /// The blend to use for in between operations
        /// </summary>
        private BlendState preProcessingBlendState;

        /// <summary>
        /// The rendertarget that the entire scene is first drawn onto
        /// </summary>
        private RenderTarget2D baseRenderTarget;

        /// <summary>
        /// A rendertarget that can be used for performing drawing operations in between rendertarget switches
        /// </summary>
        private RenderTarget2D helperRenderTarget1;

        /// <summary>
        /// A rendertarget that can be used for performing drawing operations in between rendertarget switches
        /// </summary>
        private RenderTarget2D helperRenderTarget2;
        #endregion

        #region Postprocessing State Members
        /// <summary>
        /// Boolean representing whether a postprocessing mask currently exists in the mask texture
        /// </summary>
        private bool postProcessingMaskExists = false;

        /// <summary>
        /// Boolean representing whether a postprocessing mask is currently being drawn
        /// </summary>
        private bool postProcessorCreatingMask = false;
        #endregion
        
        #region Point Texture Member (for point rendering) - TEST
        /// <summary>
        /// The texture that only contains a white single point to be used for simple color tinting
        /// </summary>
        private Texture2D pointTexture;
        #endregion
        
        #endregion

        #region Accessor Property Members
        /// <summary>
        /// Accessor property for FIELD_OF_VIEW
        /// </summary>
        public float FieldOfView {
            get { return FIELD_OF_VIEW; }
        }

        /// <summary>
		/// Accessorproperty for private graphics device member
		/// </summary>
		public GraphicsDevice graphicsDevice {
			get { return _gDevice; }
		}

        /// <summary>
        /// Accessor property for private graphics device manager
        /// </summary>
        public GraphicsDeviceManager graphicsManager {
            get { return _gDeviceManager; }
        }
        
        /// <summary>
        /// Accessor property for the spriteBatch
        /// </summary>
        public SpriteBatch spriteBatch {
            get { return _spriteBatch; }
        }

        /// <summary>
        /// Accessor property for the private gameWindow member
        /// </summary>
        public GameWindow gameWindow {
            get { return _gameWindow; }
        }

        /// <summary>
        /// Accessor for the global SpriteFont currently used for drawing text
        /// </summary>
        public SpriteFont currentFont { get; set; }

        /// <summary>
        /// Accessor that notifies the current render status of the game
        /// </summary>
        public DrawPreventionMode drawPreventionMode { get; set; }

        /// <summary>
        /// Height of screen
        /// </summary>
        public int SCREEN_HEIGHT {
            get { return this.graphicsDevice.PresentationParameters.BackBufferHeight; }
        }

        /// <summary>
        /// Width of screen
        /// </summary>
        public int SCREEN_WIDTH {
            get { return this.graphicsDevice.PresentationParameters.BackBufferWidth; }
        }

        /// <summary>
        /// Accessor for the title safe area of the viewport
        /// </summary>
        public Rectangle TitleSafeArea {
            get { return this.graphicsDevice.Viewport.TitleSafeArea; }
        }

        /// <summary>
        /// Accessor property for the game's effects coprocessor
        /// </summary>
        public cEffectsProcessor EFFECTS_COPROCESSOR {
            get { return _effectsProcessor; }
        }

        /// <summary>
        /// Accessor property for the game's modelBatch to be rendered
        /// </summary>
        public cModelBatch modelBatch {
            get { return _modelBatch; }
        }

        /// <summary>
        /// Accessor property for camera view matrix
        /// </summary>
        public Matrix cameraView {
            get { return _cameraView; }
        }

        /// <summary>
        /// Accessor property for camera projection matrix
        /// </summary>
        public Matrix cameraProjection {
            get { return _cameraProjection; }
        }

        /// <summary>
        /// Accessor property for our camera position
        /// </summary>
        public Vector3 cameraPosition {
            get { return _cameraPosition; }
        }
        
        /// <summary>
        /// Accessor property child 1: forward vector. (Focused direction)
        /// </summary>
        public Vector3 cameraForward {
            get { return _cameraForward; }
        }

        /// <summary>
        /// Accessor property child 2: up vector. (Direction fully upright from camera's orientation)
        /// </summary>
        public Vector3 cameraUp {
            get { return _cameraUp; }
        }

        /// <summary>
        /// Accessor/mutator property for the default effect used when drawing primitives.
        /// Note: GraphicProcessor won't reapply effect settings if default chages.
        /// </summary>
        public BasicEffect defaultEffect { get; set; }

        /// <summary>
        /// Accessor for the color correction postprocessing effect
        /// </summary>
        public Effect ColorCorrectionEffect {
            get { return colorCorrectEffect; }
        }
		
        /// <summary>
        /// Requests a toggle of the postprocessor state, applied after the next final image render.
        /// </summary>
        public bool switchPostProcessorStatus { get; set; }
        #endregion

        #region Open - GL - Like Camera Attributes
        /// <summary>
        /// Camera's field of view
        /// </summary>
        private float FIELD_OF_VIEW = MathHelper.ToRadians(80);
        /// <summary>
        /// Camera's viewable range of view
        /// </summary>
        private float VIEWABLE_RANGE = MathHelper.ToRadians(40);
        /// <summary>
        /// Camera's near clip field
        /// </summary>
        private float NEAR_CLIP_PLANE = 0.1f;
        #endregion

        /// <summary>
        /// Array of points to draw for debug
        /// </summary>
        public Vector3[] debugPoints = new Vector3[0];

        /// <summary>
        /// Boolean detecting whether postprocesor is being used and shouldn't be disabled
        /// </summary>
        private bool postProcessorActive = true;

        /// <summary>
        /// Creates the single instance of the graphic processor
        /// </summary>
        /// <param name="gDevice"></param>
        /// <param name="gDeviceManager"></param>
        /// <param name="gameWindow"></param>
        public cGraphicProcessor(GraphicsDevice gDevice, GraphicsDeviceManager gDeviceManager, GameWindow gameWindow) {
			// Set up instances of important XNA classes
			_gDevice = gDevice;
            this._gDeviceManager = gDeviceManager;
            backupPresentationParameters = gDevice.PresentationParameters;
            _gameWindow = gameWindow;
			// create appropriate effects
			_effectsProcessor = new cEffectsProcessor(this);
            _spriteBatch = new SpriteBatch(gDevice);

            // Create component's list of strings
            debugStrings = new List<cDeferredString>();

			// Setup initial camera properties
			/// Initial camera rotations
			cameraRotateView( 0, 0, false);
            /// Updates the entire matrix calculation for the camera (projection, rotation, etc).
			cameraUpdateView();

            #region Camera Settings
            // pp is read after the device is set up; the render targets below copy its size and
            // formats, so a later back buffer resize leaves them the wrong size.
            PresentationParameters pp = this.graphicsDevice.PresentationParameters;

            // The aspect ratio is the back buffer width over its height, e.g. 1280/720 ≈ 1.78.
            _cameraProjection = Matrix.CreatePerspectiveFieldOfView(
				FIELD_OF_VIEW,
				(float)SCREEN_WIDTH / SCREEN_HEIGHT,
				NEAR_CLIP_PLANE,
				FAR_CLIP_PLANE);
            #endregion

            #region Default Drawing Objects
            defaultEffect = new BasicEffect(gDevice);
            #endregion

            #region Flags and Editable Members
            drawPreventionMode = DrawPreventionMode.simple;
            #endregion

            // Create render targets for post processors to use as workspaces

            baseRenderTarget = new RenderTarget2D(graphicsDevice,
                pp.BackBufferWidth,
                pp.BackBufferHeight,
                false,
                pp.BackBufferFormat,
                pp.DepthStencilFormat,
                pp.MultiSampleCount,
                pp.RenderTargetUsage);
            helperRenderTarget1 = new RenderTarget2D(graphicsDevice,
                pp.BackBufferWidth,
                pp.BackBufferHeight,
                false,
                pp.BackBufferFormat,
                pp.DepthStencilFormat,
                pp.MultiSampleCount,
                pp.RenderTargetUsage);
            // Helper 2 uses the default multisample count and usage, so it can be sampled directly
            // as the mask texture.
            helperRenderTarget2 = new RenderTarget2D(graphicsDevice, 
                pp.BackBufferWidth,
                pp.BackBufferHeight,
                false,
                pp.BackBufferFormat,
                pp.DepthStencilFormat);

            /// Inilializes a single modelBatch on the graphics processor
            _modelBatch = new cModelBatch(this);

            // No postprocessor toggle is pending initially
            switchPostProcessorStatus = false;

            // Create texture that represents a 1-pixel texture
            Color[] onePixelWhite = {Color.White};
            pointTexture = new Texture2D(graphicsDevice, 1, 1);
            // The 1x1 white texture lets drawColoredRectangle tint any rectangle with one texture.
            pointTexture.SetData(onePixelWhite);
		}

        /// <summary>
        /// Begins the Spritebatch
        /// &lt;effect code>This effect applies a default transparent effect for primitives with textures.
        /// <br/>This method <b>uses a state flag</b>. This State and any other state are meant to reduce number of SpriteBatch changes,
        /// <br/>which are expensive.
        /// </summary>
        public void spriteBatchBegin() {
            // The flag makes nested or repeated begin calls harmless; only spriteBatchEnd clears
            // it.
            if (!spriteBatchOpened) {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                spriteBatchOpened = true;
            }
        }

        /// <summary>
        /// Begins the Spritebatch
        /// &lt;effect code>This effect applies a default transparent effect for primitives with textures. 
        /// <br/>A color correction effect is also applied to all primitives
        /// <br/>This method <b>uses a state flag</b>. This State and any other state are meant to reduce number of SpriteBatch changes,
        /// <br/>which are expensive.
        /// </summary>
        public void spriteBatchBeginWithColorCorrection() {
            if (!spriteBatchOpened) {
                // This opens the batch only if it is not already open, so an already-open batch
                // keeps its earlier effect and color correction is not added.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, colorCorrectEffect);
                spriteBatchOpened = true;
            }
        }
        
        /// <summary>
        /// Ends the spriteBatch
        /// </summary>
        public void spriteBatchEnd(){
            // Calling End on a batch that is not open would throw, so the flag guards it.
            if (spriteBatchOpened) {
                spriteBatch.End();
                spriteBatchOpened = false;
            }
        }

        /// <summary>
        /// Changes the current color correction effect used when drawing spritebatches via graphicProcessor
        /// </summary>
        /// <param name="effect"></param>
        public void setColorCorrectionEffect(Effect effect){
            colorCorrectEffect = effect;
        }

        public bool isObjectInViewFrustrum(Vector3 position) {
            return true;
        }
        
        #region Drawing methods
        #region Custom 3D Drawing Methods
        public void enableTransparentRendering(bool enable) {
            if (enable) {
				// The current blend state is saved only when enabling, so calls must come in
				// enable/disable pairs; disabling first restores a null state.
				exBlendState = _gDevice.BlendState;
                _gDevice.BlendState = BlendState.AlphaBlend;
            } else {
				_gDevice.BlendState = exBlendState;
			}
		}
		#endregion
        
        #region Camera Movement/Projection methods
        public void cameraChangeFieldOfView(float newField)
        {
            _cameraProjection = Matrix.CreatePerspectiveFieldOfView(
			    MathHelper.ToRadians(newField),
			    (float)SCREEN_WIDTH / SCREEN_HEIGHT,
			    NEAR_CLIP_PLANE,
			    FAR_CLIP_PLANE);
            // FIELD_OF_VIEW is stored in radians while newField is given in degrees, e.g. 80 gives
            // about 1.396.
            FIELD_OF_VIEW = MathHelper.ToRadians(newField);
        }

        /// <summary>
        /// Unlike the overload above, this one takes explicit clip planes; the near plane is stored
        /// but the far plane is not, so a later single-argument call goes back to FAR_CLIP_PLANE.
        /// </summary>
        public void cameraChangeFieldOfView(float newField,float nearClipPlane,float farClipPlane)
        {
            _cameraProjection = Matrix.CreatePerspectiveFieldOfView(
			    MathHelper.ToRadians(newField),
			    (float)SCREEN_WIDTH / SCREEN_HEIGHT,
			    nearClipPlane,
			    farClipPlane);
            NEAR_CLIP_PLANE = nearClipPlane;
            FIELD_OF_VIEW = MathHelper.ToRadians(newField);
        }
        /// <summary>
        /// Moves the camera to position, and has the view already positioned towards that point, if not relative.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="relative"></param>
        public void cameraModifyPosition(Vector3 position, bool relative) {
            if (!relative) {
                _cameraPosition = position;                
            } else {
                _cameraPosition = _cameraPosition + position;
            }
            cameraUpdateView();
        }
        
        /// <summary>
        /// Interpolates the camera to look at the point, calculating the new rotation
        /// </summary>
        /// <param name="point"></param>
        public void cameraLookAt(Vector3 point) {
            // Pitch and yaw that cameraUpdateView turns back into a forward along the direction.
            Vector3 direction = Vector3.Normalize(point - cameraPosition);
            cameraRotation.X = (float)Math.Asin(direction.Y);
            cameraRotation.Y = (float)Math.Atan2(-direction.X, -direction.Z);
            cameraUpdateView();
        }

		public void cameraRotateView(float xRotation, float yRotation, bool relative) {
			// Rotates the camera's orientation.
            if (!relative) {
                this.cameraRotation.X = xRotation;
                this.cameraRotation.Y = yRotation;
            } else {
                this.cameraRotation.X += xRotation;
                this.cameraRotation.Y += yRotation;
            }
            cameraUpdateView();
		}

        public void cameraRotateView(float xRotation, float yRotation, float zRotation, bool relative)
        {
            // Rotates the camera's orientation.
            if (!relative)
            {
                this.cameraRotation.X = xRotation;
                this.cameraRotation.Y = yRotation;
                this.cameraRotation.Z = zRotation;
            }
            else
            {
                this.cameraRotation.X += xRotation;
                this.cameraRotation.Y += yRotation;
                this.cameraRotation.Z += zRotation;
            }
            cameraUpdateView();
        }
        
        public void cameraMoveAndRotateView(Vector3 position, float xRotation, float yRotation, bool relative) {
            // Move and rotate the camera
			// relative or absolute dependant
			if (!relative) {
				_cameraPosition = position;
				cameraRotation.X = xRotation;
				cameraRotation.Y = yRotation;
			} else {
				_cameraPosition += position;
				cameraRotation.X += xRotation;
				cameraRotation.Y += yRotation;
			}
            cameraUpdateView();
        }
        
        /// <summary>
        /// Move the camera forwards based on where the camera is looking at
        /// </summary>
        /// <param name="amount"></param>	
        public void cameraMoveForward(float amount) {
            _cameraPosition += cameraForward * amount;
            cameraUpdateView();
        }
		
		/// <summary>
		/// Move the camera to the left
		/// </summary>
		/// <param name="amount"></param>
		public void cameraStrafeLeft(float amount) {
			// The direction is the camera's right for its yaw alone, ignoring pitch, so strafing
			// stays horizontal.
			Vector3 moveDirection =  Vector3.Normalize(new Vector3((float)Math.Cos(cameraRotation.Y), 0, -(float)Math.Sin(cameraRotation.Y)));			
			_cameraPosition -= moveDirection * amount;
			cameraUpdateView();
		}
        
        /// <summary>
        /// Update camera matrix view transformation
        /// </summary>
        private void cameraUpdateView() {
            /**
			 * The rotation gives the direction the camera is looking at and its up vector,
			 * from which the view matrix is built.
			 */

			// Calculations
			Matrix cameraRotationMatrix = Matrix.CreateFromYawPitchRoll( cameraRotation.Y, cameraRotation.X, cameraRotation.Z); 
			_cameraForward = cameraRotationMatrix.Forward;
            _cameraUp = cameraRotationMatrix.Up;
            
            // The target is one unit along forward, so the view depends only on direction, not
            // distance.
            _cameraView = Matrix.CreateLookAt(_cameraPosition, _cameraPosition + _cameraForward, _cameraUp);
		}
		#endregion

        #region 3d Drawing methods
		public void drawModel(Model model, Vector3 position, Vector3 rotation, float scale) {
			// Draw 3DModels with custom textures and matrix effects applied onto them
            for (int j = 0; j < model.Meshes.Count; j++)
            {

            // The loop casts every effect to BasicEffect; a mesh with another effect type throws
            // an InvalidCastException.
            for (int i = 0; i < model.Meshes[j].Effects.Count; i++) { 
                
                ((BasicEffect)model.Meshes[j].Effects[i]).EnableDefaultLighting();
                ((BasicEffect)model.Meshes[j].Effects[i]).LightingEnabled = true;
			    ((BasicEffect)model.Meshes[j].Effects[i]).World = Matrix.CreateFromYawPitchRoll(rotation.Y, rotation.X, rotation.Z) 
                                            * Matrix.CreateScale(scale) 
                                            * Matrix.CreateTranslation(position);
                ((BasicEffect)model.Meshes[j].Effects[i]).Projection = cameraProjection;
                ((BasicEffect)model.Meshes[j].Effects[i]).View = cameraView;

            }
            model.Meshes[j].Draw();
        }
		}
        public void drawModel(Model model, Matrix rotation) {
            // Draw 3DModels with custom textures and matrix effects applied onto them

            foreach (ModelMesh m in model.Meshes) {
                foreach (BasicEffect b in m.Effects) {
                    b.EnableDefaultLighting();
                    b.LightingEnabled = true;
                    b.World = rotation;
                    b.Projection = cameraProjection;
                    b.View = cameraView;
                }
                m.Draw();
            }
        }
        
        public void drawAnimatedModel(cModelAnimator modelAnimator, Vector3 position, Vector3 rotation, float scale) {
            // The skin transforms come from the animator's current pose, so the animator must be
            // updated before drawing.
            Matrix[] bones = modelAnimator.getAnimationPlayer().GetSkinTransforms();
            Matrix viewMatrix = cameraView;
            Matrix worldMatrix = Matrix.CreateScale(scale) * Matrix.CreateFromYawPitchRoll(rotation.Y, rotation.X, rotation.Z) * Matrix.CreateTranslation(position);
            Matrix projectionMatrix = cameraProjection;

            // Render the skinned mesh.
            foreach (ModelMesh mesh in modelAnimator.getModel().Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // Skinned effects must expose Bones, View, Projection and World parameters; a
                    // missing one gives null and throws.
                    effect.Parameters["Bones"].SetValue(bones);
                    effect.Parameters["View"].SetValue(viewMatrix);
                    effect.Parameters["Projection"].SetValue(projectionMatrix);
                    effect.Parameters["World"].SetValue(worldMatrix);
                }
                mesh.Draw();
            }
        }
        #endregion
        
        #region General Custom Primitive 3D Drawing methods
        /// <summary>
        /// The buffers and texture stay bound to the device, so other draws between this call and
        /// the cached draws would change what they render.
        /// </summary>
        public void setCustomPrimitiveCache(cCustomPrimitive primitive) {
            _gDevice.SetVertexBuffer(primitive.vertexBuffer);
            _gDevice.Indices = primitive.indexBuffer;
            if(primitive.texture != null){
                defaultEffect.Texture = primitive.texture;
                defaultEffect.TextureEnabled = true;
            }else{
                defaultEffect.TextureEnabled = false;
            }
            cachedPrimitive = primitive;
        }

        public void drawCachedCustomPrimitiveBegin() {
            defaultEffect.Projection = cameraProjection;
            defaultEffect.View = cameraView;
        }

        public void drawCachedCustomPrimitiveEnd() {

        }

        public void drawCachedCustomPrimitive(Vector3[] position) {
            // Apply is called again for each instance, after World is set, because a change to
            // World takes effect only when the pass is applied.
            for (int i = 0; i < defaultEffect.CurrentTechnique.Passes.Count; i++) {
                defaultEffect.CurrentTechnique.Passes[i].Apply();
                for (int j = 0; j < position.Length; j++) {
                    defaultEffect.World = Matrix.CreateTranslation(position[j]);
                        defaultEffect.CurrentTechnique.Passes[i].Apply();
                        _gDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                            0,//vertex buffer offset to add to each element of the index buffer
						    0,//min vertex index for vertices used
                            cachedPrimitive.verticesCount,//num vertices used
						    0,//position to start reading from the index buffer
                            cachedPrimitive.triangleCount);
                }
            }
        }

        public void drawCachedCustomPrimitive(Vector3[] position, Effect effect) {
            // The custom effect must expose Projection, View and World parameters.
            effect.Parameters["Projection"].SetValue(_cameraProjection);
            effect.Parameters["View"].SetValue(_cameraView);

            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++) {
                effect.CurrentTechnique.Passes[i].Apply();
                for (int j = 0; j < position.Length; j++) {
                    effect.Parameters["World"].SetValue(Matrix.CreateTranslation(position[j]));
                    effect.CurrentTechnique.Passes[i].Apply();
                    _gDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                        0,/*vertex buffer offset to add to each element of the index buffer*/
						0,/*min vertex index for vertices used*/
                        cachedPrimitive.verticesCount,/*num vertices used*/
						0,/*position to start reading from the index buffer*/
                        cachedPrimitive.triangleCount);
                }
            }
        }
        #endregion

        #region Primitive Drawing
        public void drawCustomPrimitive(cCustomPrimitive primitive) {
			// Draws a vertex buffer and index buffer with a matrix transformation
			// It handles the ENTIRE drawing process, so don't call any other methods
            _gDevice.SetVertexBuffer(primitive.vertexBuffer);
            _gDevice.Indices = primitive.indexBuffer;

            defaultEffect.Projection = cameraProjection;
            defaultEffect.View = cameraView;
            defaultEffect.World = primitive.worldMatrix;
            defaultEffect.AmbientLightColor = Vector3.One;
            defaultEffect.VertexColorEnabled = false;

            // A disposed texture is treated as absent so the primitive draws untextured instead of
            // failing.
            if (primitive.texture != null && !primitive.texture.IsDisposed) {
                defaultEffect.TextureEnabled = true;
                defaultEffect.Texture = primitive.texture;
            } else {
                defaultEffect.TextureEnabled = false;
            }

            //drawing code
            for (int i = 0; i < defaultEffect.CurrentTechnique.Passes.Count; i++) {
                defaultEffect.CurrentTechnique.Passes[i].Apply();
                _gDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                    0,/*vertex buffer offset to add to each element of the index buffer*/
					0,/*min vertex index for vertices used*/
                    primitive.verticesCount,/*num vertices used*/
					0,/*position to start reading from the index buffer*/
                    primitive.triangleCount);
            }
		}

        #region Debug Drawing Methods

        public void drawRay(Ray ray, float lenght) {
            VertexPositionColor[] rayLine = new VertexPositionColor[2];
            rayLine[0].Position = ray.Position;
            rayLine[0].Color = Color.Red;
            rayLine[1].Position = ray.Position + ray.Direction * lenght;
            rayLine[1].Color = Color.Red;
            // Vertex colors stay on after this call, so later draws that use defaultEffect must
            // set VertexColorEnabled themselves.
            defaultEffect.VertexColorEnabled = true;
            // The ray is given in world space and drawn in its own colour, whatever the last
            // primitive left in the effect.
            defaultEffect.TextureEnabled = false;
            defaultEffect.World = Matrix.Identity;
            defaultEffect.Projection = cameraProjection;
            defaultEffect.View = cameraView;
            foreach (EffectPass currentPass in defaultEffect.CurrentTechnique.Passes) {
                currentPass.Apply();
                _gDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineList, rayLine, 0, 1);
            }
        }

        #endregion
        #endregion

        #region 2D Drawing methods
        #region Texture Arraying methods
        public Texture2D generateTiledTexture(int textureWidth, int textureHeight, int xRepeat, int yRepeat, Texture2D tile) {
			#region generateTiledTexture(): texture to be drawn under increased texture rectangle
			/// set rect height and width to be smaller of texturesize
			int rectHeight = textureHeight/yRepeat;
			int rectWidth = textureWidth/xRepeat;
			
			/// Create temporary temporary texture to be tiled in the horizontal direction
			RenderTarget2D tempTexture = new RenderTarget2D(graphicsDevice, textureWidth, rectHeight);
			
			/// Create rectangel matching temporary texture dimensions
			Rectangle rect = new Rectangle(0,0,rectWidth,rectHeight);
			
            graphicsDevice.SetRenderTarget(tempTexture);

			/// Begin Spritebatch
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearWrap, null, null);
			
			
			/// Draw in Horizontal Direction
			for (int i = 0; i < xRepeat; i++) {
				rect.X = i*rect.Width;
                spriteBatch.Draw(tile, rect, Microsoft.Xna.Framework.Color.White);
			}
            spriteBatch.End();

            Texture2D horizontalStrip = tempTexture;

            tempTexture = new RenderTarget2D(graphicsDevice, textureWidth, textureHeight);
            graphicsDevice.SetRenderTarget(tempTexture);
            

            /// Begin Spritebatch
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null);

            rect = new Rectangle(0, 0, textureWidth, rectHeight);
            /// Draw in Vertical Direction
            for (int i = 0; i < yRepeat; i++) {
                rect.Y = i * rectHeight;
                spriteBatch.Draw(horizontalStrip, rect, Microsoft.Xna.Framework.Color.White);
            }
            spriteBatch.End();
            // The horizontal strip is not needed once it is tiled down the texture.
            horizontalStrip.Dispose();

            // Drawing returns to the base target here, not to the target that was set before the
            // call.
            setBaseRenderTarget();

            // The returned texture is the render target itself; a render target's contents may be
            // lost when the device is lost or reset.
            return tempTexture;
			#endregion
		}
		#endregion


        public void drawColoredRectangle(Rectangle rect, Color color) {
            // Stretches the 1x1 white texture over rect, so the tint color becomes the fill; the
            // sprite batch must already be open.
            _spriteBatch.Draw(pointTexture, rect, color);
        }

        /// <summary>
        /// Draws a rectangle with a double framed border
        /// </summary>
        /// <param name="mainArea"></param>
        /// <param name="mainAreaColor"></param>
        /// <param name="borderWidth"></param>
        /// <param name="borderColor"></param>
        /// <param name="subBorderWidth"></param>
        /// <param name="subBorderColor"></param>
        public void drawFramedRectangle(Rectangle mainArea, Color mainAreaColor, int borderWidth, Color borderColor, int subBorderWidth, Color subBorderColor) {
            // Layout from the inside out: the fill, then a sub-border ring of width borderWidth +
            // 2·subBorderWidth, then a border ring of width borderWidth inset by subBorderWidth,
            // drawn over the sub-border so a sub-border line shows on each side of the border.
            drawColoredRectangle(mainArea, mainAreaColor);

            // Top sub border
            Rectangle area = mainArea;
            area.X -= (borderWidth + subBorderWidth + subBorderWidth);
            area.Y -= (borderWidth + subBorderWidth + subBorderWidth);
            area.Height = borderWidth + subBorderWidth + subBorderWidth;
            // The top and bottom strips extend by 2·borderWidth + 4·subBorderWidth so they cover
            // both side strips at the corners.
            area.Width += (borderWidth + borderWidth + subBorderWidth + subBorderWidth + subBorderWidth + subBorderWidth);
            drawColoredRectangle(area, subBorderColor);

            // Bottom subborder
            area.Y = mainArea.Bottom;
            drawColoredRectangle(area, subBorderColor);

            // Left subborder
            area = mainArea;
            area.X -= (borderWidth + subBorderWidth + subBorderWidth);
            area.Width = borderWidth + subBorderWidth + subBorderWidth;
            drawColoredRectangle(area, subBorderColor);

            // Right subborder
            area.X = mainArea.Right;
            drawColoredRectangle(area, subBorderColor);

            // Top border
            area = mainArea;
            area.X -= (borderWidth + subBorderWidth);
            area.Y -= (borderWidth + subBorderWidth);
            area.Height = borderWidth;
            // Border top and bottom are inset by subBorderWidth from the outer edge: width +
            // 2·borderWidth + 2·subBorderWidth.
            area.Width += (borderWidth * 2 + subBorderWidth * 2);
            drawColoredRectangle(area, borderColor);

            // Bottom border
            area.Y = mainArea.Bottom + subBorderWidth;
            drawColoredRectangle(area, borderColor);

            // Left border
            area = mainArea;
            area.X -= (borderWidth + subBorderWidth);
            area.Y -= (borderWidth + subBorderWidth);
            area.Width = borderWidth;
            // The side border height is mainArea.Height + borderWidth + 2·subBorderWidth, one
            // borderWidth short of the full outer span, so the top strip covers that corner.
            area.Height += (borderWidth + subBorderWidth * 2);
            drawColoredRectangle(area, borderColor);

            // Right border
            area.X = mainArea.Right + subBorderWidth;
            drawColoredRectangle(area, borderColor);
        }

        /// <summary>
        /// Sets the current font being used by the graphicsprocessor
        /// </summary>
        /// <param name="font"></param>
        public void setCurrentFont(SpriteFont font) {
            currentFont = font;
        }
        
        /// <summary>
        /// Draws a string of text using currentFont to be displayed on screen
        /// </summary>
        /// <param name="text"></param>
        /// <param name="textPosition"></param>
        /// <param name="textColor"></param>
        public void drawText(string text, Vector2 textPosition, Color textColor) {
            // Text is skipped without an error when no batch is open through spriteBatchBegin or
            // no font is set.
            if (this.spriteBatchOpened && currentFont != null)
                spriteBatch.DrawString(currentFont, text, textPosition, textColor);
        }

		public void drawShadowedText(SpriteFont font, string text, Vector2 position, int shadowOffset, Color textColor, Color shadowColor) {
            // The shadow is drawn first so the text lands on top of it; these overloads use the
            // sprite batch directly, so the caller must already have begun it.
            this._spriteBatch.DrawString(font, text, position + new Vector2(shadowOffset), shadowColor);
            this._spriteBatch.DrawString(font, text, position, textColor);
		}

        public void drawShadowedText(SpriteFont font, StringBuilder text, Vector2 position, int shadowOffset, Color textColor, Color shadowColor) {
            this._spriteBatch.DrawString(font, text, position + Vector2.One*shadowOffset, shadowColor);
            this._spriteBatch.DrawString(font, text, position, textColor);
        }

        /// <summary>
        /// Draws the list of debug information
        /// </summary>
        public void drawDebugText() {
            foreach (cDeferredString s in debugStrings) {
                this.drawText(s.text, s.position, s.color);
            }
        }

        /// <summary>
        /// Add a string to be drawn when calling drawDebugText
        /// </summary>
        /// <param name="text"></param>
        /// <param name="xPosition"></param>
        /// <param name="yPosition"></param>
        public void addDebugString(string text, float xPosition, float yPosition, Color color) {
            debugStrings.Add(new cDeferredString(text, xPosition, yPosition, color));
        }

        /// <summary>
        /// Clears the list of debug informaion
        /// </summary>
        public void clearDebugStrings() {
            debugStrings.Clear();
        }
        #endregion

        #region PostProcessor Drawing Methods
        public void setPostProcessPixelPass() {
            // pixelPass is the size of one pixel in texture coordinates, e.g. 1/1280 by 1/720 for
            // a 1280x720 back buffer; it must be set again after the back buffer size changes.
            postProcessEffect.Parameters["pixelPass"].SetValue(new Vector2(1.0f / _gDevice.PresentationParameters.BackBufferWidth, 1.0f / _gDevice.PresentationParameters.BackBufferHeight));

            #region XNA.fxgui
            bloomHBlurEffect.Parameters["pixelPass"].SetValue(new Vector2(1.0f / _gDevice.PresentationParameters.BackBufferWidth, 1.0f / _gDevice.PresentationParameters.BackBufferHeight));
            bloomVBlurEffect.Parameters["pixelPass"].SetValue(new Vector2(1.0f / _gDevice.PresentationParameters.BackBufferWidth, 1.0f / _gDevice.PresentationParameters.BackBufferHeight));
            #endregion
        }

        public void drawModelsNormals(Model model, Vector3 position, Vector3 rotation, float scale) {
            normalDepthRenderEffect.Parameters["World"].SetValue(Matrix.CreateFromYawPitchRoll(rotation.Y, rotation.X, rotation.Z)
                * Matrix.CreateScale(scale) * Matrix.CreateTranslation(position));
            normalDepthRenderEffect.Parameters["View"].SetValue(cameraView);
            normalDepthRenderEffect.Parameters["Projection"].SetValue(cameraProjection);
 
            // Only the first pass of the first technique is applied, before drawing; the mesh
            // parts are drawn with their own buffers and the effect is bypassed.
            normalDepthRenderEffect.Techniques[0].Passes[0].Apply();

            for (int j = 0; j < model.Meshes.Count; j++)
            {
                for (int i = 0; i < model.Meshes[j].MeshParts.Count; i++) {
                    this.graphicsDevice.Indices = model.Meshes[j].MeshParts[i].IndexBuffer;
                    this.graphicsDevice.SetVertexBuffer(model.Meshes[j].MeshParts[i].VertexBuffer);
                    // The part's vertex offset is the base vertex, so parts that share one vertex
                    // buffer index their own vertices.
                    this.graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, model.Meshes[j].MeshParts[i].VertexOffset, 0,
                        model.Meshes[j].MeshParts[i].NumVertices, model.Meshes[j].MeshParts[i].StartIndex,
                        model.Meshes[j].MeshParts[i].PrimitiveCount);
                }
            }
        }

        /// <summary>
        /// Begins creating a mask independently of the regular draw routine.<br/>
        /// Only sprites and will be drawn to the postprocessing mask. All 3D objects will be ignored.<br/>
        /// After the operations are complete, be sure to call the method stopPostProcessingMaskCreation()<br/>
        /// to close out the maks creation process and allow future drawing operations to continue with the desired<br/>
        /// base rendertarget<br/>
        /// Note: All members in the mask will be completely masked out by the edge detection post process
        /// </summary>
        public void beginPostProcessingMaskCreation() {
            // The mask lives in helper 2, which the bloom chain later overwrites, so the mask must
            // be used by edge detection before renderFinalImage.
            this.graphicsDevice.SetRenderTarget(this.helperRenderTarget2);
            this.graphicsDevice.Clear(Microsoft.Xna.Framework.Color.Black);

            // Save previous blend state
            this.preProcessingBlendState = this.graphicsDevice.BlendState;
            // This will stop transparency from deviating the rendered image
            this.graphicsDevice.BlendState = BlendState.Opaque;

            postProcessorCreatingMask = true;
        }

        /// <summary>
        /// Stops the operation of creating a postprocessing stencil
        /// </summary>
        public void stopPostProcessingMaskCreation() {
            // Guard so a stop without a matching begin does not swap targets or restore a blend
            // state that was never saved.
            if (postProcessorCreatingMask) {
                // Drawing then returns to the base target, which is cleared to black here, so the
                // mask has to be drawn before the scene for that frame.
                this.graphicsDevice.SetRenderTarget(this.baseRenderTarget);
                this.graphicsDevice.Clear(Microsoft.Xna.Framework.Color.Black);

                // Return back original blend state
                this.graphicsDevice.BlendState = this.preProcessingBlendState;
                postProcessorCreatingMask = false;
                // The mask lasts one frame: applyEdgeDetectionPostProcess uses it and resets this
                // flag.
                postProcessingMaskExists = true;
            }
        }

        /// <summary>
        /// Applies the series of postprocessing operations which result in an edge detection being applied wherever
        /// it was not masked by the mask drawn in between finishing drawing and this call.<br/>
        /// This is designed as the end routine of the drawing loop, before the postProcessor.PostProcess() method.<br/>
        /// Also note that if the stopPostProcessingMaskCreation method was not called between pre-game-loop and post-game-loop,
        /// the edge detection will not take place.
        /// </summary>
        public void applyEdgeDetectionPostProcess() {
            /*
                1st Pass: Calculate post-processing stencil. The purpose is that we don't have some edges blur over.
            
                2nd Pass: Do edge detection where post processing stencil dictates there other parts.
            */
                   
            if (postProcessingMaskExists) {
                // Post Processing Card First Pass Method
                this.graphicsDevice.SetRenderTarget(this.helperRenderTarget1);
                // Clear offbuffer to complete black.
                graphicsDevice.Clear(Color.Black);

                // Order of operations
                // 1st pass
                // Use temporary buffer to stencil into after calculation
                // Tell the shader which texture to use for masking the edges in the 2nd pass
                pp_eff_par_MaskImage.SetValue(helperRenderTarget2);

                // Send spritebatch to second render target with postprocessor
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
                // Technique 1 is the masked two-pass edge detection; technique 0 below is the
                // unmasked path.
                postProcessEffect.CurrentTechnique = postProcessEffect.Techniques[1];
                // Pass 0 reads the scene from the base target into helper 1, and pass 1 then draws
                // helper 1 back onto the base target.
                postProcessEffect.CurrentTechnique.Passes[0].Apply();

                // Send data into render target
                spriteBatch.Draw(baseRenderTarget, Vector2.Zero, Microsoft.Xna.Framework.Color.White);


                // 2nd pass
                // Next pass draws edges masked with the first pass texture
                postProcessEffect.CurrentTechnique.Passes[1].Apply();

                // Now tell the graphicDevice to draw to the base render target
                setBaseRenderTarget();

                spriteBatch.Draw(helperRenderTarget1, Vector2.Zero, Microsoft.Xna.Framework.Color.White);
                spriteBatch.End();

                // Reset so the next frame needs a new mask creation.
                postProcessingMaskExists = false;
            } else {
                // Without a mask the edge detection does not take place: the base target keeps
                // the image drawn this frame.
                postProcessingMaskExists = false;
            }
        }

        /// <summary>
        /// Applies the postprocessing pixelshader to the final image and then renders the result to the back buffer (screen).
        /// </summary>
        public void renderFinalImage() {
            // Bloom chain: extract bright parts of the scene into helper 1, blur horizontally into
            // helper 2, blur vertically back into helper 1, then merge with the scene onto the
            // back buffer. The two helpers swap roles because a target cannot be read while it is
            // being drawn to.
            if (postProcessorActive) {
                #region fxgui Operations
                // Begin Bloom Pass Operations
                _gDevice.SetRenderTarget(helperRenderTarget1);
                // Opaque blending with no sampler or depth state overrides makes each pass replace
                // the destination instead of adding to it.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, bloomExtractEffect);
                spriteBatch.Draw(baseRenderTarget, Vector2.Zero, Microsoft.Xna.Framework.Color.White);
                spriteBatch.End();

                _gDevice.SetRenderTarget(helperRenderTarget2);
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, bloomHBlurEffect);
                spriteBatch.Draw(helperRenderTarget1, Vector2.Zero, Microsoft.Xna.Framework.Color.White);
                spriteBatch.End();

                _gDevice.SetRenderTarget(helperRenderTarget1);                
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, bloomVBlurEffect);
                spriteBatch.Draw(helperRenderTarget2, Vector2.Zero, Microsoft.Xna.Framework.Color.White);
                spriteBatch.End();


                // Setting a null target resolves helper 1 so it can be sampled as MaskImage and
                // sends the merge straight to the back buffer.
                _gDevice.SetRenderTarget(null);
                bloomMergeEffect.Parameters["MaskImage"].SetValue(helperRenderTarget1);

                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, bloomMergeEffect);
                spriteBatch.Draw(baseRenderTarget, Vector2.Zero, Microsoft.Xna.Framework.Color.White);
                spriteBatch.End();
                #endregion
            } else {
                // With the chain off, helper 1 still holds whatever was last drawn to it; the
                // merge effect's second technique is selected when the chain is switched off.
                this._gDevice.SetRenderTarget(null);
                bloomMergeEffect.Parameters["MaskImage"].SetValue(helperRenderTarget1);

                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, bloomMergeEffect);
                spriteBatch.Draw(baseRenderTarget, Vector2.Zero, Microsoft.Xna.Framework.Color.White);
                spriteBatch.End();
            }

            // The toggle runs after this frame's image is drawn, so the frame in which the request
            // was made still uses the old state.
            if (switchPostProcessorStatus) {
                postProcessorActive = !postProcessorActive;

                if (postProcessorActive) {
                    // Technique 0 merges the bloom; technique 1 is used while the bloom passes are
                    // skipped.
                    bloomMergeEffect.CurrentTechnique = bloomMergeEffect.Techniques[0];
                } else {
                    bloomMergeEffect.CurrentTechnique = bloomMergeEffect.Techniques[1];
                }

                // The request is cleared so one request gives exactly one toggle.
                this.switchPostProcessorStatus = false;
            }
        }

        public void setBaseRenderTarget() {
            this._gDevice.SetRenderTarget(this.baseRenderTarget);
        }

        /// <summary>
        /// Set a gamma correction value for all post processing effects.
        /// </summary>
        /// <param name="value"></param>
        public void setGammaCorrection(float value) {
            // Either effect may not be assigned yet, so each is written only when present and the
            // other still gets the value.
            if(bloomMergeEffect != null)
                this.bloomMergeEffect.Parameters["gammaCorrection"].SetValue(value);

            if(colorCorrectEffect != null){
                colorCorrectEffect.Parameters["gammaCorrection"].SetValue(value);
            }
        }

        /// <summary>
        /// Negative levels raise the gamma value (up to 2.0 at -10) and positive levels use its
        /// reciprocal (down to 1/3.0 at 15); values outside -10..15 match no case and leave the
        /// current gamma unchanged.
        /// </summary>
        public void setGammaCorrectionLevel(short gammaLevel)
        {
            switch (gammaLevel)
            {
                case -10:
                    this.setGammaCorrection(2.0f);
                    break;
                case -9:
                    this.setGammaCorrection(1.8f);
                    break;
                case -8:
                    this.setGammaCorrection(1.6f);
                    break;
                case -7:
                    this.setGammaCorrection(1.5f);
                    break;
                case -6:
                    this.setGammaCorrection(1.4f);
                    break;
                case -5:
                    this.setGammaCorrection(1.3f);
                    break;
                case -4:
                    this.setGammaCorrection(1.2f);
                    break;
                case -3:
                    this.setGammaCorrection(1.15f);
                    break;
                case -2:
                    this.setGammaCorrection(1.1f);
                    break;
                case -1:
                    this.setGammaCorrection(1.05f);
                    break;
                case 0:
                    this.setGammaCorrection(1.0f);
                    break;
                case 1:
                    this.setGammaCorrection(1 / 1.05f);
                    break;
                case 2:
                    this.setGammaCorrection(1 / 1.1f);
                    break;
                case 3:
                    this.setGammaCorrection(1 / 1.15f);
                    break;
                case 4:
                    this.setGammaCorrection(1 / 1.2f);
                    break;
                case 5:
                    this.setGammaCorrection(1 / 1.3f);
                    break;
                case 6:
                    this.setGammaCorrection(1 / 1.5f);
                    break;
                case 7:
                    this.setGammaCorrection(1 / 1.7f);
                    break;
                case 8:
                    this.setGammaCorrection(1 / 2.0f);
                    break;
                case 9:
                    this.setGammaCorrection(1 / 2.1f);
                    break;
                case 10:
                    this.setGammaCorrection(1 / 2.2f);
                    break;
                case 11:
                    this.setGammaCorrection(1 / 2.3f);
                    break;
                case 12:
                    this.setGammaCorrection(1 / 2.4f);
                    break;
                case 13:
                    this.setGammaCorrection(1 / 2.6f);
                    break;
                case 14:
                    this.setGammaCorrection(1 / 2.8f);
                    break;
                case 15:
                    this.setGammaCorrection(1 / 3.0f);
                    break;
            }
            
        }

        /// <summary>
        /// Computes a value on a gaussian probability distribution function
        /// </summary>
        /// <param name="x"></param>
        /// <param name="theta"></param>
        /// <returns></returns>
        private double computeGaussian(double x, double theta) {
            // Returns exp(-x²/(2·theta²)) scaled by 1/sqrt(2π·theta); the scale uses theta, not
            // theta², so for theta = 4 the peak is 1/sqrt(8π) ≈ 0.199 and the weights are not
            // normalised to sum to 1.
            return (1.0 / (Math.Sqrt(2.0 * Math.PI * theta))) * Math.Exp(-(x * x) / (2.0 * theta * theta));
        }

        /// <summary>
        /// Computes a gaussian array of the stated passes.
        /// </summary>
        /// <param name="pass"></param>
        /// <param name="n"></param>
        /// <param name="theta"></param>
        /// <returns></returns>
        private float[] computeGaussianArray(double pass, int n, double theta) {
            // An even n is reduced to the next odd count so the kernel has a centre tap plus equal
            // sides; n = 15 stays 15 and n = 14 becomes 13.
            if (n % 2 == 0) {
                n--;
            }
            // Only the centre and one side are stored, (n+1)/2 entries; n = 15 gives 8 weights for
            // offsets 0..7, and the shader is expected to mirror them.
            float[] returned = new float[(n+1)/2];

            for (int i = 0; i < (n + 1) / 2; i++) {
                // Each sample sits at i * pass; with pass = 1.0 the offsets are whole pixels 0, 1,
                // 2, ... 7.
                returned[i] = (float)this.computeGaussian(i * pass, theta);
            }
            
            return returned;
        }

        /// <summary>
        /// Set the blur weights in pixel shaders which require it (as far as there are no standard implementations)
        /// </summary>
        public void setBlurWeights() {
            // Only postProcessEffect is checked; the bloom blur effects are written unchecked
            // inside this block, so they must be loaded whenever postProcessEffect is.
            if (postProcessEffect != null) {
                EffectParameter p = postProcessEffect.Parameters["BlurWeights"];
                // All blur shaders get the same 8-weight kernel (n = 15, theta = 4), so the
                // post-process blur and both bloom blurs match in width.
                p.SetValue(computeGaussianArray(1.0, 15, 4.0));

                // !-XNA-fxgui-!
                bloomVBlurEffect.Parameters["BlurWeights"].SetValue(computeGaussianArray(1.0, 15, 4.0));
                bloomHBlurEffect.Parameters["BlurWeights"].SetValue(computeGaussianArray(1.0, 15, 4.0));
            }
        }
        #endregion
        #endregion
    }
}
