/*
 * Gives a Captain skin voice lines. At startup it loads an embedded asset bundle and the sound
 * bank, creates one network sound event def per voice line, and binds config entries for an on/off
 * switch and keybinds. Each def is wrapped in an NSEInfo that remembers its event name and id, so
 * RefreshNSE can blank or restore every def whenever the switch changes, without removing the defs
 * from the game. After the game loads, OnLoad finds the skin by name, hooks a lobby-select action
 * and applies the current switch state.
 */
using BaseVoiceoverLib;
using NagisaCaptainVoiceover.Components;
using NagisaCaptainVoiceover.Modules;
using R2API;
using RiskOfOptions;
using RiskOfOptions.Options;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Object = System.Object;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx;
using RoR2.ContentManagement;
using RoR2;

namespace NagisaCaptainVoiceover
{
    /// <summary>
    /// The sound API and the voiceover library are hard dependencies and must load first; Risk of
    /// Options only affects load order when it is installed.
    /// </summary>
    [BepInPlugin(ModGuid, ModName, ModVer)]
    [BepInDependency("com.bepis.r2api.sound", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.rune580.riskofoptions", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.Moffein.BaseVoiceoverLib", BepInDependency.DependencyFlags.HardDependency)]
    public class NagisaCaptainVoiceoverPlugin : BaseUnityPlugin
    {
        #region boring bullshit
        public const string ModGuid = "com.Zalbetro.NagisaCaptainVoiceover";
        public const string ModName = "NagisaCaptainVoiceover";
        public const string ModVer = "1.0.0";

        /// <summary>
        /// Static, so once a seasonal lobby line has played, the flag stays set for the rest of the
        /// process and later selections use the regular lobby lines.
        /// </summary>
        public static bool playedSeasonalVoiceline = false;

        /// <summary>
        /// Runs when the class is first initialized; WaitForCompletion blocks until the
        /// Addressables load finishes.
        /// </summary>
        public static SurvivorDef survivorDef = Addressables.LoadAssetAsync<SurvivorDef>("RoR2/Base/Captain/Captain.asset").WaitForCompletion();

        public static ConfigEntry<bool> enableVoicelines;

        public static ConfigEntry<KeyboardShortcut> btnPeroro;
        public static ConfigEntry<KeyboardShortcut> btnGokigenyou;
        public static ConfigEntry<KeyboardShortcut> btnHurt;
        public static ConfigEntry<KeyboardShortcut> btnLaugh;
        public static ConfigEntry<KeyboardShortcut> btnSneeze;
        public static ConfigEntry<KeyboardShortcut> btnEx1;
        public static ConfigEntry<KeyboardShortcut> btnEx2;
        public static ConfigEntry<KeyboardShortcut> btnEx3;
        public static ConfigEntry<KeyboardShortcut> btnExLv1;
        public static ConfigEntry<KeyboardShortcut> btnExLv2;
        public static ConfigEntry<KeyboardShortcut> btnExLv3;
        public static ConfigEntry<KeyboardShortcut> btnThanks;
        public static ConfigEntry<KeyboardShortcut> btnTitle;
        public static ConfigEntry<KeyboardShortcut> btnCommon;
        public static ConfigEntry<KeyboardShortcut> btnYawn;

        public static AssetBundle assetBundle;
        #endregion

        #region New string Sound Code
        /// <summary>
        /// Keeps a def's original event name and id so the def can be silenced by zeroing them and
        /// restored later.
        /// </summary>
        public class NSEInfo
        {
            public NetworkSoundEventDef nse;

            //Original Parameters
            public uint akId = 0;
            /// <summary>
            /// Captured at construction. RegisterNSE sets only eventName before wrapping, so akId
            /// starts at 0 here and is filled in later by ValidateParams.
            /// </summary>
            public string eventName = string.Empty;

            public NSEInfo(NetworkSoundEventDef source)
            {
                this.nse = source;
                this.akId = source.akId;
                this.eventName = source.eventName;
            }

            /// <summary>
            /// A zero id and an empty name leave the def registered but with no event to play, so
            /// code holding a reference to it needs no change.
            /// </summary>
            private void DisableSound()
            {
                this.nse.akId = 0;
                this.nse.eventName = string.Empty;
            }

            private void EnableSound()
            {
                this.nse.akId = this.akId;
                this.nse.eventName = this.eventName;
            }

