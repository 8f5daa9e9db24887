/*
 * xUnit tests for the NagisaCaptainVoiceover plug-in cover what its start-up registers, how it
 * finds the Kirifuji skin and ties a voice component to CaptainBody, and when lines play. Sounds
 * are observed in the text that Game.Output captures, lines of the form "sound <event> on
 * <object>". Tests that change shared state, such as the enable setting, a key bind or a skin
 * array, restore it in finally so the others still see the registered set-up. Speak drives one
 * frame of key input, two skills and a level-up, and collects what one spawned body says.
 */
using BaseVoiceoverLib;
using BepInEx.Configuration;
using NagisaCaptainVoiceover;
using NagisaCaptainVoiceover.Components;
using R2API;
using RiskOfOptions;
using RiskOfOptions.Options;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using Xunit;

public class VoiceTests
{
    const string Skin = "DefKirifujiCaptain";

    /// <summary>
    /// xUnit makes a new instance for each test, so Host.Start runs before each one.
    /// </summary>
    public VoiceTests() => Host.Start();

    static SkinDef[] CaptainSkins => SkinCatalog.FindSkinsForBody(BodyCatalog.FindBodyIndex("CaptainBody"));

    [Fact]
    public void J7_StartUpRegistersSoundsBankBundleAndSettings()
    {
        NetworkSoundEventDef[] sounds = ContentManager.networkSoundEventDefs;
        Assert.Equal(16, sounds.Length);
        Assert.All(sounds, sound => Assert.StartsWith("Play_NagisaCaptain_", sound.eventName));
        // All 16 events carry distinct nonzero ids, so each got its own id.
        Assert.Equal(16, sounds.Select(sound => sound.akId).Where(id => id != 0).Distinct().Count());
        Assert.Same(NagisaCaptainVoiceoverComponent.nseTitle, sounds.Single(sound => sound.eventName == "Play_NagisaCaptain_Title"));
        Assert.Single(SoundAPI.SoundBanks.banks);
        Assert.NotNull(NagisaCaptainVoiceoverPlugin.assetBundle);
        Assert.True(NagisaCaptainVoiceoverPlugin.enableVoicelines.Value);
        var binds = typeof(NagisaCaptainVoiceoverPlugin).GetFields().Where(f => f.FieldType == typeof(ConfigEntry<KeyboardShortcut>));
        // OfType drops null field values, and the 15 remaining bind entries must all use different
        // keys.
        Assert.Equal(15, binds.Select(f => f.GetValue(null)).OfType<ConfigEntry<KeyboardShortcut>>().Select(e => e.Definition.Key).Distinct().Count());
    }

    [Fact]
    public void J8_OptionsMenuHoldsTheSettingTheKeyBindsAndTheIcon()
    {
        Assert.Same(NagisaCaptainVoiceoverPlugin.enableVoicelines, Assert.IsType<CheckBoxOption>(ModSettingsManager.options[0]).entry);
        // Every option after the first is cast to KeyBindOption, so an option of any other kind
        // makes the test throw.
        Assert.Equal(15, ModSettingsManager.options.Skip(1).Cast<KeyBindOption>().Select(option => option.entry).Distinct().Count());
        Assert.Same(NagisaCaptainVoiceoverPlugin.assetBundle.LoadAsset<Sprite>("Nagisa"), ModSettingsManager.icon);
    }

    [Fact]
    public void J9_SkinIsFoundAndTheVoiceRegisteredForCaptainBody()
    {
        VoiceoverInfo info = VoiceoverInfo.registered.Single();
        Assert.Equal(typeof(NagisaCaptainVoiceoverComponent), info.type);
        Assert.Equal("CaptainBody", info.bodyName);
        Assert.Same(CaptainSkins.Single(skin => skin.name == Skin), info.skinDef);
        Assert.NotNull(info.selectActions);
    }

    [Fact]
    public void J9_WithoutTheSkinTheErrorIsLoggedAndNothingRegistered()
    {
        ModelSkinController controller = Host.BodyPrefab.GetComponentInChildren<ModelSkinController>();
        SkinDef[] skins = controller.skins;
        // Filtering into a new array keeps the saved one intact for the restore in finally.
        controller.skins = skins.Where(skin => skin.name != Skin).ToArray();
        string log;
        try
        {
            log = Game.Output(() => RoR2Application.onLoad());
        }
        finally
        {
            controller.skins = skins;
        }
        Assert.Contains("Nagisa Captain SkinDef not found", log);
        // This is still the single registration made at start-up; rerunning onLoad without the
        // skin adds none.
        Assert.Single(VoiceoverInfo.registered);
    }

