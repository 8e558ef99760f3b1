/*
 * Holds one game level's settings as loaded from content, where most tunable values are stored as
 * a Vector4 with one component per difficulty: X for easy, Y for medium, Z for hard and W for
 * expert. The reader in this namespace fills the serialized fields. unpack must then be called
 * with a ContentManager and a difficulty index. It loads the level image and copies that
 * difficulty's component of each vector into the UNPACKED_ fields. It also builds the enemy list,
 * keeping only enemies whose starting difficulty is at or below the chosen one, and turns each
 * availability component into a bool through convertFloatToBool. sEnemyInfo is the small value
 * type that enemy list holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace CustomContent
{
    // content instance
    public class cPackedLevel
    {
        /// <summary>
        /// Flags marked ContentSerializerIgnore are left out of XNA's content serialization. The
        /// reader never assigns these three, so after loading they hold their false initializers
        /// until other code sets them.
        /// </summary>
        [ContentSerializerIgnore]
        public bool randomLevel = false;

        [ContentSerializerIgnore]
        public bool pictureLevel = false;
        
        [ContentSerializerIgnore]
        public bool genericPixelsOnly = false;

        /// <summary>
        /// levelName and imagePath are the first two values the reader takes from the stream. In
        /// unpack, imagePath is appended to the GameLevelsImages folder to load the level texture.
        /// </summary>
        public String levelName;  
        public String imagePath;  
        /// <summary>
        /// Level size as read from content; unpack does not use these values.
        /// </summary>
        public int levelWidth;
        public int levelHeight;

        /// <summary>
        /// Read as a plain integer; unpack does not look at it or compare it against GameTypes.
        /// </summary>
        public int gameType; 
        /// <summary>
        /// Static array of two game-type names; being static, it belongs to the class rather than
        /// to each loaded level, and the attribute keeps it out of serialization.
        /// </summary>
        [ContentSerializerIgnore]
        public static string[] GameTypes = { "Escape!", "Gold Mine" }; 

        /// <summary>
        /// Each use* flag is stored next to its colour vector. The reader reads the colour whether
        /// or not the flag is set, so the vector is always present in the data.
        /// </summary>
        public bool useBoundaries; 
            public Vector3 boundaryColorINPUT;  		     // inputted  
            public Vector3 boundaryColorOUTPUT; 			 // reformatted
        
        /// <summary>
        /// Same flag-plus-colour layout as the boundaries.
        /// </summary>
        public bool useTriggers; 
            public Vector3 triggerColorINPUT;  		         // inputted  
        
        /// <summary>
        /// Same flag-plus-colour layout; unpack copies none of these colours into UNPACKED_ fields.
        /// </summary>
        public bool useSnow; 
            public Vector3 snowColorINPUT;  		         // inputted  

        /// <summary>
        /// Start and end positions stay as Vector2 values; unpack does not convert them.
        /// </summary>
        public Vector2 startPosition;	    			     // inputted
        public Vector2 endPosition;							 // inputted

        /// <summary>
        /// Each Vector4 from here on holds one value per difficulty (X easy, Y medium, Z hard, W
        /// expert), and unpack picks a single component. For example, timeLimit (120, 90, 60, 45)
        /// with difficulty 2 yields a 60-second TimeSpan.
        /// </summary>
        public Vector4 startingRGBLevels; 				 // inputted, 0.0 (min) thru 1.0 (max)
        [ContentSerializerIgnore]   public int RGBEnergyDelta;
        /// <summary>
        /// Cast to int in unpack, so fractional parts are dropped: 12.9 becomes 12.
        /// </summary>
        public Vector4 maxBreakableSubpixels; 		     // inputted	
        /// <summary>
        /// Seconds per difficulty, truncated to whole seconds when unpacked.
        /// </summary>
        public Vector4 timeLimit; 				         // inputted, unit is seconds
        /// <summary>
        /// Also truncated to int for the chosen difficulty.
        /// </summary>
        public Vector4 scoreToReach; 				     // inputted
        /// <summary>
        /// unpack sets makeLevelAllDark to true only for difficulty 3 and to false otherwise.
        /// makeLevelAllLight is not touched by unpack.
        /// </summary>
        [ContentSerializerIgnore] public bool makeLevelAllDark   = false;
        [ContentSerializerIgnore] public bool makeLevelAllLight  = false;

        /// <summary>
        /// Availability vectors: unpack treats any component other than exactly zero as available,
        /// so 0.5 or -1 count as available. Their declaration order here differs from both the
        /// reader's read order and the slot order of UNPACKED_blockAvailability.
        /// </summary>
        public Vector4 block_available_RED; 	         // inputted, 0: not available, 1: available
        public Vector4 block_available_GREEN; 
        public Vector4 block_available_BLUE; 
        public Vector4 block_available_FLOAT; 
        public Vector4 block_available_TRAMPOLINE; 
        public Vector4 block_available_SLIDE; 
        public Vector4 block_available_SLOW; 
        public Vector4 block_available_YELLOW; 
        public Vector4 block_available_FALL; 
        public Vector4 block_available_TRIGGER; 
        public Vector4 block_available_WHITE; 

        /// <summary>
        /// Same convention as the block vectors, copied into UNPACKED_specialPowerAvailability
        /// using the same eleven-slot order.
        /// </summary>
        public Vector4 power_available_RED; 	         // inputted, 0: not available, 1: available
        public Vector4 power_available_GREEN; 
        public Vector4 power_available_BLUE; 
        public Vector4 power_available_FLOAT; 
        public Vector4 power_available_TRAMPOLINE; 
        public Vector4 power_available_SLIDE; 
        public Vector4 power_available_SLOW; 
        public Vector4 power_available_YELLOW; 
        public Vector4 power_available_FALL; 
        public Vector4 power_available_TRIGGER; 
        public Vector4 power_available_WHITE; 

        /// <summary>
        /// Count stored in the content data; the reader uses it to know how many Vector4 entries
        /// follow, while unpack walks enemiesList.Count instead.
        /// </summary>
        public int numberOfEnemies; 									        // inputted
            /// <summary>
            /// Each entry packs one enemy: X is the type index, Y the lowest difficulty at which it
            /// appears, Z and W its starting position. unpack truncates all four to int.
            /// </summary>
            public List<Vector4> enemiesList = new List<Vector4>();			 	// inputted
        /// <summary>
        /// Copied to UNPACKED_maximumEnemies for the chosen difficulty; unpack does not use it to
        /// trim UNPACKED_enemies, so that list can hold more entries than this number.
        /// </summary>
        public Vector4 maximumEnemyCount;                                       // inputted for each level, the maximum number of enemies for this difficulty level

        /// <summary>
        /// Spawn points are read as a count followed by that many Vector4 values; unpack does not
        /// process them.
        /// </summary>
        public int numberOfSpawnPoints; 								     	// inputted
            public List<Vector4> spawnPoints = new List<Vector4>(); 			// inputted

        /// <summary>
        /// Per-difficulty spawn values for enemies that appear on black areas. unpack casts the
        /// chosen component to int, so 25.0 becomes 25 and 12.6 becomes 12.
        /// </summary>
        public Vector4 blackAreaSpawnProbability_zombie; 			         // inputted, for each difficulty level (0-based), 
        public Vector4 blackAreaSpawnProbability_feral; 			         // this is the probability that a zombie will spawn
        public Vector4 blackAreaSpawnProbability_ghost; 			         // on black during pixel breaking  
        public Vector4 blackAreaSpawnProbability_fire; 			             // on black during pixel breaking  
        public Vector4 blackAreaSpawnProbability_acid; 			             // on black during pixel breaking  


        // help posters
        public bool tutorialLevel;                                        // inputted

        /// <summary>
        /// Count for both helpPoints and helpStringsIndexes. The reader reads that many points,
        /// then that many indexes, so the two collections end up the same length and line up by
        /// position.
        /// </summary>
        public int                  numOfHelpPoints;                    // inputted
        public List<Vector2>        helpPoints = new List<Vector2>();   // inputted
        public int[]                helpStringsIndexes;                 // inputted, corresponds to indexes in global help label strings list

        /// <summary>
        /// Read after the help data; popupIndex is read even when mustShowStartingPopup is false.
        /// </summary>
        public bool mustShowStartingPopup;                              // inputted
        public int  popupIndex;                                         // inputted, corresponds to index in array of global popup strings list




        /// <summary>
        /// These fields are filled only by unpack and are excluded from serialization. Before
        /// unpack runs, the texture and both bool arrays are null and the numbers are zero.
        /// </summary>
        [ContentSerializerIgnore] public Texture2D UNPACKED_levelImage;                                   // unpacked in unpack function
        /// <summary>
        /// Copied from the chosen startingRGBLevels component without conversion, so it keeps its
        /// fraction, for example 0.75.
        /// </summary>
        [ContentSerializerIgnore] public float UNPACKED_startingRGBValues;      
        /// <summary>
        /// Truncated from the chosen float component: 40.6 gives 40.
        /// </summary>
        [ContentSerializerIgnore] public int   UNPACKED_maxBreakableSubpixels;        
        /// <summary>
        /// Built with TimeSpan(0, 0, seconds) from a component truncated to int: 90.9 gives 1
        /// minute 30 seconds.
        /// </summary>
        [ContentSerializerIgnore] public TimeSpan UNPACKED_timeLimit;      
        /// <summary>
        /// Only the four numbered difficulties assign this.
        /// </summary>
        [ContentSerializerIgnore] public int   UNPACKED_maximumEnemies;
        /// <summary>
        /// Likewise assigned only in the four numbered difficulty cases.
        /// </summary>
        [ContentSerializerIgnore] public int   UNPACKED_scoreToReach;      

        // for generating enemies (which come from a normal pixel zone) while pixel breaking
        [ContentSerializerIgnore] public int   UNPACKED_blackAreaProb_Zombie;        
        [ContentSerializerIgnore] public int   UNPACKED_blackAreaProb_Feral;        
        [ContentSerializerIgnore] public int   UNPACKED_blackAreaProb_Ghost;        
        [ContentSerializerIgnore] public int   UNPACKED_blackAreaProb_Fire;        
        [ContentSerializerIgnore] public int   UNPACKED_blackAreaProb_Acid;        

        /// <summary>
        /// Both arrays have eleven slots in this index order, which is neither the declaration
        /// order nor the read order of the source vectors. Code indexing them must use these
        /// positions: for example, index 3 is YELLOW and index 10 is TRIGGER.
        /// </summary>
        [ContentSerializerIgnore]   public bool[] UNPACKED_blockAvailability;            // order: RED, GREEN, BLUE, YELLOW, SLIDE, SLOW, TRAMPOLINE, FLOAT, FALL, WHITE, TRIGGER    
        [ContentSerializerIgnore]   public bool[] UNPACKED_specialPowerAvailability;     // order: RED, GREEN, BLUE, YELLOW, SLIDE, SLOW, TRAMPOLINE, FLOAT, FALL, WHITE, TRIGGER    

        /// <summary>
        /// Initialized here so it is never null; unpack clears it before refilling, so calling
        /// unpack again replaces the entries rather than appending to them.
        /// </summary>
        [ContentSerializerIgnore]   public List<sEnemyInfo> UNPACKED_enemies = new List<sEnemyInfo>();    


        //===================================================================================        
        //===================================================================================        
        //===================================================================================        
        public void unpack(ContentManager contentManager, int difficultyLevel)
        {                 
            // Load resolves the asset name relative to the ContentManager's root directory and
            // throws if the asset is missing. A throw here stops unpack before any other UNPACKED_
            // field is updated.
            UNPACKED_levelImage             = contentManager.Load<Texture2D>("GameLevelsImages\\" + imagePath);               
            // New arrays are made on every call so one difficulty's flags never carry into the
            // next; every switch branch then assigns all eleven slots.
            UNPACKED_blockAvailability      = new bool[11];                      
            UNPACKED_specialPowerAvailability = new bool[11];

            // Add enemies by difficulty level
            UNPACKED_enemies.Clear();
            int    i        = 0;  
            // Walks the stored entries, not numberOfEnemies, so the real list length decides how
            // many enemies are considered.
            while(i < enemiesList.Count)
            {
                // A default struct starts as zombie at position (0, 0); the fields are overwritten
                // below.
                sEnemyInfo anEnemy = new sEnemyInfo();

                // The float-to-int cast truncates toward zero, so 2.9 selects fire and -0.5
                // becomes 0, which is zombie.
                int enemyIndex = (int)enemiesList[i].X;
                // Indexes 0 to 4 follow the enum's declared order; any other value falls back to
                // zombie.
                switch (enemyIndex) 
                {
                    case 0: anEnemy.type = sEnemyInfo.EnemyType.zombie; break;
                    case 1: anEnemy.type = sEnemyInfo.EnemyType.feral; break;
                    case 2: anEnemy.type = sEnemyInfo.EnemyType.fire; break;
                    case 3: anEnemy.type = sEnemyInfo.EnemyType.blob; break;
                    case 4: anEnemy.type = sEnemyInfo.EnemyType.ghost; break;
                    default: anEnemy.type = sEnemyInfo.EnemyType.zombie; break;
                }

                // startingPosition is a field, not a property, so its X and Y can be assigned in
                // place on this local struct.
                anEnemy.startingPosition.X = (int)enemiesList[i].Z;
                anEnemy.startingPosition.Y = (int)enemiesList[i].W;
                
                // Example: an enemy with starting difficulty 1 is kept for difficulties 1, 2 and 3
                // and skipped for 0. A negative value is kept at every level.
                int startingDifficulty = (int)enemiesList[i].Y;
                if(startingDifficulty <= difficultyLevel)
                {
                    // The struct is added by value, so the list holds its own copy.
                    UNPACKED_enemies.Add(anEnemy);        
                }
                
                i++;                
            }
           
            // Each numbered case reads one component of every per-difficulty vector. The four
            // cases are identical apart from the component letter, so a new setting must be added
            // to all four as well as to the default.
            switch(difficultyLevel)
            {
                #region EASY
                // Easy reads the X component everywhere below.
                case 0: // EASY
                    UNPACKED_startingRGBValues       = startingRGBLevels.X;                    
                    UNPACKED_maxBreakableSubpixels   = (int)maxBreakableSubpixels.X;
                    // TimeSpan(hours, minutes, seconds) with the seconds truncated; a stored 0
                    // gives a zero-length TimeSpan.
                    UNPACKED_timeLimit               = new TimeSpan(0, 0, (int)timeLimit.X);
                    UNPACKED_maximumEnemies          = (int)maximumEnemyCount.X;
                    UNPACKED_scoreToReach            = (int)scoreToReach.X;

                    UNPACKED_blackAreaProb_Zombie    = (int)blackAreaSpawnProbability_zombie.X;
                    UNPACKED_blackAreaProb_Feral     = (int)blackAreaSpawnProbability_feral.X;
                    UNPACKED_blackAreaProb_Ghost     = (int)blackAreaSpawnProbability_ghost.X;
                    UNPACKED_blackAreaProb_Fire      = (int)blackAreaSpawnProbability_fire.X;
                    UNPACKED_blackAreaProb_Acid      = (int)blackAreaSpawnProbability_acid.X;

                    // Block flags go into the UNPACKED slot order, so YELLOW, which is read eighth
                    // from content, lands in slot 3.
                    UNPACKED_blockAvailability[0]  = convertFloatToBool(block_available_RED.X);
                    UNPACKED_blockAvailability[1]  = convertFloatToBool(block_available_GREEN.X);
                    UNPACKED_blockAvailability[2]  = convertFloatToBool(block_available_BLUE.X);
                    UNPACKED_blockAvailability[3]  = convertFloatToBool(block_available_YELLOW.X);
                    UNPACKED_blockAvailability[4]  = convertFloatToBool(block_available_SLIDE.X);
                    UNPACKED_blockAvailability[5]  = convertFloatToBool(block_available_SLOW.X);
                    UNPACKED_blockAvailability[6]  = convertFloatToBool(block_available_TRAMPOLINE.X);
                    UNPACKED_blockAvailability[7]  = convertFloatToBool(block_available_FLOAT.X);
                    UNPACKED_blockAvailability[8]  = convertFloatToBool(block_available_FALL.X);
                    UNPACKED_blockAvailability[9]  = convertFloatToBool(block_available_WHITE.X);
                    UNPACKED_blockAvailability[10] = convertFloatToBool(block_available_TRIGGER.X);
                                         
                    // Special powers use the same slot order as blocks.
                    UNPACKED_specialPowerAvailability[0]  = convertFloatToBool(power_available_RED.X);         
                    UNPACKED_specialPowerAvailability[1]  = convertFloatToBool(power_available_GREEN.X);          
                    UNPACKED_specialPowerAvailability[2]  = convertFloatToBool(power_available_BLUE.X);         
                    UNPACKED_specialPowerAvailability[3]  = convertFloatToBool(power_available_YELLOW.X);          
                    UNPACKED_specialPowerAvailability[4]  = convertFloatToBool(power_available_SLIDE.X);          
                    UNPACKED_specialPowerAvailability[5]  = convertFloatToBool(power_available_SLOW.X);       
                    UNPACKED_specialPowerAvailability[6]  = convertFloatToBool(power_available_TRAMPOLINE.X);          
                    UNPACKED_specialPowerAvailability[7]  = convertFloatToBool(power_available_FLOAT.X);        
                    UNPACKED_specialPowerAvailability[8]  = convertFloatToBool(power_available_FALL.X);        
                    UNPACKED_specialPowerAvailability[9]  = convertFloatToBool(power_available_WHITE.X);          
                    UNPACKED_specialPowerAvailability[10] = convertFloatToBool(power_available_TRIGGER.X);   
                break;
                #endregion

                #region MEDIUM
                // Medium reads the Y component.
                case 1: // MEDIUM
                    UNPACKED_startingRGBValues      = startingRGBLevels.Y;              
                    UNPACKED_maxBreakableSubpixels  = (int)maxBreakableSubpixels.Y;
                    UNPACKED_timeLimit              = new TimeSpan(0, 0, (int)timeLimit.Y);
                    UNPACKED_maximumEnemies         = (int)maximumEnemyCount.Y;
                    UNPACKED_scoreToReach           = (int)scoreToReach.Y;

                    UNPACKED_blackAreaProb_Zombie   = (int)blackAreaSpawnProbability_zombie.Y;
                    UNPACKED_blackAreaProb_Feral    = (int)blackAreaSpawnProbability_feral.Y;
                    UNPACKED_blackAreaProb_Ghost    = (int)blackAreaSpawnProbability_ghost.Y;
                    UNPACKED_blackAreaProb_Fire     = (int)blackAreaSpawnProbability_fire.Y;
                    UNPACKED_blackAreaProb_Acid     = (int)blackAreaSpawnProbability_acid.Y;

                    UNPACKED_blockAvailability[0]  = convertFloatToBool(block_available_RED.Y);
                    UNPACKED_blockAvailability[1]  = convertFloatToBool(block_available_GREEN.Y);
                    UNPACKED_blockAvailability[2]  = convertFloatToBool(block_available_BLUE.Y);
                    UNPACKED_blockAvailability[3]  = convertFloatToBool(block_available_YELLOW.Y);
                    UNPACKED_blockAvailability[4]  = convertFloatToBool(block_available_SLIDE.Y);
                    UNPACKED_blockAvailability[5]  = convertFloatToBool(block_available_SLOW.Y);
                    UNPACKED_blockAvailability[6]  = convertFloatToBool(block_available_TRAMPOLINE.Y);
                    UNPACKED_blockAvailability[7]  = convertFloatToBool(block_available_FLOAT.Y);
                    UNPACKED_blockAvailability[8]  = convertFloatToBool(block_available_FALL.Y);
                    UNPACKED_blockAvailability[9]  = convertFloatToBool(block_available_WHITE.Y);
                    UNPACKED_blockAvailability[10] = convertFloatToBool(block_available_TRIGGER.Y);

                    UNPACKED_specialPowerAvailability[0]  = convertFloatToBool(power_available_RED.Y);         
                    UNPACKED_specialPowerAvailability[1]  = convertFloatToBool(power_available_GREEN.Y);          
                    UNPACKED_specialPowerAvailability[2]  = convertFloatToBool(power_available_BLUE.Y);         
                    UNPACKED_specialPowerAvailability[3]  = convertFloatToBool(power_available_YELLOW.Y);          
                    UNPACKED_specialPowerAvailability[4]  = convertFloatToBool(power_available_SLIDE.Y);          
                    UNPACKED_specialPowerAvailability[5]  = convertFloatToBool(power_available_SLOW.Y);       
                    UNPACKED_specialPowerAvailability[6]  = convertFloatToBool(power_available_TRAMPOLINE.Y);          
                    UNPACKED_specialPowerAvailability[7]  = convertFloatToBool(power_available_FLOAT.Y);        
                    UNPACKED_specialPowerAvailability[8]  = convertFloatToBool(power_available_FALL.Y);        
                    UNPACKED_specialPowerAvailability[9]  = convertFloatToBool(power_available_WHITE.Y);          
                    UNPACKED_specialPowerAvailability[10] = convertFloatToBool(power_available_TRIGGER.Y);   
                break;
                #endregion

                #region HARD
                // Hard reads the Z component.
                case 2: // HARD
                    UNPACKED_startingRGBValues      = startingRGBLevels.Z;              
                    UNPACKED_maxBreakableSubpixels  = (int)maxBreakableSubpixels.Z;
                    UNPACKED_timeLimit              = new TimeSpan(0, 0, (int)timeLimit.Z);
                    UNPACKED_maximumEnemies         = (int)maximumEnemyCount.Z;
                    UNPACKED_scoreToReach           = (int)scoreToReach.Z;

                    UNPACKED_blackAreaProb_Zombie   = (int)blackAreaSpawnProbability_zombie.Z;
                    UNPACKED_blackAreaProb_Feral    = (int)blackAreaSpawnProbability_feral.Z;
                    UNPACKED_blackAreaProb_Ghost    = (int)blackAreaSpawnProbability_ghost.Z;
                    UNPACKED_blackAreaProb_Fire     = (int)blackAreaSpawnProbability_fire.Z;
                    UNPACKED_blackAreaProb_Acid     = (int)blackAreaSpawnProbability_acid.Z;

                    UNPACKED_blockAvailability[0]  = convertFloatToBool(block_available_RED.Z);
                    UNPACKED_blockAvailability[1]  = convertFloatToBool(block_available_GREEN.Z);
                    UNPACKED_blockAvailability[2]  = convertFloatToBool(block_available_BLUE.Z);
                    UNPACKED_blockAvailability[3]  = convertFloatToBool(block_available_YELLOW.Z);
                    UNPACKED_blockAvailability[4]  = convertFloatToBool(block_available_SLIDE.Z);
                    UNPACKED_blockAvailability[5]  = convertFloatToBool(block_available_SLOW.Z);
                    UNPACKED_blockAvailability[6]  = convertFloatToBool(block_available_TRAMPOLINE.Z);
                    UNPACKED_blockAvailability[7]  = convertFloatToBool(block_available_FLOAT.Z);
                    UNPACKED_blockAvailability[8]  = convertFloatToBool(block_available_FALL.Z);
                    UNPACKED_blockAvailability[9]  = convertFloatToBool(block_available_WHITE.Z);
                    UNPACKED_blockAvailability[10] = convertFloatToBool(block_available_TRIGGER.Z);

                    UNPACKED_specialPowerAvailability[0]  = convertFloatToBool(power_available_RED.Z);         
                    UNPACKED_specialPowerAvailability[1]  = convertFloatToBool(power_available_GREEN.Z);          
                    UNPACKED_specialPowerAvailability[2]  = convertFloatToBool(power_available_BLUE.Z);         
                    UNPACKED_specialPowerAvailability[3]  = convertFloatToBool(power_available_YELLOW.Z);          
                    UNPACKED_specialPowerAvailability[4]  = convertFloatToBool(power_available_SLIDE.Z);          
                    UNPACKED_specialPowerAvailability[5]  = convertFloatToBool(power_available_SLOW.Z);       
                    UNPACKED_specialPowerAvailability[6]  = convertFloatToBool(power_available_TRAMPOLINE.Z);          
                    UNPACKED_specialPowerAvailability[7]  = convertFloatToBool(power_available_FLOAT.Z);        
                    UNPACKED_specialPowerAvailability[8]  = convertFloatToBool(power_available_FALL.Z);        
                    UNPACKED_specialPowerAvailability[9]  = convertFloatToBool(power_available_WHITE.Z);          
                    UNPACKED_specialPowerAvailability[10] = convertFloatToBool(power_available_TRIGGER.Z);   
                break;
                #endregion

                #region EXPERT
                // Expert reads the W component; it is also the only level for which
                // makeLevelAllDark is set to true below.
                case 3: // EXPERT                    
                    UNPACKED_startingRGBValues      = startingRGBLevels.W;              
                    UNPACKED_maxBreakableSubpixels  = (int)maxBreakableSubpixels.W;
                    UNPACKED_timeLimit              = new TimeSpan(0, 0, (int)timeLimit.W);
                    UNPACKED_maximumEnemies         = (int)maximumEnemyCount.W;
                    UNPACKED_scoreToReach           = (int)scoreToReach.W;

                    UNPACKED_blackAreaProb_Zombie   = (int)blackAreaSpawnProbability_zombie.W;
                    UNPACKED_blackAreaProb_Feral    = (int)blackAreaSpawnProbability_feral.W;
                    UNPACKED_blackAreaProb_Ghost    = (int)blackAreaSpawnProbability_ghost.W;
                    UNPACKED_blackAreaProb_Fire     = (int)blackAreaSpawnProbability_fire.W;
                    UNPACKED_blackAreaProb_Acid     = (int)blackAreaSpawnProbability_acid.W;

                    UNPACKED_blockAvailability[0]  = convertFloatToBool(block_available_RED.W);
                    UNPACKED_blockAvailability[1]  = convertFloatToBool(block_available_GREEN.W);
                    UNPACKED_blockAvailability[2]  = convertFloatToBool(block_available_BLUE.W);
                    UNPACKED_blockAvailability[3]  = convertFloatToBool(block_available_YELLOW.W);
                    UNPACKED_blockAvailability[4]  = convertFloatToBool(block_available_SLIDE.W);
                    UNPACKED_blockAvailability[5]  = convertFloatToBool(block_available_SLOW.W);
                    UNPACKED_blockAvailability[6]  = convertFloatToBool(block_available_TRAMPOLINE.W);
                    UNPACKED_blockAvailability[7]  = convertFloatToBool(block_available_FLOAT.W);
                    UNPACKED_blockAvailability[8]  = convertFloatToBool(block_available_FALL.W);
                    UNPACKED_blockAvailability[9]  = convertFloatToBool(block_available_WHITE.W);
                    UNPACKED_blockAvailability[10] = convertFloatToBool(block_available_TRIGGER.W);

                    UNPACKED_specialPowerAvailability[0]  = convertFloatToBool(power_available_RED.W);         
                    UNPACKED_specialPowerAvailability[1]  = convertFloatToBool(power_available_GREEN.W);          
                    UNPACKED_specialPowerAvailability[2]  = convertFloatToBool(power_available_BLUE.W);         
                    UNPACKED_specialPowerAvailability[3]  = convertFloatToBool(power_available_YELLOW.W);          
                    UNPACKED_specialPowerAvailability[4]  = convertFloatToBool(power_available_SLIDE.W);          
                    UNPACKED_specialPowerAvailability[5]  = convertFloatToBool(power_available_SLOW.W);       
                    UNPACKED_specialPowerAvailability[6]  = convertFloatToBool(power_available_TRAMPOLINE.W);          
                    UNPACKED_specialPowerAvailability[7]  = convertFloatToBool(power_available_FLOAT.W);        
                    UNPACKED_specialPowerAvailability[8]  = convertFloatToBool(power_available_FALL.W);        
                    UNPACKED_specialPowerAvailability[9]  = convertFloatToBool(power_available_WHITE.W);          
                    UNPACKED_specialPowerAvailability[10] = convertFloatToBool(power_available_TRIGGER.W);   
                break;
                #endregion

                #region DEFAULT
                // Any other difficulty, including negative values, gets fixed values: a starting
                // RGB of 1.0, 10 breakable subpixels, a zero time limit, zero black-area spawn
                // values and every block and power available.
                default:
                    UNPACKED_startingRGBValues      = 1.0f;              
                    UNPACKED_maxBreakableSubpixels  = 10;
                    UNPACKED_timeLimit              = new TimeSpan(0, 0, 0);
                    UNPACKED_blackAreaProb_Zombie   = 0;
                    UNPACKED_blackAreaProb_Feral    = 0;
                    UNPACKED_blackAreaProb_Ghost    = 0;
                    UNPACKED_blackAreaProb_Fire     = 0;
                    UNPACKED_blackAreaProb_Acid     = 0;

                    UNPACKED_blockAvailability[0]   = true;
                    UNPACKED_blockAvailability[1]   = true;
                    UNPACKED_blockAvailability[2]   = true;
                    UNPACKED_blockAvailability[3]   = true;
                    UNPACKED_blockAvailability[4]   = true;
                    UNPACKED_blockAvailability[5]   = true;
                    UNPACKED_blockAvailability[6]   = true;
                    UNPACKED_blockAvailability[7]   = true;
                    UNPACKED_blockAvailability[8]   = true;
                    UNPACKED_blockAvailability[9]   = true;
                    UNPACKED_blockAvailability[10]  = true;

                    UNPACKED_specialPowerAvailability[0]  = true;
                    UNPACKED_specialPowerAvailability[1]  = true;
                    UNPACKED_specialPowerAvailability[2]  = true;
                    UNPACKED_specialPowerAvailability[3]  = true;
                    UNPACKED_specialPowerAvailability[4]  = true;
                    UNPACKED_specialPowerAvailability[5]  = true;
                    UNPACKED_specialPowerAvailability[6]  = true;
                    UNPACKED_specialPowerAvailability[7]  = true;
                    UNPACKED_specialPowerAvailability[8]  = true;
                    UNPACKED_specialPowerAvailability[9]  = true;
                    UNPACKED_specialPowerAvailability[10] = true;
                break;
                #endregion
            }

            // Set after the switch so the flag goes back to false for every difficulty other than
            // 3, even after an earlier expert unpack on the same instance.
            if(difficultyLevel == 3) 
                this.makeLevelAllDark = true;
            else
                this.makeLevelAllDark = false;
        }
        

        //===================================================================================        
        //===================================================================================                
        private bool convertFloatToBool(float input)
        {
            // Only an exact zero, or negative zero, which compares equal to it, gives false.
            // Values such as 0.001, -1 and NaN all give true, since NaN never equals zero.
            if(input == 0.0f)
                return false;
            else            
                return true;            
        }
    }


    #region helper structures
    //===================================================================================        
    // Helper structure to package enemy objects
    //===================================================================================        
    public struct sEnemyInfo 
    {
        /// <summary>
        /// Values are zombie=0, feral=1, fire=2, blob=3 and ghost=4. unpack's switch maps indexes
        /// to these by name, so reordering the enum would not change that mapping.
        /// </summary>
        public enum EnemyType{zombie, feral, fire, blob, ghost};
        
        /// <summary>
        /// Defaults to zombie when the struct is created without this constructor, as unpack does.
        /// </summary>
        public EnemyType  type;
        /// <summary>
        /// A Point, so the float position values from content arrive here truncated to whole units.
        /// </summary>
        public Point      startingPosition;

        //===================================================================================        
        public sEnemyInfo(EnemyType type, Point startPosition)
        {
            // The struct constructor assigns both fields, which C# requires before it returns.
            this.type = type;
            this.startingPosition = startPosition;
        }
        
    }
    #endregion
}