            /// <summary>
            /// First fills any stored value that is still unset from the live def, then applies the
            /// switch. This order matters: the fill must run before DisableSound, or it would read
            /// back the blanked values. For example, a def created with akId 0 whose akId later
            /// becomes N stores N on the first call. Disabling then sets the def to 0, and
            /// re-enabling restores N.
            /// </summary>
            public void ValidateParams()
            {
                if (this.akId == 0) this.akId = this.nse.akId;
                // Compared with string.Empty, so a stored empty name is refilled from whatever the
                // def currently holds.
                if (this.eventName == string.Empty) this.eventName = nse.eventName;

                if (!NagisaCaptainVoiceoverPlugin.enableVoicelines.Value)
                {
                    DisableSound();
                }
                else
                {
                    EnableSound();
                }
            }
        }

        public static List<NSEInfo> nseList = new List<NSEInfo>();
        #endregion

        #region Base Functions
        /// <summary>
        /// Order matters here. PluginInfo must be set before SoundBanks.Init, because the bank path
        /// comes from it. The defs must be registered before the content pack copies the static
        /// list. enableVoicelines must be bound before OnLoad calls RefreshNSE, because
        /// ValidateParams reads its value.
        /// </summary>
        public void Awake()
        {
            Files.PluginInfo = Info;

            RoR2Application.onLoad += OnLoad;

            // Content. not useful, but needed to make NSE.
            new Modules.Content().Initialize();

            // The bundle is embedded in this assembly under this resource name. Here it only
            // supplies the options menu icon.
            using (var bundleStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("NagisaCaptainVoiceover.nagisacaptainvoiceoverbundle"))
            {
                assetBundle = AssetBundle.LoadFromStream(bundleStream);
            }

            // load the soundbank
            Modules.SoundBanks.Init();

            InitNSE();

            // The switch defaults to on. SettingChanged fires on each change of the value,
            // including changes made from the options menu, so the defs are revalidated at once.
            enableVoicelines = Config.Bind<bool>(new ConfigDefinition("Settings", "Enable Voicelines"), true, new ConfigDescription("Enable voicelines when using the Nagisa Captain Skin."));
            enableVoicelines.SettingChanged += this.EnableVoicelines_SettingChanged;
            // Empty shortcuts leave every keybind unassigned until the user sets one.
            btnHurt = Config.Bind<KeyboardShortcut>("Keybinds", "Hurt", KeyboardShortcut.Empty);
            btnThanks = Config.Bind<KeyboardShortcut>("Keybinds", "Thanks", KeyboardShortcut.Empty);
            btnCommon = Config.Bind<KeyboardShortcut>("Keybinds", "Common Skill", KeyboardShortcut.Empty);
            btnSneeze = Config.Bind<KeyboardShortcut>("Keybinds", "Sneeze", KeyboardShortcut.Empty);
            btnLaugh = Config.Bind<KeyboardShortcut>("Keybinds", "Laugh", KeyboardShortcut.Empty);
            btnYawn = Config.Bind<KeyboardShortcut>("Keybinds", "Yawn", KeyboardShortcut.Empty);
            btnGokigenyou = Config.Bind<KeyboardShortcut>("Keybinds", "Gokigenyou", KeyboardShortcut.Empty);
            btnTitle = Config.Bind<KeyboardShortcut>("Keybinds", "Blue Archive", KeyboardShortcut.Empty);
            btnEx1 = Config.Bind<KeyboardShortcut>("Keybinds", "EX 1", KeyboardShortcut.Empty);
            btnEx2 = Config.Bind<KeyboardShortcut>("Keybinds", "EX 2", KeyboardShortcut.Empty);
            btnEx3 = Config.Bind<KeyboardShortcut>("Keybinds", "EX 3", KeyboardShortcut.Empty);
            btnExLv1 = Config.Bind<KeyboardShortcut>("Keybinds", "EX Level 1", KeyboardShortcut.Empty);
            btnExLv2 = Config.Bind<KeyboardShortcut>("Keybinds", "EX Level 2", KeyboardShortcut.Empty);
            btnExLv3 = Config.Bind<KeyboardShortcut>("Keybinds", "EX Level 3", KeyboardShortcut.Empty);
            btnPeroro = Config.Bind<KeyboardShortcut>("Keybinds", "Peroro", KeyboardShortcut.Empty);
            // The compat method runs only when Risk of Options is loaded, so its types are never
            // needed otherwise.
            if (Chainloader.PluginInfos.ContainsKey("com.rune580.riskofoptions"))
            {
                RiskOfOptionsCompat();
            }
        }

