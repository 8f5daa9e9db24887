// Stand-in for the BaseVoiceoverLib mod: a registered voice component goes onto each body of its
// name that starts wearing its skin, selecting the skin in the lobby runs its select actions, and
// the component hears its body's skill use and level-ups and plays network sounds.
using System;
using System.Collections.Generic;
using System.Linq;
using MonoMod.RuntimeDetour.HookGen;
using RoR2;
using UnityEngine;

namespace BaseVoiceoverLib
{
    public class VoiceoverInfo
    {
        public static readonly List<VoiceoverInfo> registered = new List<VoiceoverInfo>();
        public readonly Type type;
        public readonly SkinDef skinDef;
        public readonly string bodyName;
        public Action<GameObject> selectActions;

        public VoiceoverInfo(Type type, SkinDef skinDef, string bodyName)
        {
            this.type = type;
            this.skinDef = skinDef;
            this.bodyName = bodyName;
            if (registered.Count == 0)
            {
                CharacterBody.onBodyStartGlobal += OnBodyStart;
                HookEndpointManager.Add(typeof(ModelSkinController).GetMethod(nameof(ModelSkinController.ApplySkin)),
                    (Action<Action<ModelSkinController, int>, ModelSkinController, int>)OnApplySkin);
            }
            registered.Add(this);
        }

        static void OnBodyStart(CharacterBody body)
        {
            SkinDef skin = SkinCatalog.FindSkinsForBody(body.bodyIndex).ElementAtOrDefault((int)body.skinIndex);
            foreach (VoiceoverInfo info in registered.Where(i => i.skinDef == skin && BodyCatalog.FindBodyIndex(i.bodyName) == body.bodyIndex))
                body.gameObject.AddComponent(info.type);
        }

        /// <summary>A lobby model has no CharacterBody above it; its skin is the one of the same name.</summary>
        static void OnApplySkin(Action<ModelSkinController, int> orig, ModelSkinController self, int skinIndex)
        {
            orig(self, skinIndex);
            if (self.GetComponentInParent<CharacterBody>()) return;
            foreach (VoiceoverInfo info in registered.Where(i => i.skinDef.name == self.skins[skinIndex].name))
                info.selectActions?.Invoke(self.gameObject);
        }
    }

    public class BaseVoiceoverComponent : MonoBehaviour
    {
        protected CharacterBody body;

        protected virtual void Start()
        {
            body = GetComponent<CharacterBody>();
            body.onSkillActivatedAuthority += OnSkillActivated;
            GlobalEventManager.onCharacterLevelUp += levelledUp =>
            {
                if (levelledUp == body) OnLevelUp();
            };
        }

        protected virtual void OnSkillActivated(GenericSkill skill) { }

        protected virtual void OnLevelUp() { }

        protected void PlayNetworkSound(NetworkSoundEventDef networkSoundEvent)
        {
            if (networkSoundEvent.akId != 0) Util.PlaySound(networkSoundEvent.eventName, gameObject);
        }
    }
}
