// Stand-in for the game (RoR2): its catalogs, content loading, skins, language, sounds, bodies
// and DynamicBone, reduced to what the plug-ins call, plus one call that boots the game.
using MonoMod.RuntimeDetour.HookGen;
using RoR2.ContentManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace RoR2
{
    public enum BodyIndex { None = -1 }

    public class ResourceAvailability
    {
        Action onAvailable;
        bool available;

        public void CallWhenAvailable(Action callback)
        {
            if (available) callback();
            else onAvailable += callback;
        }

        internal void MakeAvailable()
        {
            available = true;
            onAvailable?.Invoke();
            onAvailable = null;
        }
    }

    public static class BodyCatalog
    {
        public static readonly ResourceAvailability availability = new ResourceAvailability();
        internal static GameObject[] bodyPrefabs = new GameObject[0];

        public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(prefab => prefab.name == bodyName);

        public static BodyIndex FindBodyIndex(string bodyName) => (BodyIndex)Array.FindIndex(bodyPrefabs, prefab => prefab.name == bodyName);
    }

    public static class SkinCatalog
    {
        public static SkinDef[] FindSkinsForBody(BodyIndex bodyIndex) => bodyIndex == BodyIndex.None ? new SkinDef[0]
            : BodyCatalog.bodyPrefabs[(int)bodyIndex].GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>().skins;
    }

    public class Language
    {
        /// <summary>Stand-in only: the one language the game loads.</summary>
        public static readonly Language english = new Language();
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public void LoadStrings() =>
            HookEndpointManager.Chain<Language>(typeof(Language).GetMethod(nameof(LoadStrings)), self => self.strings.Clear())(this);

        public void SetStringByToken(string token, string localizedString) => strings[token] = localizedString;

        public static string GetString(string token) => english.strings.TryGetValue(token, out string value) ? value : token;
    }

    public class UnlockableDef : ScriptableObject { }

    public class SkinDef : ScriptableObject
    {
        public SkinDefParams skinDefParams;
        public string nameToken;
        public GameObject rootObject;
        public Sprite icon;
        public UnlockableDef unlockableDef;
        public SkinDef[] baseSkins = new SkinDef[0];

        /// <summary>Parts are found on the model by their path under rootObject.</summary>
        public void Apply(GameObject modelObject)
        {
            foreach (SkinDef baseSkin in baseSkins) baseSkin.Apply(modelObject);
            Transform Find(Component part) => modelObject.transform.Find(Util.BuildPrefabTransformPath(rootObject.transform, part.transform));
            foreach (CharacterModel.RendererInfo info in skinDefParams.rendererInfos)
                Find(info.renderer).GetComponent<Renderer>().sharedMaterial = info.defaultMaterial;
            foreach (SkinDefParams.MeshReplacement replacement in skinDefParams.meshReplacements)
                Find(replacement.renderer).GetComponent<SkinnedMeshRenderer>().sharedMesh = replacement.mesh;
            foreach (SkinDefParams.GameObjectActivation activation in skinDefParams.gameObjectActivations)
            {
                Transform target = Find(activation.gameObject.transform);
                if (!activation.spawnPrefabOnModelObject)
                {
                    target.gameObject.SetActive(activation.shouldActivate);
                    continue;
                }
                GameObject instance = Object.Instantiate(activation.prefab, target);
                instance.name = activation.prefab.name;
                instance.transform.localPosition = activation.localPosition;
                instance.transform.localEulerAngles = activation.localRotation;
                instance.transform.localScale = activation.localScale;
            }
        }
    }

    public class SkinDefParams : ScriptableObject
    {
        public GameObjectActivation[] gameObjectActivations = new GameObjectActivation[0];
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public MeshReplacement[] meshReplacements = new MeshReplacement[0];
        public CharacterModel.LightInfo[] lightReplacements;
        public MinionSkinReplacement[] minionSkinReplacements;
        public ProjectileGhostReplacement[] projectileGhostReplacements;

        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
            public bool spawnPrefabOnModelObject;
            public GameObject prefab;
            public Vector3 localPosition;
            public Vector3 localRotation;
            public Vector3 localScale;
        }

        public struct MeshReplacement
        {
            public Renderer renderer;
            public Mesh mesh;
        }

        public struct MinionSkinReplacement { }

        public struct ProjectileGhostReplacement { }
    }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
            public bool hideOnDeath;
            public bool ignoresMaterialOverrides;
        }

        public struct LightInfo { }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];

        public void ApplySkin(int skinIndex) =>
            HookEndpointManager.Chain<ModelSkinController, int>(typeof(ModelSkinController).GetMethod(nameof(ApplySkin)),
                (self, index) => self.skins[index].Apply(self.gameObject))(this, skinIndex);
    }

    public class SurvivorDef : ScriptableObject
    {
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
    }

    public class NetworkSoundEventDef : ScriptableObject
    {
        public uint akId;
        public string eventName;
    }

    public class CharacterBody : MonoBehaviour
    {
        public static Action<CharacterBody> onBodyStartGlobal;
        public BodyIndex bodyIndex = BodyIndex.None;
        public uint skinIndex;
        public Action<GenericSkill> onSkillActivatedAuthority;

        public SkillLocator skillLocator => GetComponent<SkillLocator>();

        void Start()
        {
            GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>().ApplySkin((int)skinIndex);
            onBodyStartGlobal?.Invoke(this);
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;
    }

    public class GenericSkill : MonoBehaviour
    {
        /// <summary>
        /// Always fires the skill event and returns true in this stub, while the game first checks
        /// that the skill can execute, such as having stock.
        /// </summary>
        public bool ExecuteIfReady()
        {
            GetComponent<CharacterBody>().onSkillActivatedAuthority?.Invoke(this);
            return true;
        }
    }

    public static class GlobalEventManager
    {
        public static Action<CharacterBody> onCharacterLevelUp;

        public static void OnCharacterLevelUp(CharacterBody characterBody) => onCharacterLevelUp?.Invoke(characterBody);
    }

    public static class Util
    {
        static readonly System.Random random = new System.Random();

        public static string BuildPrefabTransformPath(Transform root, Transform transform)
        {
            var names = new List<string>();
            for (Transform t = transform; t != root; t = t.parent) names.Insert(0, t.name);
            return string.Join("/", names);
        }

        /// <summary>
        /// Only prints the event in this stub, while the game posts it to the Wwise sound engine
        /// and returns the playing id.
        /// </summary>
        public static void PlaySound(string soundString, GameObject gameObject) => Console.WriteLine($"sound {soundString} on {gameObject.name}");

        /// <summary>
        /// Luck is ignored in this stub, while the game rolls again for nonzero luck and keeps the
        /// better or worse result.
        /// </summary>
        public static bool CheckRoll(float percentChance, float luck) => random.NextDouble() * 100 < percentChance;
    }

    public static class RoR2Application
    {
        public static Action onLoad;

        /// <summary>Stand-in only: boots the game: loads the content packs of every provider, fills
        /// the catalogs, gives each network sound its id, loads the language, then raises onLoad.</summary>
        public static void Boot()
        {
            var providers = new List<IContentPackProvider>();
            ContentManager.collectContentPackProviders?.Invoke(providers.Add);
            var packs = new List<ContentPack>();
            foreach (IContentPackProvider provider in providers)
            {
                var args = new GetContentPackAsyncArgs();
                Run(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
                Run(provider.GenerateContentPackAsync(args));
                Run(provider.FinalizeAsync(new FinalizeAsyncArgs()));
                packs.Add(args.output);
            }
            ContentManager.survivorDefs = packs.SelectMany(pack => pack.survivorDefs).ToArray();
            ContentManager.networkSoundEventDefs = packs.SelectMany(pack => pack.networkSoundEventDefs).ToArray();
            foreach (NetworkSoundEventDef def in ContentManager.networkSoundEventDefs) def.akId = GetIDFromString(def.eventName);
            BodyCatalog.bodyPrefabs = packs.SelectMany(pack => pack.bodyPrefabs).ToArray();
            for (int i = 0; i < BodyCatalog.bodyPrefabs.Length; i++) BodyCatalog.bodyPrefabs[i].GetComponent<CharacterBody>().bodyIndex = (BodyIndex)i;
            BodyCatalog.availability.MakeAvailable();
            Language.english.LoadStrings();
            onLoad?.Invoke();
        }

        static void Run(IEnumerator steps)
        {
            while (steps.MoveNext()) { }
        }

        /// <summary>The sound engine's id: the FNV-1 32-bit hash of the lower-cased name.</summary>
        static uint GetIDFromString(string name)
        {
            uint hash = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(name.ToLowerInvariant())) hash = (hash * 16777619) ^ b;
            return hash;
        }
    }
}

