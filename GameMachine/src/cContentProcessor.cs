using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace GameMachine
{
    /// <summary>
    /// the class to help handle the game assets, textures, fonts, sound and whatever is neeeded to loaad and maintain an easily accessible collection
    /// </summary>
    public class cContentProcessor
    {
        // managers
        private ContentManager _contentManager;

        /// <summary>
        /// the contentManager is stored as a reference for future uses
        /// </summary>
        public ContentManager contentManager
        {
            get { return _contentManager; }
        }

        #region elements stored
        // elements stored
        private List<cFontArrayElement> fontArray = new List<cFontArrayElement>();
        /// <summary>
        /// Lookups scan each list linearly and return the first match, so if a name is added twice,
        /// only its earlier entry is found.
        /// </summary>
        private List<cModelArrayElement> modelArray = new List<cModelArrayElement>();
        private List<cTextureArrayElement> textureArray = new List<cTextureArrayElement>();
        private List<cEffectArrayElement> effectArray = new List<cEffectArrayElement>();
        public List<cAudioEngineArrayElement> AudioEngines
        {
            get { return _audioEnginesArray; }
        }
        private List<cAudioEngineArrayElement> _audioEnginesArray = new List<cAudioEngineArrayElement>();
        private List<cColorArrayElement> colorArray = new List<cColorArrayElement>();
        // elements stored
        #endregion

        #region helpers
        public cCustomMemory CUSTOM_MEMORY;
        #endregion

        /// <summary>
        /// constructor for the class
        /// </summary>
        /// <param name="_contentManager"></param>
        public cContentProcessor(ContentManager _contentManager)
        {
            this._contentManager = _contentManager;
        }

        #region adder functions

        /// <summary>
        /// Unlike the other loaders, this has no try/catch, so a failed Load throws; the font is
        /// loaded before its element is added, so no blank element is left in the list.
        /// </summary>
        public void addFont(string contentTreePath, string fontName)
        {
            SpriteFont font = _contentManager.Load<SpriteFont>(contentTreePath);
            fontArray.Add(new cFontArrayElement());
            fontArray.Last().font = font;
            fontArray.Last().nameID = fontName;
        }

        public SpriteFont getFontById(string fontName)
        {
            foreach (cFontArrayElement element in fontArray)
                if (element.nameID == fontName)
                    return element.font;
            return null;
        }

        public SpriteFont getFontByIndex(int index)
        {
            // A negative index is not checked here and throws from the list indexer.
            if (index < fontArray.Count)
                return fontArray[index].font;
            return null;
        }

        public void addColor(Color color, string colorName)
        {
            colorArray.Add(new cColorArrayElement());
            colorArray.Last().color = color;
            colorArray.Last().nameID = colorName;
        }

        public Color getColorById(string colorName)
        {
            foreach (cColorArrayElement element in colorArray)
            {
                if (element.nameID == colorName)
                    return element.color;
            }

            // An unknown name gives Black rather than an error, so a typo in a colour name renders
            // silently as black.
            return Color.Black;
        }

        /// <summary>
        /// add a model among the content elements in memory
        /// </summary>
        /// <param name="contentPath">the path in the asset folder</param>
        /// <param name="modelName">how to address the model when it's needed</param>
        public void loadModel(string contentPath, string modelName)
        {
            // The element is added first and then removed again in the catch. A failed load
            // therefore leaves no entry behind, and the exception is swallowed.
            modelArray.Add(new cModelArrayElement());
            
            try
            {
                modelArray.Last().model = _contentManager.Load<Model>(contentPath);
                modelArray.Last().nameID = modelName;
            }
            catch
            {
                modelArray.RemoveAt(modelArray.Count - 1);
            }
        }

        /// <summary>
        /// get a model by its name handle among the ones in memory
        /// </summary>
        /// <param name="modelName">the model name handle</param>
        /// <returns>the model found, null if not found</returns>
        public Model getModelById(string modelName)
        {
            foreach (cModelArrayElement element in modelArray)
                if (element.nameID == modelName)
                    return element.model;

            return null;
        }

        /// <summary>
        /// loads immediately a model with the given new effect
        /// </summary>
        /// <param name="assetPath"></param>
        /// <param name="newEffect"></param>
        /// <returns></returns>
        public Model loadModelImmediatelyWithEffect(string assetPath, Effect newEffect)
        {
            // This model is not stored in modelArray and cannot be found later by name. The
            // ContentManager caches loads by asset path, so other loads of the same path may share
            // this Model and see the replaced effect.
            Model returnModel = contentManager.Load<Model>(assetPath);

            foreach (ModelMesh mesh in returnModel.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    // Every mesh part gets the same Effect instance, so parameters set on it apply
                    // to all parts at once.
                    meshPart.Effect = newEffect;
                }
            }

            return returnModel;
        }

        public void loadTexture(string contentPath, string textureName)
        {
            textureArray.Add(new cTextureArrayElement());

            try
            {
                // A failed load is swallowed, so callers only notice it when getTextureById
                // returns null.
                textureArray.Last().texture = _contentManager.Load<Texture2D>(contentPath);
                textureArray.Last().nameID = textureName;
            }
            catch
            {
                textureArray.RemoveAt(textureArray.Count - 1);
            }
        }

        public Texture2D getTextureById(string textureName)
        {
            foreach (cTextureArrayElement element in textureArray)
                if (element.nameID == textureName)
                    return element.texture;

            return null;
        }

        public Texture2D loadTextureImmediately(string contentPath)
        {
            // This texture is not stored in textureArray and is not disposed by unloadAll.
            return _contentManager.Load<Texture2D>(contentPath);
        }

        public void loadEffect(string contentPath, string effectName)
        {
            effectArray.Add(new cEffectArrayElement());

            try
            {
                effectArray.Last().effect = _contentManager.Load<Effect>(contentPath);
                effectArray.Last().nameID = effectName;
            }
            catch
            {
                effectArray.RemoveAt(effectArray.Count - 1);
            }
        }

        public Effect getEffectById(string effectName)
        {
            foreach (cEffectArrayElement element in effectArray)
                if (element.nameID == effectName)
                    return element.effect;

            return null;
        }

        public void createAudioEngine(string audioEnginePath, string audioEngineID)
        {
            cAudioEngineArrayElement tempElement = new cAudioEngineArrayElement();
            // Creating the AudioEngine can throw for a bad settings path. Nothing is added to the
            // list in that case.
            tempElement.audioEngine = new AudioEngine(audioEnginePath);
            tempElement.nameID = audioEngineID;
            tempElement.soundBankElements = new List<cSoundBankArrayElement>();
            tempElement.waveBankElements = new List<cWaveBankArrayElement>();
            _audioEnginesArray.Add(tempElement);
            // Update is called once right after creation, before any bank has been added.
            tempElement.audioEngine.Update();
        }

        public cAudioEngineArrayElement getAudioEngineElementByID(string audioEngineID)
        {
            for (int i = 0; i < _audioEnginesArray.Count; i++)
            {
                if (_audioEnginesArray[i].nameID == audioEngineID)
                    return _audioEnginesArray[i];
            }

            return null;
        }

        public void addSoundBankToEngine(string soundBankPath, string soundBankID, string audioEngineID)
        {
            cAudioEngineArrayElement tempEngine = getAudioEngineElementByID(audioEngineID);

            if (tempEngine != null)
            {
                cSoundBankArrayElement tempSoundBank = new cSoundBankArrayElement();
                // The engine must already be registered under audioEngineID. Otherwise nothing
                // happens and no error is raised.
                tempSoundBank.soundBank = new SoundBank(tempEngine.audioEngine, soundBankPath);
                tempSoundBank.nameID = soundBankID;
                tempEngine.soundBankElements.Add(tempSoundBank);
            }
        }

        public void removeSoundBankFromEngine(string soundBankID, string audioEngineID)
        {
            cAudioEngineArrayElement tempEngine = getAudioEngineElementByID(audioEngineID);

            if (tempEngine != null)
            {
                bool found = false;
                // Only the first bank with a matching name is removed, and disposed.
                for (int i = 0; i < tempEngine.soundBankElements.Count && !found; i++)
                {
                    if (tempEngine.soundBankElements[i].nameID == soundBankID)
                    {
                        found = true;
                        tempEngine.soundBankElements[i].soundBank.Dispose();
                        tempEngine.soundBankElements.RemoveAt(i);
                    }
                }
            }
        }

        public void addWaveBankToEngine(string waveBankPath, string waveBankID, string audioEngineID, bool streaming)
        {
            cAudioEngineArrayElement tempEngine = getAudioEngineElementByID(audioEngineID);

            if (tempEngine != null)
            {
                cWaveBankArrayElement tempSoundBank = new cWaveBankArrayElement();
                if (streaming)
                {
                    // With these arguments the wave bank is opened for streaming, with offset 0
                    // and packet size 16, instead of being loaded whole into memory.
                    tempSoundBank.waveBank = new WaveBank(tempEngine.audioEngine, waveBankPath, 0, 16);
                }
                else
                {
                    tempSoundBank.waveBank = new WaveBank(tempEngine.audioEngine, waveBankPath);
                }
                tempSoundBank.nameID = waveBankID;
                tempSoundBank.streaming = streaming;
                tempEngine.waveBankElements.Add(tempSoundBank);
            }
        }

        public void removeWaveBankFromEngine(string waveBankID, string audioEngineID)
        {
            cAudioEngineArrayElement tempEngine = getAudioEngineElementByID(audioEngineID);

            if (tempEngine != null)
            {
                bool found = false;
                for (int i = 0; i < tempEngine.waveBankElements.Count && !found; i++)
                {
                    if (tempEngine.waveBankElements[i].nameID == waveBankID)
                    {
                        found = true;
                        if (!tempEngine.waveBankElements[i].streaming)
                            tempEngine.waveBankElements[i].waveBank.Dispose();
                        tempEngine.waveBankElements.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// The search covers every engine in registration order, so the same bank name under two
        /// engines resolves to the first one.
        /// </summary>
        public cSoundBankArrayElement getSoundBankElementByID(string soundBankElementID)
        {
            for (int j = 0; j < _audioEnginesArray.Count; j++)
            {
                for (int i = 0; i < _audioEnginesArray[j].soundBankElements.Count; i++)
                {
                    if (_audioEnginesArray[j].soundBankElements[i].nameID == soundBankElementID)
                        return _audioEnginesArray[j].soundBankElements[i];
                }
            }

            return null;
        }

        public AudioEngine getAudioEngineByID(string audioEngineID)
        {
            for (int i = 0; i < _audioEnginesArray.Count; i++)
            {
                if (_audioEnginesArray[i].nameID == audioEngineID)
                    return _audioEnginesArray[i].audioEngine;
            }

            return null;
        }

        #endregion

        #region managing saving on disk

        /// <summary>
        /// This blocks the calling thread until the container opens. Any failure in
        /// EndOpenContainer becomes a null return.
        /// </summary>
        public static StorageContainer getStorageContainer(string containerName)
        {
            IAsyncResult result;
            StorageDevice device = XboxStorageDevice.Device;
            if (device != null)
            {
                result = device.BeginOpenContainer(containerName, null, null);
                // Wait for the WaitHandle to become signaled.
                result.AsyncWaitHandle.WaitOne();

                // Open the container
                StorageContainer container;
                try
                {
                    container = device.EndOpenContainer(result);
                }
                catch (Exception)
                {
                    container = null;
                }

                // Close the wait handle.
                result.AsyncWaitHandle.Close();
                return container;
            }

            return null;
        }

        public static Stream openFile_Read(string filename, StorageContainer container)
        {
            // creation of the file pipe if we have a valid container
            if (container != null && container.FileExists(filename))
            {
                return container.OpenFile(filename, FileMode.Open);
            }

            return null;
        }

        public static Stream openFile_Write(string filename, StorageContainer container, bool allowOverwrite)
        {
            // container must not be null here, unlike in openFile_Read.
            if (container.FileExists(filename))
            {
                if (allowOverwrite)
                {
                    container.DeleteFile(filename);
                    return container.CreateFile(filename);
                }
            }

            // A new file is created; an existing one without allowOverwrite gives null.
            if (!container.FileExists(filename))
            {
                return container.CreateFile(filename);
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Textures are disposed and dropped from the ContentManager's cache, so a later load of
        /// the same path reads them anew; audio engines and their banks are disposed. The other
        /// lists just drop their references, and the assets stay cached in the ContentManager
        /// until it is unloaded. A null texture entry would make the loop throw.
        /// </summary>
        public void unloadAll()
        {
            fontArray.Clear();
            foreach (cAudioEngineArrayElement element in _audioEnginesArray)
            {
                element.soundBankElements.ForEach(bank => bank.soundBank.Dispose());
                element.waveBankElements.FindAll(bank => !bank.streaming).ForEach(bank => bank.waveBank.Dispose());
                element.audioEngine.Dispose();
            }
            _audioEnginesArray.Clear();
            effectArray.Clear();
            modelArray.Clear();
            foreach (cTextureArrayElement element in textureArray)
            {
                element.texture.Dispose();
                // The cache is keyed by the asset name with '/' separators.
                _contentManager.UnloadAsset(element.texture.Name.Replace('\\', '/'));
            }
            textureArray.Clear();
        }
    }

    class cFontArrayElement
    {
        public SpriteFont font;
        public string nameID;
    }

    class cModelArrayElement
    {
        public Model model;
        public string nameID;
    }

    class cTextureArrayElement
    {
        public Texture2D texture;
        public string nameID;
    }

    class cEffectArrayElement
    {
        public Effect effect;
        public string nameID;
    }

    /// <summary>
    /// Class to store a single AudioEngine and relative WaveBanks and SoundBanks
    /// </summary>
    public class cAudioEngineArrayElement
    {
        public AudioEngine audioEngine;
        public List<cWaveBankArrayElement> waveBankElements;
        public List<cSoundBankArrayElement> soundBankElements;
        public string nameID;
    }
    /// <summary>
    /// Class to store a single WaveBank
    /// </summary>
    public class cWaveBankArrayElement
    {
        public WaveBank waveBank;
        public string nameID;
        /// <summary>
        /// A streaming bank holds no loaded sounds to release, and MonoGame's Dispose throws on
        /// it, so only banks loaded whole are disposed.
        /// </summary>
        public bool streaming;
    }

    /// <summary>
    /// Class to store a single SoundBank
    /// </summary>
    public class cSoundBankArrayElement
    {
        public SoundBank soundBank;
        public string nameID;
    }

    public class cColorArrayElement
    {
        public Color color;
        public string nameID;
    }
}
