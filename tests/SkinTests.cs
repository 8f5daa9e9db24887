/*
 * xUnit tests of the skin the KirifujiCaptain plug-in adds to the Captain body and lobby models,
 * read straight off the prefabs that Host exposes. Each test finds the skin by name on the model's
 * ModelSkinController, then checks its parts: base skin, icon, object activations with their
 * inserted bones, renderers, materials and mesh replacements. Failure cases rerun the plug-in's
 * private builder with the body model broken for a moment and check the captured log. They then
 * restore the skin arrays so later tests still find exactly one Kirifuji skin. The spawn tests
 * check that the additions appear on models that wear the skin.
 */
using System.Reflection;
using KirifujiCaptain;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

public class SkinTests
{
    static ModelSkinController Controller(GameObject prefab) => prefab.GetComponentInChildren<ModelSkinController>();

    /// <summary>
    /// Single throws if the skin is missing or was added twice, so each lookup also checks that the
    /// builder left exactly one copy on that model.
    /// </summary>
    static SkinDef Kirifuji(GameObject prefab) => Controller(prefab).skins.Single(skin => skin.name == "DefKirifujiCaptain");

    /// <summary>
    /// xUnit makes a new instance for each test, so Host.Start runs before every test.
    /// </summary>
    public SkinTests() => Host.Start();

    [Fact]
    public void J1_BodySkinIsBuiltFromTheBundleAndAppended()
    {
        SkinDef skin = Kirifuji(Host.BodyPrefab);
        SkinDefParams parts = skin.skinDefParams;
        Assert.Same(skin, Controller(Host.BodyPrefab).skins.Last());
        Assert.Same(Controller(Host.BodyPrefab).skins[0], skin.baseSkins.Single());
        Assert.Equal("DefKirifujiCaptainIcon", skin.icon.name);
        Assert.Equal(new[] { "thigh.l", "thigh.r", "chest", "head" }, parts.gameObjectActivations.Select(a => a.gameObject.name));
        // These counts add up to 218 (36 + 36 + 25 + 121), the number of bones J6 expects each
        // renderer to gain.
        Assert.Equal(new[] { 36, 36, 25, 121 }, parts.gameObjectActivations.Select(a => a.prefab.GetComponent<InsertBones>().newBones.Count));
        Assert.Equal("hairback", parts.gameObjectActivations[3].prefab.GetComponent<AddDynamicColliders>().pathPairs.Single().path1);
        Assert.Equal(Host.RendererNames, parts.rendererInfos.Select(info => info.renderer.name));
        Assert.Equal(new[] { "Nagisa_mesh", "Nagisa_Original_Weapon" }, parts.meshReplacements.Select(m => m.mesh.name));
        Assert.Empty(parts.lightReplacements);
        Assert.Empty(parts.minionSkinReplacements);
        Assert.Empty(parts.projectileGhostReplacements);
    }

    [Fact]
    public void J2_LobbySkinIsBuiltOnTheDisplayModel()
    {
        SkinDef skin = Kirifuji(Host.DisplayPrefab);
        Assert.Same(Controller(Host.DisplayPrefab).gameObject, skin.rootObject);
        Assert.Same(Controller(Host.DisplayPrefab).skins[0], skin.baseSkins.Single());
        Assert.Equal(4, skin.skinDefParams.gameObjectActivations.Length);
        Assert.All(skin.skinDefParams.rendererInfos, info => Assert.Same(skin.rootObject.transform, info.renderer.transform.parent));
    }