namespace RoR2.ContentManagement
{
    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);

        public static Action<AddContentPackProviderDelegate> collectContentPackProviders;
        public static SurvivorDef[] survivorDefs = new SurvivorDef[0];
        public static NetworkSoundEventDef[] networkSoundEventDefs = new NetworkSoundEventDef[0];
    }

    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public class ContentLoadArgs
    {
        public void ReportProgress(float progress) { }
    }

    public class LoadStaticContentAsyncArgs : ContentLoadArgs { }

    public class GetContentPackAsyncArgs : ContentLoadArgs
    {
        public readonly ContentPack output = new ContentPack();
    }

    public class FinalizeAsyncArgs : ContentLoadArgs { }

    public class NamedAssetCollection<T> : List<T>
    {
        public void Add(T[] assets) => AddRange(assets);
    }

    public class ContentPack
    {
        public string identifier;
        public readonly NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public readonly NamedAssetCollection<NetworkSoundEventDef> networkSoundEventDefs = new NamedAssetCollection<NetworkSoundEventDef>();

        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.identifier = src.identifier;
            dest.bodyPrefabs.Add(src.bodyPrefabs.ToArray());
            dest.survivorDefs.Add(src.survivorDefs.ToArray());
            dest.networkSoundEventDefs.Add(src.networkSoundEventDefs.ToArray());
        }
    }
}

namespace RoR2.ExpansionManagement
{
    public class ExpansionDef : ScriptableObject { }
}

public class DynamicBone : MonoBehaviour
{
    public List<DynamicBoneCollider> m_Colliders = new List<DynamicBoneCollider>();
}

public class DynamicBoneCollider : MonoBehaviour { }
