/*
 * Runs a power-grid strategy game inside the framework's Update/Draw loop on a 1280×720 window,
 * with menus, a tutorial, timed play and a score table kept on disk. Update turns raw input into
 * one-frame click and key flags, steps the full-screen fade that covers each menu switch, then
 * dispatches on menuState. While playing, a queued dialogue takes all input. Otherwise
 * UpdateInterface handles clicks and the build, connect and sell modes, and UpdateGame advances
 * money, waste, city growth and the clock when unpaused. Draw mirrors the same switch in one
 * SpriteBatch pass. Shared session state sits in static fields that initGameVars rebuilds before
 * each game.
 */
#region Using Statements
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

//System.IO - basic input/output features
using System.IO;
using System.Collections.ObjectModel;

#endregion

namespace Alternex
{
    /// <summary>
    /// Draw reads values left by the latest Update, such as leftClicked, cursorPos and
    /// activeDialogue, so the highlights it paints match the input Update has just acted on. Most
    /// fields are public and static, so the class works as one shared game session. Starting a new
    /// game replaces those fields' contents rather than creating a new instance.
    /// </summary>
    public class GWGame : Microsoft.Xna.Framework.Game
    {
        #region Graphics objects
        //Graphics objects
        GraphicsDeviceManager graphics;
        SpriteBatch MainSpriteBatch;

        //Mouse-over tracking so hover sounds play only once
        bool buildMouseOver = false;
        bool sellMouseOver = false;
        /// <summary>
        /// Each of these flags is rewritten every frame after its hover test. The doop hover sound
        /// therefore fires on the first frame the cursor enters a button and stays silent while the
        /// cursor lingers. This one tracks the dialogue OK box, which runs 590–690 across and
        /// 445–485 down.
        /// </summary>
        bool dialogueButtonMouseOver = false;
        #endregion

        #region Game variables
        //Misc. parameters
        public static double incomeRatePerSecond = 5.0;
        public static double researchFactor = 1.0;
        /// <summary>
        /// Research drain per second, indexed by a technology's ResearchingLevel from 0 to 3. Level
        /// 0 costs nothing and level 3 costs 10 per second. The rate code subtracts an entry as it
        /// stands, while the finance panel divides it by 60 for a per-update figure and multiplies
        /// back by 60 for display.
        /// </summary>
        public static double[] researchCostLevels = new double[4] { 0.0, 1.0, 4.0, 10.0 };
        /// <summary>
        /// Price per unit of connector length, added to a plant's own cost when the plant is
        /// connected. A connector 200 long adds 100, so building far from the city costs more.
        /// </summary>
        public static double connectorCostFactor = 0.5;

        //Gameplay variables
        public static MenuState menuState = MenuState.Title;
        /// <summary>
        /// Sub-mode of play. Regular accepts button clicks, Building places a plant, Connecting
        /// links the placed plant to a city, Selling picks a plant to sell, and EndGame freezes
        /// play until a click. UpdateInterface runs one branch per mode, and DrawInterface draws
        /// the matching preview and hint.
        /// </summary>
        public static GameState gameState = GameState.Regular;
        /// <summary>
        /// StartGame holds the clock until no city has a Penalty. Recapitalizing holds it after
        /// bankruptcy until money or the cash trend turns positive. Only Unpaused lets Update call
        /// UpdateGame, so time, growth and income stand still in the other two states.
        /// </summary>
        public static PauseState pauseState = PauseState.StartGame;
        /// <summary>
        /// Shared generator for city spots and technology picks. initGameVars replaces it with a
        /// freshly seeded one for each game.
        /// </summary>
        public static Random rand = new Random();
        /// <summary>
        /// Rebuilt on every drawn frame during play: first from pause and tutorial state in
        /// DrawGame, then overridden by whatever control the cursor hovers in DrawInterface, which
        /// draws it last in the top bar.
        /// </summary>
        public static string helpString = "";
        public static string menuString = "";
        /// <summary>
        /// Tutorial progress counter. The tutorial moves it from 1 to 5, one step per milestone:
        /// entering Building, connecting the first plant, powering every city, and choosing a
        /// research speed. Regular games hold 20, which no tutorial test matches. The end screen
        /// treats any value below 20 as a finished tutorial and starts a regular game on the next
        /// click.
        /// </summary>
        public static int tutorialStage = 20;
        /// <summary>
        /// Controls which interface panels are visible; DrawGame copies it from the tutorial
        /// dialogue being shown. DrawInterface shows the reports above 2, technology buttons and
        /// BUILD above 3, cost hints above 4, Waste and Upkeep above 6, income and SELL above 11,
        /// research buttons above 12, prospects above 14, and the cash trend and upkeep breakdown
        /// above 15. A value of 20 shows everything.
        /// </summary>
        public static int tutorialDisplayStage = 20;
        public static bool helpMode = false;
        /// <summary>
        /// These session collections are swapped for new instances when a game starts rather than
        /// cleared in place. techs is replaced in initTechnologies, cities in initCities, and the
        /// rest in initGameVars.
        /// </summary>
        public static Collection<Technology> techs = new Collection<Technology>();
        public static Collection<City> cities = new Collection<City>();
        public static Collection<PowerPlant> plants = new Collection<PowerPlant>();
        public static Collection<Connector> connectors = new Collection<Connector>();
        /// <summary>
        /// Short-lived overlays such as the floating money text. UpdateInterface ticks them and
        /// drops each one once it is Done, and DrawInterface draws the TextEffect ones.
        /// </summary>
        public static Collection<Effect> effects = new Collection<Effect>();
        /// <summary>
        /// initGameVars sets this to 1500 before play starts. The start-of-game bankruptcy reset in
        /// UpdateInterface sets it to 1000.
        /// </summary>
        public static double playerMoney = 1000.0;
        /// <summary>
        /// The score: waste accumulated during play, where lower is better. The end-of-game code
        /// truncates it to an int before ranking it in the score table.
        /// </summary>
        public static double playerWaste = 0.0;
        /// <summary>
        /// Per-second cash and waste trends, recomputed by UpdateInterface each frame from cities,
        /// plants and research speeds. They feed the left-hand report and the bankruptcy and
        /// recovery tests. Money and waste themselves change only in UpdateGame.
        /// </summary>
        public static double currentCashChangeRate = 0.0;
        public static double currentWasteChangeRate = 0.0;
        /// <summary>
        /// The countdown is shown as (int)secondsLeft. The fraction keeps the first frames on a
        /// whole number, so 300.1 shows 300 instead of dropping to 299 at once. initGameVars sets
        /// 120.1 for the tutorial and 300.1 otherwise.
        /// </summary>
        public static double secondsLeft = 300.9;
        /// <summary>
        /// Index of the final waste in the ascending score list after it is inserted. 0 shows NEW
        /// BEST SCORE and 1 to 9 show TOP TEN SCORE. 10, the reset value that also covers
        /// tutorials, shows neither headline.
        /// </summary>
        private int highScorePlace = 10;

        /// <summary>
        /// Level from 1 to 6, picked on the selection screen. initGameVars maps it to one set of
        /// nation textures and falls back to nation 1 for any other value.
        /// </summary>
        public static int chosenLevel = 1;
        public static Nation nation;
        public static Technology activeTech;
        /// <summary>
        /// Plant placed during Building but not yet paid for or added to plants. It matters only
        /// until Connecting succeeds, is cancelled, or fails for lack of money.
        /// </summary>
        public static PowerPlant builtPlant;
        /// <summary>
        /// Preview connector from builtPlant to the cursor or to a snapped city, rebuilt every
        /// frame in Connecting. On purchase it is added to connectors.
        /// </summary>
        public static Connector buildingConnector;
        /// <summary>
        /// The plant under the cursor in Selling mode, recomputed every frame, or null when the
        /// cursor is over no plant.
        /// </summary>
        public static PowerPlant sellingPlant;
        #endregion

        #region Building Variables
        /// <summary>
        /// The front dialogue while one is showing, taken from the queue by Update with Peek. Null
        /// means nothing blocks input. Interface hover effects check it so nothing reacts behind a
        /// dialogue.
        /// </summary>
        private Dialogue activeDialogue;
        /// <summary>
        /// Scale factors computed in UpdateGlowVars. This one swings between 0.8 and 1.2 for cities
        /// about to grow. The next one ramps from 1 to 3 for the red ring behind underpowered
        /// cities.
        /// </summary>
        private float cityPulseScale;
        private float dirtyCityPulseScale;
        /// <summary>
        /// Limits the population-growth popup to once per game; initGameVars clears it.
        /// </summary>
        private bool seenPopGrowthWarning;
        #endregion

        #region Drawing and interface variables
        //Graphical interface variables
        public static Collection<Button> buttons = new Collection<Button>();
        /// <summary>
        /// First-in, first-out queue of dialogues. Only the front one is shown, and Update dequeues
        /// it when OK is clicked, so tutorial steps enqueued together appear one after another.
        /// </summary>
        public static Queue<Dialogue> dialogues = new Queue<Dialogue>();
        Color nationDisplayBackdropColor = Color.White, buildingDisplayBackdropColor = Color.White,
            menuStringColor = Color.Gray, stateTransitionColor = Color.Lime;
        /// <summary>
        /// True while a fade transition runs. Menu click handlers test it so that input during a
        /// fade is ignored. It starts true so the opening screen fades in.
        /// </summary>
        public static bool stateChanging = true;
        /// <summary>
        /// Target menu state. Update applies it once the hold countdown has reached zero, which
        /// happens while the cover is fully opaque.
        /// </summary>
        public static MenuState newState = MenuState.Title;
        /// <summary>
        /// Remaining and total frames for each fade phase: rise, hold and fall. At launch the rise
        /// is 0, so the window opens fully covered in lime. It holds for 10 frames, then clears
        /// over 100 frames onto the title screen.
        /// </summary>
        int transitionCountdownUp, transitionUp = 1;
        int transitionCountdownDown = 100, transitionDown = 100;
        int transitionCountdownHold = 10, transitionHold = 10;

        #endregion

        #region User Input
        //User input
        public static MouseState mouse, newMouseState;
        public static Vector2 cursorPos;
        /// <summary>
        /// The previous frame's keyboard state, kept so that key presses can be detected as edges.
        /// </summary>
        public static KeyboardState keyboard = Keyboard.GetState();
        /// <summary>
        /// One-frame flags set by UpdateMouse. A click is true on the frame a mouse button is
        /// released after being held. A key flag is true on the frame the key goes down. Handlers
        /// that act on a click set leftClicked to false, so later checks in the same frame do not
        /// act on it again.
        /// </summary>
        public static bool leftClicked = false, rightClicked = false, enterTyped = false, escapeTyped = false;

        #endregion

        #region Background Graphics (main menu, backdrops, etc.)
        //Background graphics
        Texture2D blankPixel; //Will be drawn as larger rectangle for some purposes
        Texture2D roundSquareHighlight; //Round square highlight around main objects
        Texture2D menuMaskTex; //Mask around a given nation
        Texture2D menuTitleTex; //Title screen texture
        Texture2D menuCreditsTex; //Credits screen texture
        Texture2D menuLevelSelectionTex; //Level selection screen texture.
        Texture2D menuMainTex; //Main menu texture
        Texture2D mainMenuBackdropTex; //Backdrop of some main menu items
        Texture2D helpBarTex; //Backdrop of top help text
        Texture2D dialogueBox, dialogueTutorialBox;
        Texture2D okButtonTex;
        Texture2D invalidZoneTex; //Areas near cities where you can't build
        Texture2D cityTex; //City
        Texture2D powerPlantTex; //Power plant
        Texture2D buildingBackdropTex; //Backdrop of buildings
        Texture2D buildButtonOn, buildButtonOff;
        Texture2D connectorTex; //Connector between buildings
        Texture2D connectorBackdropTex; //Connector backdrop
        Texture2D sellCursorTex; //Cursor texture for selling
        Texture2D helpscreenTex;
        Texture2D endGameTex; //End of game texture
        Texture2D smallProgressBarTex; //Mini-progress bar
        Texture2D townTex, largeCityTex; //Different types of cities

        //Selection pictures
        Texture2D levelSelectHighlight, nationTex, nationTexBackdrop, nationValidPlacesDisplay, nationValidPlaces;
        //Nation pictures - one for each nation selectable in the select menu
        Texture2D nation1Tex, nation1Backdrop, nation1CollisionData, nation1CollisionDisplay;
        /// <summary>
        /// Each nation has four textures: the picture, a glowing backdrop, terrain collision data
        /// handed to Nation for placement tests, and an overlay drawn in place of the picture while
        /// Building.
        /// </summary>
        Texture2D nation2Tex, nation2Backdrop, nation2CollisionData, nation2CollisionDisplay;
        Texture2D nation3Tex, nation3Backdrop, nation3CollisionData, nation3CollisionDisplay;
        Texture2D nation4Tex, nation4Backdrop, nation4CollisionData, nation4CollisionDisplay;
        Texture2D nation5Tex, nation5Backdrop, nation5CollisionData, nation5CollisionDisplay;
        Texture2D nation6Tex, nation6Backdrop, nation6CollisionData, nation6CollisionDisplay;

        //Dialogue pictures
        Texture2D dialogueTut3, dialogueTut4,
            dialogueTut56, dialogueTut78,
            dialogueTut12, dialogueTut1314,
            dialogueTut15, dialogueTut16;

        //Button pictures
        public static Texture2D redButton, redDarkButton;
        public static Texture2D yellowButton, yellowDarkButton;
        public static Texture2D greenButton, greenDarkButton;
        public static Texture2D grayButton;

        //Icon graphics
        public static Texture2D waterIcon, windIcon, fireIcon, boltIcon, nukeIcon, unknownIcon;
        public static Texture2D researchButtonGreen, researchButtonGray;
        public static Texture2D researchIcon0, researchIcon1, researchIcon2, researchIcon3;
        Texture2D researchProgressBarTex; //Progress bar along the bottom of a button
        Texture2D border;
        Texture2D manicon, manbox;
        
        //Fonts
        SpriteFont menuHeadlineFont, menuFontLarge;
        public static SpriteFont menuFont;
        SpriteFont mainMenuFont; //Font for the main overall menu
        #endregion

        #region Sound
        //Song tracks
        Song ambiphonic, voidsensor;

        //Sound effects go here.
        SoundEffect doop, lowdoop, menuchange, settle, startgame, tone, unsettle;

        #endregion

        #region Game loop methods
        /// <summary>
        /// Fixes a 1280×720 window before the device is created. Every hard-coded layout position
        /// in the class assumes this size. The map is drawn from x 280 to 999, between the left
        /// report panel and the right technology list.
        /// </summary>
        public GWGame()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.IsFullScreen = false;
            graphics.ApplyChanges();
            IsMouseVisible = true;
        }

        /// <summary>
        /// Only defers to the base class, which creates the graphics device and calls LoadContent.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Loads every texture, font, song and sound once by asset name, sets nation 1 as the
        /// default selection, and starts the menu music. Update and Draw use these fields without
        /// further checks.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            MainSpriteBatch = new SpriteBatch(GraphicsDevice);

            //Main backgrounds
            blankPixel = Content.Load<Texture2D>("white");
            roundSquareHighlight = Content.Load<Texture2D>("Highlight");
            menuMaskTex = Content.Load<Texture2D>("menumask");
            menuTitleTex = Content.Load<Texture2D>("menutitle");
            menuCreditsTex = Content.Load<Texture2D>("menucredits");
            menuLevelSelectionTex = Content.Load<Texture2D>("menulevels");
            menuMainTex = Content.Load<Texture2D>("mainmenu");
            mainMenuBackdropTex = Content.Load<Texture2D>("mainmenubackdrop");
            helpBarTex = Content.Load<Texture2D>("topBar");
            dialogueBox = Content.Load<Texture2D>("dialogueBox");
            dialogueTutorialBox = Content.Load<Texture2D>("dialogueTutorialBox");
            okButtonTex = Content.Load<Texture2D>("okbutton");
            cityTex = Content.Load<Texture2D>("city");
            powerPlantTex = Content.Load<Texture2D>("powerplant");
            buildingBackdropTex = Content.Load<Texture2D>("citybackdrop");
            buildButtonOn = Content.Load<Texture2D>("buildbutton");
            buildButtonOff = Content.Load<Texture2D>("buildbuttonoff");
            connectorTex = Content.Load<Texture2D>("connector");
            connectorBackdropTex = Content.Load<Texture2D>("connectorbackdrop");
            invalidZoneTex = Content.Load<Texture2D>("invalidzone");
            helpscreenTex = Content.Load<Texture2D>("help");
            sellCursorTex = Content.Load<Texture2D>("sellCursor");
            smallProgressBarTex = Content.Load<Texture2D>("smallProgressBar");
            townTex = Content.Load<Texture2D>("town");
            largeCityTex = Content.Load<Texture2D>("largeCity");

            //Level selection pictures
            levelSelectHighlight = Content.Load<Texture2D>("levelselect");

            //Nation pictures
            nation1Tex = Content.Load<Texture2D>("testnationdisplay");
            nation1Backdrop = Content.Load<Texture2D>("testnationdisplaybackdrop");
            nation1CollisionData = Content.Load<Texture2D>("testnationcollisiondata");
            nation1CollisionDisplay = Content.Load<Texture2D>("testnationcollisiondisplayoverlay");
            nation2Tex = Content.Load<Texture2D>("nation2display");
            nation2Backdrop = Content.Load<Texture2D>("nation2backdrop");
            nation2CollisionData = Content.Load<Texture2D>("nation2collision");
            nation2CollisionDisplay = Content.Load<Texture2D>("nation2collisiondisplay");
            nation3Tex = Content.Load<Texture2D>("nation3display");
            nation3Backdrop = Content.Load<Texture2D>("nation3backdrop");
            nation3CollisionData = Content.Load<Texture2D>("nation3collision");
            nation3CollisionDisplay = Content.Load<Texture2D>("nation3collisiondisplay");
            nation4Tex = Content.Load<Texture2D>("nation4display");
            nation4Backdrop = Content.Load<Texture2D>("nation4backdrop");
            nation4CollisionData = Content.Load<Texture2D>("nation4collision");
            nation4CollisionDisplay = Content.Load<Texture2D>("nation4collisiondisplay");
            nation5Tex = Content.Load<Texture2D>("nation5display");
            nation5Backdrop = Content.Load<Texture2D>("nation5backdrop");
            nation5CollisionData = Content.Load<Texture2D>("nation5collision");
            nation5CollisionDisplay = Content.Load<Texture2D>("nation5collisiondisplay");
            nation6Tex = Content.Load<Texture2D>("nation6display");
            nation6Backdrop = Content.Load<Texture2D>("nation6backdrop");
            nation6CollisionData = Content.Load<Texture2D>("nation6collision");
            nation6CollisionDisplay = Content.Load<Texture2D>("nation6collisiondisplay");
            nationTex = nation1Tex; //First nation is displayed at first
            nationTexBackdrop = nation1Backdrop;
            nationValidPlacesDisplay = nation1CollisionDisplay;
            nationValidPlaces = nation1CollisionData;

            //Dialogue and help text pictures
            dialogueTut3 = Content.Load<Texture2D>("dialogueTut3");
            dialogueTut4 = Content.Load<Texture2D>("dialogueTut4");
            dialogueTut56 = Content.Load<Texture2D>("dialogueTut56");
            dialogueTut78 = Content.Load<Texture2D>("dialogueTut78");
            dialogueTut12 = Content.Load<Texture2D>("dialogueTut12");
            dialogueTut1314 = Content.Load<Texture2D>("dialogueTut1314");
            dialogueTut15 = Content.Load<Texture2D>("dialogueTut15");
            dialogueTut16 = Content.Load<Texture2D>("dialogueTut16");

            //End of game pictures
            endGameTex = Content.Load<Texture2D>("endgame");

            //Button pictures
            redButton = Content.Load<Texture2D>("RedButton");
            redDarkButton = Content.Load<Texture2D>("RedButtonDark");
            yellowButton = Content.Load<Texture2D>("YellowButton");
            yellowDarkButton = Content.Load<Texture2D>("YellowButtonDark");
            greenButton = Content.Load<Texture2D>("GreenButton");
            greenDarkButton = Content.Load<Texture2D>("GreenButtonDark");
            grayButton = Content.Load<Texture2D>("GrayButton");

