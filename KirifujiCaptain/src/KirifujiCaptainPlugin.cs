/*
 * Adds a Captain skin, built from an embedded asset bundle, to both the in-run body model and the
 * lobby display model, and registers its display name. Awake creates a shared
 * MwSkinAdditions.EventSub for BoneTransformations and Expressions. Start loads the bundle, puts
 * the game's standard shader on two bundle materials, hooks language loading and waits for the
 * body catalog. When the catalog is available, AddCaptainBodyDefKirifujiCaptainSkin builds one
 * SkinDef per model and appends it to that model's ModelSkinController. The results fill the
 * two-slot skins array, which AfterBodyCatalogInit hands to the EventSub before calling its Init.
 */
using BepInEx;
using MonoMod.RuntimeDetour.HookGen;
using RoR2;
using RoR2.ContentManagement;
using RoR2.ExpansionManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using Path = System.IO.Path;

namespace KirifujiCaptain {
	/// <summary>
	/// The first argument is the id BepInEx identifies this plugin by; the second and third are its
	/// display name and version.
	/// </summary>
	[BepInPlugin("com.DalmeRa.KirifujiCaptain", "KirifujiCaptain", "1.0.0")]
	public class KirifujiCaptainPlugin : BaseUnityPlugin {
		/// <summary>
		/// Set in Start and null until then, so InstanceLogger also yields null before Start, and
		/// calling a log method through it at that point would throw.
		/// </summary>
		static internal KirifujiCaptainPlugin Instance { get; private set; }
		/// <summary>
		/// Holds the embedded bundle for the plugin's lifetime. Every material, mesh, sprite and
		/// prefab the skin uses is loaded from it, so it must be loaded before ReplaceShaders runs
		/// or any skin is built.
		/// </summary>
		static AssetBundle assetBundle;
		static internal BepInEx.Logging.ManualLogSource InstanceLogger => Instance?.Logger;

		/// <summary>
		/// Created in Awake and shared with BoneTransformations and Expressions; its skinDefs are
		/// only filled in once the body catalog callback has run.
		/// </summary>
		static MwSkinAdditions.EventSub eventSub;
		/// <summary>
		/// Keeps a reference to each bundle material whose shader was replaced, one entry per path
		/// passed to LoadMaterialsWithReplacedShader.
		/// </summary>
		static readonly List<Material> materialsWithRoRShader = new List<Material>();
		/// <summary>
		/// Slot 0 receives the in-run body skin and slot 1 the lobby display skin. A slot stays
		/// null if adding that skin failed or was skipped.
		/// </summary>
		static SkinDef[] skins = new SkinDef[2];

		/// <summary>
		/// Unity runs Awake before Start, so eventSub already exists by the time the callback
		/// registered here reaches AfterBodyCatalogInit.
		/// </summary>
		private void Start() {
			Instance = this;
			// Reads the bundle from a resource compiled into this assembly rather than from a file
			// on disk.
			using var assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("KirifujiCaptain.dalmerakirifujicaptain");
			assetBundle = AssetBundle.LoadFromStream(assetStream);

			// Skins are built only once the body catalog is available, because
			// AddCaptainBodyDefKirifujiCaptainSkin looks the body up by name through it.
			BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);
			// Detours Language.LoadStrings. The delegate receives the original method and the
			// Language instance it was called on, so the hook decides when the original runs.
			HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"), (Action<Action<Language>, Language>)LanguageLoadStrings);

			// Runs after the bundle load above, since every material it changes is loaded from
			// assetBundle.
			ReplaceShaders();
		}

		/// <summary>
		/// Runs after both skins were attempted, so eventSub receives whatever ended up in skins,
		/// null slots included, before its Init is called.
		/// </summary>
		static void AfterBodyCatalogInit() {
			eventSub.skinDefs = skins;
			eventSub.Init();
		}

