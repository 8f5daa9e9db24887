/*
 * Boots the host and prints what the two plug-ins did: the skins on the Captain's body and display
 * models, and how wearing the added skin changed bones and spawned objects. It then prints the
 * network sounds, sound banks, options and voice registrations, and finally how two spawned
 * Captains react to bound keys, skills and level-up. The Captain spawned in the second section is
 * reused in the last, and settings are changed only through the options menu.
 */
using BaseVoiceoverLib;
using BepInEx.Configuration;
using KirifujiCaptain;
using NagisaCaptainVoiceover.Components;
using R2API;
using RiskOfOptions;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;

Host.Start();

Console.WriteLine("== The skin");
foreach (GameObject prefab in new[] { Host.BodyPrefab, Host.DisplayPrefab })
{
    var skins = prefab.GetComponentInChildren<ModelSkinController>().skins;
    Console.WriteLine($"{prefab.name} skins: {string.Join(", ", skins.Select(s => s.name))}");
}
// FindBodyIndex gives -1, which is BodyIndex.None, if no body is named CaptainBody; the skin list
// is then empty and Last throws.
SkinDef skin = SkinCatalog.FindSkinsForBody(BodyCatalog.FindBodyIndex("CaptainBody")).Last();
Console.WriteLine($"{skin.nameToken} reads \"{Language.GetString(skin.nameToken)}\"");
// Unity's bool conversion of the material skips renderer infos that have no material.
foreach (var info in skin.skinDefParams.rendererInfos.Where(i => i.defaultMaterial))
    Console.WriteLine($"{info.renderer.name} wears {info.defaultMaterial.name} with shader {info.defaultMaterial.shader.name}");

Console.WriteLine("== The skin worn");
Transform[] armature = Host.BodyPrefab.GetComponentInChildren<SkinnedMeshRenderer>().bones;
// This prints 23, from the host's four bone paths.
Console.WriteLine($"The Captain renderer has {armature.Length} bones before the skin is worn");
GameObject lobbyModel = Host.ShowInLobby("DefKirifujiCaptain");
CharacterBody captain = Host.Spawn("DefKirifujiCaptain");
GameObject bodyModel = captain.GetComponent<ModelLocator>().modelTransform.gameObject;
foreach (GameObject model in new[] { lobbyModel, bodyModel })
{
    // Passing true includes inactive objects among the spawned inserts.
    InsertBones[] spawned = model.GetComponentsInChildren<InsertBones>(true);
    Transform[] bones = model.transform.Find("Captain").GetComponent<SkinnedMeshRenderer>().bones;
    Console.WriteLine($"{model.transform.parent.name} wears the skin: spawned {string.Join(", ", spawned.Select(s => $"{s.name} on {s.transform.parent.name}"))}");
    Console.WriteLine($"  the Captain renderer now has {bones.Length} bones");
    // Each line finds the bone an insert follows by its path and prints the next entry in the
    // renderer's bones. If that bone is not in the array, IndexOf gives -1 and entry 0 is printed.
    foreach (InsertBones insert in spawned)
        Console.WriteLine($"  after {insert.afterPath.Split('/').Last()} comes {bones[Array.IndexOf(bones, model.transform.Find(insert.afterPath)) + 1].name}");
    Console.WriteLine($"  hairback has {model.GetComponentInChildren<DynamicBone>().m_Colliders.Count} collider(s)");
}

Console.WriteLine("== The voice lines");
// Each id was set at boot as the hash of the sound's event name.
foreach (NetworkSoundEventDef sound in ContentManager.networkSoundEventDefs)
    Console.WriteLine($"network sound {sound.eventName} has id {sound.akId}");
Console.WriteLine($"sound banks added: {string.Join(", ", SoundAPI.SoundBanks.banks.Select(bank => $"{bank.Length} bytes"))}");
Console.WriteLine($"options menu, icon {ModSettingsManager.icon.name}:");
foreach (var option in ModSettingsManager.options)
    Console.WriteLine($"  {option.GetType().Name} {option.entry.Definition.Key} = {option.entry.BoxedValue}");
foreach (VoiceoverInfo info in VoiceoverInfo.registered)
    Console.WriteLine($"voice registered: {info.type.Name} for {info.bodyName} wearing {info.skinDef.name}");
Console.WriteLine("The skin is selected in the lobby:");
Host.ShowInLobby("DefKirifujiCaptain");
// The lobby is shown again after each change, so its reaction under both settings is printed.
Host.Set("Enable Voicelines", false);
// Counts the sounds whose id is 0 and whose event name is empty.
Console.WriteLine($"Voice lines off: {ContentManager.networkSoundEventDefs.Count(sound => sound.akId == 0 && sound.eventName == "")} network sounds muted; the skin is selected in the lobby:");
Host.ShowInLobby("DefKirifujiCaptain");
Host.Set("Enable Voicelines", true);
Console.WriteLine($"Voice lines on: {ContentManager.networkSoundEventDefs.Count(sound => sound.akId != 0)} network sounds have their ids; the skin is selected in the lobby:");
Host.ShowInLobby("DefKirifujiCaptain");

Console.WriteLine("== In game");
captain.name = "Captain wearing DefKirifujiCaptain";
CharacterBody plainCaptain = Host.Spawn("skinCaptainDefault");
plainCaptain.name = "Captain wearing skinCaptainDefault";
// The cast uses Unity's bool conversion, which is false when GetComponent finds nothing.
foreach (CharacterBody body in new[] { captain, plainCaptain })
    Console.WriteLine($"{body.name} has the voice component: {(bool)body.GetComponent<NagisaCaptainVoiceoverComponent>()}");
Host.Set("Laugh", new KeyboardShortcut(KeyCode.F1));
Host.Set("Peroro", new KeyboardShortcut(KeyCode.F2));
Host.Set("Common Skill", new KeyboardShortcut(KeyCode.F3));
Console.WriteLine("Keys bound to Laugh, Peroro and Common Skill are pressed:");
// The keys are pressed before the frame runs, so every component's Update sees them going down in
// that frame.
foreach (KeyCode key in new[] { KeyCode.F1, KeyCode.F2, KeyCode.F3 }) Input.Press(key);
MonoBehaviour.RunFrame();
foreach (CharacterBody body in new[] { captain, plainCaptain })
{
    Console.WriteLine($"{body.name} uses its secondary, utility and special skills, then levels up:");
    // In this host each call always fires the body's skill event, and OnCharacterLevelUp raises
    // onCharacterLevelUp for the body.
    body.skillLocator.secondary.ExecuteIfReady();
    body.skillLocator.utility.ExecuteIfReady();
    body.skillLocator.special.ExecuteIfReady();
    GlobalEventManager.OnCharacterLevelUp(body);
}
