// The host: does the game's and the loader's part. It builds the game's Captain, loads both
// plug-ins the way BepInEx does (Awake when added, Start on the first frame) and boots the game.
using System.Collections;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using KirifujiCaptain;
using NagisaCaptainVoiceover;
using RiskOfOptions;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Object = UnityEngine.Object;

/// <summary>
/// Supplies the Captain's body prefab and SurvivorDef as a content pack. Start subscribes an
/// instance to ContentManager.collectContentPackProviders, and RoR2Application.Boot runs the three
/// steps below in order and copies the pack into the catalogs.
/// </summary>
public class Host : IContentPackProvider
{
    public static readonly string[] RendererNames = { "Captain", "CaptainGunArm", "CaptainHat", "CaptainChestArmor", "CaptainCoat", "CaptainHead", "CaptainUndercoat" };
    /// <summary>
    /// Each path is walked from the model down, and only missing segments are created, so shared
    /// prefixes are made once. The left leg adds 8 bones, the right leg 4 more, the arm 8 and the
    /// head 3, giving 23 bones.
    /// </summary>
    static readonly string[] BonePaths =
    {
        "CaptainArmature/ROOT/base/pelvis/thigh.l/calf.l/foot.l/toe.l",
        "CaptainArmature/ROOT/base/pelvis/thigh.r/calf.r/foot.r/toe.r",
        "CaptainArmature/ROOT/base/stomach/chest/clavicle.r/upper_arm.r/lower_arm.r/hand.r/GripControl.r/thumbIKTarget.r",
        "CaptainArmature/ROOT/base/stomach/chest/neck/head/antenna.2.r",
    };
    public static GameObject BodyPrefab, DisplayPrefab;
    public static SurvivorDef Survivor;

    public string identifier => "RoR2.BaseContent";

    /// <summary>Builds the Captain, loads the plug-ins and boots the game, once a process.</summary>
    public static void Start()
    {
        // Unity's bool conversion of the prefab turns every later call into a no-op, so the
        // Captain and the plug-ins are set up once a process.
        if (BodyPrefab) return;
        BodyPrefab = new GameObject("CaptainBody");
        BodyPrefab.AddComponent<CharacterBody>();
        BodyPrefab.AddComponent<ModelLocator>().modelTransform = BuildModel(BodyPrefab.transform).transform;
        var skills = BodyPrefab.AddComponent<SkillLocator>();
        // The skills sit on the body object itself, because GenericSkill.ExecuteIfReady looks up
        // CharacterBody on its own object.
        skills.secondary = BodyPrefab.AddComponent<GenericSkill>();
        skills.utility = BodyPrefab.AddComponent<GenericSkill>();
        skills.special = BodyPrefab.AddComponent<GenericSkill>();
        // The display prefab gets its own model and SkinDef but no body, and it is never put in
        // the body catalog.
        DisplayPrefab = new GameObject("CaptainDisplay");
        BuildModel(DisplayPrefab.transform);
        Survivor = ScriptableObject.CreateInstance<SurvivorDef>();
        Survivor.bodyPrefab = BodyPrefab;
        Survivor.displayPrefab = DisplayPrefab;
        Addressables.Register("RoR2/Base/Shaders/HGStandard.shader", new Shader { name = "HGStandard" });
        Addressables.Register("RoR2/Base/Captain/Captain.asset", Survivor);
        ContentManager.collectContentPackProviders += add => add(new Host());

        // The PluginInfos entries must exist before the components are added, because
        // BaseUnityPlugin's constructor looks up its own GUID there and a missing key throws.
        Type[] plugins = { typeof(KirifujiCaptainPlugin), typeof(NagisaCaptainVoiceoverPlugin) };
        foreach (Type plugin in plugins)
        {
            var metadata = plugin.GetCustomAttribute<BepInPlugin>();
            Chainloader.PluginInfos[metadata.GUID] = new PluginInfo { Metadata = metadata, Location = plugin.Assembly.Location };
        }
        // RiskOfOptions is listed as loaded, with the assembly that holds ModSettingsManager,
        // though no component of it is created.
        Chainloader.PluginInfos["com.rune580.riskofoptions"] = new PluginInfo
        {
            Metadata = new BepInPlugin("com.rune580.riskofoptions", "RiskOfOptions", "2.8.2"),
            Location = typeof(ModSettingsManager).Assembly.Location,
        };
        foreach (Type plugin in plugins) new GameObject(plugin.Name).AddComponent(plugin);
        // The plug-ins' Start runs in this frame, before Boot. Whatever they subscribe in Awake or
        // Start is therefore in place when Boot collects providers, makes the body catalog
        // available and raises onLoad.
        MonoBehaviour.RunFrame();
        RoR2Application.Boot();
    }