            //Icon graphics
            waterIcon = Content.Load<Texture2D>("watericon");
            windIcon = Content.Load<Texture2D>("windicon");
            fireIcon = Content.Load<Texture2D>("fireicon");
            boltIcon = Content.Load<Texture2D>("bolticon");
            nukeIcon = Content.Load<Texture2D>("nukeicon");
            unknownIcon = Content.Load<Texture2D>("unknownicon");
            researchButtonGreen = Content.Load<Texture2D>("ResearchButtonGreen");
            researchButtonGray = Content.Load<Texture2D>("ResearchButtonGray");
            researchIcon0 = Content.Load<Texture2D>("ResearchIcon0");
            researchIcon1 = Content.Load<Texture2D>("ResearchIcon1");
            researchIcon2 = Content.Load<Texture2D>("ResearchIcon2");
            researchIcon3 = Content.Load<Texture2D>("ResearchIcon3");
            researchProgressBarTex = Content.Load<Texture2D>("ResearchProgressBar");
            border = Content.Load<Texture2D>("border");

            manicon = Content.Load<Texture2D>("man");
            manbox = Content.Load<Texture2D>("manbox");

            //Fonts
            menuFont = Content.Load<SpriteFont>("MenuFont");
            menuFontLarge = Content.Load<SpriteFont>("MenuFontLarge");
            menuHeadlineFont = Content.Load<SpriteFont>("MenuHeadline");
            mainMenuFont = Content.Load<SpriteFont>("MainMenuFont");

            //Song tracks
            ambiphonic = Content.Load<Song>("Ambiphonic");
            voidsensor = Content.Load<Song>("Void Sensor");

            //Sound effects go here.
            doop = Content.Load<SoundEffect>("doop");
            lowdoop = Content.Load<SoundEffect>("lowdoop");
            menuchange = Content.Load<SoundEffect>("menuchange");
            settle = Content.Load<SoundEffect>("settle");
            startgame = Content.Load<SoundEffect>("startgame");
            tone = Content.Load<SoundEffect>("tone");
            unsettle = Content.Load<SoundEffect>("unsettle");