		/// <summary>
		/// Both material paths are also the defaultMaterial paths of the first two renderer infos,
		/// so the skin draws those renderers with the game's HGStandard shader.
		/// </summary>
		static void ReplaceShaders() {
			LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader", new string[] {
				"Assets/SkinAssets/KirifujiCaptain/matKirifujiBody.mat",
				"Assets/SkinAssets/KirifujiCaptain/matKirifujiPistol.mat"});
		}

		static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths) {
			// WaitForCompletion blocks until the Addressables load finishes, so the shader is
			// ready before any material is touched.
			Shader shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();
			// The one shader instance loaded above is assigned to every listed material.
			foreach(string materialPath in materialPaths) {
				Material material = assetBundle.LoadAsset<Material>(materialPath);
				material.shader = shader;
				materialsWithRoRShader.Add(material);
			}
		}

		/// <summary>
		/// Calling orig first lets the game load its own strings; the skin's token is then set on
		/// top of them.
		/// </summary>
		private static void LanguageLoadStrings(Action<Language> orig, Language self) {
			orig(self);

			// This token is the same string as skin.nameToken in
			// CreateCaptainBodyDefKirifujiCaptainSkin. Both must change together or the skin's
			// name will not resolve to this text.
			self.SetStringByToken("DALMERA_SKIN_DEFKIRIFUJICAPTAIN_NAME", "Kirifuji Nagisa");
		}

		/// <summary>
		/// Order matters here: the skins array must be filled before AfterBodyCatalogInit passes it
		/// to eventSub.
		/// </summary>
		private static void BodyCatalogInit() {
			AddCaptainBodyDefKirifujiCaptainSkin();
			AfterBodyCatalogInit();
		}

		/// <summary>
		/// Reached only after the body skin has been appended to the body model's controller, so
		/// slot 0 never holds a half-built skin.
		/// </summary>
		private static void CaptainBodyDefKirifujiCaptainSkinAdded(SkinDef skinDef, GameObject bodyPrefab) {
			skins[0] = skinDef;
		}

		/// <summary>
		/// Builds a new SkinDef and SkinDefParams for one model root. It is called once for the
		/// body model and once for the lobby display model, so each gets its own instances and its
		/// own prefab clones. Each section runs inside Helpers.TryCatchThrow under a label, and
		/// lookups pass an element index to ThrowIfNull or ThrowIfOutOfBounds. The caller's
		/// handlers log a field name and an element index for these failures.
		/// </summary>
		private static SkinDef CreateCaptainBodyDefKirifujiCaptainSkin(GameObject mdl, ModelSkinController skinController) {
			// Passing true includes inactive objects, so renderers and lights that are switched
			// off are still found.
			Renderer[] renderers = mdl.GetComponentsInChildren<Renderer>(true);
			Light[] lights = mdl.GetComponentsInChildren<Light>(true);
			List<string> skinnedRendererPaths = new List<string>();
			// Only skinned renderers are collected. Their paths are relative to mdl and are given
			// to every InsertBones component below.
			foreach (Renderer renderer in renderers) {
				if (renderer is SkinnedMeshRenderer) {
					// BuildPrefabTransformPath gives the path from mdl's transform down to the
					// renderer's transform.
					skinnedRendererPaths.Add(Util.BuildPrefabTransformPath(mdl.transform, renderer.transform));
				}
			}
				
			SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
			SkinDefParams skinParams = ScriptableObject.CreateInstance<SkinDefParams>();
			// The params object carries the activations, renderer infos and replacements set
			// below; the SkinDef only links to it.
			skin.skinDefParams = skinParams;
			skin.name = "DefKirifujiCaptain";
			skin.nameToken = "DALMERA_SKIN_DEFKIRIFUJICAPTAIN_NAME";
			// rootObject ties this SkinDef to one specific model, which is why the lobby model
			// gets a SkinDef of its own.
			skin.rootObject = mdl;
			Helpers.TryCatchThrow("Icon", () => {
			skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\KirifujiCaptain\\Icons\\DefKirifujiCaptainIcon.png");});
			Helpers.TryCatchThrow("Unlockable Name", () => {
			skin.unlockableDef = null;});
			Helpers.TryCatchThrow("Base Skins", () => {
			// The controller's existing skin at index 0 becomes the base skin. ThrowIfOutOfBounds
			// covers a controller whose skins array is empty.
			skin.baseSkins = new SkinDef[] {
 Helpers.ThrowIfOutOfBounds<SkinDef>(0, "Index 0 is out of bounds of skins array", skinController.skins, 0)
			};});
			// There are four activations, for the left thigh, right thigh, chest and head bones.
			// Each finds its bone by path under mdl, keeps shouldActivate false and uses
			// spawnPrefabOnModelObject to place a clone of a bundle prefab on that bone at the
			// given local position, rotation and scale.
			Helpers.TryCatchThrow("Game Object Activations", () => {
			skinParams.gameObjectActivations = new SkinDefParams.GameObjectActivation[] {new SkinDefParams.GameObjectActivation() {
 // If Transform.Find returns null for this path, ThrowIfNull reports element 0, which matches this
 // activation's position in the array.
 gameObject = Helpers.ThrowIfNull<Transform>(0, "There is no renderer at path \"CaptainArmature/ROOT/base/pelvis/thigh.l\"", mdl.transform.Find("CaptainArmature/ROOT/base/pelvis/thigh.l")).gameObject
 ,
 shouldActivate = false
 ,
 spawnPrefabOnModelObject = true
 ,
 localPosition = new Vector3(-0.01283071f, -0.08559629f, -0.01453274f)
 ,
 localRotation = new Vector3(358.9364f, 0.3742724f, 180.7073f)
 ,
 localScale = new Vector3(1f, 0.9999999f, 1f)
 ,
 prefab = Helpers.WithComponent<InsertBones>(Helpers.ClonePrefab(assetBundle.LoadAsset<GameObject>("Assets/SkinAssets/KirifujiCaptain/Prefabs/ThighLAdditions.prefab")), 
			c => { // InsertBones
				// Every InsertBones receives the same list of skinned renderer paths gathered at
				// the top of the method.
				c.rendererPaths.AddRange(skinnedRendererPaths);
				// Each InsertBones names a different existing rig path here: the toe of the same
				// leg for the thighs, a thumb IK target for the chest and an antenna bone for the
				// head.
				c.afterPath = "CaptainArmature/ROOT/base/pelvis/thigh.l/calf.l/foot.l/toe.l";
				// curr is the root of the prefab clone, the object the component sits on.
				Transform curr = c.transform;
				// newBones is filled in a fixed order: the root, then for each of the root's
				// children 0 through 6, that child and four first-child descendants, giving 1 + 7
				// × 5 = 36 entries. The order comes from the explicit child indices, so adding,
				// removing or reordering children in the prefab changes which transform lands at
				// each position.
				c.newBones.Add(curr);
				// GetChild returns the child at the given index and also outputs it, so the next
				// call can descend from it.
				c.newBones.Add(Helpers.GetChild(curr, 0, out Transform 
				ChildTransform0));
				c.newBones.Add(Helpers.GetChild(ChildTransform0, 0, out Transform 
				ChildTransform1));
				c.newBones.Add(Helpers.GetChild(ChildTransform1, 0, out Transform 
				ChildTransform2));
				c.newBones.Add(Helpers.GetChild(ChildTransform2, 0, out Transform 
				ChildTransform3));
				c.newBones.Add(Helpers.GetChild(ChildTransform3, 0, out Transform 
				ChildTransform4));
				// The second branch starts here: root child 1 and its chain fill entries 6 to 10,
				// after the first branch's entries 1 to 5.
				c.newBones.Add(Helpers.GetChild(curr, 1, out Transform 
				c1Transform0));
				c.newBones.Add(Helpers.GetChild(c1Transform0, 0, out Transform 
				c1Transform1));
				c.newBones.Add(Helpers.GetChild(c1Transform1, 0, out Transform 
				c1Transform2));
				c.newBones.Add(Helpers.GetChild(c1Transform2, 0, out Transform 
				c1Transform3));
				c.newBones.Add(Helpers.GetChild(c1Transform3, 0, out Transform 
				c1Transform4));
				c.newBones.Add(Helpers.GetChild(curr, 2, out Transform 
				c2Transform0));
				c.newBones.Add(Helpers.GetChild(c2Transform0, 0, out Transform 
				c2Transform1));
				c.newBones.Add(Helpers.GetChild(c2Transform1, 0, out Transform 
				c2Transform2));
				c.newBones.Add(Helpers.GetChild(c2Transform2, 0, out Transform 
				c2Transform3));
				c.newBones.Add(Helpers.GetChild(c2Transform3, 0, out Transform 
				c2Transform4));
				c.newBones.Add(Helpers.GetChild(curr, 3, out Transform 
				c3Transform0));
				c.newBones.Add(Helpers.GetChild(c3Transform0, 0, out Transform 
				c3Transform1));
				c.newBones.Add(Helpers.GetChild(c3Transform1, 0, out Transform 
				c3Transform2));
				c.newBones.Add(Helpers.GetChild(c3Transform2, 0, out Transform 
				c3Transform3));
				c.newBones.Add(Helpers.GetChild(c3Transform3, 0, out Transform 
				c3Transform4));
				c.newBones.Add(Helpers.GetChild(curr, 4, out Transform 
				c4Transform0));
				c.newBones.Add(Helpers.GetChild(c4Transform0, 0, out Transform 
				c4Transform1));
				c.newBones.Add(Helpers.GetChild(c4Transform1, 0, out Transform 
				c4Transform2));
				c.newBones.Add(Helpers.GetChild(c4Transform2, 0, out Transform 
				c4Transform3));
				c.newBones.Add(Helpers.GetChild(c4Transform3, 0, out Transform 
				c4Transform4));
				c.newBones.Add(Helpers.GetChild(curr, 5, out Transform 
				c5Transform0));
				c.newBones.Add(Helpers.GetChild(c5Transform0, 0, out Transform 
				c5Transform1));
				c.newBones.Add(Helpers.GetChild(c5Transform1, 0, out Transform 
				c5Transform2));
				c.newBones.Add(Helpers.GetChild(c5Transform2, 0, out Transform 
				c5Transform3));
				c.newBones.Add(Helpers.GetChild(c5Transform3, 0, out Transform 
				c5Transform4));
				c.newBones.Add(Helpers.GetChild(curr, 6, out Transform 
				c6Transform0));
				c.newBones.Add(Helpers.GetChild(c6Transform0, 0, out Transform 
				c6Transform1));
				c.newBones.Add(Helpers.GetChild(c6Transform1, 0, out Transform 
				c6Transform2));
				c.newBones.Add(Helpers.GetChild(c6Transform2, 0, out Transform 
				c6Transform3));
				c.newBones.Add(Helpers.GetChild(c6Transform3, 0, out Transform 
				c6Transform4));
			})
 }
, new SkinDefParams.GameObjectActivation() {
 gameObject = Helpers.ThrowIfNull<Transform>(1, "There is no renderer at path \"CaptainArmature/ROOT/base/pelvis/thigh.r\"", mdl.transform.Find("CaptainArmature/ROOT/base/pelvis/thigh.r")).gameObject
 ,
 shouldActivate = false
 ,
 spawnPrefabOnModelObject = true
 ,
 localPosition = new Vector3(0.0133885f, -0.08560316f, -0.01452898f)
 ,
 localRotation = new Vector3(358.9364f, 359.6257f, 179.2927f)
 ,
 localScale = new Vector3(1f, 1f, 1f)
 ,
 prefab = Helpers.WithComponent<InsertBones>(Helpers.ClonePrefab(assetBundle.LoadAsset<GameObject>("Assets/SkinAssets/KirifujiCaptain/Prefabs/ThighRAdditions.prefab")), 
			c => { // InsertBones
				c.rendererPaths.AddRange(skinnedRendererPaths);
				c.afterPath = "CaptainArmature/ROOT/base/pelvis/thigh.r/calf.r/foot.r/toe.r";
				Transform curr = c.transform;
				// Uses the same 36-entry layout as the left thigh, with the right leg's toe as
				// afterPath.
				c.newBones.Add(curr);
				c.newBones.Add(Helpers.GetChild(curr, 0, out Transform 
				ChildTransform0));
				c.newBones.Add(Helpers.GetChild(ChildTransform0, 0, out Transform 
				ChildTransform5));
				c.newBones.Add(Helpers.GetChild(ChildTransform5, 0, out Transform 
				ChildTransform6));
				c.newBones.Add(Helpers.GetChild(ChildTransform6, 0, out Transform 
				ChildTransform7));
				c.newBones.Add(Helpers.GetChild(ChildTransform7, 0, out Transform 
				ChildTransform8));
				c.newBones.Add(Helpers.GetChild(curr, 1, out Transform 
				c1Transform0));
				c.newBones.Add(Helpers.GetChild(c1Transform0, 0, out Transform 
				c1Transform1));
				c.newBones.Add(Helpers.GetChild(c1Transform1, 0, out Transform 
				c1Transform2));
				c.newBones.Add(Helpers.GetChild(c1Transform2, 0, out Transform 
				c1Transform3));
				c.newBones.Add(Helpers.GetChild(c1Transform3, 0, out Transform 
				c1Transform4));
				c.newBones.Add(Helpers.GetChild(curr, 2, out Transform 
				c2Transform0));
				c.newBones.Add(Helpers.GetChild(c2Transform0, 0, out Transform 
				c2Transform1));
				c.newBones.Add(Helpers.GetChild(c2Transform1, 0, out Transform 
				c2Transform2));
				c.newBones.Add(Helpers.GetChild(c2Transform2, 0, out Transform 
				c2Transform3));
				c.newBones.Add(Helpers.GetChild(c2Transform3, 0, out Transform 
				c2Transform4));
				c.newBones.Add(Helpers.GetChild(curr, 3, out Transform 
				c3Transform0));
				c.newBones.Add(Helpers.GetChild(c3Transform0, 0, out Transform 
				c3Transform1));
				c.newBones.Add(Helpers.GetChild(c3Transform1, 0, out Transform 
				c3Transform2));
				c.newBones.Add(Helpers.GetChild(c3Transform2, 0, out Transform 
				c3Transform3));
				c.newBones.Add(Helpers.GetChild(c3Transform3, 0, out Transform 
				c3Transform4));
				c.newBones.Add(Helpers.GetChild(curr, 4, out Transform 
				c4Transform0));
				c.newBones.Add(Helpers.GetChild(c4Transform0, 0, out Transform 
				c4Transform1));
				c.newBones.Add(Helpers.GetChild(c4Transform1, 0, out Transform 
				c4Transform2));
				c.newBones.Add(Helpers.GetChild(c4Transform2, 0, out Transform 
				c4Transform3));
				c.newBones.Add(Helpers.GetChild(c4Transform3, 0, out Transform 
				c4Transform4));
				c.newBones.Add(Helpers.GetChild(curr, 5, out Transform 
				c5Transform0));
				c.newBones.Add(Helpers.GetChild(c5Transform0, 0, out Transform 
				c5Transform1));
				c.newBones.Add(Helpers.GetChild(c5Transform1, 0, out Transform 
				c5Transform2));
				c.newBones.Add(Helpers.GetChild(c5Transform2, 0, out Transform 
				c5Transform3));
				c.newBones.Add(Helpers.GetChild(c5Transform3, 0, out Transform 
				c5Transform4));
				c.newBones.Add(Helpers.GetChild(curr, 6, out Transform 
				c6Transform0));
				c.newBones.Add(Helpers.GetChild(c6Transform0, 0, out Transform 
				c6Transform1));
				c.newBones.Add(Helpers.GetChild(c6Transform1, 0, out Transform 
				c6Transform2));
				c.newBones.Add(Helpers.GetChild(c6Transform2, 0, out Transform 
				c6Transform3));
				c.newBones.Add(Helpers.GetChild(c6Transform3, 0, out Transform 
				c6Transform4));
			})
 }
, new SkinDefParams.GameObjectActivation() {
 gameObject = Helpers.ThrowIfNull<Transform>(2, "There is no renderer at path \"CaptainArmature/ROOT/base/stomach/chest\"", mdl.transform.Find("CaptainArmature/ROOT/base/stomach/chest")).gameObject
 ,
 shouldActivate = false
 ,
 spawnPrefabOnModelObject = true
 ,
 localPosition = new Vector3(8.226686E-05f, 0.04040649f, 0.01558462f)
 ,
 localRotation = new Vector3(2.688303f, 359.7136f, 0.05474183f)
 ,
 localScale = new Vector3(1f, 0.9999999f, 0.9999999f)
 ,
 prefab = Helpers.WithComponent<InsertBones>(Helpers.ClonePrefab(assetBundle.LoadAsset<GameObject>("Assets/SkinAssets/KirifujiCaptain/Prefabs/ChestAdditions.prefab")), 
			c => { // InsertBones
				c.rendererPaths.AddRange(skinnedRendererPaths);
				c.afterPath = "CaptainArmature/ROOT/base/stomach/chest/clavicle.r/upper_arm.r/lower_arm.r/hand.r/GripControl.r/thumbIKTarget.r";
				Transform curr = c.transform;
				// The chest layout has 25 entries: the root (0); root child 0 with both of its
				// two-deep branches (1–5); then root child 1 and 18 descendants (6–24).
				c.newBones.Add(curr);
				c.newBones.Add(Helpers.GetChild(curr, 0, out Transform 
				ChildTransform0));
				c.newBones.Add(Helpers.GetChild(ChildTransform0, 0, out Transform 
				ChildTransform9));
				c.newBones.Add(Helpers.GetChild(ChildTransform9, 0, out Transform 
				ChildTransform10));
				// The second child of ChildTransform0 is visited only after the first child's
				// chain, so the list is in depth-first order.
				c.newBones.Add(Helpers.GetChild(ChildTransform0, 1, out Transform 
				ChildTransform11));
				c.newBones.Add(Helpers.GetChild(ChildTransform11, 0, out Transform 
				ChildTransform12));
				c.newBones.Add(Helpers.GetChild(curr, 1, out Transform 
				c1Transform0));
				c.newBones.Add(Helpers.GetChild(c1Transform0, 0, out Transform 
				c1Transform1));
				c.newBones.Add(Helpers.GetChild(c1Transform1, 0, out Transform 
				c1Transform2));
				c.newBones.Add(Helpers.GetChild(c1Transform0, 1, out Transform 
				c1Transform3));
				c.newBones.Add(Helpers.GetChild(c1Transform3, 0, out Transform 
				c1Transform4));
				// Child 3 of c1Transform0 is taken before child 2, so the list order does not
				// follow sibling order here.
				c.newBones.Add(Helpers.GetChild(c1Transform0, 3, out Transform 
				c1Transform5));
				c.newBones.Add(Helpers.GetChild(c1Transform5, 0, out Transform 
				c1Transform6));
				c.newBones.Add(Helpers.GetChild(c1Transform6, 0, out Transform 
				c1Transform7));
				c.newBones.Add(Helpers.GetChild(c1Transform7, 0, out Transform 
				c1Transform8));
				c.newBones.Add(Helpers.GetChild(c1Transform8, 0, out Transform 
				c1Transform9));
				c.newBones.Add(Helpers.GetChild(c1Transform6, 1, out Transform 
				c1Transform10));
				c.newBones.Add(Helpers.GetChild(c1Transform10, 0, out Transform 
				c1Transform11));
				c.newBones.Add(Helpers.GetChild(c1Transform0, 2, out Transform 
				c1Transform12));
				c.newBones.Add(Helpers.GetChild(c1Transform12, 0, out Transform 
				c1Transform13));
				c.newBones.Add(Helpers.GetChild(c1Transform13, 0, out Transform 
				c1Transform14));
				c.newBones.Add(Helpers.GetChild(c1Transform14, 0, out Transform 
				c1Transform15));
				c.newBones.Add(Helpers.GetChild(c1Transform15, 0, out Transform 
				c1Transform16));
				c.newBones.Add(Helpers.GetChild(c1Transform13, 1, out Transform 
				c1Transform17));
				c.newBones.Add(Helpers.GetChild(c1Transform17, 0, out Transform 
				c1Transform18));
			})
 }
, new SkinDefParams.GameObjectActivation() {
 gameObject = Helpers.ThrowIfNull<Transform>(3, "There is no renderer at path \"CaptainArmature/ROOT/base/stomach/chest/neck/head\"", mdl.transform.Find("CaptainArmature/ROOT/base/stomach/chest/neck/head")).gameObject
 ,
 shouldActivate = false
 ,
 spawnPrefabOnModelObject = true
 ,
 localPosition = new Vector3(0.0002130426f, -0.002195761f, -6.524287E-05f)
 ,
 localRotation = new Vector3(359.6333f, -0.002011681f, 0.3552296f)
 ,
 localScale = new Vector3(1f, 1f, 0.9999999f)
 ,
 prefab = Helpers.WithComponent<AddDynamicColliders>(Helpers.WithComponent<InsertBones>(Helpers.ClonePrefab(assetBundle.LoadAsset<GameObject>("Assets/SkinAssets/KirifujiCaptain/Prefabs/HeadAdditions.prefab")), 
			c => { // InsertBones
				c.rendererPaths.AddRange(skinnedRendererPaths);
				c.afterPath = "CaptainArmature/ROOT/base/stomach/chest/neck/head/antenna.2.r";
				Transform curr = c.transform;
				// The head layout has 121 entries: the root (0); root child 1 and its branches
				// (1–7); root child 2 and its branches (8–25); root child 0 and its eight chains
				// (26–114); root child 3 with a five-deep chain (115–120).
				c.newBones.Add(curr);
				c.newBones.Add(Helpers.GetChild(curr, 1, out Transform 
				ChildTransform13));
				c.newBones.Add(Helpers.GetChild(ChildTransform13, 0, out Transform 
				ChildTransform14));
				c.newBones.Add(Helpers.GetChild(ChildTransform14, 0, out Transform 
				ChildTransform15));
				// ChildTransform13's children are visited in the order 0, 2, 1, so entries 4–5
				// come from child 2 and entries 6–7 from child 1.
				c.newBones.Add(Helpers.GetChild(ChildTransform13, 2, out Transform 
				ChildTransform16));
				c.newBones.Add(Helpers.GetChild(ChildTransform16, 0, out Transform 
				ChildTransform17));
				c.newBones.Add(Helpers.GetChild(ChildTransform13, 1, out Transform 
				ChildTransform18));
				c.newBones.Add(Helpers.GetChild(ChildTransform18, 0, out Transform 
				ChildTransform19));
				c.newBones.Add(Helpers.GetChild(curr, 2, out Transform 
				c1Transform0));
				c.newBones.Add(Helpers.GetChild(c1Transform0, 1, out Transform 
				c1Transform1));
				c.newBones.Add(Helpers.GetChild(c1Transform1, 0, out Transform 
				c1Transform2));
				c.newBones.Add(Helpers.GetChild(c1Transform0, 0, out Transform 
				c1Transform3));
				c.newBones.Add(Helpers.GetChild(c1Transform3, 0, out Transform 
				c1Transform4));
				c.newBones.Add(Helpers.GetChild(c1Transform0, 2, out Transform 
				c1Transform5));
				c.newBones.Add(Helpers.GetChild(c1Transform5, 0, out Transform 
				c1Transform6));
				c.newBones.Add(Helpers.GetChild(c1Transform0, 3, out Transform 
				c1Transform7));
				c.newBones.Add(Helpers.GetChild(c1Transform7, 1, out Transform 
				c1Transform8));
				c.newBones.Add(Helpers.GetChild(c1Transform8, 0, out Transform 
				c1Transform9));
				c.newBones.Add(Helpers.GetChild(c1Transform7, 0, out Transform 
				c1Transform10));
				c.newBones.Add(Helpers.GetChild(c1Transform10, 0, out Transform 
				c1Transform11));
				c.newBones.Add(Helpers.GetChild(c1Transform7, 2, out Transform 
				c1Transform12));
				c.newBones.Add(Helpers.GetChild(c1Transform12, 0, out Transform 
				c1Transform13));
				c.newBones.Add(Helpers.GetChild(c1Transform0, 4, out Transform 
				c1Transform14));
				c.newBones.Add(Helpers.GetChild(c1Transform14, 0, out Transform 
				c1Transform15));
				c.newBones.Add(Helpers.GetChild(c1Transform0, 5, out Transform 
				c1Transform16));
				c.newBones.Add(Helpers.GetChild(c1Transform16, 0, out Transform 
				c1Transform17));
				// Root child 0 is visited third, after children 1 and 2. Below it, eight
				// sub-chains of eleven transforms each follow at entries 27–114.
				c.newBones.Add(Helpers.GetChild(curr, 0, out Transform 
				c2Transform0));
				c.newBones.Add(Helpers.GetChild(c2Transform0, 0, out Transform 
				c2Transform1));
				c.newBones.Add(Helpers.GetChild(c2Transform1, 0, out Transform 
				c2Transform2));
				c.newBones.Add(Helpers.GetChild(c2Transform2, 0, out Transform 
				c2Transform3));
				c.newBones.Add(Helpers.GetChild(c2Transform3, 0, out Transform 
				c2Transform4));
				c.newBones.Add(Helpers.GetChild(c2Transform4, 0, out Transform 
				c2Transform5));
				c.newBones.Add(Helpers.GetChild(c2Transform5, 0, out Transform 
				c2Transform6));
				c.newBones.Add(Helpers.GetChild(c2Transform6, 0, out Transform 
				c2Transform7));
				c.newBones.Add(Helpers.GetChild(c2Transform7, 0, out Transform 
				c2Transform8));
				c.newBones.Add(Helpers.GetChild(c2Transform8, 0, out Transform 
				c2Transform9));
				c.newBones.Add(Helpers.GetChild(c2Transform9, 0, out Transform 
				c2Transform10));
				c.newBones.Add(Helpers.GetChild(c2Transform10, 0, out Transform 
				c2Transform11));
				c.newBones.Add(Helpers.GetChild(c2Transform0, 1, out Transform 
				c2Transform12));
				c.newBones.Add(Helpers.GetChild(c2Transform12, 0, out Transform 
				c2Transform13));
				c.newBones.Add(Helpers.GetChild(c2Transform13, 0, out Transform 
				c2Transform14));
				c.newBones.Add(Helpers.GetChild(c2Transform14, 0, out Transform 
				c2Transform15));
				c.newBones.Add(Helpers.GetChild(c2Transform15, 0, out Transform 
				c2Transform16));
				c.newBones.Add(Helpers.GetChild(c2Transform16, 0, out Transform 
				c2Transform17));
				c.newBones.Add(Helpers.GetChild(c2Transform17, 0, out Transform 
				c2Transform18));
				c.newBones.Add(Helpers.GetChild(c2Transform18, 0, out Transform 
				c2Transform19));
				c.newBones.Add(Helpers.GetChild(c2Transform19, 0, out Transform 
				c2Transform20));
				c.newBones.Add(Helpers.GetChild(c2Transform20, 0, out Transform 
				c2Transform21));
				c.newBones.Add(Helpers.GetChild(c2Transform21, 0, out Transform 
				c2Transform22));
				c.newBones.Add(Helpers.GetChild(c2Transform0, 2, out Transform 
				c2Transform23));
				c.newBones.Add(Helpers.GetChild(c2Transform23, 0, out Transform 
				c2Transform24));
				c.newBones.Add(Helpers.GetChild(c2Transform24, 0, out Transform 
				c2Transform25));
				c.newBones.Add(Helpers.GetChild(c2Transform25, 0, out Transform 
				c2Transform26));
				c.newBones.Add(Helpers.GetChild(c2Transform26, 0, out Transform 
				c2Transform27));
				c.newBones.Add(Helpers.GetChild(c2Transform27, 0, out Transform 
				c2Transform28));
				c.newBones.Add(Helpers.GetChild(c2Transform28, 0, out Transform 
				c2Transform29));
				c.newBones.Add(Helpers.GetChild(c2Transform29, 0, out Transform 
				c2Transform30));
				c.newBones.Add(Helpers.GetChild(c2Transform30, 0, out Transform 
				c2Transform31));
				c.newBones.Add(Helpers.GetChild(c2Transform31, 0, out Transform 
				c2Transform32));
				c.newBones.Add(Helpers.GetChild(c2Transform32, 0, out Transform 
				c2Transform33));
				c.newBones.Add(Helpers.GetChild(c2Transform0, 3, out Transform 
				c2Transform34));
				c.newBones.Add(Helpers.GetChild(c2Transform34, 0, out Transform 
				c2Transform35));
				c.newBones.Add(Helpers.GetChild(c2Transform35, 0, out Transform 
				c2Transform36));
				c.newBones.Add(Helpers.GetChild(c2Transform36, 0, out Transform 
				c2Transform37));
				c.newBones.Add(Helpers.GetChild(c2Transform37, 0, out Transform 
				c2Transform38));
				c.newBones.Add(Helpers.GetChild(c2Transform38, 0, out Transform 
				c2Transform39));
				c.newBones.Add(Helpers.GetChild(c2Transform39, 0, out Transform 
				c2Transform40));
				c.newBones.Add(Helpers.GetChild(c2Transform40, 0, out Transform 
				c2Transform41));
				c.newBones.Add(Helpers.GetChild(c2Transform41, 0, out Transform 
				c2Transform42));
				c.newBones.Add(Helpers.GetChild(c2Transform42, 0, out Transform 
				c2Transform43));
				c.newBones.Add(Helpers.GetChild(c2Transform43, 0, out Transform 
				c2Transform44));
				c.newBones.Add(Helpers.GetChild(c2Transform0, 4, out Transform 
				c2Transform45));
				c.newBones.Add(Helpers.GetChild(c2Transform45, 0, out Transform 
				c2Transform46));
				c.newBones.Add(Helpers.GetChild(c2Transform46, 0, out Transform 
				c2Transform47));
				c.newBones.Add(Helpers.GetChild(c2Transform47, 0, out Transform 
				c2Transform48));
				c.newBones.Add(Helpers.GetChild(c2Transform48, 0, out Transform 
				c2Transform49));
				c.newBones.Add(Helpers.GetChild(c2Transform49, 0, out Transform 
				c2Transform50));
				c.newBones.Add(Helpers.GetChild(c2Transform50, 0, out Transform 
				c2Transform51));
				c.newBones.Add(Helpers.GetChild(c2Transform51, 0, out Transform 
				c2Transform52));
				c.newBones.Add(Helpers.GetChild(c2Transform52, 0, out Transform 
				c2Transform53));
				c.newBones.Add(Helpers.GetChild(c2Transform53, 0, out Transform 
				c2Transform54));
				c.newBones.Add(Helpers.GetChild(c2Transform54, 0, out Transform 
				c2Transform55));
				c.newBones.Add(Helpers.GetChild(c2Transform0, 5, out Transform 
				c2Transform56));
				c.newBones.Add(Helpers.GetChild(c2Transform56, 0, out Transform 
				c2Transform57));
				c.newBones.Add(Helpers.GetChild(c2Transform57, 0, out Transform 
				c2Transform58));
				c.newBones.Add(Helpers.GetChild(c2Transform58, 0, out Transform 
				c2Transform59));
				c.newBones.Add(Helpers.GetChild(c2Transform59, 0, out Transform 
				c2Transform60));
				c.newBones.Add(Helpers.GetChild(c2Transform60, 0, out Transform 
				c2Transform61));
				c.newBones.Add(Helpers.GetChild(c2Transform61, 0, out Transform 
				c2Transform62));
				c.newBones.Add(Helpers.GetChild(c2Transform62, 0, out Transform 
				c2Transform63));
				c.newBones.Add(Helpers.GetChild(c2Transform63, 0, out Transform 
				c2Transform64));
				c.newBones.Add(Helpers.GetChild(c2Transform64, 0, out Transform 
				c2Transform65));
				c.newBones.Add(Helpers.GetChild(c2Transform65, 0, out Transform 
				c2Transform66));
				// Child 7's chain fills entries 93–103 and child 6's fills 104–114, the reverse of
				// sibling order.
				c.newBones.Add(Helpers.GetChild(c2Transform0, 7, out Transform 
				c2Transform67));
				c.newBones.Add(Helpers.GetChild(c2Transform67, 0, out Transform 
				c2Transform68));
				c.newBones.Add(Helpers.GetChild(c2Transform68, 0, out Transform 
				c2Transform69));
				c.newBones.Add(Helpers.GetChild(c2Transform69, 0, out Transform 
				c2Transform70));
				c.newBones.Add(Helpers.GetChild(c2Transform70, 0, out Transform 
				c2Transform71));
				c.newBones.Add(Helpers.GetChild(c2Transform71, 0, out Transform 
				c2Transform72));
				c.newBones.Add(Helpers.GetChild(c2Transform72, 0, out Transform 
				c2Transform73));
				c.newBones.Add(Helpers.GetChild(c2Transform73, 0, out Transform 
				c2Transform74));
				c.newBones.Add(Helpers.GetChild(c2Transform74, 0, out Transform 
				c2Transform75));
				c.newBones.Add(Helpers.GetChild(c2Transform75, 0, out Transform 
				c2Transform76));
				c.newBones.Add(Helpers.GetChild(c2Transform76, 0, out Transform 
				c2Transform77));
				c.newBones.Add(Helpers.GetChild(c2Transform0, 6, out Transform 
				c2Transform78));
				c.newBones.Add(Helpers.GetChild(c2Transform78, 0, out Transform 
				c2Transform79));
				c.newBones.Add(Helpers.GetChild(c2Transform79, 0, out Transform 
				c2Transform80));
				c.newBones.Add(Helpers.GetChild(c2Transform80, 0, out Transform 
				c2Transform81));
				c.newBones.Add(Helpers.GetChild(c2Transform81, 0, out Transform 
				c2Transform82));
				c.newBones.Add(Helpers.GetChild(c2Transform82, 0, out Transform 
				c2Transform83));
				c.newBones.Add(Helpers.GetChild(c2Transform83, 0, out Transform 
				c2Transform84));
				c.newBones.Add(Helpers.GetChild(c2Transform84, 0, out Transform 
				c2Transform85));
				c.newBones.Add(Helpers.GetChild(c2Transform85, 0, out Transform 
				c2Transform86));
				c.newBones.Add(Helpers.GetChild(c2Transform86, 0, out Transform 
				c2Transform87));
				c.newBones.Add(Helpers.GetChild(c2Transform87, 0, out Transform 
				c2Transform88));
				c.newBones.Add(Helpers.GetChild(curr, 3, out Transform 
				c3Transform0));
				c.newBones.Add(Helpers.GetChild(c3Transform0, 0, out Transform 
				c3Transform1));
				c.newBones.Add(Helpers.GetChild(c3Transform1, 0, out Transform 
				c3Transform2));
				c.newBones.Add(Helpers.GetChild(c3Transform2, 0, out Transform 
				c3Transform3));
				c.newBones.Add(Helpers.GetChild(c3Transform3, 0, out Transform 
				c3Transform4));
				c.newBones.Add(Helpers.GetChild(c3Transform4, 0, out Transform 
				c3Transform5));
			}), 
			c => { // AddDynamicColliders
				// The head clone receives InsertBones first and then this component. The pair
				// links the head prefab's "hairback" object with a ChestAdditions object under the
				// chest bone, the bone the third activation spawns its ChestAdditions prefab on.
				c.pathPairs.Add(new PathPair()
				{
					path1 = "hairback",
					path2 = "CaptainArmature/ROOT/base/stomach/chest/ChestAdditions"
				});})
 }
};})
 ;
			// There are seven renderer infos, each matched by exact name among all renderers under
			// mdl. FirstOrDefault takes the first match, and ThrowIfNull reports the element index
			// when there is none. Only the first two get a bundle material; the other five keep
			// defaultMaterial null.
			Helpers.TryCatchThrow("Renderer Infos", () => {
			skinParams.rendererInfos = new CharacterModel.RendererInfo[] {new CharacterModel.RendererInfo() {
 // This is one of the two material paths ReplaceShaders put the HGStandard shader on.
 defaultMaterial = assetBundle.LoadAsset<Material>("Assets/SkinAssets/KirifujiCaptain/matKirifujiBody.mat")
 ,
 defaultShadowCastingMode = ShadowCastingMode.On
 ,
 ignoreOverlays = false
 ,
 renderer = Helpers.ThrowIfNull<Renderer>(0, "There is no renderer with the name \"Captain\"", renderers.FirstOrDefault(r => r.name == "Captain"))
 ,
 hideOnDeath = false
 ,
 ignoresMaterialOverrides = false
}
, new CharacterModel.RendererInfo() {
 defaultMaterial = assetBundle.LoadAsset<Material>("Assets/SkinAssets/KirifujiCaptain/matKirifujiPistol.mat")
 ,
 defaultShadowCastingMode = ShadowCastingMode.On
 ,
 ignoreOverlays = false
 ,
 renderer = Helpers.ThrowIfNull<Renderer>(1, "There is no renderer with the name \"CaptainGunArm\"", renderers.FirstOrDefault(r => r.name == "CaptainGunArm"))
 ,
 hideOnDeath = false
 ,
 ignoresMaterialOverrides = false
}
, new CharacterModel.RendererInfo() {
 defaultMaterial = null
 ,
 defaultShadowCastingMode = ShadowCastingMode.On
 ,
 ignoreOverlays = false
 ,
 renderer = Helpers.ThrowIfNull<Renderer>(2, "There is no renderer with the name \"CaptainHat\"", renderers.FirstOrDefault(r => r.name == "CaptainHat"))
 ,
 hideOnDeath = false
 ,
 ignoresMaterialOverrides = false
}
, new CharacterModel.RendererInfo() {
 defaultMaterial = null
 ,
 defaultShadowCastingMode = ShadowCastingMode.On
 ,
 ignoreOverlays = false
 ,
 renderer = Helpers.ThrowIfNull<Renderer>(3, "There is no renderer with the name \"CaptainChestArmor\"", renderers.FirstOrDefault(r => r.name == "CaptainChestArmor"))
 ,
 hideOnDeath = false
 ,
 ignoresMaterialOverrides = false
}
, new CharacterModel.RendererInfo() {
 defaultMaterial = null
 ,
 defaultShadowCastingMode = ShadowCastingMode.On
 ,
 ignoreOverlays = false
 ,
 renderer = Helpers.ThrowIfNull<Renderer>(4, "There is no renderer with the name \"CaptainCoat\"", renderers.FirstOrDefault(r => r.name == "CaptainCoat"))
 ,
 hideOnDeath = false
 ,
 ignoresMaterialOverrides = false
}
, new CharacterModel.RendererInfo() {
 defaultMaterial = null
 ,
 defaultShadowCastingMode = ShadowCastingMode.On
 ,
 ignoreOverlays = false
 ,
 renderer = Helpers.ThrowIfNull<Renderer>(5, "There is no renderer with the name \"CaptainHead\"", renderers.FirstOrDefault(r => r.name == "CaptainHead"))
 ,
 hideOnDeath = false
 ,
 ignoresMaterialOverrides = false
}
, new CharacterModel.RendererInfo() {
 defaultMaterial = null
 ,
 defaultShadowCastingMode = ShadowCastingMode.On
 ,
 ignoreOverlays = false
 ,
 renderer = Helpers.ThrowIfNull<Renderer>(6, "There is no renderer with the name \"CaptainUndercoat\"", renderers.FirstOrDefault(r => r.name == "CaptainUndercoat"))
 ,
 hideOnDeath = false
 ,
 ignoresMaterialOverrides = false
}
};});
			// The two replacement meshes go to the body and gun-arm renderers, which are looked up
			// by name the same way as in the renderer infos.
			Helpers.TryCatchThrow("MeshReplacements", () => {
			skinParams.meshReplacements = new SkinDefParams.MeshReplacement[] {new SkinDefParams.MeshReplacement() {
 mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\KirifujiCaptain\\Meshes\\Nagisa_mesh.mesh")
 ,
 renderer = Helpers.ThrowIfNull<Renderer>(0, "There is no renderer with the name \"Captain\"", renderers.FirstOrDefault(r => r.name == "Captain"))
}
, new SkinDefParams.MeshReplacement() {
 mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\KirifujiCaptain\\Meshes\\Nagisa_Original_Weapon.mesh")
 ,
 renderer = Helpers.ThrowIfNull<Renderer>(1, "There is no renderer with the name \"CaptainGunArm\"", renderers.FirstOrDefault(r => r.name == "CaptainGunArm"))
}
};});
			// The remaining replacement lists are set to empty arrays rather than left null.
			Helpers.TryCatchThrow("Light Infos", () => {
			skinParams.lightReplacements = Array.Empty<CharacterModel.LightInfo>();});
			Helpers.TryCatchThrow("Minion Skin Replacements", () => {
			skinParams.minionSkinReplacements = Array.Empty<SkinDefParams.MinionSkinReplacement>();});
			Helpers.TryCatchThrow("Projectile Ghost Replacements", () => {
			skinParams.projectileGhostReplacements = Array.Empty<SkinDefParams.ProjectileGhostReplacement>();});

			return skin;
		}

		/// <summary>
		/// Reached only after the lobby skin has been appended to the display model's controller.
		/// </summary>
		private static void CaptainBodyDefKirifujiCaptainLobbySkinAdded(SkinDef skinDef, GameObject displayPrefab) {
			skins[1] = skinDef;
		}

		/// <summary>
		/// Tries the body skin and then the lobby skin, each in its own try, so a failure in one is
		/// logged and the other still runs. Only a missing body prefab stops both, because the
		/// lobby step needs bodyPrefab to find the SurvivorDef.
		/// </summary>
		private static void AddCaptainBodyDefKirifujiCaptainSkin() {
			string bodyName = "CaptainBody";
			string skinName = "DefKirifujiCaptain";

			// A null result means the catalog holds no body with this name.
			GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
			if (!bodyPrefab) {
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{bodyName}\" doesn't exist");
				return;
			}
			try {
				ModelLocator modelLoc = bodyPrefab.GetComponent<ModelLocator>();
				if (!modelLoc) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelLocator\" component");
					// This jump, like the other one in this try, skips the rest of the body skin; the
					// lobby skin below is still added.
					goto LobbySkin;
				}
				// The body skin is built against the object of the model locator's modelTransform.
				GameObject mdl = modelLoc.modelTransform.gameObject;

				// The conditional uses Unity's object check, so GetComponent is skipped when mdl
				// is missing or destroyed.
				ModelSkinController skinController = mdl ? mdl.GetComponent<ModelSkinController>() : null;
				if (!skinController) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelSkinController\" component");
					goto LobbySkin;
				}

				SkinDef skin = CreateCaptainBodyDefKirifujiCaptainSkin(mdl, skinController);

				// Array.Resize allocates an array one slot larger and copies the existing skins,
				// so a controller with 3 skins ends with 4 and the new skin at index 3. The base
				// skin at index 0 was already read before the resize.
				Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
				skinController.skins[skinController.skins.Length - 1] = skin;
				// skins[0] is written only when every step above has succeeded.
				CaptainBodyDefKirifujiCaptainSkinAdded(skin, bodyPrefab);
			} catch (FieldException e) {
				if (e.InnerException is ElementException i) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
					InstanceLogger.LogWarning($"Field causing issue: {e.Message}, element: {i.Index}");
					InstanceLogger.LogWarning(i.Message);
					InstanceLogger.LogError(e.InnerException);
				} else {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
					InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
					InstanceLogger.LogError(e.InnerException);
				}
			} catch (Exception e) {
				// Any other exception gets a generic warning plus the exception itself.
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
				InstanceLogger.LogError(e);
			}
			// Reached after the body attempt whether it succeeded, threw, or jumped here early.
			LobbySkin:
			try {
				// Matches the SurvivorDef that references the same body prefab object;
				// FirstOrDefault yields null when no survivor uses it.
				SurvivorDef survivorDef = ContentManager.survivorDefs.FirstOrDefault(d => d.bodyPrefab == bodyPrefab);
				if (!survivorDef) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" lobby skin to \"{bodyName}\" because SurvivorDef doesn't exist");
					return;
				}
				
				GameObject displayPrefab = survivorDef.displayPrefab;

				// The search covers the display prefab's children, so the controller does not have
				// to sit on its root.
				ModelSkinController skinController = displayPrefab.GetComponentInChildren<ModelSkinController>();
				if (!skinController) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" lobby skin to \"{bodyName}\" because it doesn't have \"ModelSkinController\" component");
					return;
				}
				// The controller's own object is the model root the lobby SkinDef is built
				// against.
				GameObject mdl = skinController.gameObject;

				// Builds a second SkinDef with its own prefab clones, because rootObject and every
				// bone and renderer path resolve against the display model.
				SkinDef skin = CreateCaptainBodyDefKirifujiCaptainSkin(mdl, skinController);

				Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
				skinController.skins[skinController.skins.Length - 1] = skin;
				CaptainBodyDefKirifujiCaptainLobbySkinAdded(skin, displayPrefab);
			} catch (FieldException e) {
				if (e.InnerException is ElementException i) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" lobby skin to \"{bodyName}\"");
					InstanceLogger.LogWarning($"Field causing issue: {e.Message}, element: {i.Index}");
					InstanceLogger.LogWarning(i.Message);
					InstanceLogger.LogError(e.InnerException);
				} else {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" lobby skin to \"{bodyName}\"");
					InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
					InstanceLogger.LogError(e.InnerException);
				}
			} catch (Exception e) {
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" lobby skin to \"{bodyName}\"");
				InstanceLogger.LogError(e);
			}
		}

		/// <summary>
		/// Runs before Start, so eventSub exists before anything can reach AfterBodyCatalogInit.
		/// </summary>
		void Awake() {
			// Both helpers receive this same instance; it is later given the skins array and
			// initialized in AfterBodyCatalogInit.
			eventSub = new MwSkinAdditions.EventSub();
			BoneTransformations.Init(eventSub);
			Expressions.Init(eventSub);
		}
	}
}
