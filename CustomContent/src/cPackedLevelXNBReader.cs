/*
 * Reads a cPackedLevel from compiled content by pulling each value from the ContentReader in a
 * fixed order and storing it in the matching field of a new instance. The stream carries no field
 * names, so this sequence must match the order in which the data was written; one missing or extra
 * read shifts every later value. The variable-length parts (enemies, spawn points, help points and
 * their string indexes) are each preceded by an int count. Only serialized fields are set here;
 * calling unpack on the result is what fills the UNPACKED_ fields for a difficulty.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace CustomContent
{   
    // content reader/loader class
    //===================================================================================        
    public class cPackedLevelXNBReader : ContentTypeReader<cPackedLevel> 
    {        
        //=================================================================================== 
        protected override cPackedLevel Read (ContentReader input, cPackedLevel existingInstance)
        {
            // existingInstance is ignored. Every read produces a new object whose ignored fields
            // keep their initializers and whose lists start empty, ready for the Add calls below.
            cPackedLevel aPackedLevel = new cPackedLevel();

            // read in properties of instance
            aPackedLevel.levelName                       = input.ReadString();
            aPackedLevel.imagePath                       = input.ReadString();            
            aPackedLevel.levelWidth                      = input.ReadInt32(); 
            aPackedLevel.levelHeight                     = input.ReadInt32();

            aPackedLevel.gameType                        = input.ReadInt32();

            // Each flag is followed by its colour vector even when the flag is false, so both
            // reads always happen.
            aPackedLevel.useBoundaries                   = input.ReadBoolean(); 	               
            aPackedLevel.boundaryColorINPUT              = input.ReadVector3();
            aPackedLevel.boundaryColorOUTPUT             = input.ReadVector3();

            aPackedLevel.useTriggers                     = input.ReadBoolean(); 
            aPackedLevel.triggerColorINPUT               = input.ReadVector3();	              

            aPackedLevel.useSnow                         = input.ReadBoolean();
            aPackedLevel.snowColorINPUT                  = input.ReadVector3();

            aPackedLevel.startPosition                   = input.ReadVector2();
            aPackedLevel.endPosition                     = input.ReadVector2();
            
            aPackedLevel.startingRGBLevels               = input.ReadVector4();
            aPackedLevel.maxBreakableSubpixels           = input.ReadVector4();
            aPackedLevel.timeLimit                       = input.ReadVector4();
            aPackedLevel.scoreToReach                    = input.ReadVector4();

            // The eleven availability vectors come in this sequence, with FLOAT fourth, YELLOW
            // eighth and WHITE last. This differs from the slot order unpack writes into.
            aPackedLevel.block_available_RED             = input.ReadVector4();
            aPackedLevel.block_available_GREEN           = input.ReadVector4();
            aPackedLevel.block_available_BLUE            = input.ReadVector4();            
            aPackedLevel.block_available_FLOAT           = input.ReadVector4();
            aPackedLevel.block_available_TRAMPOLINE      = input.ReadVector4();
            aPackedLevel.block_available_SLIDE           = input.ReadVector4();
            aPackedLevel.block_available_SLOW            = input.ReadVector4();
            aPackedLevel.block_available_YELLOW          = input.ReadVector4();
            aPackedLevel.block_available_FALL            = input.ReadVector4();
            aPackedLevel.block_available_TRIGGER         = input.ReadVector4();
            aPackedLevel.block_available_WHITE           = input.ReadVector4();

            aPackedLevel.power_available_RED             = input.ReadVector4();
            aPackedLevel.power_available_GREEN           = input.ReadVector4();
            aPackedLevel.power_available_BLUE            = input.ReadVector4();            
            aPackedLevel.power_available_FLOAT           = input.ReadVector4();
            aPackedLevel.power_available_TRAMPOLINE      = input.ReadVector4();
            aPackedLevel.power_available_SLIDE           = input.ReadVector4();
            aPackedLevel.power_available_SLOW            = input.ReadVector4();
            aPackedLevel.power_available_YELLOW          = input.ReadVector4();
            aPackedLevel.power_available_FALL            = input.ReadVector4();
            aPackedLevel.power_available_TRIGGER         = input.ReadVector4();
            aPackedLevel.power_available_WHITE           = input.ReadVector4();

            // Count-prefixed list: a count of 3 means exactly three Vector4 entries follow before
            // maximumEnemyCount, and a count of zero or below reads none.
            aPackedLevel.numberOfEnemies                 = input.ReadInt32();
            
            for(int i = 0; i < aPackedLevel.numberOfEnemies; i++)
            {
                aPackedLevel.enemiesList.Add(input.ReadVector4());
            }

            aPackedLevel.maximumEnemyCount                = input.ReadVector4();                        
            // Same pattern for spawn points; their entries are stored but not interpreted here.
            aPackedLevel.numberOfSpawnPoints              = input.ReadInt32();
            
            for(int i = 0; i < aPackedLevel.numberOfSpawnPoints; i++)
            {
                aPackedLevel.spawnPoints.Add(input.ReadVector4());
            }

            aPackedLevel.blackAreaSpawnProbability_zombie = input.ReadVector4();
            aPackedLevel.blackAreaSpawnProbability_feral  = input.ReadVector4();
            aPackedLevel.blackAreaSpawnProbability_ghost  = input.ReadVector4();
            aPackedLevel.blackAreaSpawnProbability_fire   = input.ReadVector4();
            aPackedLevel.blackAreaSpawnProbability_acid   = input.ReadVector4();

            // help posters
            aPackedLevel.tutorialLevel = input.ReadBoolean();

            // All help points are read first, then all string indexes, rather than alternating.
            // With a count of 2, the stream holds two Vector2 values followed by two ints.
            aPackedLevel.numOfHelpPoints = input.ReadInt32();
            for(int i = 0; i < aPackedLevel.numOfHelpPoints; i++)
            {
                aPackedLevel.helpPoints.Add(input.ReadVector2());
            }            
            // Sized from the same count, so it matches helpPoints in length.
            aPackedLevel.helpStringsIndexes = new int[aPackedLevel.numOfHelpPoints];
            for(int i = 0; i < aPackedLevel.numOfHelpPoints; i++)
            {
                aPackedLevel.helpStringsIndexes[i] = input.ReadInt32();
            }            

            // The popup flag and index are the last two values of the record.
            aPackedLevel.mustShowStartingPopup = input.ReadBoolean();
            aPackedLevel.popupIndex            = input.ReadInt32();
            
            return aPackedLevel;
        }        
    }
}