            // Menu track. Update switches to the play track when a game starts and back to this
            // one when leaving a game.
            MediaPlayer.Play(ambiphonic);
        }

        /// <summary>
        /// Resets every per-game value and builds a new session: timer, money, collections, level
        /// textures, Nation, technologies, cities and the opening dialogue. The order matters.
        /// Plants are emptied and nation is built before initCities, because city placement calls
        /// validBuildingPlace, which reads nation.ValidPlaces and keeps cities away from existing
        /// plants. A tutorial gets 120 seconds and 5 cities; a regular game gets 300 seconds and 7.
        /// </summary>
        private void initGameVars(bool tutorial)
        {
            highScorePlace = 10;
            tutorialDisplayStage = 20;
            seenPopGrowthWarning = false;
            gameState = GameState.Regular;
            pauseState = PauseState.StartGame;
            // A new seed for each game, so city positions and technology draws differ between
            // games.
            rand = new Random();
            helpMode = false;
            if (tutorial == true)
                secondsLeft = 120.1;
            else
                secondsLeft = 300.1;

            // Emptied before initCities runs, since validBuildingPlace keeps each city more than
            // 60 pixels from every plant in this collection.
            plants = new Collection<PowerPlant>();
            connectors = new Collection<Connector>();
            effects = new Collection<Effect>();

            // Starting funds, the same for tutorial and regular games.
            playerMoney = 1500.0;
            playerWaste = 0.0;
            activeTech = null;
            builtPlant = null;
            buildingConnector = null;
            sellingPlant = null;

            //Pick a level
            switch (chosenLevel)
            {
                // Levels 1 to 6 each select one set of nation textures. The display overlay chosen
                // here is also what DrawGame shows as the terrain map in Building mode.
                case 1: nationTex = nation1Tex;
                    nationTexBackdrop = nation1Backdrop;
                    nationValidPlacesDisplay = nation1CollisionDisplay;
                    nationValidPlaces = nation1CollisionData;

                    break;

                case 2: nationTex = nation2Tex;
                    nationTexBackdrop = nation2Backdrop;
                    nationValidPlacesDisplay = nation2CollisionDisplay;
                    nationValidPlaces = nation2CollisionData;
                    break;
                case 3: nationTex = nation3Tex;
                    nationTexBackdrop = nation3Backdrop;
                    nationValidPlacesDisplay = nation3CollisionDisplay;
                    nationValidPlaces = nation3CollisionData;
                    break;
                case 4: nationTex = nation4Tex;
                    nationTexBackdrop = nation4Backdrop;
                    nationValidPlacesDisplay = nation4CollisionDisplay;
                    nationValidPlaces = nation4CollisionData;
                    break;
                case 5: nationTex = nation5Tex;
                    nationTexBackdrop = nation5Backdrop;
                    nationValidPlacesDisplay = nation5CollisionDisplay;
                    nationValidPlaces = nation5CollisionData;
                    break;
                case 6: nationTex = nation6Tex;
                    nationTexBackdrop = nation6Backdrop;
                    nationValidPlacesDisplay = nation6CollisionDisplay;
                    nationValidPlaces = nation6CollisionData;
                    break;
                // An out-of-range chosenLevel falls back to nation 1, so the fields still receive
                // textures.
                default: nationTex = nation1Tex;
                    nationTexBackdrop = nation1Backdrop;
                    nationValidPlacesDisplay = nation1CollisionDisplay;
                    nationValidPlaces = nation1CollisionData;
                    break;
            }

            // Nation wraps the chosen textures. Its ValidPlaces grid is what validBuildingPlace
            // indexes by map x and y, so it must exist before cities are placed.
            nation = new Nation(nationTex, nationTexBackdrop, nationValidPlaces, nationValidPlacesDisplay);
            // Six new technologies replace the old list before cities are placed; both steps draw
            // from rand.
            initTechnologies();
            if (tutorial == true)
                initCities(5);
            else
                initCities(7);

            //Write intro dialogue
            Dialogue myDialogue;
            // Tutorial path: the first four steps are queued at once and shown one by one.
            // tutorialStage ends at 1, so the following steps are triggered when the player enters
            // Building.
            if (tutorial == true)
            {
                tutorialStage = 0;
                tutorialDisplayStage = 0;

                //Dialogue 1
                myDialogue = new Dialogue("TUTORIAL 1/18", true, 1);
                myDialogue.Strings.Add("Welcome to Alternex!");
                myDialogue.Strings.Add("This tutorial will help get you started by");
                myDialogue.Strings.Add("teaching you about basic gameplay in Alternex.");
                myDialogue.Strings.Add("");
                myDialogue.Strings.Add("If at any point in the tutorial you're confused, take");
                myDialogue.Strings.Add("a look at the help text at the top-middle of the screen.");
                myDialogue.Strings.Add("Click OK to continue.");
                dialogues.Enqueue(myDialogue);

                //Dialogue 2
                myDialogue = new Dialogue("TUTORIAL 2/18", true, 2);
                myDialogue.Strings.Add("During this tutorial, you will play through the");
                myDialogue.Strings.Add("game normally. There are only two differences:");
                myDialogue.Strings.Add("");
                myDialogue.Strings.Add("First, notices like this one will help you learn");
                myDialogue.Strings.Add("the basics of the game, and second, the tutorial");
                myDialogue.Strings.Add("will be much shorter and easier than the regular game.");
                dialogues.Enqueue(myDialogue);

                //Dialogue 3
                myDialogue = new Dialogue("TUTORIAL 3/18", true, 3);
                myDialogue.Strings.Add("In Alternex, you manage a nation's power supply");
                myDialogue.Strings.Add("by developing technologies and building power plants.");
                myDialogue.Strings.Add("");
                myDialogue.Strings.Add("Your overall goal is to minimize the amount of waste that");
                myDialogue.Strings.Add("these plants produce before the timer in the upper-left");
                myDialogue.Strings.Add("reaches zero (in roughly two minutes for the tutorial).");
                myDialogue.Strings.Add("Don't worry; time isn't ticking yet!");
                dialogues.Enqueue(myDialogue);

                //Dialogue 4
                myDialogue = new Dialogue("TUTORIAL 4/18", true, 4);
                myDialogue.Strings.Add("At the start of the game, you need to build at least");
                myDialogue.Strings.Add("one power plant for each of your cities.");
                myDialogue.Strings.Add("");
                myDialogue.Strings.Add("To build a power plant, click on the icon of a");
                myDialogue.Strings.Add("technology on the right. Then, click on the BUILD");
                myDialogue.Strings.Add("button in the bottom-left. Go ahead and do that now.");
                dialogues.Enqueue(myDialogue);

                //Advance and go
                tutorialStage++;
            }
            else
            {
                // 20 matches none of the tutorial stage checks, which test 1 to 4 exactly, so no
                // tutorial dialogues or prompts appear. It also marks the game as regular for high
                // scores.
                tutorialStage = 20;

                myDialogue = new Dialogue("WELCOME", false, 20);
                myDialogue.Strings.Add("This nation has put you in charge of");
                myDialogue.Strings.Add("reducing its pollution and industrial waste.");
                myDialogue.Strings.Add("Are you up to the challenge?");
                myDialogue.Strings.Add("");
                myDialogue.Strings.Add("To begin, build a power plant for each city.");
                myDialogue.Strings.Add("Then research new technologies and minimize waste.");
                dialogues.Enqueue(myDialogue);
            }
        }

        /**
         * Place cities on the map.
         * Numcities is the number of cities to build.
         * Placement stops early if no valid spot can be found.
         */
        private void initCities(int numCities)
        {
            //Add in random cities onto the map
            cities = new Collection<City>();
            // Places numCities cities at random spots on regular terrain, retrying for each city
            // when a spot fails. Cities are added one at a time, so each later spot must also be
            // more than 60 pixels from the cities already placed. Giving up returns from the whole
            // method, so that city and all later ones are left out.
            for (int i = 0; i < numCities; i++)
            {
                // rand.Next(719) yields 0 to 718, inside the 0 to 719 range that
                // validBuildingPlace accepts. These are map coordinates, shifted right by 280 into
                // screen space when the city is created.
                int testx = rand.Next(719);
                int testy = rand.Next(719);
                // Counts retries for this city only. After the first spot fails, up to 100 more
                // spots are tested before the method returns.
                int count = 0;
                while (!validBuildingPlace(testx, testy, TerrainType.Regular))
                {
                    testx = rand.Next(719);
                    testy = rand.Next(719);
                    count++;
                    if (count > 100) //Prevent infinite loop
                        return;
                }
                // The second argument starts at 1.0 and rises in steps of 1/numCities. With 7
                // cities the values run 1.0, 1.14, 1.29 and so on up to 1.86, so each city gets a
                // different value.
                cities.Add(new City(new Vector2(testx + 280, testy), 1 + (double)i / numCities));
            }
        }

        /**
         * Resets the players tech state 
         * */
        private void initTechnologies()
        {
            // Builds six technologies: slots 0 and 1 are Dirty, 2 and 3 Efficient, and 4 and 5
            // Clean. Each name is drawn from its type's pool of five.
            techs = new Collection<Technology>();
            //Okay - dumb programming, but don't have time to do a more elegant way here.
            Collection<string> dirtyTechPool = new Collection<string>();
            Collection<string> efficientTechPool = new Collection<string>();
            Collection<string> cleanTechPool = new Collection<string>();

            dirtyTechPool.Add("Mudburners");
            dirtyTechPool.Add("Petrol Torch");
            dirtyTechPool.Add("LiquiCarbon");
            dirtyTechPool.Add("Graphite Fuel");
            dirtyTechPool.Add("Air Mining");

            efficientTechPool.Add("Filtered Fuel");
            efficientTechPool.Add("Distilled Gas");
            efficientTechPool.Add("Gyropower");
            efficientTechPool.Add("Aerovergence");
            efficientTechPool.Add("Dam Refinery");

            cleanTechPool.Add("Cobalt Fusion");
            cleanTechPool.Add("Hydrothermal");
            cleanTechPool.Add("Nitrogen Cells");
            cleanTechPool.Add("Wonderflonium");
            cleanTechPool.Add("Geodynamos");

            // Every pass first draws a Dirty name, then overrides it for later slots. Dirty names
            // are removed only for slots 0 and 1, so those two differ. The Efficient draw and
            // removal run for slots 2 to 5, using up four of its five names, and the Clean pool
            // loses two. No pool empties, so rand.Next never receives a count of 0.
            for (int i = 0; i < 6; i++)
            {
                //Clumsy, but handles the guaranteed one technology of each type to start the game.
                int idx = rand.Next(dirtyTechPool.Count);
                TechType type = TechType.Dirty;
                string techName = dirtyTechPool[idx];
                if (i < 2)
                    dirtyTechPool.RemoveAt(idx);
                if (i > 1)
                {
                    type = TechType.Efficient;
                    idx = rand.Next(efficientTechPool.Count);
                    techName = efficientTechPool[idx];
                    efficientTechPool.RemoveAt(idx);
                }
                // Slots 4 and 5 end up Clean, and the Efficient name drawn just above for them is
                // discarded.
                if (i > 3)
                {
                    type = TechType.Clean;
                    idx = rand.Next(cleanTechPool.Count);
                    techName = cleanTechPool[idx];
                    cleanTechPool.RemoveAt(idx);
                }
                techs.Add(new Technology(type, i, techName));
            }
        }

        /**
         * UnloadContent will be called once per game and is the place to unload
         * all content.
         */
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// One frame of logic: input edges, then the fade step, then the menuState branch. The fade
        /// runs before the branch, so a state swapped at the end of the hold is handled in the same
        /// frame. The menu branches check stateChanging before acting on a click.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            // This must come first, because every check below reads leftClicked, rightClicked,
            // escapeTyped, enterTyped and cursorPos for this frame.
            UpdateMouse();

            // The swap waits until the hold has counted down. With changeState(..., 20, 10, 20),
            // the cover rises over 20 frames and stays opaque for 10. On the next frame this swap
            // runs while the first falling frame still draws at alpha 255, so the change is
            // hidden.
            if (transitionCountdownHold <= 0)
            {
                menuState = newState;
            }
            if (transitionCountdownUp > 0)
            {
                // Rising phase: alpha climbs from 0 towards 255. With 20 frames, the first frame
                // gives 255 − 20/20·255 = 0 and the next gives 255 − 19/20·255 ≈ 12. The last
                // rising frame gives about 242 before the hold takes over at 255.
                stateTransitionColor.A = (byte)(255 - (((double)transitionCountdownUp / transitionUp) * 255));
                transitionCountdownUp--;
            }
            else if (transitionCountdownHold > 0)
            {
                // Hold phase: fully opaque while the counter runs down.
                stateTransitionColor.A = 255;
                transitionCountdownHold--;
            }
            else if (transitionCountdownDown > 0)
            {
                // Falling phase: alpha drops from 255. With 20 frames, the last visible value is
                // 1/20·255 ≈ 12 before the cover disappears.
                stateTransitionColor.A = (byte)(((double)transitionCountdownDown / transitionDown) * 255);
                transitionCountdownDown--;
            }
            else
            {
                // The fade is finished: the cover is transparent, and stateChanging turns false,
                // which re-enables menu clicks.
                stateTransitionColor.A = 0;
                stateChanging = false;
            }


            //Make decisions about menu states
            switch (menuState)
            {
                // Splash screen: any click after the fade goes to the main menu with a short black
                // fade.
                case MenuState.Title: //Title menu - click to continue from splash screen
                    IsMouseVisible = true;
                    UpdateGlowVars(gameTime);
                    if (leftClicked == true && stateChanging == false)
                    {
                        menuchange.Play(0.3f);
                        changeState(MenuState.MainMenu, Color.Black, 20, 10, 20);
                    }
                    break;

                case MenuState.Credits: //Credits screen - click to return to the main menu
                    IsMouseVisible = true;
                    UpdateGlowVars(gameTime);
                    if (leftClicked == true && stateChanging == false)
                    {
                        menuchange.Play(0.3f);
                        changeState(MenuState.MainMenu, Color.Black, 20, 10, 20);
                    }
                    break;

                case MenuState.MainMenu:
                    IsMouseVisible = true;
                    UpdateGlowVars(gameTime);
                    // Main-menu options are horizontal bands 60 pixels tall, tested only on Y, so
                    // a click anywhere across the window counts. The bands are 270–330 New Game,
                    // 330–390 Tutorial, 390–450 Scoreboard, 450–510 Credits and 510–570 Exit. Draw
                    // centres the labels at 300, 360, 420, 480 and 540 to match.
                    if (cursorPos.Y >= 270 && cursorPos.Y < 330 && leftClicked == true && stateChanging == false)
                    {//New game
                        menuchange.Play(0.3f);
                        changeState(MenuState.LevelSelection, Color.Black, 20, 10, 20);
                    }
                    if (cursorPos.Y >= 390 && cursorPos.Y < 450 && leftClicked == true && stateChanging == false)
                    {//High score
                        menuchange.Play(0.3f);
                        changeState(MenuState.Scoreboard, Color.Black, 20, 10, 20);
                    }
                    if (cursorPos.Y >= 330 && cursorPos.Y < 390 && leftClicked == true && stateChanging == false)
                    {//Tutorial
                        // The tutorial uses level 1. initGameVars runs before the fade begins, so
                        // the new game is ready behind the lime cover when it clears.
                        MediaPlayer.Play(voidsensor);
                        startgame.Play(0.4f);
                        chosenLevel = 1;
                        initGameVars(true);
                        changeState(MenuState.Playing, Color.Lime, 60, 60, 30);
                    }
                    if (cursorPos.Y >= 450 && cursorPos.Y < 510 && leftClicked == true && stateChanging == false)
                    {//Credits
                        menuchange.Play(0.3f);
                        changeState(MenuState.Credits, Color.Black, 20, 10, 20);
                    }
                    if (cursorPos.Y >= 510 && cursorPos.Y < 570 && leftClicked == true && stateChanging == false)
                    {//Exit
                        // Exit ends the program at once, without a fade.
                        Exit();
                    }
                    break;

                case MenuState.LevelSelection: //Level selection screen
                    //Little back button in the upper left to kick back to the previous menu state.
                    IsMouseVisible = true;
                    UpdateGlowVars(gameTime);
                    // Back button box, 10–65 across and 10–37 down. The click is cleared so the
                    // level tile checks below see no click this frame.
                    if (cursorPos.X > 10 && cursorPos.X < 65)
                    {
                        if (cursorPos.Y > 10 && cursorPos.Y < 37)
                        {
                            if (leftClicked == true && stateChanging == false) //Go back to the main menu if clicked
                            {
                                leftClicked = false;
                                menuchange.Play(0.3f);
                                changeState(MenuState.MainMenu, Color.Black, 20, 10, 20);
                            }
                        }
                    }
                    if (leftClicked == true && stateChanging == false)
                    {
                        // Level tiles are 180-pixel squares with strict bounds. They sit in three
                        // columns starting at x 310, 547 and 787 and two rows starting at y 186
                        // and 417. The mapping is not left to right: the left column is 1 over 4,
                        // the middle 5 over 6, and the right 3 over 2. Each tile starts a regular
                        // game the same way the tutorial starts, minus the tutorial flag.
                        if (cursorPos.X > 310 && cursorPos.X < 490 && cursorPos.Y > 186 && cursorPos.Y < 366)
                        {
                            chosenLevel = 1;
                            MediaPlayer.Play(voidsensor);
                            startgame.Play(0.4f);
                            initGameVars(false);
                            changeState(MenuState.Playing, Color.Lime, 60, 60, 30);
                        }
                        else if (cursorPos.X > 310 && cursorPos.X < 490 && cursorPos.Y > 417 && cursorPos.Y < 597)
                        {
                            chosenLevel = 4;
                            MediaPlayer.Play(voidsensor);
                            startgame.Play(0.4f);
                            initGameVars(false);
                            changeState(MenuState.Playing, Color.Lime, 60, 60, 30);
                        }
                        else if (cursorPos.X > 547 && cursorPos.X < 727 && cursorPos.Y > 186 && cursorPos.Y < 366)
                        {
                            chosenLevel = 5;
                            MediaPlayer.Play(voidsensor);
                            startgame.Play(0.4f);
                            initGameVars(false);
                            changeState(MenuState.Playing, Color.Lime, 60, 60, 30);
                        }
                        else if (cursorPos.X > 547 && cursorPos.X < 727 && cursorPos.Y > 417 && cursorPos.Y < 597)
                        {
                            chosenLevel = 6;
                            MediaPlayer.Play(voidsensor);
                            startgame.Play(0.4f);
                            initGameVars(false);
                            changeState(MenuState.Playing, Color.Lime, 60, 60, 30);
                        }
                        else if (cursorPos.X > 787 && cursorPos.X < 967 && cursorPos.Y > 186 && cursorPos.Y < 366)
                        {
                            chosenLevel = 3;
                            MediaPlayer.Play(voidsensor);
                            startgame.Play(0.4f);
                            initGameVars(false);
                            changeState(MenuState.Playing, Color.Lime, 60, 60, 30);
                        }
                        else if (cursorPos.X > 787 && cursorPos.X < 967 && cursorPos.Y > 417 && cursorPos.Y < 597)
                        {
                            chosenLevel = 2;
                            MediaPlayer.Play(voidsensor);
                            startgame.Play(0.4f);
                            initGameVars(false);
                            changeState(MenuState.Playing, Color.Lime, 60, 60, 30);
                        }
                    }
                    break;
                // Scoreboard: a click anywhere returns to the main menu. The table itself is read
                // and drawn in Draw.
                case MenuState.Scoreboard:
                    IsMouseVisible = true;
                    UpdateGlowVars(gameTime);
                    if (leftClicked == true && stateChanging == false)
                    {//Return to the main menu instead.
                        menuchange.Play(0.3f);
                        changeState(MenuState.MainMenu, Color.Black, 20, 10, 20);
                    }
                    break;

                case MenuState.Playing:
                    IsMouseVisible = true;
                    // Restarts the play track whenever it has stopped, except on the end screen,
                    // where the volume is fading out instead.
                    if (MediaPlayer.State != MediaState.Playing && gameState != GameState.EndGame)
                    {
                        MediaPlayer.Play(voidsensor);
                    }

                    // While any dialogue is queued it owns the frame. The interface and simulation
                    // are skipped, so the clock stands still while the player reads.
                    bool advancingDialogue = dialogues.Count > 0;
                    //** Dialogue boxes take highest priority here **
                    if (advancingDialogue == true)
                    {
                        // activeDialogue is null on the first frame a dialogue shows and again
                        // after each dismissal, so the tone sounds once for each dialogue that
                        // comes up.
                        if (activeDialogue == null)
                            tone.Play(0.3f);
                        IsMouseVisible = true;
                        activeDialogue = dialogues.Peek();
                        // Pressing Escape again while the quit prompt is in front leaves the game:
                        // the screen fades to the main menu, the menu track is restored, and the
                        // prompt is removed from the queue.
                        if (activeDialogue.Title == "QUIT TO MENU?" && escapeTyped == true)
                        {
                            menuchange.Play(0.3f);
                            changeState(MenuState.MainMenu, Color.Black, 20, 10, 20);
                            MediaPlayer.Play(ambiphonic);
                            activeDialogue = null;
                            dialogues.Dequeue();
                        }
                        // Same OK rectangle as drawn in DrawGame. The hover sound checks the flag
                        // from last frame, so it plays on entry only; a click plays the press
                        // sound.
                        if (mouse.X > 590 && mouse.X < 690 && mouse.Y > 445
                            && mouse.Y < 485)
                        {
                            if (dialogueButtonMouseOver == false)
                            {
                                //Moused over the ok button
                                doop.Play(0.3f);
                            }
                            if (leftClicked)
                            {
                                //Clicked the ok button
                                lowdoop.Play(0.3f);
                            }
                        }
                        dialogueButtonMouseOver = (mouse.X > 590 && mouse.X < 690 && mouse.Y > 445
                            && mouse.Y < 485);
                        // A click inside the OK box dismisses the front dialogue. The next frame
                        // peeks at the following one, if there is one.
                        if (mouse.X > 590 && mouse.X < 690 && mouse.Y > 445
                            && mouse.Y < 485 && leftClicked == true)
                        {
                            activeDialogue = null;
                            dialogues.Dequeue();
                        }

                    }
                    else if (escapeTyped == true)
                    { //Show escape menu
                        // Escape with no dialogue showing queues the quit prompt. escapeTyped is
                        // true for one frame only, so the same key press cannot also confirm the
                        // prompt; a second press is needed.
                        Dialogue myDialogue = new Dialogue("QUIT TO MENU?", false, 20);
                        myDialogue.Strings.Add("You have pressed the Escape key.");
                        myDialogue.Strings.Add("Press Escape again to quit the current game");
                        myDialogue.Strings.Add("and return to the Alternex main menu.");
                        myDialogue.Strings.Add("");
                        myDialogue.Strings.Add("Click OK to continue with the current game.");
                        dialogues.Enqueue(myDialogue);

                    }
                    else
                    {
                        activeDialogue = null;
                        //Check for end game condition
                        if (gameState == GameState.EndGame)
                        {
                            // End screen: the music volume shrinks by 1% per frame, to about 55%
                            // after 60 frames and 37% after 100.
                            MediaPlayer.Volume *= 0.99f;
                            if (leftClicked == true && stateChanging == false)
                            {
                                // After the tutorial, the click starts a regular game at once on
                                // the same level, with a one-frame rise, a 40-frame hold and a
                                // 120-frame fall. The volume is restored because the end-screen
                                // fade had lowered it.
                                if (tutorialStage < 20)
                                {
                                    initGameVars(false);
                                    changeState(MenuState.Playing, Color.Lime, 1, 40, 120);
                                    MediaPlayer.Play(voidsensor);
                                    MediaPlayer.Volume = 1.0f;
                                }
                                else
                                {
                                    // After a regular game, the click returns to the title screen
                                    // with the menu track at full volume.
                                    MediaPlayer.Play(ambiphonic);
                                    MediaPlayer.Volume = 1.0f;
                                    changeState(MenuState.Title, Color.Lime, 60, 20, 60);
                                }
                            }
                        }
                        else
                        {
                            // UpdateInterface runs even while paused or in help mode. This lets
                            // the player build during StartGame, sell during Recapitalizing and
                            // close the help screen. The simulation itself needs Unpaused and the
                            // help screen closed.
                            UpdateGlowVars(gameTime);
                            UpdateInterface(gameTime);
                            if (pauseState == PauseState.Unpaused && helpMode == false)
                            {
                                UpdateGame(gameTime);
                            }
                        }
                    }

                    break;
            }

            // Lets the framework update its registered components.
            base.Update(gameTime);
        }

        /// <summary>
        /// Draws one frame using the same menuState switch as Update. Everything goes through one
        /// Deferred SpriteBatch, so sprites appear in call order and later calls cover earlier
        /// ones. NonPremultiplied blending treats each Color's alpha as plain transparency, which
        /// the fades and highlights depend on.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            MainSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            switch (menuState)
            {
                case MenuState.Title: //Title menu - click to continue from splash screen
                    MainSpriteBatch.Draw(menuTitleTex, Vector2.Zero, Color.White);
                    // The hint text is centred by its measured size near the bottom of the screen
                    // and hidden during fades.
                    menuString = "click anywhere to continue";
                    if (!stateChanging)
                    {
                        MainSpriteBatch.DrawString(menuFont, menuString,
                       new Vector2(640, 680), menuStringColor, 0, menuFont.MeasureString(menuString) / 2,
                       1.0f, SpriteEffects.None, 0);
                    }
                    break;

                case MenuState.Credits: //Credits screen - click to return
                    MainSpriteBatch.Draw(menuCreditsTex, Vector2.Zero, Color.White);
                    menuString = "click anywhere to return";
                    if (!stateChanging)
                    {
                        MainSpriteBatch.DrawString(menuFont, menuString,
                        new Vector2(640, 680), menuStringColor, 0, menuFont.MeasureString(menuString) / 2,
                        1.0f, SpriteEffects.None, 0);
                    }
                    break;

                case MenuState.MainMenu:
                    MainSpriteBatch.Draw(menuMainTex, Vector2.Zero, Color.White);
                    MainSpriteBatch.Draw(mainMenuBackdropTex, Vector2.Zero, buildingDisplayBackdropColor);
                    menuString = "choose a menu option";
                    // The hint is gray unless the cursor is on a band. Each option label is drawn
                    // Gray while pressed, White on hover and Lime otherwise. The hovered band also
                    // chooses the hint text.
                    Color stringColor = Color.Gray;
                    if (cursorPos.Y >= 270 && cursorPos.Y < 330)
                    {
                        menuString = "start a new game of Alternex";
                        stringColor = menuStringColor;
                        if (mouse.LeftButton == ButtonState.Pressed)
                        {//New game
                            MainSpriteBatch.DrawString(mainMenuFont, "New Game",
                        new Vector2(640, 300), Color.Gray, 0, mainMenuFont.MeasureString("New Game") / 2,
                        1.0f, SpriteEffects.None, 0);
                        }
                        else
                        {
                            MainSpriteBatch.DrawString(mainMenuFont, "New Game",
                            new Vector2(640, 300), Color.White, 0, mainMenuFont.MeasureString("New Game") / 2,
                            1.0f, SpriteEffects.None, 0);
                        }
                    }
                    else
                    {
                        MainSpriteBatch.DrawString(mainMenuFont, "New Game",
                        new Vector2(640, 300), Color.Lime, 0, mainMenuFont.MeasureString("New Game") / 2,
                        1.0f, SpriteEffects.None, 0);
                    }

                    if (cursorPos.Y >= 390 && cursorPos.Y < 450)
                    {
                        menuString = "view the best recorded scores";
                        if (mouse.LeftButton == ButtonState.Pressed)
                        {//High scores
                            MainSpriteBatch.DrawString(mainMenuFont, "Scoreboard",
                        new Vector2(640, 420), Color.Gray, 0, mainMenuFont.MeasureString("Scoreboard") / 2,
                        1.0f, SpriteEffects.None, 0);
                        }
                        else
                        {
                            MainSpriteBatch.DrawString(mainMenuFont, "Scoreboard",
                        new Vector2(640, 420), Color.White, 0, mainMenuFont.MeasureString("Scoreboard") / 2,
                        1.0f, SpriteEffects.None, 0);
                        }
                    }
                    else
                    {
                        MainSpriteBatch.DrawString(mainMenuFont, "Scoreboard",
                        new Vector2(640, 420), Color.Lime, 0, mainMenuFont.MeasureString("Scoreboard") / 2,
                        1.0f, SpriteEffects.None, 0);
                    }
                    if (cursorPos.Y >= 330 && cursorPos.Y < 390)
                    {
                        menuString = "play in tutorial mode";
                        stringColor = menuStringColor;
                        if (mouse.LeftButton == ButtonState.Pressed)
                        {//Tutorial
                            MainSpriteBatch.DrawString(mainMenuFont, "Tutorial",
                        new Vector2(640, 360), Color.Gray, 0, mainMenuFont.MeasureString("Tutorial") / 2,
                        1.0f, SpriteEffects.None, 0);
                        }
                        else
                        {
                            MainSpriteBatch.DrawString(mainMenuFont, "Tutorial",
                        new Vector2(640, 360), Color.White, 0, mainMenuFont.MeasureString("Tutorial") / 2,
                        1.0f, SpriteEffects.None, 0);
                        }
                    }
                    else
                    {
                        MainSpriteBatch.DrawString(mainMenuFont, "Tutorial",
                    new Vector2(640, 360), Color.Lime, 0, mainMenuFont.MeasureString("Tutorial") / 2,
                    1.0f, SpriteEffects.None, 0);
                    }
                    if (cursorPos.Y >= 450 && cursorPos.Y < 510)
                    {
                        menuString = "see who made Alternex";
                        stringColor = menuStringColor;
                        if (mouse.LeftButton == ButtonState.Pressed)
                        {//Credits
                            MainSpriteBatch.DrawString(mainMenuFont, "Credits",
                        new Vector2(640, 480), Color.Gray, 0, mainMenuFont.MeasureString("Credits") / 2,
                        1.0f, SpriteEffects.None, 0);
                        }
                        else
                        {
                            MainSpriteBatch.DrawString(mainMenuFont, "Credits",
                        new Vector2(640, 480), Color.White, 0, mainMenuFont.MeasureString("Credits") / 2,
                        1.0f, SpriteEffects.None, 0);
                        }
                    }
                    else
                    {
                        MainSpriteBatch.DrawString(mainMenuFont, "Credits",
                    new Vector2(640, 480), Color.Lime, 0, mainMenuFont.MeasureString("Credits") / 2,
                    1.0f, SpriteEffects.None, 0);
                    }
                    if (cursorPos.Y >= 510 && cursorPos.Y < 570)
                    {
                        menuString = "exit the program";
                        stringColor = menuStringColor;
                        if (mouse.LeftButton == ButtonState.Pressed)
                        {//Exit
                            MainSpriteBatch.DrawString(mainMenuFont, "Exit",
                        new Vector2(640, 540), Color.Gray, 0, mainMenuFont.MeasureString("Exit") / 2,
                        1.0f, SpriteEffects.None, 0);
                        }
                        else
                        {
                            MainSpriteBatch.DrawString(mainMenuFont, "Exit",
                        new Vector2(640, 540), Color.White, 0, mainMenuFont.MeasureString("Exit") / 2,
                        1.0f, SpriteEffects.None, 0);
                        }
                    }
                    else
                    {
                        MainSpriteBatch.DrawString(mainMenuFont, "Exit",
                    new Vector2(640, 540), Color.Lime, 0, mainMenuFont.MeasureString("Exit") / 2,
                    1.0f, SpriteEffects.None, 0);
                    }

                    if (!stateChanging)
                    {
                        MainSpriteBatch.DrawString(menuFont, menuString,
                    new Vector2(640, 680), stringColor, 0, menuFont.MeasureString(menuString) / 2,
                    1.0f, SpriteEffects.None, 0);
                    }
                    break;

                case MenuState.Scoreboard:
                    MainSpriteBatch.Draw(menuMainTex, Vector2.Zero, Color.White); //Use main menu backdrop
                    // A black block behind the score list, drawn before the glowing backdrop so
                    // the backdrop lies over it.
                    MainSpriteBatch.Draw(blankPixel, new Rectangle(400, 0, 500, 300), Color.Black); //Draw black block in
                                            //the middle for scoreboard backdrop
                    MainSpriteBatch.Draw(mainMenuBackdropTex, Vector2.Zero, buildingDisplayBackdropColor);
                    MainSpriteBatch.DrawString(menuHeadlineFont, "BEST SCORES",
                        new Vector2(640, 100), Color.Lime, 0, menuHeadlineFont.MeasureString("BEST SCORES") / 2,
                        2.0f, SpriteEffects.None, 0);
                    // Scores are read from disk on every frame this screen is drawn. Lower waste
                    // ranks higher and the list is kept ascending, so rank 1 is the smallest
                    // waste.
                    List<int> highscores = new List<int>();
                    string file = "Content\\highscore.data";
                    try
                    {
                        // First run: write the defaults 25000, 30000 and so on up to 70000 as ten
                        // 4-byte integers, 40 bytes in all, so a file exists for the read below.
                        if (!System.IO.File.Exists(file))
                        {
                            for (int i = 0; i < 10; i++)
                                highscores.Add(25000 + i * 5000);
                            highscores.Sort();
                            FileStream fs = System.IO.File.Create(file);

                            BinaryWriter writer = new BinaryWriter(fs);

                            for (int i = 0; i < 10; i++)
                                writer.Write(highscores[i]);

                            writer.Close();
                        }

                        // Reads exactly ten integers in file order. The using declaration disposes
                        // the reader when the try block ends.
                        FileStream fs2 = System.IO.File.Open(file, FileMode.Open);

                        using BinaryReader reader = new BinaryReader(fs2);
                        for (int i = 0; i < 10; i++)
                            highscores.Add(reader.ReadInt32());
                        reader.Close();

                        for (int i = 0; i < 10; i++)
                        {
                            // Rank numbers are drawn at x 550 and scores at x 620, in rows 40
                            // pixels apart starting at y 200, so rank 10 lands at y 560.
                            MainSpriteBatch.DrawString(menuHeadlineFont, (i + 1) + ": ",
                                new Vector2(550, 200 + 40 * i), Color.Lime);
                            MainSpriteBatch.DrawString(menuHeadlineFont, "" + highscores[i],
                                new Vector2(620, 200 + 40 * i), Color.Lime);
                        }
                        
                    }
                    catch
                    {
                        // Any file error skips the rest of the list, but the frame still finishes;
                        // the message goes only to the console.
                        System.Console.WriteLine("Highscore File Error");
                    }
                
                    menuString = "click anywhere to return";
                    if (!stateChanging)
                    {
                        MainSpriteBatch.DrawString(menuFont, menuString,
                        new Vector2(640, 680), menuStringColor, 0, menuFont.MeasureString(menuString) / 2,
                        1.0f, SpriteEffects.None, 0);
                    }
                    break;

                case MenuState.LevelSelection:
                    // Level select: the Back label is Gray while pressed, White on hover and Lime
                    // otherwise.
                    MainSpriteBatch.Draw(menuLevelSelectionTex, Vector2.Zero, Color.White);
                    //Back button highlight
                    if (cursorPos.X > 10 && cursorPos.X < 65)
                    {
                        if (cursorPos.Y > 10 && cursorPos.Y < 37)
                        {
                            if (mouse.LeftButton == ButtonState.Pressed)
                            {//Clicked on back button
                                MainSpriteBatch.DrawString(menuFontLarge, "Back", new Vector2(10, 10), Color.Gray);
                            }
                            else //Don't press back button
                            {//Just moused over
                                MainSpriteBatch.DrawString(menuFontLarge, "Back", new Vector2(10, 10), Color.White);
                            }
                        }
                        else //Don't mouse over back button
                        {
                            MainSpriteBatch.DrawString(menuFontLarge, "Back", new Vector2(10, 10), Color.Lime);
                        }
                    }
                    else //Don't mouse over back button
                    {
                        MainSpriteBatch.DrawString(menuFontLarge, "Back", new Vector2(10, 10), Color.Lime);
                    }


                    menuString = "choose a level to start playing";
                    if (!stateChanging)
                    {
                        //Draw the level selection highlights and mouseover effects
                        if (cursorPos.X > 310 && cursorPos.X < 490 && cursorPos.Y > 186 && cursorPos.Y < 366)
                        {
                            MainSpriteBatch.Draw(levelSelectHighlight, new Vector2(280, 156), Color.White);
                            if (mouse.LeftButton == ButtonState.Pressed)
                            {
                                MainSpriteBatch.Draw(roundSquareHighlight, new Rectangle(310, 186, 180, 180), new Color(0, 100, 0, 200));
                            }
                            else //Just mousing over
                            {//Highlight first level button;
                                MainSpriteBatch.Draw(roundSquareHighlight, new Rectangle(310, 186, 180, 180), new Color(255, 255, 255, 40));
                            }
                        }
                        else if (cursorPos.X > 310 && cursorPos.X < 490 && cursorPos.Y > 417 && cursorPos.Y < 597)
                        {
                            MainSpriteBatch.Draw(levelSelectHighlight, new Vector2(280, 387), Color.White);
                            if (mouse.LeftButton == ButtonState.Pressed)
                            {
                                MainSpriteBatch.Draw(roundSquareHighlight, new Rectangle(310, 417, 180, 180), new Color(0, 100, 0, 200));
                            }
                            else //Just mousing over
                            {
                                MainSpriteBatch.Draw(roundSquareHighlight, new Rectangle(310, 417, 180, 180), new Color(255, 255, 255, 40));
                            }
                        }
                        else if (cursorPos.X > 547 && cursorPos.X < 727 && cursorPos.Y > 186 && cursorPos.Y < 366)
                        {
                            MainSpriteBatch.Draw(levelSelectHighlight, new Vector2(520, 156), Color.White);
                            if (mouse.LeftButton == ButtonState.Pressed)
                            {
                                MainSpriteBatch.Draw(roundSquareHighlight, new Rectangle(547, 186, 180, 180), new Color(0, 100, 0, 200));
                            }
                            else //Just mousing over
                            {
                                MainSpriteBatch.Draw(roundSquareHighlight, new Rectangle(547, 186, 180, 180), new Color(255, 255, 255, 40));
                            }
                        }
                        else if (cursorPos.X > 547 && cursorPos.X < 727 && cursorPos.Y > 417 && cursorPos.Y < 597)
                        {
                            MainSpriteBatch.Draw(levelSelectHighlight, new Vector2(520, 387), Color.White);
                            if (mouse.LeftButton == ButtonState.Pressed)
                            {
                                MainSpriteBatch.Draw(roundSquareHighlight, new Rectangle(547, 417, 180, 180), new Color(0, 100, 0, 200));
                            }
                            else //Just mousing over
                            {
                                MainSpriteBatch.Draw(roundSquareHighlight, new Rectangle(547, 417, 180, 180), new Color(255, 255, 255, 40));
                            }
                        }
                        else if (cursorPos.X > 787 && cursorPos.X < 967 && cursorPos.Y > 186 && cursorPos.Y < 366)
                        {
                            MainSpriteBatch.Draw(levelSelectHighlight, new Vector2(760, 156), Color.White);
                            if (mouse.LeftButton == ButtonState.Pressed)
                            {
                                MainSpriteBatch.Draw(roundSquareHighlight, new Rectangle(787, 186, 180, 180), new Color(0, 100, 0, 200));
                            }
                            else //Just mousing over
                            {
                                MainSpriteBatch.Draw(roundSquareHighlight, new Rectangle(787, 186, 180, 180), new Color(255, 255, 255, 40));
                            }
                        }
                        else if (cursorPos.X > 787 && cursorPos.X < 967 && cursorPos.Y > 417 && cursorPos.Y < 597)
                        {
                            MainSpriteBatch.Draw(levelSelectHighlight, new Vector2(760, 387), Color.White);
                            if (mouse.LeftButton == ButtonState.Pressed)
                            {
                                MainSpriteBatch.Draw(roundSquareHighlight, new Rectangle(787, 417, 180, 180), new Color(0, 100, 0, 200));
                            }
                            else //Just mousing over
                            {
                                MainSpriteBatch.Draw(roundSquareHighlight, new Rectangle(787, 417, 180, 180), new Color(255, 255, 255, 40));
                            }
                        }

                        MainSpriteBatch.DrawString(menuFont, menuString,
                    new Vector2(640, 680), menuStringColor, 0, menuFont.MeasureString(menuString) / 2,
                    1.0f, SpriteEffects.None, 0);
                    }
                    break;

                // The board and interface are drawn even under the end screen, which is layered on
                // top of them.
                case MenuState.Playing:
                    DrawGame(MainSpriteBatch, gameTime);
                    if (gameState == GameState.EndGame)
                    {
                        DrawEndGame(MainSpriteBatch);
                    }
                    break;
            }

            //Fade in and out with a full-screen rectangle
            MainSpriteBatch.Draw(blankPixel, new Rectangle(0, 0, 1280, 720), stateTransitionColor);

            // Flushes the batch. The fade rectangle was queued last, so at full alpha it hides
            // whichever screen is in the middle of changing.
            MainSpriteBatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Derives pulsing values from total game time, so they stay in step however often this is
        /// called. Backdrop alphas swing 192 ± 63, that is 129 to 255, with a period of about 1.57
        /// seconds. The second one is offset by 10 radians so the two glows are out of step. 255 is
        /// the ceiling, so the byte cast never wraps.
        /// </summary>
        private void UpdateGlowVars(GameTime gameTime)
        {
            int alpha = 12 * 16 + (int)(Math.Sin(gameTime.TotalGameTime.TotalSeconds * 4) * 63);
            nationDisplayBackdropColor.A = (byte)alpha;

            alpha = 12 * 16 + (int)(Math.Sin(gameTime.TotalGameTime.TotalSeconds * 4 + 10) * 63);
            buildingDisplayBackdropColor.A = (byte)alpha;

            // Hint text alpha: 13·16 + 2 = 210, plus or minus 45, so 165 to 255, at 6 radians per
            // second.
            alpha = 13 * 16 + 2 + (int)(Math.Sin(gameTime.TotalGameTime.TotalSeconds * 6) * 45);
            menuStringColor.A = (byte)alpha;

            // Swings between 0.8 and 1.2 about every 0.63 seconds, for cities close to growing.
            cityPulseScale = 1.0f + (float)(0.2 * Math.Sin(gameTime.TotalGameTime.TotalSeconds * 10));
            // A sawtooth that climbs from 1.0 to just under 3.0 over two seconds and then jumps
            // back, so the red ring behind an underpowered city grows and resets.
            dirtyCityPulseScale = (float)(gameTime.TotalGameTime.TotalSeconds % 2 + 1.0);
        }

        /// <summary>
        /// Turns raw device state into one-frame edge flags and a cursor position. The stored
        /// previous state is read before it is overwritten, which is what makes a held button or
        /// key count only once.
        /// </summary>
        private void UpdateMouse()
        {
            newMouseState = Mouse.GetState();
            // True on the release frame: pressed last frame and released now. Holding the button
            // down produces no click until it is let go.
            leftClicked = (newMouseState.LeftButton == ButtonState.Released
                && mouse.LeftButton == ButtonState.Pressed);
            rightClicked = (newMouseState.RightButton == ButtonState.Released
                && mouse.RightButton == ButtonState.Pressed);
            mouse = newMouseState;
            cursorPos = new Vector2(mouse.X, mouse.Y);

            KeyboardState newKeyState = Keyboard.GetState();
            //Add this part so enterTyped doesn't count if you're holding down the key.
            //  Now if you hold down the key when the game starts, nothing will happen.
            enterTyped = newKeyState.IsKeyDown(Keys.Enter) && keyboard.IsKeyUp(Keys.Enter);
            //Add this as another possibility which communicates with the Escape key.

            escapeTyped = Keyboard.GetState().IsKeyDown(Keys.Escape) && keyboard.IsKeyUp(Keys.Escape);
            // Stored after both key tests, so next frame's tests compare against this frame.
            keyboard = Keyboard.GetState();
        }
        
        /// <summary>
        /// Recomputes the per-second cash and waste trends from the current cities, plants and
        /// research speeds, using the same arithmetic UpdateInterface runs every frame. Example:
        /// two cities needing 1 each, one plant with Upkeep 3 and Waste 2, and one technology at
        /// research level 1. That gives cash of 10 − 3 − 1 = +6 per second, and waste of 2 per
        /// second when no city has a Penalty.
        /// </summary>
        private void refreshChangeRates()
        {
            currentWasteChangeRate = 0;
            int totalPowerNeeds = 0;
            foreach (City myCity in cities)
            {
                totalPowerNeeds += (int)myCity.PowerNeeds;
                if (myCity.Penalty > 0)
                {
                    // Each Penalty point shows as 20 waste per second, matching UpdateGame's
                    // Penalty / 3 per update at 60 updates per second.
                    currentWasteChangeRate += myCity.Penalty * 20;
                }
            }
            // Cities count by the integer part of their needs, as in UpdateGame's income.
            currentCashChangeRate = incomeRatePerSecond * totalPowerNeeds;
            foreach (PowerPlant plant in plants)
            {
                currentCashChangeRate -= plant.Upkeep;
                currentWasteChangeRate += plant.Waste;
            }
            foreach (Technology tech in techs)
            {
                // Every technology is charged, including those at level 0, whose entry is 0.
                currentCashChangeRate -= researchCostLevels[tech.ResearchingLevel];
            }
        }

        /// <summary>
        /// Handles player input during play and the mode machine around it. It runs the help
        /// toggle, effects, the rate refresh, technology and research selection, and BUILD and
        /// SELL. Then come the Building, Selling and Connecting modes and finally the pause rules.
        /// Everything runs in sequence in one call, so a click that switches mode is cleared first
        /// to stop the next branch acting on it in the same frame. Tutorial stages advance and
        /// queue their dialogues here too.
        /// </summary>
        private void UpdateInterface(GameTime gameTime)
        {
            currentWasteChangeRate = 0;
            int totalPowerNeeds = 0;
            // Enter toggles the help screen. While it is open, UpdateGame stays stopped and most
            // hover effects are suppressed.
            if (enterTyped == true)
            { //Toggled the help screen
                helpMode = !helpMode;
            }

            // Effects tick even when paused. After a removal, i is stepped back so the element
            // that slid into that index is not skipped. With [A, B, C] and A done, A is removed, i
            // becomes −1, and the loop resumes at index 0 with B.
            for (int i = 0; i < effects.Count; i++)
            {
                Effect myEffect = effects[i];
                myEffect.tick();
                if (myEffect.Done)
                {
                    effects.RemoveAt(i);
                    i--;
                }
            }

            //Refresh the rates
            foreach (City myCity in cities)
            {
                // The same rate computation as refreshChangeRates, rebuilt from scratch each
                // frame; currentWasteChangeRate was zeroed at the top of the method.
                totalPowerNeeds += (int)myCity.PowerNeeds;
                if (myCity.Penalty > 0)
                {
                    currentWasteChangeRate += myCity.Penalty * 20;
                }
            }
            currentCashChangeRate = incomeRatePerSecond * totalPowerNeeds;
            foreach (PowerPlant plant in plants)
            {
                currentCashChangeRate -= plant.Upkeep;
                currentWasteChangeRate += plant.Waste;
            }
            foreach (Technology tech in techs)
            {
                currentCashChangeRate -= researchCostLevels[tech.ResearchingLevel];
            }

            // Technologies can be picked in Regular or Building mode. Level 0 technologies cannot
            // be picked; they are drawn as gray buttons with the unknown icon.
            if (gameState == GameState.Regular || gameState == GameState.Building)
            {
                foreach (Technology tech in techs)
                {
                    // Hover and press sounds play only for a selectable technology that is not
                    // already active and is not blocked by anything. The hover flag is updated
                    // afterwards, so the hover sound plays once on entry.
                    if (tech.MyButton.mouseIsOver() && tech.Active == false && tech.Level > 0
                        && activeDialogue == null && helpMode == false)
                    {
                        if (tech.MyButton.MouseOver == false)
                        {
                            doop.Play(0.3f);
                        }
                        if (leftClicked)
                        {
                            lowdoop.Play(0.3f);
                        }
                    }
                    tech.MyButton.MouseOver = tech.MyButton.mouseIsOver();
                    //Left click button
                    if (tech.MyButton.mouseIsOver() && leftClicked == true && tech.Level > 0)
                    {
                        //Unset other tech active states and set this one active.
                        foreach (Technology myTech in techs)
                        {
                            myTech.Active = false;
                        }
                        // Exactly one technology is Active after a click. activeTech is what
                        // BUILD, the cursor preview and new plants use.
                        activeTech = tech;
                        // If a plant is pending, it is rebuilt at the same position with the newly
                        // chosen technology.
                        if (builtPlant != null)
                        {
                            builtPlant = new PowerPlant(builtPlant.Position, activeTech);
                        }
                        tech.Active = true;
                        // Consumed so that the BUILD and map checks later in this call do not
                        // react to the same click.
                        leftClicked = false;
                    }
                }
            }

            //Update the tech's research buttons and other actions
            if (gameState == GameState.Regular)
            {
                //Check for research button clicks
                foreach (Technology tech in techs)
                {
                    // Research buttons respond only in Regular mode.
                    foreach (ResearchButton button in tech.ResearchButtons)
                    {
                        // The hover sound plays for a research button whose speed differs from the
                        // current one. Clicking the current speed again still sets it but plays
                        // nothing.
                        if (button.mouseIsOver() && button.ResearchLevel != tech.ResearchingLevel
                            && activeDialogue == null && gameState == GameState.Regular && helpMode == false)
                        {
                            if (button.MouseOver == false)
                            {
                                doop.Play(0.3f);
                            }
                            if (leftClicked)
                            {
                                lowdoop.Play(0.3f);
                            }
                        }
                        button.MouseOver = button.mouseIsOver();
                        if (button.mouseIsOver() && leftClicked == true)
                        {
                            // Sets this technology's research speed to the button's level. The
                            // cost table entry for that level enters the rates at the next
                            // recompute.
                            tech.ResearchingLevel = button.ResearchLevel;
                            // Tutorial step 4 (choose a research speed) advances to 5 and queues
                            // the last four explanations. The rates are refreshed first, so the
                            // cash trend includes the new research cost at once.
                            if (tutorialStage == 4)
                            {
                                refreshChangeRates();

                                tutorialStage++;

                                Dialogue myDialogue = new Dialogue("TUTORIAL 15/18", true, 15);
                                myDialogue.Strings.Add("You're now researching this technology. Good job.");
                                myDialogue.Strings.Add("You'll notice that each technology has a rating");
                                myDialogue.Strings.Add("called \"Prospects\". This indicates how much this");
                                myDialogue.Strings.Add("technology is expected to progress in the next upgrade.");
                                myDialogue.Strings.Add("*Prospects change randomly after each upgrade.*");
                                myDialogue.Strings.Add("");
                                myDialogue.Strings.Add("Let's talk briefly about the reports in the left panel.");
                                dialogues.Enqueue(myDialogue);

                                myDialogue = new Dialogue("TUTORIAL 16/18", true, 16);
                                myDialogue.Strings.Add("On the left you'll find the timer, the Waste counter,");
                                myDialogue.Strings.Add("and a detailed report on your financial situation.");
                                myDialogue.Strings.Add("");
                                myDialogue.Strings.Add("Now that you've started to research, your earnings");
                                myDialogue.Strings.Add("rate has been slightly lowered. This rate is");
                                myDialogue.Strings.Add("determined by the total upkeep of your power plants");
                                myDialogue.Strings.Add("and the cost of your current research.");
                                dialogues.Enqueue(myDialogue);

                                myDialogue = new Dialogue("TUTORIAL 17/18", true, 17);
                                myDialogue.Strings.Add("Before this tutorial ends, here's a tactical tip:");
                                myDialogue.Strings.Add("");
                                myDialogue.Strings.Add("Be frugal, especially at the start of the game.");
                                myDialogue.Strings.Add("It's tempting to buy the best power plants,");
                                myDialogue.Strings.Add("but in the long run, it's usually a good idea to save");
                                myDialogue.Strings.Add("some money in order to conduct a lot of fast early");
                                myDialogue.Strings.Add("research. Then, later, plants are clean and affordable!");
                                dialogues.Enqueue(myDialogue);

                                myDialogue = new Dialogue("TUTORIAL 18/18", true, 18);
                                myDialogue.Strings.Add("That's all you need to know about the basic systems.");
                                myDialogue.Strings.Add("You're ready to begin playing freely.");
                                myDialogue.Strings.Add("");
                                myDialogue.Strings.Add("If you need help, press ENTER to bring up a help screen.");
                                myDialogue.Strings.Add("Also, keep an eye on the help text up top.");
                                myDialogue.Strings.Add("");
                                myDialogue.Strings.Add("Good luck reducing the nation's waste!");
                                dialogues.Enqueue(myDialogue);                               

                            }
                            // Consumed so that no other research button or later check reacts to
                            // this click.
                            leftClicked = false;
                        }
                    }
                }

                //Check for building button clicks
                if (pauseState != PauseState.Recapitalizing)
                {
                    // BUILD button box, 15–265 across and 510–560 down. It does nothing during
                    // Recapitalizing or while no technology is selected.
                    if (mouse.X < 265 && mouse.X > 15 && mouse.Y < 560 && mouse.Y > 510
                        && gameState != GameState.Selling && activeTech != null
                        && gameState != GameState.Building && gameState != GameState.EndGame && helpMode == false
                        && activeDialogue == null)
                    {
                        if (buildMouseOver == false)
                        {
                            doop.Play(0.3f);
                        }
                        if (leftClicked)
                        {
                            lowdoop.Play(0.3f);
                        }
                    }
                    // The hover flag is set every frame from position alone, so the hover sound
                    // fires once per entry.
                    buildMouseOver = (mouse.X < 265 && mouse.X > 15 && mouse.Y < 560 && mouse.Y > 510);
                    if (mouse.X < 265 && mouse.X > 15 && mouse.Y < 560 && mouse.Y > 510 && leftClicked == true
                        && activeTech != null)
                    {
                        // Enters Building and hides the system cursor, because DrawInterface draws
                        // a plant preview at the cursor instead. The click is consumed, so the
                        // Building branch below, reached in this same call, cannot place a plant
                        // from the BUILD press.
                        gameState = GameState.Building;
                        IsMouseVisible = false;
                        leftClicked = false;
                    }
                }
                // SELL button box, 570–620 down. It is offered only when at least one plant
                // exists.
                if (mouse.X < 265 && mouse.X > 15 && mouse.Y < 620 && mouse.Y > 570 && gameState == GameState.Regular
                     && plants.Count > 0 && gameState != GameState.EndGame && helpMode == false
                        && activeDialogue == null)
                {
                    if (sellMouseOver == false)
                    {
                        doop.Play(0.3f);
                    }
                    if (leftClicked)
                    {
                        lowdoop.Play(0.3f);
                    }
                }
                sellMouseOver = (mouse.X < 265 && mouse.X > 15 && mouse.Y < 620 && mouse.Y > 570);
                if (mouse.X < 265 && mouse.X > 15 && mouse.Y < 620 && mouse.Y > 570 && leftClicked == true
                    && plants.Count > 0)
                {
                    // Enters Selling, with the sell cursor drawn in place of the system one.
                    gameState = GameState.Selling;
                    IsMouseVisible = false;
                    leftClicked = false;
                }
            }
            //Handle building plants and connectors
            if (gameState == GameState.Building)
            {
                // Tutorial step 1 (press BUILD) advances to 2 and explains placement. The wording
                // depends on the active technology's preferred terrain.
                if (tutorialStage == 1)
                {//Going to advance tutorial
                    tutorialStage++;

                    Dialogue myDialogue = new Dialogue("TUTORIAL 5/18", true, 5);
                    myDialogue.Strings.Add("Good job. We're now ready to build our first power plant.");
                    myDialogue.Strings.Add("");
                    myDialogue.Strings.Add("There are a few important things to keep in mind when building.");
                    myDialogue.Strings.Add("First, plants are more expensive when built far away from");
                    myDialogue.Strings.Add("their city. Try to build as close to the city as possible.");
                    myDialogue.Strings.Add("Second, you must build on valid terrain. Some plants can");
                    myDialogue.Strings.Add("only be built on rivers or on mountains.");
                    dialogues.Enqueue(myDialogue);

                    myDialogue = new Dialogue("TUTORIAL 6/18", true, 6);
                    // The terrain text follows PreferredTerrain: Regular, then River, and any
                    // other value is described as mountains.
                    if (activeTech.PreferredTerrain == TerrainType.Regular)
                    {
                        myDialogue.Strings.Add("This type of plant must be built on regular terrain");
                        myDialogue.Strings.Add("(not on mountains or on a river).");
                    }
                    else if (activeTech.PreferredTerrain == TerrainType.River)
                    {
                        myDialogue.Strings.Add("This type of plant must be built on a river");
                        myDialogue.Strings.Add("(not on land or on mountains).");
                    }
                    else
                    {
                        myDialogue.Strings.Add("This type of plant must be built on mountains");
                        myDialogue.Strings.Add("(not on regular land or on a river).");
                    }
                    myDialogue.Strings.Add("");
                    myDialogue.Strings.Add("*NOTE: You can't build too close to another plant or a city!*");
                    myDialogue.Strings.Add("");
                    myDialogue.Strings.Add("Go ahead and build the power plant:");
                    myDialogue.Strings.Add("Click a valid spot on the map, then click on a nearby city.");
                    dialogues.Enqueue(myDialogue);
                }

                IsMouseVisible = false;
                // A right click backs out to Regular. Both clicks are cleared, so the placement
                // checks that still run below in this call do nothing.
                if (rightClicked == true)
                {//Cancel
                    doop.Play(0.3f);
                    leftClicked = false;
                    rightClicked = false;
                    gameState = GameState.Regular;
                    IsMouseVisible = true;
                }
                //Building on top of an existing plant sells the old plant and puts the new one in its place.
                for (int i = 0; i < plants.Count; i++)
                {
                    PowerPlant SpotCheckPlant = plants[i];
                    // Replacement case: the cursor is within 30 pixels of an existing plant whose
                    // own spot has the active technology's terrain. The overload without spacing
                    // is used, because the old plant would otherwise fail the 60-pixel spacing
                    // test against itself.
                    if (Vector2.Distance(cursorPos, SpotCheckPlant.Position) < 30 && validBuildingPlace((int)SpotCheckPlant.Position.X - 280,
                        (int)SpotCheckPlant.Position.Y, activeTech.PreferredTerrain, false))
                    {
                        // Snaps the cursor onto the old plant so the new one is built exactly in
                        // its place; the preview drawn later this frame uses the snapped position.
                        cursorPos = SpotCheckPlant.Position;
                        if (leftClicked == true)
                        {
                            //Sell the old plant
                            leftClicked = false;
                            unsettle.Play(0.3f);
                            effects.Add(new TextEffect("+" + SpotCheckPlant.SellPrice.ToString("f1"), new Color(0, 175, 0, 255),
                                SpotCheckPlant.Position + new Vector2(0, -10), 3));
                            // Selling removes the plant from the plant list, its city's supplier
                            // list and the connector list, and refunds SellPrice.
                            plants.Remove(SpotCheckPlant);
                            SpotCheckPlant.Connection.DemandCity.Suppliers.Remove(SpotCheckPlant);
                            connectors.Remove(SpotCheckPlant.Connection);
                            playerMoney += SpotCheckPlant.SellPrice;

                            //Now do the build process
                            settle.Play(0.3f);
                            // The replacement plant follows the normal path: it is not paid for
                            // until a city is chosen in Connecting.
                            builtPlant = new PowerPlant(cursorPos, activeTech);
                            gameState = GameState.Connecting;
                            IsMouseVisible = true;
                            // Stops the loop here because plants has just changed under it.
                            break;
                        }
                    }
                }

                // Normal placement needs the full test: matching terrain and more than 60 pixels
                // from every city and plant. The click was cleared if a replacement already
                // happened, so at most one plant is placed per click.
                if (leftClicked == true && validBuildingPlace((int)cursorPos.X - 280, (int)cursorPos.Y, activeTech.PreferredTerrain))
                {
                    settle.Play(0.3f);
                    builtPlant = new PowerPlant(cursorPos, activeTech);
                    gameState = GameState.Connecting;
                    IsMouseVisible = true;
                }
            }

            //Allow the player to sell power plants
            if (gameState == GameState.Selling)
            {
                // Selling stays active, with the sell cursor, until a plant is sold or a right
                // click cancels.
                IsMouseVisible = false;
                if (rightClicked == true)
                {//Cancel
                    doop.Play(0.3f);
                    leftClicked = false;
                    rightClicked = false;
                    gameState = GameState.Regular;
                    IsMouseVisible = true;
                }
                // The first plant in list order that reports the mouse over it, or null when there
                // is none; the interface shows a prompt in that case.
                sellingPlant = null;
                foreach (PowerPlant plant in plants)
                {
                    if (plant.isMouseOver())
                    {
                        sellingPlant = plant;
                        break;
                    }
                }
                // The same removal and refund as replacement, then back to Regular.
                if (leftClicked == true && sellingPlant != null)
                {
                    unsettle.Play(0.3f);
                    effects.Add(new TextEffect("+" + sellingPlant.SellPrice.ToString("f1"), new Color(0, 175, 0, 255),
                        sellingPlant.Position + new Vector2(0, -10), 3));
                    plants.Remove(sellingPlant);
                    sellingPlant.Connection.DemandCity.Suppliers.Remove(sellingPlant);
                    connectors.Remove(sellingPlant.Connection);
                    playerMoney += sellingPlant.SellPrice;
                    IsMouseVisible = true;
                    gameState = GameState.Regular;
                }
            }

            //Connect the new plant to a city and pay for it.
            if (gameState == GameState.Connecting)
            {
                // A right click cancels back to Regular without charging anything.
                if (rightClicked == true)
                {//Cancel
                    doop.Play(0.3f);
                    leftClicked = false;
                    rightClicked = false;
                    gameState = GameState.Regular;
                    IsMouseVisible = true;
                }

                // Snaps to the first city in list order whose centre is within 30 pixels of the
                // cursor.
                City myCity = null;
                foreach (City city in cities)
                {
                    if (Vector2.Distance(city.Position, cursorPos) <= 30)
                    {
                        myCity = city;
                        break;
                    }
                }
                // The preview connector ends at the cursor until a city is in reach, then at that
                // city's centre. Its Length and the grid cost shown next to it therefore match
                // what would be charged.
                if (myCity == null)
                {
                    buildingConnector = new Connector(builtPlant, cursorPos);
                }
                else
                {
                    buildingConnector = new Connector(builtPlant, myCity.Position);
                }
                // Only a click with a city in reach completes the link; a click on empty map does
                // nothing.
                if (leftClicked == true && myCity != null)
                {
                    settle.Play(0.3f);
                    IsMouseVisible = true;
                    // Every outcome of this click leaves Connecting.
                    gameState = GameState.Regular;
                    // Total price is connector length × 0.5 plus the plant's Cost. With length 120
                    // and Cost 30 that is 60 + 30 = 90, and the purchase is refused if that
                    // exceeds playerMoney.
                    if (buildingConnector.Length * connectorCostFactor + builtPlant.Cost > playerMoney)
                    {
                        // Before the clock starts, running out of money resets the board. Every
                        // city's suppliers, all plants and all connectors are cleared and funds
                        // are set to 1000, while cities and technologies are kept.
                        if (pauseState == PauseState.StartGame)
                        {
                            foreach (City city in cities)
                            {
                                city.Suppliers = new Collection<PowerPlant>();
                            }
                            plants = new Collection<PowerPlant>();
                            connectors = new Collection<Connector>();
                            playerMoney = 1000.0;
                            playerWaste = 0.0;

                            Dialogue myDialogue = new Dialogue("BANKRUPT", false, 20);
                            myDialogue.Strings.Add("You have run out of funds,");
                            myDialogue.Strings.Add("and the game hasn't even started yet!");
                            myDialogue.Strings.Add("");
                            myDialogue.Strings.Add("The game has been reset to its initial state.");
                            myDialogue.Strings.Add("");
                            myDialogue.Strings.Add("Try to be a little more frugal.");
                            dialogues.Enqueue(myDialogue);
                        }
                        else
                        {
                            // Once play has started, the purchase is refused instead, and the
                            // pending plant and connector are dropped.
                            Dialogue myDialogue = new Dialogue("INSUFFICIENT CASH", false, 20);
                            myDialogue.Strings.Add("You have insufficient funds to build this power plant here.");
                            myDialogue.Strings.Add("");
                            myDialogue.Strings.Add("Keep an eye on your financial reports on the left, and");
                            myDialogue.Strings.Add("make sure that you can afford your new power plants.");
                            myDialogue.Strings.Add("");
                            myDialogue.Strings.Add("Save up some money, then try again.");
                            dialogues.Enqueue(myDialogue);
                            buildingConnector = null;
                            builtPlant = null;
                        }
                    }
                    else
                    {
                        // Tutorial step 2 (first plant connected) advances to 3 with four more
                        // explanations.
                        if (tutorialStage == 2)
                        {//Continue tutorial
                            tutorialStage++;

                            Dialogue myDialogue = new Dialogue("TUTORIAL 7/18", true, 7);
                            myDialogue.Strings.Add("Well done. The plant is now built and producing power.");
                            myDialogue.Strings.Add("");
                            myDialogue.Strings.Add("Each power plant is based on a technology, and each");
                            myDialogue.Strings.Add("technology has two key statistics.");
                            myDialogue.Strings.Add("");
                            myDialogue.Strings.Add("The two statistics are Waste and Upkeep.");
                            myDialogue.Strings.Add("Let's discuss these stats now.");
                            dialogues.Enqueue(myDialogue);

                            myDialogue = new Dialogue("TUTORIAL 8/18", true, 8);
                            myDialogue.Strings.Add("Waste indicates how many units of waste a plant of");
                            myDialogue.Strings.Add("this technology will produce per second.");
                            myDialogue.Strings.Add("Remember that your overall goal is to minimize waste.");
                            myDialogue.Strings.Add("");
                            myDialogue.Strings.Add("Upkeep is the amount of money that a plant built with");
                            myDialogue.Strings.Add("this technology will consume per second.");
                            myDialogue.Strings.Add("Upkeep also affects the price of building the plant.");
                            dialogues.Enqueue(myDialogue);

                            myDialogue = new Dialogue("TUTORIAL 9/18", true, 9);
                            myDialogue.Strings.Add("Later we'll discuss how to improve these statistics.");
                            myDialogue.Strings.Add("For now, we need to start getting our cities powered.");
                            myDialogue.Strings.Add("");
                            myDialogue.Strings.Add("A city needs a certain number of power plants based on");
                            myDialogue.Strings.Add("its size. A city's growth bar will slowly fill up until");
                            myDialogue.Strings.Add("the city grows to the next level and needs a new plant.");
                            myDialogue.Strings.Add("If it isn't properly powered, it will be very wasteful.");
                            dialogues.Enqueue(myDialogue);

                            myDialogue = new Dialogue("TUTORIAL 10/18", true, 10);
                            myDialogue.Strings.Add("At the start of the game, each city requires one power");
                            myDialogue.Strings.Add("plant. Time won't start ticking until all are powered.");
                            myDialogue.Strings.Add("");
                            myDialogue.Strings.Add("It's time for you to build plants for the remaining cities.");
                            myDialogue.Strings.Add("Try to balance Waste and Upkeep.");
                            myDialogue.Strings.Add("Cleaner power plants are good, but if you can't afford");
                            myDialogue.Strings.Add("them, you'll soon be left bankrupt!");
                            dialogues.Enqueue(myDialogue);
                        }

                        // Shows floating cost text at the plant, ties the connector to its city
                        // and adds it, then takes payment.
                        effects.Add(new TextEffect("-" + (buildingConnector.Length * connectorCostFactor + builtPlant.Cost).ToString("f1"),
                            new Color(175, 0, 0, 255), builtPlant.Position + new Vector2(35, -10), 3));
                        buildingConnector.DemandCity = myCity;
                        connectors.Add(buildingConnector);
                        // Money is taken in two parts, connector first and then plant, and the two
                        // add up to the price checked above.
                        playerMoney -= buildingConnector.Length * connectorCostFactor;
                        buildingConnector = null;
                        plants.Add(builtPlant);
                        playerMoney -= builtPlant.Cost;
                        builtPlant = null;
                    }
                }
            }

            //Manage pauses
            if (pauseState == PauseState.Recapitalizing)
            {
                // Recapitalizing ends as soon as money is above zero or the cash trend is
                // positive. Example: money of −40 with a trend of −5 stays paused. Selling a plant
                // for 60 brings money to 20, and play resumes.
                if (playerMoney > 0 || currentCashChangeRate > 0)
                {
                    pauseState = PauseState.Unpaused;
                }
            }

            if (pauseState == PauseState.StartGame)
            {
                //Check if all cities have their power needs fulfilled.
                bool initialized = true;
                // The start of play waits until no city has a Penalty.
                foreach (City city in cities)
                {
                    if (city.Penalty > 0)
                    {
                        initialized = false;
                    }
                }
                if (initialized == true)
                {
                    // Tutorial step 3 (all cities powered) advances to 4 and queues steps 11 to
                    // 14. Any other stage gets the regular starting notice.
                    if (tutorialStage == 3)
                    {//Continue tutorial
                        tutorialStage ++;

                        Dialogue myDialogue = new Dialogue("TUTORIAL 11/18", true, 11);
                        myDialogue.Strings.Add("Good. Now that all of our cities are powered, the game starts.");
                        myDialogue.Strings.Add("");
                        myDialogue.Strings.Add("Time is now ticking. Cities will grow and money");
                        myDialogue.Strings.Add("will be earned or spent based on your actions.");
                        myDialogue.Strings.Add("");
                        myDialogue.Strings.Add("Let's take a moment to review what you can do.");
                        dialogues.Enqueue(myDialogue);

                        myDialogue = new Dialogue("TUTORIAL 12/18", true, 12);
                        myDialogue.Strings.Add("Each city starts out earning an income of $5 per second.");
                        myDialogue.Strings.Add("As cities grow, they'll earn more money,");
                        myDialogue.Strings.Add("but they'll also require more power plants.");
                        myDialogue.Strings.Add("");
                        myDialogue.Strings.Add("Use the SELL button to sell an old power plant.");
                        myDialogue.Strings.Add("You can also replace plants by building a new plant");
                        myDialogue.Strings.Add("on top of the old one; the old plant is then sold.");
                        dialogues.Enqueue(myDialogue);

                        myDialogue = new Dialogue("TUTORIAL 13/18", true, 13);
                        myDialogue.Strings.Add("To reduce waste, you'll need to research better technologies.");
                        myDialogue.Strings.Add("All of your available technologies are listed on the right.");
                        myDialogue.Strings.Add("");
                        myDialogue.Strings.Add("Remember the two statistics of a technology:");
                        myDialogue.Strings.Add("Waste and Upkeep.");
                        myDialogue.Strings.Add("You want these to be as low as possible.");
                        myDialogue.Strings.Add("Research can help lower them. Let's look at that now.");
                        dialogues.Enqueue(myDialogue);


                        myDialogue = new Dialogue("TUTORIAL 14/18", true, 14);
                        myDialogue.Strings.Add("Research can be conducted at different speeds.");
                        myDialogue.Strings.Add("Higher speeds require a lot of money, while");
                        myDialogue.Strings.Add("slow and steady research is more affordable.");
                        myDialogue.Strings.Add("");
                        myDialogue.Strings.Add("Try researching a technology now.");
                        myDialogue.Strings.Add("Click on one of the arrow buttons in one of");
                        myDialogue.Strings.Add("the technology's boxes on the right.");
                        dialogues.Enqueue(myDialogue);

                    }
                    else
                    {
                        Dialogue myDialogue = new Dialogue("Starting", false, 20);
                        myDialogue.Strings.Add("Now that every city has been supplied with power,");
                        myDialogue.Strings.Add("the real work begins.");
                        myDialogue.Strings.Add("");
                        myDialogue.Strings.Add("Be sure to keep your cities supplied as they grow,");
                        myDialogue.Strings.Add("and research new technologies to reduce waste.");
                        myDialogue.Strings.Add("");
                        myDialogue.Strings.Add("Good luck. You'll need it.");
                        dialogues.Enqueue(myDialogue);
                    }
                    //Start new game
                    pauseState = PauseState.Unpaused;
                }
            }
        }

        /**
         * Contains the main game update loop
         */
        private void UpdateGame(GameTime gameTime)
        {
            // Advances the simulation by one update. Per-update amounts assume 60 updates per
            // second: plant waste, upkeep and income are divided by 60, and growth of 1/9000 per
            // update is 1/150 per second. The clock instead uses the real elapsed time. This runs
            // only when Update sees Unpaused with the help screen closed and no dialogue showing.
            secondsLeft -= gameTime.ElapsedGameTime.TotalSeconds;
            //Update technologies and power plants
            foreach (Technology tech in techs)
            {
                tech.Update(gameTime);
            }
            foreach (PowerPlant plant in plants)
            {
                // A plant with Waste 2 adds 2/60 per update, which is 2 per second, the same
                // figure shown above the plant.
                playerWaste += plant.Waste / 60.0; //Add the units of waste - represents your overall goal
                // Upkeep is paid the same way, a sixtieth per update.
                playerMoney -= plant.Upkeep / 60;
            }

            int totalPowerNeeds = 0;
            foreach (City myCity in cities)
            {
                // Penalty is read before and after this update's growth to catch the moment it
                // rises. Growth is 1/150 unit per second, so over a 300-second game a city gains
                // about 2 units. Each whole unit it crosses adds 1 to the income count.
                int oldPenalty = myCity.Penalty;
                // Income uses each city's needs before this update's growth.
                totalPowerNeeds += (int)myCity.PowerNeeds;
                myCity.PowerNeeds += 1.0 / 9000.0; //City grows by one power unit over 150 seconds
                if (myCity.Penalty > 0)
                {
                    // An underpowered city adds Penalty/3 per update, which is 20 waste per second
                    // per Penalty point.
                    playerWaste += myCity.Penalty / 3.0; //Cities that aren't powered properly generate extra waste
                    // The popup shows once per game, on the first rise in a city's Penalty with
                    // more than 10 seconds left.
                    if (oldPenalty < myCity.Penalty && secondsLeft > 10
                        && seenPopGrowthWarning == false)
                    {
                        seenPopGrowthWarning = true;
                        //Transition to town popup
                        Dialogue myDialogue = new Dialogue("POPULATION GROWTH", false, 20);
                        myDialogue.Strings.Add("One of your cities has grown and requires a new power plant.");
                        myDialogue.Strings.Add("Until power needs are met, the city will be especially wasteful.");
                        myDialogue.Strings.Add("This city is now glowing red due to the waste.");
                        myDialogue.Strings.Add("");
                        myDialogue.Strings.Add("In the future, build a new power plant before the city grows.");
                        myDialogue.Strings.Add("Cities will start pulsing when they are about to grow,");
                        myDialogue.Strings.Add("and they will glow red until they are fully powered.");
                        dialogues.Enqueue(myDialogue);
                    }
                }
            }
            // Income per update: with 4 whole units of need, 4 × 5 / 60 ≈ 0.33, or 20 per second.
            playerMoney += totalPowerNeeds * incomeRatePerSecond / 60;
            // Bankruptcy needs both a negative balance and a cash trend at or below zero; the
            // trend comes from UpdateInterface earlier in this frame. Recapitalizing stops
            // UpdateGame, so this notice is queued once per bankruptcy.
            if (playerMoney < 0 && currentCashChangeRate <= 0)
            {
                //Game paused until the player raises some funds.
                pauseState = PauseState.Recapitalizing;
                Dialogue myDialogue = new Dialogue("BANKRUPT", false, 20);
                myDialogue.Strings.Add("You have run out of funds.");
                myDialogue.Strings.Add("");
                myDialogue.Strings.Add("Cut back on research to get a positive cash flow,");
                myDialogue.Strings.Add("OR");
                myDialogue.Strings.Add("Sell some power plants to obtain some quick money.");
                myDialogue.Strings.Add("");
                myDialogue.Strings.Add("All action is paused until you raise some funds.");
                dialogues.Enqueue(myDialogue);
            }

            //Check end game condition
            if (secondsLeft <= 0)
            {
                // EndGame stops the interface and simulation in Update and brings up the end
                // screen.
                gameState = GameState.EndGame;
                // Scores are recorded for regular games only.
                if (tutorialStage >= 20)
                {
                    //Check if high score
                    List<int> highscores = new List<int>();
                    string file = "Content\\highscore.data";
                    try
                    {
                        // When the table exists: read its ten scores, delete the file, and add
                        // this game's truncated waste. The list is then sorted ascending and the
                        // first ten are written back, which drops the largest of the eleven.
                        if (System.IO.File.Exists(file))
                        {
                            FileStream fs = System.IO.File.Open(file, FileMode.Open);

                            using BinaryReader reader = new BinaryReader(fs);
                            for (int i = 0; i < 10; i++)
                                highscores.Add(reader.ReadInt32());
                            reader.Close();

                            System.IO.File.Delete(file);
                            highscores.Add((int)playerWaste);
                            highscores.Sort();
                            //Write the new file
                            FileStream fs2 = System.IO.File.Create(file);

                            BinaryWriter writer = new BinaryWriter(fs2);
                            // The rank is the first index of this score. With the default table
                            // and 32000.7 waste, 32000 lands at index 2 and shows TOP TEN SCORE,
                            // while 70000 falls off. An index of 10 means the score was not kept.
                            highScorePlace = highscores.IndexOf((int)playerWaste);
                            for (int i = 0; i < 10; i++)
                                writer.Write(highscores[i]);

                            writer.Close();
                        }
                        else
                        {
                            // No table yet: start from the defaults 25000 to 70000, add this
                            // score, and write the best ten.
                            for (int i = 0; i < 10; i++)
                                highscores.Add(25000 + i * 5000);
                            highscores.Add((int)playerWaste);
                            highscores.Sort();
                            highScorePlace = highscores.IndexOf((int)playerWaste);
                            FileStream fs = System.IO.File.Create(file);

                            BinaryWriter writer = new BinaryWriter(fs);

                            for (int i = 0; i < 10; i++)
                                writer.Write(highscores[i]);

                            writer.Close();
                        }
                    }
                    catch
                    {
                        // File errors leave highScorePlace unchanged and are reported only to the
                        // console.
                        System.Console.WriteLine("Highscore File Error");
                    }
                }
            }
        }

        /**
         * Adds a state changing transition
         */
        private void changeState(MenuState myState, Color myColor, int up, int hold, int down)
        {
            // Starts a fade to myState in myColor: up frames rising, hold frames opaque, down
            // frames falling. hold is raised to at least 1 because Update swaps menuState whenever
            // the hold counter is 0. Starting at 0 would swap on the first frame, before the
            // screen is covered. A phase of 0 frames is skipped, so its division never runs.
            if (hold < 1)
            {
                hold = 1;
            }
            // The totals are stored next to the counters, because the rise and fall alphas are
            // computed as remaining / total.
            newState = myState;
            stateTransitionColor = myColor;
            // Alpha restarts at 0 whatever color is passed, so the rise begins from a clear
            // screen.
            stateTransitionColor.A = 0;
            transitionCountdownUp = up;
            transitionCountdownHold = hold;
            transitionCountdownDown = down;
            transitionUp = up;
            transitionHold = hold;
            transitionDown = down;
            stateChanging = true;
        }

        /**
         * Tells us if a given part of the screen is one that we're allowed to build on.
         * Compares with the nation's valid collision zone array
         **/
        private bool validBuildingPlace(int x, int y, TerrainType terrain)
        {
            // Tests a map coordinate (screen x minus 280) for building. The spot must lie inside
            // the 720×720 terrain grid, have exactly the requested terrain, and be more than 60
            // pixels from every city and plant centre. Example: the cursor at screen (400, 300) is
            // map (120, 300). A city at (450, 330) is √(50² + 30²) ≈ 58.3 away, so the spot is
            // refused.
            if (x < 0 || y < 0 || x >= 720 || y >= 720)
                return false;
            // Bounds are checked first so that this grid index stays in range.
            if (nation.ValidPlaces[x, y] != terrain)
                return false;
            //Then check for whether we're too close to city or powerplant locations
            Vector2 testLoc = new Vector2(x + 280, y);

            //Check for city collisions
            foreach (City myCity in cities)
            {
                // Distances are measured back in screen coordinates, where cities and plants are
                // stored. The 60-pixel radius matches the red zones drawn 60 pixels up and left of
                // each centre while Building.
                if (Vector2.Distance(myCity.Position, testLoc) <= 60)
                {
                    return false;
                }
            }

            //Check for power plant collisions
            foreach (PowerPlant plant in plants)
            {
                if (Vector2.Distance(plant.Position, testLoc) <= 60)
                {
                    return false;
                }
            }
            return true;
        }

        /***
         * Tell us if a given part of the screen is one that we're allowed to build on.
         * Compares with the nation's valid collision zone array
         **/
        private bool validBuildingPlace(int x, int y, TerrainType terrain, bool checkingBuildingCollision)
        {
            // The same test, with the spacing rule made optional. Replacement passes false so that
            // an existing plant's own spot, at distance 0 from that plant, can pass.
            if (x < 0 || y < 0 || x >= 720 || y >= 720)
                return false;
            if (nation.ValidPlaces[x, y] != terrain)
                return false;
            //Then check for whether we're too close to city or powerplant locations
            Vector2 testLoc = new Vector2(x + 280, y);
            if (checkingBuildingCollision)
            {
                //Check for city collisions
                foreach (City myCity in cities)
                {
                    if (Vector2.Distance(myCity.Position, testLoc) <= 60)
                    {
                        return false;
                    }
                }

                //Check for power plant collisions
                foreach (PowerPlant plant in plants)
                {
                    if (Vector2.Distance(plant.Position, testLoc) <= 60)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Maps a ratio onto a red–yellow–green scale: 0 is red, 0.5 yellow and 1 green. Below 0.5,
        /// red stays at 1 and green is ratio × 2. From 0.5 up, green stays at 1 and red is (1 −
        /// ratio) × 2, floored at 0 for ratios above 1. Example: Waste 3 passed as 1 − 3/10 = 0.7
        /// gives red 0.6 and full green, a yellow-green. Waste 8 gives 0.2, so green is 0.4, an
        /// orange-red.
        /// </summary>
        public Color intensityColor(double ratio)
        {
            float red = 1;
            float green = 1;
            if(ratio < 0.5)
            {
                green = (float)(ratio * 2);
                if (green > 1)
                    green = 1;
                return new Color(red, green, 0.0f);
            }
            else
            {
                red = (float)((1 - ratio) * 2);
                if (red < 0)
                    red = 0;
                return new Color(red, green, 0.0f);
            }
        }

        /// <summary>
        /// The cast makes the division floating point, so 1 over 4 gives 0.25 rather than 0, and a
        /// zero bottom yields infinity or NaN instead of an exception.
        /// </summary>
        public Color intensityColor(int top, int bottom)
        {
            return intensityColor((double)top / bottom);
        }

        #endregion

        #region Drawing methods
        /**
         * Fully encapsulated drawing routine
         */
        private void DrawEndGame(SpriteBatch spriteBatch)
        {
            // Draws the end screen over the board. It shows a rank headline from highScorePlace,
            // the final waste, and one message block. The block depends on tutorial status and on
            // waste bands below 25000, below 35000, below 70000, and 70000 and above.
            spriteBatch.Draw(endGameTex, Vector2.Zero, Color.White);
            //Write the message here
            if (highScorePlace == 0)
            {
                // Rank 0 means the lowest waste in the table.
                spriteBatch.DrawString(menuHeadlineFont, "NEW BEST SCORE!",
                        new Vector2(640, 100), Color.Lime, 0, menuHeadlineFont.MeasureString("NEW BEST SCORE!") / 2,
                        1.0f, SpriteEffects.None, 0);
            }
            else if (highScorePlace < 10)
            {
                spriteBatch.DrawString(menuHeadlineFont, "TOP TEN SCORE!",
                        new Vector2(640, 100), Color.Lime, 0, menuHeadlineFont.MeasureString("TOP TEN SCORE!") / 2,
                        1.0f, SpriteEffects.None, 0);
            }
            // The final waste, rounded to a whole number.
            spriteBatch.DrawString(menuHeadlineFont, "WASTE: " + playerWaste.ToString("f0"),
                                new Vector2(640, 200), Color.Red, 0, menuHeadlineFont.MeasureString(
                "WASTE: " + playerWaste.ToString("f0")) / 2,
                                1, SpriteEffects.None, 0);
            // The tutorial-finished message takes precedence over the waste bands; its click
            // starts a regular game in Update.
            if (tutorialStage < 20)
            {
                spriteBatch.DrawString(menuFontLarge, "That's it!",
                            new Vector2(640, 300), Color.White, 0, menuFontLarge.MeasureString("That's it!.") / 2,
                            1.0f, SpriteEffects.None, 0);
                spriteBatch.DrawString(menuFontLarge, "",
                          new Vector2(640, 330), Color.White, 0, menuFontLarge.MeasureString("") / 2,
                          1.0f, SpriteEffects.None, 0);
                spriteBatch.DrawString(menuFontLarge, "You've completed the Alternex tutorial.",
                            new Vector2(640, 360), Color.White, 0, menuFontLarge.MeasureString(
                    "You've completed the Alternex tutorial.") / 2,
                            1.0f, SpriteEffects.None, 0);
                spriteBatch.DrawString(menuFontLarge, "",
                              new Vector2(640, 390), Color.White, 0, menuFontLarge.MeasureString("") / 2,
                              1.0f, SpriteEffects.None, 0);
                spriteBatch.DrawString(menuFontLarge, "But now it's time for the real thing...",
                            new Vector2(640, 420), Color.White, 0, menuFontLarge.MeasureString(
                    "But now it's time for the real thing...") / 2,
                            1.0f, SpriteEffects.None, 0);
                spriteBatch.DrawString(menuFontLarge, "Click to start a new game on regular difficulty!",
                            new Vector2(640, 450), Color.White, 0, menuFontLarge.MeasureString(
                    "Click to start a new game on regular difficulty!") / 2,
                            1.0f, SpriteEffects.None, 0);
            }
            else if (playerWaste < 25000)
            {
                // Below 25000, the best default score.
                spriteBatch.DrawString(menuFontLarge, "Congratulations!",
                            new Vector2(640, 300), Color.White, 0, menuFontLarge.MeasureString("Congratulations.") / 2,
                            1.0f, SpriteEffects.None, 0);
                spriteBatch.DrawString(menuFontLarge, "Over just a few short years, the pollution and industrial waste",
                            new Vector2(640, 330), Color.White, 0, menuFontLarge.MeasureString(
                    "Over just a few short years, the pollution and industrial waste") / 2,
                            1.0f, SpriteEffects.None, 0);
                spriteBatch.DrawString(menuFontLarge, "from the nation's power plants have been drastically reduced.",
                            new Vector2(640, 360), Color.White, 0, menuFontLarge.MeasureString(
                    "from the nation's power plants have been drastically reduced.") / 2,
                            1.0f, SpriteEffects.None, 0);
                spriteBatch.DrawString(menuFontLarge, "And *you* were the cause.",
                            new Vector2(640, 390), Color.White, 0, menuFontLarge.MeasureString(
                    "And *you* were the cause.") / 2,
                            1.0f, SpriteEffects.None, 0);
                spriteBatch.DrawString(menuFontLarge, "The people of this nation commend and thank you,",
                            new Vector2(640, 420), Color.White, 0, menuFontLarge.MeasureString(
                    "The people of this nation commend you and thank you,") / 2,
                            1.0f, SpriteEffects.None, 0);
                spriteBatch.DrawString(menuFontLarge, "and the entire world breathes easier.",
                            new Vector2(640, 450), Color.White, 0, menuFontLarge.MeasureString(
                    "and the entire world breathes easier.") / 2,
                            1.0f, SpriteEffects.None, 0);
            }
            else if (playerWaste < 35000)
            {
                // From 25000 up to just below 35000.
                spriteBatch.DrawString(menuFontLarge, "Well done.",
                            new Vector2(640, 300), Color.White, 0, menuFontLarge.MeasureString("Well done.") / 2,
                            1.0f, SpriteEffects.None, 0);
                spriteBatch.DrawString(menuFontLarge, "This nation's levels of waste and pollution have seen",
                            new Vector2(640, 330), Color.White, 0, menuFontLarge.MeasureString(
                    "This nation's levels of waste and pollution have seen") / 2,
                            1.0f, SpriteEffects.None, 0);
                spriteBatch.DrawString(menuFontLarge, "a noticeable reduction during your time in charge.",
                            new Vector2(640, 360), Color.White, 0, menuFontLarge.MeasureString(
                    "a noticeable reduction during your time in charge.") / 2,
                            1.0f, SpriteEffects.None, 0);
                spriteBatch.DrawString(menuFontLarge, "It was a difficult task, yet you managed to meet all expectations.",
                            new Vector2(640, 390), Color.White, 0, menuFontLarge.MeasureString(
                    "It was a difficult task, yet you managed to meet all expectations.") / 2,
                            1.0f, SpriteEffects.None, 0);
                spriteBatch.DrawString(menuFontLarge, "The nation is now that much cleaner,",
                            new Vector2(640, 420), Color.White, 0, menuFontLarge.MeasureString(
                    "The nation is now that much cleaner,") / 2,
                            1.0f, SpriteEffects.None, 0);
                spriteBatch.DrawString(menuFontLarge, "and the whole world benefits.",
                            new Vector2(640, 450), Color.White, 0, menuFontLarge.MeasureString(
                    "and the whole world benefits.") / 2,
                            1.0f, SpriteEffects.None, 0);
            }
            else if (playerWaste < 70000)
            {
                // From 35000 up to just below 70000.
                spriteBatch.DrawString(menuFontLarge, "\"We tried,\" they say.",
                            new Vector2(640, 300), Color.White, 0, menuFontLarge.MeasureString(
                    "\"We tried,\" they say.") / 2,
                            1.0f, SpriteEffects.None, 0);
                spriteBatch.DrawString(menuFontLarge, "Every effort was made to manage the pollution...",
                            new Vector2(640, 330), Color.White, 0, menuFontLarge.MeasureString(
                            "Every effort was made to manage the pollution...") / 2,
                            1.0f, SpriteEffects.None, 0);
                spriteBatch.DrawString(menuFontLarge, "New technologies were built and new strategies employed...",
                            new Vector2(640, 360), Color.White, 0, menuFontLarge.MeasureString(
                    "New technologies were built and new strategies employed...") / 2,
                            1.0f, SpriteEffects.None, 0);
                spriteBatch.DrawString(menuFontLarge, "But despite it all, little progress was made.",
                            new Vector2(640, 390), Color.White, 0, menuFontLarge.MeasureString(
                    "But despite it all, little progress was made.") / 2,
                            1.0f, SpriteEffects.None, 0);
                spriteBatch.DrawString(menuFontLarge, "In the end, the problem proved to be too difficult.",
                            new Vector2(640, 420), Color.White, 0, menuFontLarge.MeasureString(
                    "In the end, the problem proved to be too difficult.") / 2,
                            1.0f, SpriteEffects.None, 0);
                spriteBatch.DrawString(menuFontLarge, "All that's left is to try again.",
                            new Vector2(640, 450), Color.White, 0, menuFontLarge.MeasureString(
                    "All that's left is to try again.") / 2,
                            1.0f, SpriteEffects.None, 0);
            }
            else //70,000 or more
            {
                spriteBatch.DrawString(menuFontLarge, "Come on.",
                            new Vector2(640, 300), Color.White, 0, menuFontLarge.MeasureString(
                    "Come on.") / 2,
                            1.0f, SpriteEffects.None, 0);
                spriteBatch.DrawString(menuFontLarge, "You could at least have tried.",
                            new Vector2(640, 330), Color.White, 0, menuFontLarge.MeasureString(
                    "You could have at least tried.") / 2,
                            1.0f, SpriteEffects.None, 0);
            }
            // Matches Update, which reacts to the next click on this screen.
            spriteBatch.DrawString(menuFont, "click anywhere to continue",
                        new Vector2(640, 600), Color.Gray, 0, menuFont.MeasureString("click anywhere to continue") / 2,
                        1.0f, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Draws the play screen in layers: frame, help text choice, nation picture, mask,
        /// connectors, Building zones, plants and cities. The interface and any dialogue go on top.
        /// It also runs under the end screen. Its helpString is final only after DrawInterface
        /// overrides it for hovered controls.
        /// </summary>
        private void DrawGame(SpriteBatch spriteBatch, GameTime gameTime)
        {
            //Draw graphics
            spriteBatch.Draw(border, Vector2.Zero, Color.White);

            //Set the current helpString variable based on the current program state.
            if (pauseState == PauseState.StartGame)
            {
                // The base hint depends on the pause state; tutorial prompts and help mode may
                // override it below.
                helpString = "Build a power plant for each city; press Enter to view the help screen.";
            }
            else if (pauseState == PauseState.Recapitalizing)
            {
                helpString = "Get a positive income stream to continue; press Enter to view the help screen.";
            }
            else
            {
                helpString = "Press Enter to view the help screen.";
            }

            //Tutorial text prompt (These operate underneath the main help text).
            if (tutorialStage < 5)
            {
                // Tutorial prompts for stages 1 to 4, or the OK hint while a dialogue is open.
                if (activeDialogue != null)
                {
                    helpString = "Click OK to continue.";
                }
                else if (tutorialStage == 1)
                {
                    helpString = "Click on a technology's icon, then click BUILD.";
                }
                else if (tutorialStage == 2)
                {
                    if (gameState == GameState.Building || gameState == GameState.Connecting)
                    {
                        helpString = "Click on a valid spot on the map, then click on a city.";
                    }
                    else
                    {
                        helpString = "Click on a technology's icon, then click BUILD.";
                    }
                }
                else if (tutorialStage == 3)
                {
                    helpString = "Build one power plant for each city.";
                }
                else if (tutorialStage == 4)
                {
                    helpString = "Click on a technology's arrow button to start researching.";
                }
            }
            if (helpMode == true)
            {
                // Help mode overrides every hint set above.
                helpString = "Press Enter again to exit out of the help screen.";
            }
            // In Building mode the nation picture is left out, and the terrain overlay drawn
            // further down takes its place.
            if (gameState != GameState.Building)
            {
                spriteBatch.Draw(nation.Backdrop, new Vector2(280, 0), nationDisplayBackdropColor);
                spriteBatch.Draw(nation.Image, new Vector2(280, 0), Color.White);
            }

            //Mask around all of the nation's different components.
            spriteBatch.Draw(menuMaskTex, Vector2.Zero, Color.White);

            //Draw connectors first
            foreach (Connector connect in connectors)
            {
                // Each link is one connector piece, drawn twice: first a pulsing backdrop, then
                // the segment. Both are rotated to the connector's angle around the given origins.
                foreach (Vector2 link in connect.Links)
                {
                    //Draw each piece of the connector along the line to its demand city.
                    spriteBatch.Draw(connectorBackdropTex,
                        link, null, buildingDisplayBackdropColor,
                        (float)connect.Rotation,
                        new Vector2(17, 11), 1.0f, SpriteEffects.None, 0);
                    spriteBatch.Draw(connectorTex,
                        link, null, Color.White,
                        (float)connect.Rotation,
                        new Vector2(15, 6), 1.0f, SpriteEffects.None, 0);
                }
            }

            //Draw the invalid areas
            if (gameState == GameState.Building)
            {
                //Show the valid terrain and the blocked zones around buildings
                spriteBatch.Draw(nationValidPlacesDisplay, new Vector2(280, 0), Color.White);
                // Red no-build zones around every plant and city, offset 60 pixels up and left of
                // each centre to match the spacing radius in validBuildingPlace.
                foreach (PowerPlant plant in plants)
                {
                    spriteBatch.Draw(invalidZoneTex, new Vector2(plant.Position.X - 60, plant.Position.Y - 60),
                        new Color(0.4f, 0, 0, 1.0f));
                }                
                foreach (City city in cities)
                {
                    spriteBatch.Draw(invalidZoneTex, new Vector2(city.Position.X - 60, city.Position.Y - 60),
                        new Color(0.4f, 0, 0, 1.0f));
                }
            }

            //Draw building backgrounds
            foreach (PowerPlant plant in plants)
            {
                //Draw waste and upkeep numbers nearby each plant
                spriteBatch.Draw(blankPixel, new Rectangle((int)plant.DrawingPosition.X, (int)plant.DrawingPosition.Y - 17,
                    30, 17), new Color(0, 0, 0, 200));
                // Plant labels: waste per second above the plant and upkeep below it, each on a
                // dark strip.
                spriteBatch.DrawString(menuFont, "+" + plant.Waste.ToString("f1"),
                    plant.Position + new Vector2(0, -23),
                    new Color(175, 0, 0), 0, menuFont.MeasureString("+" + plant.Waste.ToString("f1"))
                    / 2, 0.7f, SpriteEffects.None, 0);
                spriteBatch.Draw(blankPixel, new Rectangle((int)plant.DrawingPosition.X, (int)plant.DrawingPosition.Y + 30,
                    30, 17), new Color(0, 0, 0, 200));
                spriteBatch.DrawString(menuFont, "$" + plant.Upkeep.ToString("f1"),
                    plant.Position + new Vector2(0, 23),
                    Color.Gray, 0, menuFont.MeasureString("+" + plant.Upkeep.ToString("f1"))
                    / 2, 0.7f, SpriteEffects.None, 0);

                //Now draw the actual plant
                Color tempColor;
                // Plant colour follows technology type: Dirty red, Efficient yellow, Clean lime.
                if (plant.AssociatedTech.Type == TechType.Dirty)
                {
                    tempColor = Color.Red;
                }
                else if (plant.AssociatedTech.Type == TechType.Efficient)
                {
                    tempColor = Color.Yellow;
                }
                else
                {
                    tempColor = Color.Lime;
                }
                // The backdrop takes the pulsing alpha, then alpha returns to 255 so the plant
                // itself is opaque.
                tempColor.A = buildingDisplayBackdropColor.A;
                spriteBatch.Draw(buildingBackdropTex, plant.DrawingPosition - new Vector2(15, 15), tempColor);
                tempColor.A = 255;
                spriteBatch.Draw(powerPlantTex, plant.DrawingPosition, tempColor);

                spriteBatch.Draw(plant.AssociatedTech.Icon, new Rectangle((int)(plant.DrawingPosition.X + 2),
                    (int)(plant.DrawingPosition.Y + 2), 26, 26), Color.White);
            }

            //Draw cities on top of the power plants
            foreach (City myCity in cities)
            {
                // Cities use the pulsing backdrop colour. An underpowered city turns red and gets
                // an extra red ring scaled from 1 to 3.
                Color tempColor = buildingDisplayBackdropColor;
                if (myCity.Penalty > 0)
                {
                    tempColor = Color.Red;
                    tempColor.A = buildingDisplayBackdropColor.A;
                    spriteBatch.Draw(buildingBackdropTex, myCity.Position, null, Color.Red,
                        0, new Vector2(30, 30), dirtyCityPulseScale, SpriteEffects.None, 0);
                }

                //Check for a pulse effect
                if ((myCity.PowerNeeds - myCity.Suppliers.Count) > 0.9 && (myCity.PowerNeeds - myCity.Suppliers.Count) < 1.0)
                {
                    // Pulse branch: the city's need exceeds its supplier count by more than 0.9
                    // and less than 1.0. That is the last 0.1 unit before another plant is needed,
                    // about 15 seconds at 1/150 unit per second. Needs of 1.95 with one supplier
                    // give 0.95 and pulse; at 2.0 the difference is 1.0 and the pulse stops. Size
                    // tiers are town below 2, city below 3, and large city otherwise, each with
                    // its own bar offset.
                    if (myCity.PowerNeeds < 2.0)
                    {
                        spriteBatch.Draw(buildingBackdropTex, myCity.Position, null, tempColor,
                        0, new Vector2(30, 30), cityPulseScale * 0.8f, SpriteEffects.None, 0);
                        spriteBatch.Draw(townTex, myCity.Position, null, Color.White,
                            0, new Vector2(12, 12), cityPulseScale, SpriteEffects.None, 0);
                        spriteBatch.Draw(blankPixel, new Rectangle((int)myCity.DrawingPosition.X + 1,
                        (int)myCity.DrawingPosition.Y + 31, 28, 5), Color.Black);
                        // The growth bar is 28 pixels wide, filled from the fractional part of the
                        // need, plus one partly transparent pixel for the remainder. A need of
                        // 1.60 gives 0.60 × 28 = 16.8, so 16 full pixels and one pixel at alpha
                        // 0.8.
                        int progress = (int)(((myCity.PowerNeeds - (int)myCity.PowerNeeds) * 28));
                        float remainder = (float)(((myCity.PowerNeeds - (int)myCity.PowerNeeds) * 28) % 1);
                        spriteBatch.Draw(blankPixel, new Rectangle((int)myCity.DrawingPosition.X + 1, (int)myCity.DrawingPosition.Y + 31, progress, 5),
                            Color.White);
                        spriteBatch.Draw(blankPixel, new Rectangle((int)myCity.DrawingPosition.X + 1 + progress,
                            (int)myCity.DrawingPosition.Y + 31, 1, 5), new Color(1.0f, 1.0f, 1.0f, remainder));
                        spriteBatch.Draw(smallProgressBarTex, myCity.DrawingPosition + new Vector2(0, 30), Color.White);
                    }
                    else if (myCity.PowerNeeds < 3.0)
                    {
                        spriteBatch.Draw(buildingBackdropTex, myCity.Position, null, tempColor,
                            0, new Vector2(30, 30), cityPulseScale, SpriteEffects.None, 0);
                        spriteBatch.Draw(cityTex, myCity.Position, null, Color.White,
                            0, new Vector2(15, 15), cityPulseScale, SpriteEffects.None, 0);
                        spriteBatch.Draw(blankPixel, new Rectangle((int)myCity.DrawingPosition.X + 1,
                        (int)myCity.DrawingPosition.Y + 36, 28, 5), Color.Black);
                        int progress = (int)(((myCity.PowerNeeds - (int)myCity.PowerNeeds) * 28));
                        float remainder = (float)(((myCity.PowerNeeds - (int)myCity.PowerNeeds) * 28) % 1);
                        spriteBatch.Draw(blankPixel, new Rectangle((int)myCity.DrawingPosition.X + 1, (int)myCity.DrawingPosition.Y + 36, progress, 5),
                            Color.White);
                        spriteBatch.Draw(blankPixel, new Rectangle((int)myCity.DrawingPosition.X + 1 + progress,
                            (int)myCity.DrawingPosition.Y + 36, 1, 5), new Color(1.0f, 1.0f, 1.0f, remainder));
                        spriteBatch.Draw(smallProgressBarTex, myCity.DrawingPosition + new Vector2(0, 35), Color.White);
                    }
                    else
                    {
                        spriteBatch.Draw(buildingBackdropTex, myCity.Position, null, tempColor,
                            0, new Vector2(30, 30), cityPulseScale * 1.4f, SpriteEffects.None, 0);
                        spriteBatch.Draw(largeCityTex, myCity.Position, null, Color.White,
                            0, new Vector2(20, 20), cityPulseScale * 1.4f, SpriteEffects.None, 0);
                        spriteBatch.Draw(blankPixel, new Rectangle((int)myCity.DrawingPosition.X + 1,
                        (int)myCity.DrawingPosition.Y + 41, 28, 5), Color.Black);
                        int progress = (int)(((myCity.PowerNeeds - (int)myCity.PowerNeeds) * 28));
                        float remainder = (float)(((myCity.PowerNeeds - (int)myCity.PowerNeeds) * 28) % 1);
                        spriteBatch.Draw(blankPixel, new Rectangle((int)myCity.DrawingPosition.X + 1, (int)myCity.DrawingPosition.Y + 41, progress, 5),
                            Color.White);
                        spriteBatch.Draw(blankPixel, new Rectangle((int)myCity.DrawingPosition.X + 1 + progress,
                            (int)myCity.DrawingPosition.Y + 41, 1, 5), new Color(1.0f, 1.0f, 1.0f, remainder));
                        spriteBatch.Draw(smallProgressBarTex, myCity.DrawingPosition + new Vector2(0, 40), Color.White);
                    }
                }
                else
                {
                    // Cities that are not pulsing use the same size tiers at a fixed scale, drawn
                    // at DrawingPosition instead of centred on Position.
                    if (myCity.PowerNeeds < 2.0)
                    {
                        spriteBatch.Draw(buildingBackdropTex, myCity.Position, null, tempColor,
                            0, new Vector2(30, 30), 0.8f, SpriteEffects.None, 0);
                        spriteBatch.Draw(townTex, myCity.DrawingPosition + new Vector2(3, 3), Color.White);
                        spriteBatch.Draw(blankPixel, new Rectangle((int)myCity.DrawingPosition.X + 1, (int)myCity.DrawingPosition.Y + 31, 28, 5), Color.Black);
                        int progress = (int)(((myCity.PowerNeeds - (int)myCity.PowerNeeds) * 28));
                        float remainder = (float)(((myCity.PowerNeeds - (int)myCity.PowerNeeds) * 28) % 1);
                        spriteBatch.Draw(blankPixel, new Rectangle((int)myCity.DrawingPosition.X + 1, (int)myCity.DrawingPosition.Y + 31, progress, 5),
                            Color.White);
                        spriteBatch.Draw(blankPixel, new Rectangle((int)myCity.DrawingPosition.X + 1 + progress,
                            (int)myCity.DrawingPosition.Y + 31, 1, 5), new Color(1.0f, 1.0f, 1.0f, remainder));
                        spriteBatch.Draw(smallProgressBarTex, myCity.DrawingPosition + new Vector2(0, 30), Color.White);
                    }
                    else if (myCity.PowerNeeds < 3.0)
                    {
                        spriteBatch.Draw(buildingBackdropTex, myCity.Position, null, tempColor,
                            0, new Vector2(30, 30), 1.0f, SpriteEffects.None, 0);
                        spriteBatch.Draw(cityTex, myCity.DrawingPosition, Color.White);
                        spriteBatch.Draw(blankPixel, new Rectangle((int)myCity.DrawingPosition.X + 1, (int)myCity.DrawingPosition.Y + 36, 28, 5), Color.Black);
                        int progress = (int)(((myCity.PowerNeeds - (int)myCity.PowerNeeds) * 28));
                        float remainder = (float)(((myCity.PowerNeeds - (int)myCity.PowerNeeds) * 28) % 1);
                        spriteBatch.Draw(blankPixel, new Rectangle((int)myCity.DrawingPosition.X + 1, (int)myCity.DrawingPosition.Y + 36, progress, 5),
                            Color.White);
                        spriteBatch.Draw(blankPixel, new Rectangle((int)myCity.DrawingPosition.X + 1 + progress,
                            (int)myCity.DrawingPosition.Y + 36, 1, 5), new Color(1.0f, 1.0f, 1.0f, remainder));
                        spriteBatch.Draw(smallProgressBarTex, myCity.DrawingPosition + new Vector2(0, 35), Color.White);
                    }
                    else
                    {
                        spriteBatch.Draw(buildingBackdropTex, myCity.Position, null, tempColor,
                            0, new Vector2(30, 30), 1.4f, SpriteEffects.None, 0);
                        spriteBatch.Draw(largeCityTex, myCity.DrawingPosition - new Vector2(5, 5), Color.White);
                        spriteBatch.Draw(blankPixel, new Rectangle((int)myCity.DrawingPosition.X + 1, (int)myCity.DrawingPosition.Y + 41, 28, 5), Color.Black);
                        int progress = (int)(((myCity.PowerNeeds - (int)myCity.PowerNeeds) * 28));
                        float remainder = (float)(((myCity.PowerNeeds - (int)myCity.PowerNeeds) * 28) % 1);
                        spriteBatch.Draw(blankPixel, new Rectangle((int)myCity.DrawingPosition.X + 1, (int)myCity.DrawingPosition.Y + 41, progress, 5),
                            Color.White);
                        spriteBatch.Draw(blankPixel, new Rectangle((int)myCity.DrawingPosition.X + 1 + progress,
                            (int)myCity.DrawingPosition.Y + 41, 1, 5), new Color(1.0f, 1.0f, 1.0f, remainder));
                        spriteBatch.Draw(smallProgressBarTex, myCity.DrawingPosition + new Vector2(0, 40), Color.White);
                    }

                }
            }

            //Draw the interface on top
            DrawInterface(MainSpriteBatch, gameTime);

            // The dialogue layer is drawn after the interface, so it covers everything except the
            // fade.
            if (activeDialogue != null)
            {
                //Draw the backdrop
                if (activeDialogue.IsTutorial)
                {
                    // tutorialDisplayStage is updated here, after DrawInterface has already used
                    // it this frame, so newly unlocked panels appear from the next frame.
                    tutorialDisplayStage = activeDialogue.TutorialDisplayStage;
                    // Tutorial steps 3 to 8 and 12 to 16 get a picture that highlights the part of
                    // the screen being explained.
                    if (activeDialogue.TutorialDisplayStage == 3)
                    {
                        spriteBatch.Draw(dialogueTut3, Vector2.Zero, Color.White);                        
                    }
                    else if (activeDialogue.TutorialDisplayStage == 4)
                    {
                        //Draw the Build button:
                        spriteBatch.Draw(dialogueTut4, Vector2.Zero, Color.White);
                    }
                    else if (activeDialogue.TutorialDisplayStage == 5
                        || activeDialogue.TutorialDisplayStage == 6)
                    {
                        spriteBatch.Draw(dialogueTut56, Vector2.Zero, Color.White);
                    }
                    else if (activeDialogue.TutorialDisplayStage == 7
                        || activeDialogue.TutorialDisplayStage == 8)
                    {
                        //Draw the waste statistics
                        spriteBatch.Draw(dialogueTut78, Vector2.Zero, Color.White);
                    }
                    else if (activeDialogue.TutorialDisplayStage == 12)
                    {
                        //Draw the SELL button
                        spriteBatch.Draw(dialogueTut12, Vector2.Zero, Color.White);
                    }
                    else if (activeDialogue.TutorialDisplayStage == 13
                        || activeDialogue.TutorialDisplayStage == 14)
                    {
                        //Draw the tech list in general.
                        spriteBatch.Draw(dialogueTut1314, Vector2.Zero, Color.White);
                    }
                    else if (activeDialogue.TutorialDisplayStage == 15)
                    {
                        //Prospects draw
                        spriteBatch.Draw(dialogueTut15, Vector2.Zero, Color.White);
                    }
                    else if (activeDialogue.TutorialDisplayStage == 16)
                    {
                        spriteBatch.Draw(dialogueTut16, Vector2.Zero, Color.White);
                    }
                    else
                    {
                        // Other tutorial steps, like all regular dialogues, use the plain box.
                        spriteBatch.Draw(dialogueBox, Vector2.Zero, Color.White);
                    }
                }
                else
                {
                    spriteBatch.Draw(dialogueBox, Vector2.Zero, Color.White);
                }
                int count = 0;
                spriteBatch.DrawString(menuHeadlineFont, activeDialogue.Title,
                    new Vector2(640, 250), Color.White, 0, menuHeadlineFont.MeasureString(activeDialogue.Title) / 2,
                    1.0f, SpriteEffects.None, 0);
                foreach (string line in activeDialogue.Strings)
                {
                    spriteBatch.DrawString(menuFont, line,
                        new Vector2(640, 300 + 20 * count), Color.White, 0, menuFont.MeasureString(line) / 2,
                        1.0f, SpriteEffects.None, 0);
                    count++;
                }
                //OK button
                spriteBatch.Draw(okButtonTex, new Vector2(585, 440), Color.White);
                //Highlight on mouse-over
                if (mouse.X > 590 && mouse.X < 690 && mouse.Y > 445
                    && mouse.Y < 485)
                {
                    // The OK highlight uses the same 590–690 by 445–485 box as Update: black while
                    // pressed, white on hover.
                    if (mouse.LeftButton == ButtonState.Pressed)
                    {
                        spriteBatch.Draw(roundSquareHighlight, new Rectangle(590, 445, 100, 40),
                            new Color(0, 0, 0, 255));
                    }
                    else
                    {
                        spriteBatch.Draw(roundSquareHighlight, new Rectangle(590, 445, 100, 40),
                            new Color(255, 255, 255, 255));
                    }
                    // A click here also dismisses the dialogue. Clearing activeDialogue stops the
                    // upgrade table below from drawing for it.
                    if (leftClicked)
                    {
                        activeDialogue = null;
                        dialogues.Dequeue();
                    }
                }

                // Upgrade dialogues add a table. The old Waste, Upkeep and prospects stored in the
                // dialogue are set against the technology's current values in a larger font.
                // Values are coloured by intensityColor(1 − value / 10), so 0 is green and 10 is
                // red.
                if (activeDialogue is UpgradeDialogue)
                {
                    UpgradeDialogue myDialogue = (UpgradeDialogue)activeDialogue;
                    //Row and column headers
                    spriteBatch.DrawString(menuFont, "OLD:",
                        new Vector2(480, 370), Color.White);
                    spriteBatch.DrawString(menuFontLarge, "NEW:",
                        new Vector2(480, 400), Color.White);
                    spriteBatch.DrawString(menuFont, "WASTE:",
                        new Vector2(550, 340), Color.White);
                    spriteBatch.DrawString(menuFont, "UPKEEP:",
                        new Vector2(630, 340), Color.White);
                    spriteBatch.DrawString(menuFont, "PROSPECTS:",
                        new Vector2(710, 340), Color.White);
                    //The old values
                    spriteBatch.DrawString(menuFont, myDialogue.WasteRate.ToString("f1"),
                        new Vector2(550, 370), intensityColor(1.0 - (myDialogue.WasteRate / 10.0)));
                    spriteBatch.DrawString(menuFont, myDialogue.CostRate.ToString("f1"),
                        new Vector2(630, 370), intensityColor(1.0 - (myDialogue.CostRate / 10.0)));
                    //Old prospects
                    if (myDialogue.OldProspects == ResearchProspects.Bad)
                    {
                        spriteBatch.DrawString(menuFont, "Bad",
                            new Vector2(710, 370), intensityColor(0.0), 0, Vector2.Zero, 0.9f, SpriteEffects.None, 0);
                    }
                    else if (myDialogue.OldProspects == ResearchProspects.Average)
                    {
                        spriteBatch.DrawString(menuFont, "Regular",
                            new Vector2(710, 370), intensityColor(0.5), 0, Vector2.Zero, 0.9f, SpriteEffects.None, 0);
                    }
                    else
                    {
                        spriteBatch.DrawString(menuFont, "Good",
                            new Vector2(710, 370), intensityColor(1.0), 0, Vector2.Zero, 0.9f, SpriteEffects.None, 0);
                    }


                    //The new values
                    spriteBatch.DrawString(menuFontLarge, myDialogue.AssociatedTech.WasteRate.ToString("f1"),
                        new Vector2(550, 400), intensityColor(1.0 - (myDialogue.AssociatedTech.WasteRate / 10.0)));
                    spriteBatch.DrawString(menuFontLarge, myDialogue.AssociatedTech.CostRate.ToString("f1"),
                        new Vector2(630, 400), intensityColor(1.0 - (myDialogue.AssociatedTech.CostRate / 10.0)));
                    if (myDialogue.AssociatedTech.Prospects == ResearchProspects.Bad)
                    {
                        spriteBatch.DrawString(menuFontLarge, "Bad",
                            new Vector2(710, 400), intensityColor(0.0), 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0);

                    }
                    else if (myDialogue.AssociatedTech.Prospects == ResearchProspects.Average)
                    {
                        spriteBatch.DrawString(menuFontLarge, "Regular",
                            new Vector2(710, 400), intensityColor(0.5), 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
                    }
                    else
                    {
                        spriteBatch.DrawString(menuFontLarge, "Good",
                            new Vector2(710, 400), intensityColor(1.0), 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
                    }
                }
            }

        }

        /// <summary>
        /// Manages the updating and display of the interface squares.
        /// </summary>
        private void DrawInterface(SpriteBatch spriteBatch, GameTime gameTime)
        {
            //Draw technology info
            spriteBatch.DrawString(menuHeadlineFont, "TECHNOLOGIES",
                new Vector2(1135, 30), Color.Lime, 0, menuHeadlineFont.MeasureString(
                "TECHNOLOGIES") / 2, 1.0f, SpriteEffects.None, 0);
            // Draws the technology list, the left reports, BUILD and SELL, the current mode's
            // preview and hint, effects, the help bar and the help overlay. tutorialDisplayStage
            // thresholds decide which parts appear. helpString is set here for hovered controls,
            // after DrawGame's base hint and before it is drawn at the end.
            foreach (Technology tech in techs)
            {
                //Draw in the buttons
                TechButton myButton = tech.MyButton;
                if (tutorialDisplayStage > 3)
                {
                    // Level 0 technologies show as a gray button with the unknown icon;
                    // UpdateInterface does not let them be selected.
                    if (tech.Level == 0)
                    {
                        spriteBatch.Draw(grayButton, myButton.Position, Color.White);
                        spriteBatch.Draw(unknownIcon, myButton.Position + new Vector2(7, 7), Color.White);
                    }
                    else
                    {
                        spriteBatch.Draw(myButton.CurrentTexture, myButton.Position, Color.White);

                        // The hover highlight and hint appear only when no dialogue or help screen
                        // is up and the mode allows selection, following the click rules in
                        // UpdateInterface.
                        if (activeDialogue == null && myButton.mouseIsOver())
                        {
                            if (gameState == GameState.Regular || gameState == GameState.Building)
                            {
                                if (helpMode == false)
                                {
                                    if (tech.Active)
                                    {
                                        helpString = "This is your currently selected technology.";
                                    }
                                    else
                                    {
                                        helpString = "Click on the tech icon to select this technology" +
                                    " for building.";
                                        if (mouse.LeftButton == ButtonState.Pressed)
                                        {
                                            spriteBatch.Draw(roundSquareHighlight,
                                                new Rectangle((int)myButton.Position.X, (int)myButton.Position.Y,
                                                    (int)myButton.Size.X, (int)myButton.Size.Y),
                                                    Color.Black);
                                        }
                                        else
                                        {
                                            spriteBatch.Draw(roundSquareHighlight,
                                                new Rectangle((int)myButton.Position.X, (int)myButton.Position.Y,
                                                    (int)myButton.Size.X, (int)myButton.Size.Y),
                                                    Color.White);
                                        }
                                    }
                                }
                            }
                        }

                        spriteBatch.Draw(myButton.Icon, myButton.Position + new Vector2(7, 7), Color.White);
                    }

                    // The type label under the icon, coloured to match the plant colours on the
                    // map.
                    if (tech.Type == TechType.Dirty)
                    {
                        spriteBatch.DrawString(menuFont, "Dirty", myButton.Position + new Vector2(37, 85),
                            new Color(175, 0, 0), 0, menuFont.MeasureString("Dirty") / 2, 1.0f, SpriteEffects.None, 0);
                    }
                    else if (tech.Type == TechType.Efficient)
                    {
                        spriteBatch.DrawString(menuFont, "Efficient", myButton.Position + new Vector2(37, 85),
                            Color.Goldenrod, 0, menuFont.MeasureString("Efficient") / 2, 1.0f, SpriteEffects.None, 0);
                    }
                    else
                    {
                        spriteBatch.DrawString(menuFont, "Clean", myButton.Position + new Vector2(37, 85),
                            Color.Green, 0, menuFont.MeasureString("Clean") / 2, 1.0f, SpriteEffects.None, 0);
                    }
                }
                // Research buttons appear from step 13 on. Their hint and highlight follow the
                // rule that research clicks count only in Regular mode.
                if (tutorialDisplayStage > 12)
                {
                    //Draw research buttons
                    for (int i = 0; i < tech.ResearchButtons.Count; i++)
                    {
                        ResearchButton button = tech.ResearchButtons[i];
                        spriteBatch.Draw(button.CurrentTexture, button.Position, Color.White);
                        if (button.mouseIsOver() && activeDialogue == null && gameState == GameState.Regular
                            && helpMode == false)
                        {
                            // The button at index i stands for research speed i and is compared
                            // against ResearchingLevel.
                            if (tech.ResearchingLevel == i)
                            {
                                helpString = "You are currently researching the technology at this speed.";
                            }
                            else
                            {
                                helpString = "Click on this research button to research the technology at this speed.";
                                if (mouse.LeftButton == ButtonState.Pressed)
                                {
                                    spriteBatch.Draw(roundSquareHighlight,
                                        new Rectangle((int)button.Position.X, (int)button.Position.Y,
                                            (int)button.Size.X, (int)button.Size.Y),
                                            Color.Black);
                                }
                                else
                                {
                                    spriteBatch.Draw(roundSquareHighlight,
                                        new Rectangle((int)button.Position.X, (int)button.Position.Y,
                                            (int)button.Size.X, (int)button.Size.Y),
                                            Color.White);
                                }
                            }
                        }
                        spriteBatch.Draw(button.Icon, button.Position, Color.White);
                    }
                    // The progress bar is 163 pixels wide at full ResearchProgress, so 0.5 fills
                    // 81 pixels.
                    int progress = (int)((tech.ResearchProgress) * 163);
                    spriteBatch.Draw(blankPixel, new Rectangle((int)myButton.Position.X + 86, (int)myButton.Position.Y + 86,
                        progress, 7),
                        Color.White);
                    spriteBatch.Draw(researchProgressBarTex, new Vector2(myButton.Position.X + 85, myButton.Position.Y + 85),
                    Color.White);
                }
                //Draw the other text
                if (tutorialDisplayStage > 3)
                {
                    // The technology's name and level, drawn from step 4 on.
                    spriteBatch.DrawString(menuFontLarge, tech.NameAndLevel,
                        myButton.Position + new Vector2(80, -5), Color.White);
                }
                // Waste and Upkeep are coloured by intensityColor(1 − value / 10); a value of 2.0
                // gives 0.8, a green-yellow.
                if (tech.Level != 0 && tutorialDisplayStage > 6)
                {
                    spriteBatch.DrawString(menuFont, "Waste: " + tech.WasteRate.ToString("f1"),
                        myButton.Position + new Vector2(78, 20), intensityColor(1.0 - (tech.WasteRate / 10.0)));
                    spriteBatch.DrawString(menuFont, "Upkeep: " + tech.CostRate.ToString("f1"),
                        myButton.Position + new Vector2(168, 20), intensityColor(1.0 - (tech.CostRate / 10.0)));
                    // Prospects appear from step 15: Bad, Regular and Good use intensityColor 0,
                    // 0.5 and 1, that is red, yellow and green.
                    if (tutorialDisplayStage > 14)
                    {
                        if (tech.Prospects == ResearchProspects.Bad)
                        {
                            spriteBatch.DrawString(menuFont, "Bad Prospects", myButton.Position + new Vector2(168, 48),
                            intensityColor(0.0), 0, menuFont.MeasureString("Bad Prospects") / 2, 1.0f, SpriteEffects.None, 0);
                        }
                        else if (tech.Prospects == ResearchProspects.Average)
                        {
                            spriteBatch.DrawString(menuFont, "Regular Prospects", myButton.Position + new Vector2(168, 48),
                                intensityColor(0.5), 0, menuFont.MeasureString("Regular Prospects") / 2, 1.0f,
                                SpriteEffects.None, 0);
                        }
                        else
                        {
                            spriteBatch.DrawString(menuFont, "Good Prospects", myButton.Position + new Vector2(168, 48),
                                intensityColor(1.0), 0, menuFont.MeasureString("Good Prospects") / 2, 1.0f, SpriteEffects.None, 0);
                        }
                    }
                }
            }


            //Draw the reports on your finances & waste management
            if (tutorialDisplayStage > 2)
            {
                // The left report panel, shown from tutorial step 3: time, waste with its
                // per-second trend, and cash.
                spriteBatch.DrawString(menuHeadlineFont, "TIME:", new Vector2(20, 15), Color.White);
                spriteBatch.DrawString(menuHeadlineFont, ((int)secondsLeft) + "",
                    new Vector2(150, 15), Color.White);
                spriteBatch.DrawString(menuHeadlineFont, "WASTE:", new Vector2(20, 67), Color.Red);
                spriteBatch.DrawString(menuHeadlineFont, playerWaste.ToString("f0"), new Vector2(150, 67), Color.Red);
                spriteBatch.DrawString(menuFontLarge, "+" + currentWasteChangeRate.ToString("f1") + "/sec",
                    new Vector2(150, 107), Color.Red);
                spriteBatch.DrawString(menuHeadlineFont, "CASH:", new Vector2(20, 145), Color.White);
                spriteBatch.DrawString(menuHeadlineFont, "$" + (int)playerMoney, new Vector2(150, 145), Color.White);
            }
            // The plus sign is added only for a zero or positive rate; negative values already
            // carry a minus from ToString.
            string symbol = "";
            if (currentCashChangeRate >= 0)
            {
                symbol = "+";
            }

            // The cash trend is green when zero or rising and red when falling, centred at x 140
            // at 1.5 scale.
            if (tutorialDisplayStage > 15)
            {
                Color myColor = Color.Lime;
                if (currentCashChangeRate < 0)
                {
                    myColor = Color.Red;
                }
                spriteBatch.DrawString(menuFontLarge, symbol + currentCashChangeRate.ToString("f1") + "/sec",
                    new Vector2(140, 215), myColor, 0, menuFontLarge.MeasureString(symbol + currentCashChangeRate.ToString("f1")
                    + "/sec") / 2, 1.5f, SpriteEffects.None, 0);
            }

            if (tutorialDisplayStage > 11)
            {
                // Income line from step 12: the summed whole units of city need times the income
                // rate.
                spriteBatch.DrawString(menuFontLarge, "Income:", new Vector2(25, 240), Color.White);
                symbol = "";
                if (incomeRatePerSecond >= 0)
                {
                    symbol = "+";
                }
                int totalPowerNeeds = 0;
                foreach (City myCity in cities)
                {
                    totalPowerNeeds += (int)myCity.PowerNeeds;
                }
                // The sum uses the same integer truncation as the income itself, so a city at 1.99
                // still counts as 1.
                spriteBatch.DrawString(menuFontLarge, symbol + (incomeRatePerSecond * totalPowerNeeds).ToString("f1"),
                    new Vector2(150, 240), Color.Lime);
                spriteBatch.DrawString(menuFont, totalPowerNeeds.ToString("f0") + " * 5.0",
                    new Vector2(170, 265), Color.Lime);
            }

            if (tutorialDisplayStage > 15)
            {
                // Upkeep and research breakdown from step 16. Research is summed per update (cost
                // / 60) and multiplied back to per second for display.
                spriteBatch.DrawString(menuFontLarge, "Upkeep:", new Vector2(25, 290), Color.White);
                double totalCost = 0;
                foreach (PowerPlant plant in plants)
                {
                    totalCost += plant.Upkeep;
                }
                spriteBatch.DrawString(menuFontLarge, "-" + totalCost.ToString("f1"),
                    new Vector2(150, 290), Color.Red);

                spriteBatch.DrawString(menuFontLarge, "Research:",
                    new Vector2(25, 330), Color.White);
                double totalResearch = 0;
                int idx = 0;
                foreach (Technology myTech in techs)
                {
                    double localCost = 0.0;
                    if (myTech.ResearchingLevel > 0)
                    {
                        localCost = researchCostLevels[myTech.ResearchingLevel] / 60.0;
                        totalResearch += localCost;
                        // Colour comes from (10 − cost) / 20. Level 1 costs 1 and gives 0.45, an
                        // orange. Level 3 costs 10 and gives 0, red. Technologies not being
                        // researched are listed in white.
                        double intensityRatio = (10.0 - researchCostLevels[myTech.ResearchingLevel]) / 20.0;
                        spriteBatch.DrawString(menuFont, myTech.Name + ": " + (localCost * -60).ToString("f1"),
                            new Vector2(40, 360 + 20 * idx), intensityColor(intensityRatio));
                    }
                    else
                    {
                        spriteBatch.DrawString(menuFont, myTech.Name,
                            new Vector2(40, 360 + 20 * idx), Color.White);
                    }
                    idx++;
                }
                spriteBatch.DrawString(menuFontLarge, "-" + (totalResearch * 60).ToString("f1"),
                    new Vector2(150, 330), Color.Red);
            }

            if (tutorialDisplayStage > 3)
            {
                // BUILD looks enabled when the mode is not Selling, a technology is chosen, and
                // play is not Recapitalizing.
                if (gameState != GameState.Selling && activeTech != null && pauseState != PauseState.Recapitalizing)
                {
                    spriteBatch.Draw(buildButtonOn, new Vector2(15, 510), Color.White);
                }
                else
                {
                    spriteBatch.Draw(buildButtonOff, new Vector2(15, 510), Color.White);
                }
                // The hover hint and highlight use the BUILD box, 15–265 by 510–560.
                if (mouse.X < 265 && mouse.X > 15 && mouse.Y < 560 && mouse.Y > 510
                    && gameState != GameState.Selling && activeTech != null &&
                    gameState != GameState.Building && gameState != GameState.EndGame && helpMode == false
                        && activeDialogue == null && pauseState != PauseState.Recapitalizing)
                {
                    helpString = "Click on the BUILD button to build a power plant with the selected technology.";
                    if (mouse.LeftButton == ButtonState.Pressed)
                    {
                        spriteBatch.Draw(roundSquareHighlight, new Rectangle(15, 510, 250, 50),
                            Color.Black);
                    }
                    else
                    {
                        spriteBatch.Draw(roundSquareHighlight, new Rectangle(15, 510, 250, 50),
                            Color.White);
                    }
                }
                spriteBatch.DrawString(menuFontLarge, "BUILD", new Vector2(140, 536), Color.Black, 0, menuFontLarge.MeasureString("BUILD") / 2, 1.9f, SpriteEffects.None, 0);

            }
            if (tutorialDisplayStage > 11)
            {
                // SELL looks enabled in Regular or Selling mode when at least one plant exists.
                if ((gameState == GameState.Selling || gameState == GameState.Regular) && plants.Count > 0)
                {
                    spriteBatch.Draw(buildButtonOn, new Vector2(15, 570), Color.White);
                }
                else
                {
                    spriteBatch.Draw(buildButtonOff, new Vector2(15, 570), Color.White);
                }
                if (mouse.X < 265 && mouse.X > 15 && mouse.Y < 620 && mouse.Y > 570
                     && gameState == GameState.Regular && plants.Count > 0 && gameState != GameState.EndGame && helpMode == false
                        && activeDialogue == null)
                {
                    helpString = "Click on the SELL button to sell a power plant for some extra cash.";
                    if (mouse.LeftButton == ButtonState.Pressed)
                    {
                        spriteBatch.Draw(roundSquareHighlight, new Rectangle(15, 570, 250, 50),
                            Color.Black);
                    }
                    else
                    {
                        spriteBatch.Draw(roundSquareHighlight, new Rectangle(15, 570, 250, 50),
                            Color.White);
                    }
                }
                spriteBatch.DrawString(menuFontLarge, "SELL", new Vector2(140, 596), Color.Black, 0, menuFontLarge.MeasureString("SELL") / 2, 1.9f, SpriteEffects.None, 0);

            }

            if (gameState == GameState.Building && helpMode == false)
            {
                // Building mode draws the hint, the cursor preview, cost and terrain text, and a
                // dimming veil over every technology row except the active one.
                helpString = "Click on a valid spot to build the power plant there, or right click to cancel.";
                Color tempColor;
                if (activeTech.Type == TechType.Dirty)
                {
                    tempColor = Color.Red;
                }
                else if (activeTech.Type == TechType.Efficient)
                {
                    tempColor = Color.Yellow;
                }
                else
                {
                    tempColor = Color.Lime;
                }
                // The preview turns gray wherever validBuildingPlace would refuse a click, so what
                // the player sees matches the placement rule.
                if (!validBuildingPlace((int)cursorPos.X - 280, (int)cursorPos.Y,
                    activeTech.PreferredTerrain))
                {
                    tempColor = Color.Gray;
                }
                //Plant preview under the cursor, grayed out where building isn't allowed
                if (activeDialogue == null)
                {
                    // The preview is centred on the cursor, with a small white dot marking the
                    // exact point tested. It is hidden while a dialogue is up.
                    spriteBatch.Draw(powerPlantTex, cursorPos, null, tempColor, 0,
                        new Vector2(15, 15), 1.0f, SpriteEffects.None, 0);
                    spriteBatch.Draw(activeTech.Icon,
                        new Rectangle((int)(cursorPos.X - 13), (int)(cursorPos.Y - 13), 26, 26), new Color(0, 0, 0, 128));
                    spriteBatch.Draw(blankPixel, new Rectangle((int)(cursorPos.X) - 1, (int)(cursorPos.Y) - 1, 2, 2),
                        Color.White);
                }
                if (tutorialDisplayStage > 4)
                {
                    spriteBatch.DrawString(menuFontLarge, "Power plant cost: ", new Vector2(15, 625), Color.White);
                    // The price shown is CostRate × 10, for the plant alone; the connector cost is
                    // shown only in Connecting.
                    spriteBatch.DrawString(menuFontLarge, "$" + (activeTech.CostRate * 10).ToString("f1"),
                        new Vector2(208, 625), Color.Red);
                    spriteBatch.DrawString(menuFont, "plus grid connection cost", new Vector2(40, 650), Color.White);

                    if (activeTech.PreferredTerrain == TerrainType.Regular)
                    {
                        spriteBatch.DrawString(menuFont, "You must build on regular terrain.", new Vector2(15, 680), Color.White);
                    }
                    else if (activeTech.PreferredTerrain == TerrainType.River)
                    {
                        spriteBatch.DrawString(menuFont, "You must build on a river.", new Vector2(35, 680), Color.White);
                    }
                    else
                    {
                        spriteBatch.DrawString(menuFont, "You must build on mountains.", new Vector2(25, 680), Color.White);
                    }
                }

                //Highlight other selected squares
                foreach (Technology tech in techs)
                {
                    // A white veil covers the active technology's row and a dark one covers the
                    // others.
                    Color bkColor = new Color(0, 0, 0, 100);
                    if (tech.Active)
                    {
                        bkColor = new Color(255, 255, 255, 100);
                    }
                    spriteBatch.Draw(roundSquareHighlight, new Rectangle(
                            (int)tech.MyButton.Position.X - 5, (int)tech.MyButton.Position.Y - 5,
                            280, 100), bkColor);
                }
            }
            else if (gameState == GameState.Connecting && helpMode == false)
            {
                // Connecting mode draws the half-transparent plant at its placed spot, the preview
                // connector, and a price box under the cursor. The box lists plant, grid and total
                // costs; the total is the amount tested against playerMoney.
                helpString = "Click on a city to connect it to the new power plant, or right click to cancel.";
                Color tempColor;
                if (activeTech.Type == TechType.Dirty)
                {
                    tempColor = Color.Red;
                }
                else if (activeTech.Type == TechType.Efficient)
                {
                    tempColor = Color.Yellow;
                }
                else
                {
                    tempColor = Color.Lime;
                }
                tempColor.A = 128;
                spriteBatch.Draw(powerPlantTex, builtPlant.Position, null, tempColor, 0,
                    new Vector2(15, 15), 1.0f, SpriteEffects.None, 0);
                spriteBatch.Draw(activeTech.Icon,
                    new Rectangle((int)(builtPlant.Position.X - 13), (int)(builtPlant.Position.Y - 13), 26, 26), tempColor);

                // The preview connector is drawn without the pulsing backdrop that finished
                // connectors get.
                foreach (Vector2 link in buildingConnector.Links)
                {
                    //Draw each piece of the connector along the line to the cursor or city.
                    spriteBatch.Draw(connectorTex,
                        link, null, Color.White,
                        (float)buildingConnector.Rotation,
                        new Vector2(15, 6), 1.0f, SpriteEffects.None, 0);
                }
                if (activeDialogue == null)
                {
                    spriteBatch.Draw(blankPixel, new Rectangle((int)cursorPos.X - 50, (int)cursorPos.Y + 20,
                        100, 65), new Color(50, 50, 50, 175));
                    spriteBatch.DrawString(menuFont, "Plant cost: $" + builtPlant.Cost.ToString("f1"),
                        new Vector2(cursorPos.X - 45, (int)(cursorPos.Y + 25)), Color.White, 0, Vector2.Zero, 0.7f, SpriteEffects.None, 0);
                    spriteBatch.DrawString(menuFont, "Grid cost: $" + (buildingConnector.Length * connectorCostFactor).ToString("f1"),
                        new Vector2(cursorPos.X - 45, (int)(cursorPos.Y + 45)), Color.White, 0, Vector2.Zero, 0.7f, SpriteEffects.None, 0);
                    spriteBatch.DrawString(menuFont, "Total: $" +
                        (buildingConnector.Length * connectorCostFactor + builtPlant.Cost).ToString("f1"),
                        new Vector2(cursorPos.X - 40, (int)(cursorPos.Y + 65)), Color.White, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
                }
                //Highlight other selected squares
                foreach (Technology tech in techs)
                {
                    Color bkColor = new Color(0, 0, 0, 100);
                    if (tech.Active)
                    {
                        bkColor = new Color(255, 255, 255, 100);
                    }
                    spriteBatch.Draw(roundSquareHighlight, new Rectangle(
                            (int)tech.MyButton.Position.X - 5, (int)tech.MyButton.Position.Y - 5,
                            280, 100), bkColor);
                }
                if (tutorialDisplayStage > 4)
                {
                    spriteBatch.DrawString(menuFontLarge, "Power plant cost: ", new Vector2(15, 625), Color.White);
                    spriteBatch.DrawString(menuFontLarge, "$" + (activeTech.CostRate * 10).ToString("f1"),
                        new Vector2(208, 625), Color.Red);
                    spriteBatch.DrawString(menuFont, "plus grid connection cost", new Vector2(40, 650), Color.White);
                    if (activeTech.PreferredTerrain == TerrainType.Regular)
                    {
                        spriteBatch.DrawString(menuFont, "You must build on regular terrain.", new Vector2(15, 680), Color.White);
                    }
                    else if (activeTech.PreferredTerrain == TerrainType.Mountain)
                    {
                        spriteBatch.DrawString(menuFont, "You must build on mountains.", new Vector2(25, 680), Color.White);
                    }
                    else
                    {
                        spriteBatch.DrawString(menuFont, "You must build on a river.", new Vector2(35, 680), Color.White);
                    }
                }
            }
            else if (gameState == GameState.Selling && helpMode == false)
            {
                // Selling mode draws the sell cursor, and either a prompt or the hovered plant's
                // refund with a highlight on that plant.
                helpString = "Click on a power plant to sell it, or right click to cancel.";
                if (activeDialogue == null)
                {
                    spriteBatch.Draw(sellCursorTex, cursorPos, null, Color.White, 0,
                        new Vector2(15, 15), 1.0f, SpriteEffects.None, 0);
                }
                if (sellingPlant == null)
                {
                    spriteBatch.DrawString(menuFontLarge, "Choose a power\n  plant to sell.", new Vector2(50, 625), Color.White);
                }
                else
                {
                    spriteBatch.DrawString(menuFontLarge, "Selling price: ", new Vector2(35, 625), Color.White);
                    spriteBatch.DrawString(menuFontLarge, "$" + sellingPlant.SellPrice.ToString("f1"),
                        new Vector2(200, 625), Color.Lime);
                    spriteBatch.Draw(roundSquareHighlight, new Rectangle((int)(sellingPlant.DrawingPosition.X),
                        (int)(sellingPlant.DrawingPosition.Y), 30, 30), Color.White);
                }
            }
            else if (tutorialDisplayStage > 4)
            {
                // Idle hint in Regular mode, plus a reminder while no technology is chosen.
                spriteBatch.DrawString(menuFont, " Use the above buttons to\ncreate or sell power plants.",
                    new Vector2(40, 625), Color.White);
                if (activeTech == null)
                {
                    spriteBatch.DrawString(menuFont, "Select a technology to begin.",
                        new Vector2(35, 675), Color.White);
                }
            }

            //Apply effects - mainly scrolling text
            foreach (Effect myEffect in effects)
            {
                // Text effects are drawn centred on their current position.
                if (myEffect is TextEffect)
                {
                    TextEffect myText = (TextEffect)myEffect;
                    spriteBatch.DrawString(menuFont, myText.Text,
                        myText.Position, myText.MyColor, 0, menuFont.MeasureString(myText.Text) / 2,
                        1.0f, SpriteEffects.None, 0);
                }
            }

            //Draw help text at the end
            spriteBatch.Draw(helpBarTex, new Vector2(640, 0), null, Color.White,
                0, new Vector2(318, 0), 1.0f, SpriteEffects.None, 0);

            // The help bar is centred at x 640 using an origin of 318, and helpString is drawn
            // last, after every hover override this frame. The help overlay, when open, covers the
            // whole screen.
            spriteBatch.DrawString(menuFont, helpString,
                        new Vector2(640, 20), Color.White, 0, menuFont.MeasureString(helpString) / 2,
                        1.0f, SpriteEffects.None, 0);

            if (helpMode == true)
            {
                //Add help overlay
                spriteBatch.Draw(helpscreenTex, Vector2.Zero, Color.White);
            }
        }
        #endregion

    }
}