    /// <summary>Runs the plug-in's builder again with the body model broken and gives what it
    /// logs. The body gets no skin; the new lobby skin takes the old one's place, as the plug-in
    /// now holds it.</summary>
    static string BuildWithBrokenBody(Action breakBody, Action mendBody)
    {
        // The arrays are saved before the rerun so the body's can be checked for being the same
        // instance and the lobby's restored afterwards.
        ModelSkinController body = Controller(Host.BodyPrefab), display = Controller(Host.DisplayPrefab);
        SkinDef[] bodySkins = body.skins, displaySkins = display.skins;
        breakBody();
        string log;
        try
        {
            log = Game.Output(() => typeof(KirifujiCaptainPlugin).GetMethod("AddCaptainBodyDefKirifujiCaptainSkin", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
        }
        finally
        {
            // The body is mended in finally, so a builder that throws does not leave the shared
            // prefab broken for the other tests.
            mendBody();
        }
        Assert.Same(bodySkins, body.skins);
        Assert.Equal(displaySkins.Length + 1, display.skins.Length);
        // The rerun left the lobby array one longer. Dropping the old last entry and appending the
        // new one restores the length. For example, 3 skins became 4 and are 3 again here, so
        // Kirifuji stays unique by name.
        display.skins = displaySkins.SkipLast(1).Append(display.skins.Last()).ToArray();
        return log;
    }

    [Fact]
    public void J3_MissingRendererIsReportedAndTheLobbyStillGetsItsSkin()
    {
        // Renaming the hat makes the builder's name lookup fail for the third renderer, element 2.
        Transform hat = Controller(Host.BodyPrefab).transform.Find("CaptainHat");
        string log = BuildWithBrokenBody(() => hat.name = "Missing", () => hat.name = "CaptainHat");
        Assert.Contains("Field causing issue: Renderer Infos, element: 2", log);
        Assert.Contains("There is no renderer with the name \"CaptainHat\"", log);
    }

    [Fact]
    public void J3_MissingSkinControllerIsReportedAndTheLobbyStillGetsItsSkin()
    {
        ModelLocator locator = Host.BodyPrefab.GetComponent<ModelLocator>();
        Transform model = locator.modelTransform;
        // Pointing modelTransform at the armature hands the builder a model without a
        // ModelSkinController.
        string log = BuildWithBrokenBody(() => locator.modelTransform = model.Find("CaptainArmature"), () => locator.modelTransform = model);
        Assert.Contains("because it doesn't have \"ModelSkinController\" component", log);
    }

    [Fact]
    public void J4_SkinNameIsSetEachTimeTheStringsLoad()
    {
        Language.english.LoadStrings();
        Assert.Equal("Kirifuji Nagisa", Language.GetString("DALMERA_SKIN_DEFKIRIFUJICAPTAIN_NAME"));
    }

    [Fact]
    public void J5_BodyAndPistolMaterialsCarryTheGameShader()
    {
        var infos = Kirifuji(Host.BodyPrefab).skinDefParams.rendererInfos;
        Shader shader = Addressables.LoadAssetAsync<Shader>("RoR2/Base/Shaders/HGStandard.shader").WaitForCompletion();
        Assert.Equal(new[] { "matKirifujiBody", "matKirifujiPistol" }, infos.Take(2).Select(info => info.defaultMaterial.name));
        Assert.All(infos.Take(2), info => Assert.Same(shader, info.defaultMaterial.shader));
        Assert.All(infos.Skip(2), info => Assert.Null(info.defaultMaterial));
    }

    [Fact]
    public void J6_WornSkinSpawnsItsAdditionsInLobbyAndInGame()
    {
        // The plain armature's bone count, taken from the unworn prefab, is the base that worn
        // renderers are measured against.
        int armature = Host.BodyPrefab.GetComponentInChildren<SkinnedMeshRenderer>().bones.Length;
        GameObject bodyModel = Host.Spawn("DefKirifujiCaptain").GetComponent<ModelLocator>().modelTransform.gameObject;
        foreach (GameObject model in new[] { Host.ShowInLobby("DefKirifujiCaptain"), bodyModel })
        {
            InsertBones[] spawned = model.GetComponentsInChildren<InsertBones>(true);
            // GetComponentsInChildren walks the hierarchy depth first, so the head's addition
            // comes before the chest's here, while J1's activations list chest first.
            Assert.Equal(new[] { "thigh.l", "thigh.r", "head", "chest" }, spawned.Select(s => s.transform.parent.name));
            Assert.All(model.GetComponentsInChildren<SkinnedMeshRenderer>(true), renderer =>
            {
                Assert.Equal(armature + 218, renderer.bones.Length);
                foreach (InsertBones insert in spawned)
                    Assert.Equal(insert.newBones, renderer.bones.SkipWhile(bone => bone != model.transform.Find(insert.afterPath)).Skip(1).Take(insert.newBones.Count));
            });
            Assert.All(spawned, insert => Assert.Same(insert.transform, insert.newBones[0]));
            // spawned[2] is the head addition; its hairback dynamic bone must use the chest's
            // collider, matching the hairback pair J1 finds on the head prefab.
            Assert.Same(model.transform.Find("CaptainArmature/ROOT/base/stomach/chest/ChestAdditions").GetComponent<DynamicBoneCollider>(),
                spawned[2].transform.Find("hairback").GetComponent<DynamicBone>().m_Colliders.Single());
        }
        // The default skin spawns no insertions, so the additions come only from wearing this
        // skin.
        Assert.Empty(Host.ShowInLobby("skinCaptainDefault").GetComponentsInChildren<InsertBones>(true));
    }
}
