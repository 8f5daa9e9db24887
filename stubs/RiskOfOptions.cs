// Stand-in for the RiskOfOptions mod: the options menu is the list of options with their config
// entries, and the mod icon; the host changes a setting through an option's entry.
using System.Collections.Generic;
using BepInEx.Configuration;
using RiskOfOptions.Options;
using UnityEngine;

namespace RiskOfOptions
{
    public static class ModSettingsManager
    {
        public static readonly List<BaseOption> options = new List<BaseOption>();
        public static Sprite icon { get; private set; }

        public static void AddOption(BaseOption option) => options.Add(option);

        public static void SetModIcon(Sprite iconSprite) => icon = iconSprite;
    }
}

namespace RiskOfOptions.Options
{
    public abstract class BaseOption
    {
        public readonly ConfigEntryBase entry;

        protected BaseOption(ConfigEntryBase configEntry) => entry = configEntry;
    }

    public class CheckBoxOption : BaseOption
    {
        public CheckBoxOption(ConfigEntry<bool> configEntry) : base(configEntry) { }
    }

    public class KeyBindOption : BaseOption
    {
        public KeyBindOption(ConfigEntry<KeyboardShortcut> configEntry) : base(configEntry) { }
    }
}