        /// <summary>
        /// Runs after the game's catalogs are loaded, so the body and skin lookups can succeed
        /// here.
        /// </summary>
        private void OnLoad()
        {
            SkinDef skinDef = null;
            // Scans Captain's skins for one whose asset name matches exactly; the first match is
            // used.
            foreach (SkinDef skin in SkinCatalog.FindSkinsForBody(BodyCatalog.FindBodyIndex("CaptainBody")))
            {
                if (skin.name == "DefKirifujiCaptain")
                {
                    skinDef = skin;
                    break;
                }
            }

            // A null result means no skin had that name. No voiceover is registered then, but
            // RefreshNSE below still runs.
            if (!skinDef)
            {
                Debug.LogError("NagisaCaptainVoiceover: Nagisa Captain SkinDef not found. Voicelines will not work!");
            }
            else
            {
                //Register Captain since the Lobby Action should only run if the Nagisa Skin is on
                VoiceoverInfo voiceoverInfo = new VoiceoverInfo(typeof(NagisaCaptainVoiceoverComponent), skinDef, "CaptainBody");

                //Lobby Sounds
                //Don't need local sounds, as that is handled by the prefabs that inherit the voiceline component.
                voiceoverInfo.selectActions += NagisaCaptainSelect;
            }

            // Applies the switch to every def once at load, whether or not the skin was found.
            RefreshNSE();
        }

        #region Sounds
        /// <summary>
        /// Lobby select action for the skin. It does nothing when voice lines are disabled.
        /// </summary>
        private void NagisaCaptainSelect(GameObject mannequinObject)
        {
            if (!enableVoicelines.Value) return;

            bool skip = false;

            if (!playedSeasonalVoiceline)
            {
                // Each seasonal check matches its own days, so at most one seasonal line plays.
                // Any match also sets skip, which suppresses the regular line for this selection.
                if (DateTime.Today.Month == 1 && DateTime.Today.Day == 1 || DateTime.Today.Month == 12 && DateTime.Today.Day == 31)
                {
                    Util.PlaySound("Play_NagisaCaptain_Lobby_Newyear", mannequinObject);
                    skip = true;
                }

                if (DateTime.Today.Month == 7 && DateTime.Today.Day == 4)
                {
                    Util.PlaySound("Play_NagisaCaptain_Lobby_bday", mannequinObject);
                    skip = true;
                }

                if (DateTime.Today.Month == 10 && (DateTime.Today.Day == 30 || DateTime.Today.Day == 31))
                {
                    Util.PlaySound("Play_NagisaCaptain_Lobby_Halloween", mannequinObject);
                    skip = true;
                }

                if (DateTime.Today.Month == 12 && (DateTime.Today.Day == 24 || DateTime.Today.Day == 25))
                {
                    Util.PlaySound("Play_NagisaCaptain_Lobby_xmas", mannequinObject);
                    skip = true;
                }

                // The flag is set only when a seasonal line actually played, so on other days each
                // selection checks again.
                if (skip)
                {
                    playedSeasonalVoiceline = true;
                }
            }

            if (!skip)
            {
                // CheckRoll with 5 percent and zero luck means about one selection in twenty plays
                // the title line and the rest play the regular lobby line.
                if (Util.CheckRoll(5f, 0f))
                {
                    Util.PlaySound("Play_NagisaCaptain_Title", mannequinObject);
                }
                else
                {
                    Util.PlaySound("Play_NagisaCaptain_Lobby", mannequinObject);
                }
            }
        }
        #endregion

        #region Settings
        /// <summary>
        /// Re-applies the switch to every def, blanking or restoring them in place.
        /// </summary>
        private void EnableVoicelines_SettingChanged(object sender, EventArgs e)
        {
            RefreshNSE();
        }

