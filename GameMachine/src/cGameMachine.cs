/*
 * Builds and wires the engine's subsystems around an XNA Game. The constructor creates the
 * graphics, logic, debug, content, physics and audio processors and hands references to the static
 * effect helpers. It then loads the default font and the shader effects into the graphics
 * processor before setting blur weights and the post-process pass. installGameROM attaches a ROM
 * to the logic processor, leaves only its boot phase enabled and visible, and initializes that
 * phase. shutDown drops the graphics and audio processors and unloads all content.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace GameMachine
{
    public class cGameMachine
    {
        private cGraphicProcessor _graphicProcessor;
        private cLogicProcessor _logicProcessor;
        private cAudioProcessor _audioProcessor;
        private cDebugToolKit _debugToolKit;

        private Game gameClass;

        public cContentProcessor contentProcessor;
        public cPhysicsProcessor physicsProcessor;
        
        private cGameROM installedROM;

        public cGraphicProcessor graphicProcessor
        {
            get
            {
                return _graphicProcessor;
            }
        }

        public cAudioProcessor audioProcessor
        {
            get
            {
                return _audioProcessor;
            }
        }

        public cLogicProcessor logicProcessor
        {
            get
            {
                return _logicProcessor;
            }
        }

        public cDebugToolKit debug
        {
            get
            {
                return _debugToolKit;
            }
        }

        public GameServiceContainer GameServices
        {
            get
            {
                return gameClass.Services;
            }
        }

        public cGameMachine(Game gameClass, GraphicsDeviceManager gDeviceManager)
        {
            this.gameClass = gameClass;
            
            _graphicProcessor = new cGraphicProcessor(gameClass.GraphicsDevice, gDeviceManager, gameClass.Window);
            _logicProcessor = new cLogicProcessor(gameClass);
            _debugToolKit = new cDebugToolKit(gameClass.GraphicsDevice);
            contentProcessor = new cContentProcessor(gameClass.Content);
            physicsProcessor = new cPhysicsProcessor();
            _audioProcessor = new cAudioProcessor();

            // The static helpers keep these references, so code using them reaches the same
            // graphics and audio processors this machine owns.
            cGraphicFXHelper.setGameMachine(this);
            cSoundFXHelper.setAudioProcessor(_audioProcessor);
                      
            // The font is registered before the lookup; getFontById finds it by the second
            // argument, "default_Font".
            contentProcessor.addFont("defaultFont", "default_Font");
            _graphicProcessor.currentFont = contentProcessor.getFontById("default_Font");

            _graphicProcessor.normalDepthRenderEffect = contentProcessor.contentManager.Load<Effect>("Effects\\NormalsRender");

            _graphicProcessor.postProcessEffect = contentProcessor.contentManager.Load<Effect>("Effects\\PostProcess");
            // The MaskImage parameter handle is cached once so later code can set it without
            // looking it up by name.
            _graphicProcessor.pp_eff_par_MaskImage = _graphicProcessor.postProcessEffect.Parameters["MaskImage"];

            _graphicProcessor.bloomExtractEffect = contentProcessor.contentManager.Load<Effect>("Effects\\BloomExtract");
            _graphicProcessor.bloomMergeEffect = contentProcessor.contentManager.Load<Effect>("Effects\\BloomMerge");
            _graphicProcessor.bloomHBlurEffect = contentProcessor.contentManager.Load<Effect>("Effects\\BloomHorizontalBlur");
            _graphicProcessor.bloomVBlurEffect = contentProcessor.contentManager.Load<Effect>("Effects\\BloomVerticalBlur");

            // setEffect fills the parameter handles that cParticlesEngine.draw sets, so this has
            // to happen before particles are drawn.
            _graphicProcessor.EFFECTS_COPROCESSOR.ParticlesEngine.setEffect(contentProcessor.contentManager.Load<Effect>("Effects\\BasicParticlesEffect"));

            // Run after all the effects above are loaded.
            _graphicProcessor.setBlurWeights();

            _graphicProcessor.setPostProcessPixelPass();
        }

        public void installGameROM(cGameROM gameROM)
        {
            installedROM = gameROM;
            _logicProcessor.attachToGameROM(gameROM);
            // gpIndex follows list order so only the phase at bootIndex is switched on; e.g.
            // bootIndex 2 with four phases enables only the third and disables the other three.
            int gpIndex = 0;
            foreach (cGamePhase gPhase in gameROM.gamePhases)
            {
                if (gpIndex == gameROM.bootIndex)
                {
                    gPhase.Enabled = true;
                    gPhase.Visible = true;
                }
                else
                {
                    gPhase.Enabled = false;
                    gPhase.Visible = false;
                }
                gpIndex++;
            }
            // Only the boot phase gets oneTimeInitialize here; indexing gamePhases directly
            // requires bootIndex to lie within the list.
            installedROM.gamePhases[installedROM.bootIndex].oneTimeInitialize();
        }

        public void shutDown()
        {
            _graphicProcessor = null;
            _audioProcessor = null;
            // unloadAll must run before the reference is cleared, since contentProcessor is null
            // afterwards.
            contentProcessor.unloadAll();
            contentProcessor = null;
        }
    }
}
