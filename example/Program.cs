using KirifujiCaptain;
using RoR2;
using UnityEngine;
Host.Start();

foreach (GameObject prefab in new[] { Host.BodyPrefab, Host.DisplayPrefab })
{
    var skins = prefab.GetComponentInChildren<ModelSkinController>().skins;
    Console.WriteLine($"{prefab.name} skins: {string.Join(", ", skins.Select(s => s.name))}");
}
SkinDef skin = SkinCatalog.FindSkinsForBody(BodyCatalog.FindBodyIndex("CaptainBody")).Last();
Console.WriteLine($"{skin.nameToken} reads \"{Language.GetString(skin.nameToken)}\"");
foreach (var info in skin.skinDefParams.rendererInfos.Where(i => i.defaultMaterial))
    Console.WriteLine($"{info.renderer.name} wears {info.defaultMaterial.name} with shader {info.defaultMaterial.shader.name}");
