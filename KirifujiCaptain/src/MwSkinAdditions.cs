using RoR2;
using MonoMod.RuntimeDetour.HookGen;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace KirifujiCaptain {
	public static class MwSkinAdditions {
		/// <summary>
		/// Raises OnSkinApplied with the model's GameObject after one of skinDefs is applied to it.
		/// </summary>
		public class EventSub {
			public SkinDef[] skinDefs = new SkinDef[0];
			public event Action<GameObject> OnSkinApplied;

			public void Init() {
				HookEndpointManager.Add(typeof(ModelSkinController).GetMethod(nameof(ModelSkinController.ApplySkin)),
					(Action<Action<ModelSkinController, int>, ModelSkinController, int>)ApplySkin);
			}

			void ApplySkin(Action<ModelSkinController, int> orig, ModelSkinController self, int skinIndex) {
				orig(self, skinIndex);
				SkinDef skin = self.skins[skinIndex];
				if (skin && skinDefs.Contains(skin)) {
					OnSkinApplied?.Invoke(self.gameObject);
				}
			}
		}
	}

	/// <summary>
	/// Once spawned on a model, newBones go into the bones of each renderer at rendererPaths, right
	/// after the bone at afterPath; both paths are relative to the model.
	/// </summary>
	public class InsertBones : MonoBehaviour {
		public List<string> rendererPaths = new List<string>();
		public string afterPath = "";
		public List<Transform> newBones = new List<Transform>();
	}

	/// <summary>
	/// For each pair, the colliders at and under path2 (relative to the model) are added to the
	/// DynamicBone at path1 (relative to this component).
	/// </summary>
	public class AddDynamicColliders : MonoBehaviour {
		public List<PathPair> pathPairs = new List<PathPair>();
	}

	public class PathPair {
		public string path1;
		public string path2;
	}

	static class BoneTransformations {
		public static void Init(MwSkinAdditions.EventSub eventSub) {
			eventSub.OnSkinApplied += model => {
				foreach (InsertBones insert in model.GetComponentsInChildren<InsertBones>(true)) {
					Transform after = model.transform.Find(insert.afterPath);
					foreach (string rendererPath in insert.rendererPaths) {
						SkinnedMeshRenderer renderer = model.transform.Find(rendererPath).GetComponent<SkinnedMeshRenderer>();
						List<Transform> bones = renderer.bones.ToList();
						bones.InsertRange(bones.IndexOf(after) + 1, insert.newBones);
						renderer.bones = bones.ToArray();
					}
				}
			};
		}
	}

	static class Expressions {
		public static void Init(MwSkinAdditions.EventSub eventSub) {
			eventSub.OnSkinApplied += model => {
				foreach (AddDynamicColliders add in model.GetComponentsInChildren<AddDynamicColliders>(true)) {
					foreach (PathPair pair in add.pathPairs) {
						DynamicBone bone = add.transform.Find(pair.path1).GetComponent<DynamicBone>();
						bone.m_Colliders.AddRange(model.transform.Find(pair.path2).gameObject.GetComponentsInChildren<DynamicBoneCollider>(true));
					}
				}
			};
		}
	}
}
