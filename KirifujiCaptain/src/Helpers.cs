using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace KirifujiCaptain {
	static class Helpers {
		/// <summary>
		/// Inactive holder of the cloned prefabs, so the components added to a clone don't touch the
		/// bundle's asset and nothing on a clone runs until the skin spawns a copy of it.
		/// </summary>
		static GameObject prefabHolder;

		public static void TryCatchThrow(string field, Action action) {
			try {
				action();
			} catch (Exception e) {
				throw new FieldException(field, e);
			}
		}

		public static T ThrowIfNull<T>(int index, string message, T value) {
			if (value == null || value is Object o && !o) {
				throw new ElementException(index, message);
			}
			return value;
		}

		public static T ThrowIfOutOfBounds<T>(int index, string message, T[] array, int arrayIndex) {
			if (arrayIndex < 0 || arrayIndex >= array.Length) {
				throw new ElementException(index, message);
			}
			return array[arrayIndex];
		}

		public static Transform GetChild(Transform parent, int index, out Transform child) {
			child = parent.GetChild(index);
			return child;
		}

		public static GameObject ClonePrefab(GameObject prefab) {
			if (!prefabHolder) {
				prefabHolder = new GameObject("KirifujiCaptainPrefabs");
				prefabHolder.SetActive(false);
			}
			GameObject clone = Object.Instantiate(prefab, prefabHolder.transform);
			clone.name = prefab.name;
			return clone;
		}

		public static GameObject WithComponent<T>(GameObject gameObject, Action<T> action) where T : Component {
			action(gameObject.AddComponent<T>());
			return gameObject;
		}
	}

	/// <summary>
	/// Message is the label of the field being built, InnerException what went wrong.
	/// </summary>
	public class FieldException : Exception {
		public FieldException(string field, Exception innerException) : base(field, innerException) { }
	}

	public class ElementException : Exception {
		public int Index { get; }

		public ElementException(int index, string message) : base(message) {
			Index = index;
		}
	}
}