    [Fact]
    public void J10_SelectingTheSkinInTheLobbyGreetsWithAHolidayLineOnlyOnce()
    {
        string[] holidays = { "Lobby_Newyear", "Lobby_bday", "Lobby_Halloween", "Lobby_xmas" };
        string[] greetings = holidays.Concat(new[] { "Lobby", "Title" }).Select(line => $"sound Play_NagisaCaptain_{line} on mdlCaptain").ToArray();
        Assert.Contains(Game.Output(() => Host.ShowInLobby(Skin)).Trim(), greetings);
        // greetings.Skip(holidays.Length) leaves only the Lobby and Title lines, so a second
        // selection must not give a holiday line.
        Assert.Contains(Game.Output(() => Host.ShowInLobby(Skin)).Trim(), greetings.Skip(holidays.Length));
        Assert.Empty(Game.Output(() => Host.ShowInLobby("skinCaptainDefault")));
    }

    [Fact]
    public void J11_TurningVoiceLinesOffMutesEverySoundAndTheGreeting()
    {
        NetworkSoundEventDef[] sounds = ContentManager.networkSoundEventDefs;
        var before = sounds.Select(sound => (sound.akId, sound.eventName)).ToArray();
        Host.Set("Enable Voicelines", false);
        try
        {
            // While the setting is off, every event has id 0 and an empty name; the pairs saved
            // before are compared again after the restore.
            Assert.All(sounds, sound => Assert.Equal((0u, ""), (sound.akId, sound.eventName)));
            Assert.Empty(Game.Output(() => Host.ShowInLobby(Skin)));
        }
        finally
        {
            Host.Set("Enable Voicelines", true);
        }
        Assert.Equal(before, sounds.Select(sound => (sound.akId, sound.eventName)));
    }

    /// <summary>The lines the body says when its Laugh key is pressed, it uses its secondary and
    /// special skills and it levels up.</summary>
    static string[] Speak(CharacterBody body)
    {
        // The stub's Component.name renames the GameObject, so the filter below keeps only the
        // lines played on this body.
        body.name = "Nagisa";
        Host.Set("Laugh", new KeyboardShortcut(KeyCode.F1));
        string said = Game.Output(() =>
        {
            Input.Press(KeyCode.F1);
            // The key pressed just before is visible to the behaviours' Update in this frame and
            // is released when the frame ends.
            MonoBehaviour.RunFrame();
            body.skillLocator.secondary.ExecuteIfReady();
            body.skillLocator.special.ExecuteIfReady();
            GlobalEventManager.OnCharacterLevelUp(body);
        });
        // TrimEntries removes stray carriage returns and spaces; lines played on other objects are
        // dropped.
        return said.Split('\n', StringSplitOptions.TrimEntries).Where(line => line.EndsWith(" on Nagisa")).ToArray();
    }

    [Fact]
    public void J12_CaptainWearingTheSkinSpeaksOnKeyBindSkillAndLevelUp()
    {
        // A body in the default skin gets no voice component at all.
        Assert.Null(Host.Spawn("skinCaptainDefault").GetComponent<NagisaCaptainVoiceoverComponent>());
        Assert.Collection(Speak(Host.Spawn(Skin)),
            line => Assert.Equal("sound Play_NagisaCaptain_Laugh on Nagisa", line),
            line => Assert.Matches("^sound Play_NagisaCaptain_CommonSkill(_2)? on", line),
            line => Assert.Matches("^sound Play_NagisaCaptain_Ex_[123] on", line),
            line => Assert.Matches("^sound Play_NagisaCaptain_Ex_Lv_[123] on", line));
    }

    [Fact]
    public void J12_NothingPlaysInGameWithVoiceLinesOff()
    {
        CharacterBody body = Host.Spawn(Skin);
        Host.Set("Enable Voicelines", false);
        try
        {
            // Even with the key pressed, both skills used and a level-up, the disabled setting
            // must leave nothing said on the body.
            Assert.Empty(Speak(body));
        }
        finally
        {
            Host.Set("Enable Voicelines", true);
        }
    }
}