        /// <summary>
        /// NoInlining keeps the Risk of Options types out of Awake's compiled body, so they are
        /// resolved only when this method actually runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private void RiskOfOptionsCompat()
        {
            ModSettingsManager.AddOption(new CheckBoxOption(enableVoicelines));
            ModSettingsManager.AddOption(new KeyBindOption(btnTitle));
            ModSettingsManager.AddOption(new KeyBindOption(btnThanks));
            ModSettingsManager.AddOption(new KeyBindOption(btnHurt));
            ModSettingsManager.AddOption(new KeyBindOption(btnLaugh));
            ModSettingsManager.AddOption(new KeyBindOption(btnSneeze));
            ModSettingsManager.AddOption(new KeyBindOption(btnYawn));
            ModSettingsManager.AddOption(new KeyBindOption(btnGokigenyou));
            ModSettingsManager.AddOption(new KeyBindOption(btnPeroro));
            ModSettingsManager.AddOption(new KeyBindOption(btnCommon));
            ModSettingsManager.AddOption(new KeyBindOption(btnEx1));
            ModSettingsManager.AddOption(new KeyBindOption(btnEx2));
            ModSettingsManager.AddOption(new KeyBindOption(btnEx3));
            ModSettingsManager.AddOption(new KeyBindOption(btnExLv1));
            ModSettingsManager.AddOption(new KeyBindOption(btnExLv2));
            ModSettingsManager.AddOption(new KeyBindOption(btnExLv3));
            // The icon is loaded from the embedded bundle, so assetBundle must already be set,
            // which Awake does before this call.
            ModSettingsManager.SetModIcon(assetBundle.LoadAsset<Sprite>("Nagisa"));
        }
        #endregion
        #endregion

        #region New Sound Code (NSE)
        /// <summary>
        /// Each call stores the def on the voiceover component and adds it to both the content list
        /// and nseList. All of these calls must run before the content pack is built.
        /// </summary>
        void InitNSE()
        {
            //Title Screen
            NagisaCaptainVoiceoverComponent.nseTitle = RegisterNSE("Play_NagisaCaptain_Title");
            //Organic Voicelines
            NagisaCaptainVoiceoverComponent.nseLaugh = RegisterNSE("Play_NagisaCaptain_Laugh");
            NagisaCaptainVoiceoverComponent.nseSneeze = RegisterNSE("Play_NagisaCaptain_Sneeze");
            NagisaCaptainVoiceoverComponent.nseGokigenyou = RegisterNSE("Play_NagisaCaptain_Gokigenyou");
            //Local Abilities
            NagisaCaptainVoiceoverComponent.nseCommon = RegisterNSE("Play_NagisaCaptain_CommonSkill");
            NagisaCaptainVoiceoverComponent.nseCommon2 = RegisterNSE("Play_NagisaCaptain_CommonSkill_2");
            NagisaCaptainVoiceoverComponent.nseEx1 = RegisterNSE("Play_NagisaCaptain_Ex_1");
            NagisaCaptainVoiceoverComponent.nseEx2 = RegisterNSE("Play_NagisaCaptain_Ex_2");
            NagisaCaptainVoiceoverComponent.nseEx3 = RegisterNSE("Play_NagisaCaptain_Ex_3");
            NagisaCaptainVoiceoverComponent.nseExLv1 = RegisterNSE("Play_NagisaCaptain_Ex_Lv_1");
            NagisaCaptainVoiceoverComponent.nseExLv2 = RegisterNSE("Play_NagisaCaptain_Ex_Lv_2");
            NagisaCaptainVoiceoverComponent.nseExLv3 = RegisterNSE("Play_NagisaCaptain_Ex_Lv_3");
            //Lobby
            NagisaCaptainVoiceoverComponent.nsePeroro = RegisterNSE("Play_NagisaCaptain_Peroro");
            NagisaCaptainVoiceoverComponent.nseThanks = RegisterNSE("Play_NagisaCaptain_Thanks");
            NagisaCaptainVoiceoverComponent.nseHurt = RegisterNSE("Play_NagisaCaptain_Pain");
            NagisaCaptainVoiceoverComponent.nseYawn = RegisterNSE("Play_NagisaCaptain_Yawn");
        }

        /// <summary>
        /// Only eventName is set here; akId keeps its default, which is why NSEInfo reads it again
        /// in ValidateParams.
        /// </summary>
        NetworkSoundEventDef RegisterNSE(string eventName)
        {
            NetworkSoundEventDef instance = ScriptableObject.CreateInstance<NetworkSoundEventDef>();
            instance.eventName = eventName;
            // Adding to the static list is what gets the def into the content pack. A def added
            // after static content loads is left out.
            Modules.Content.networkSoundEventDefs.Add(instance);

            nseList.Add(new NSEInfo(instance));

            return instance;
        }

        /// <summary>
        /// Iterates every def ever registered. The defs stay registered and are only emptied or
        /// restored, so nothing has to be added or removed elsewhere when the switch changes.
        /// </summary>
        public void RefreshNSE()
        {
            //This should make it so you don't have to manually remove NetworkSoundEventDefs from LocalUserManager playerVoiceSet if voicelines are disabled.
            foreach (NSEInfo nseInfo in nseList)
            {
                nseInfo.ValidateParams();
            }
        }
        #endregion
    }
}