    /// <summary>
    /// Called once for the body and once for the display, so each gets its own mdlCaptain with one
    /// default skin whose rootObject is that model and whose parameters are empty.
    /// </summary>
    static GameObject BuildModel(Transform parent)
    {
        var model = new GameObject("mdlCaptain");
        model.transform.SetParent(parent);
        model.AddComponent<CharacterModel>();
        var defaultSkin = ScriptableObject.CreateInstance<SkinDef>();
        defaultSkin.name = "skinCaptainDefault";
        defaultSkin.rootObject = model;
        defaultSkin.skinDefParams = ScriptableObject.CreateInstance<SkinDefParams>();
        model.AddComponent<ModelSkinController>().skins = new[] { defaultSkin };
        var bones = new List<Transform>();
        foreach (string path in BonePaths)
        {
            Transform bone = model.transform;
            foreach (string name in path.Split('/'))
            {
                Transform child = bone.Find(name);
                // Only bones created here are added, so the list holds each transform once,
                // parents before children.
                if (!child)
                {
                    child = new GameObject(name).transform;
                    child.SetParent(bone);
                    bones.Add(child);
                }
                bone = child;
            }
        }
        foreach (string name in RendererNames)
        {
            var renderer = new GameObject(name).AddComponent<SkinnedMeshRenderer>();
            renderer.transform.SetParent(model.transform);
            // Every renderer gets its own array holding the same 23 bones.
            renderer.bones = bones.ToArray();
        }
        return model;
    }

    /// <summary>
    /// Matches the SkinDef object name, not its nameToken, and gives -1 when no skin matches.
    /// </summary>
    static int SkinIndex(GameObject prefab, string skinName) =>
        Array.FindIndex(prefab.GetComponentInChildren<ModelSkinController>().skins, skin => skin.name == skinName);

    /// <summary>The lobby shows a copy of the display model wearing the chosen skin.</summary>
    public static GameObject ShowInLobby(string skinName)
    {
        var skins = Object.Instantiate(DisplayPrefab).GetComponentInChildren<ModelSkinController>();
        // The index is taken from the prefab, which works because the copy has the same skin list
        // in the same order.
        skins.ApplySkin(SkinIndex(DisplayPrefab, skinName));
        return skins.gameObject;
    }

    /// <summary>Spawns a Captain wearing the chosen skin and runs its first two frames: in the first
    /// the body starts and puts on its skin, in the second what was added to it starts.</summary>
    public static CharacterBody Spawn(string skinName)
    {
        var body = Object.Instantiate(BodyPrefab).GetComponent<CharacterBody>();
        // This is set before the frames run, because the body's Start reads skinIndex to apply the
        // skin.
        body.skinIndex = (uint)SkinIndex(BodyPrefab, skinName);
        MonoBehaviour.RunFrame();
        MonoBehaviour.RunFrame();
        return body;
    }

    /// <summary>Changes a setting the way a player does, through its option in the menu.</summary>
    public static void Set(string key, object value) =>
        ModSettingsManager.options.Single(option => option.entry.Definition.Key == key).entry.BoxedValue = value;

    public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
    {
        yield break;
    }

    public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
    {
        // Boot adds these to BodyCatalog and ContentManager.survivorDefs, and the body's index
        // becomes its position in the catalog.
        args.output.bodyPrefabs.Add(new[] { BodyPrefab });
        args.output.survivorDefs.Add(new[] { Survivor });
        yield break;
    }

    public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
    {
        yield break;
    }
}
