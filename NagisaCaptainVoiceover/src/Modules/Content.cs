/*
 * Registers this mod's network sound event definitions with the game's content system and loads
 * its sound bank from disk. Content hooks provider collection, and when the game loads static
 * content it copies the static networkSoundEventDefs list into its pack, so defs must be added to
 * that list before then. Files derives the assembly folder from the stored plugin info, and
 * SoundBanks uses that folder to find the bank file.
 */
using RoR2;
using RoR2.ContentManagement;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NagisaCaptainVoiceover.Modules
{
    public class Content : IContentPackProvider
    {
        public string identifier => NagisaCaptainVoiceover.NagisaCaptainVoiceoverPlugin.ModGuid;      

        internal ContentPack contentPack = new ContentPack();

        public static List<NetworkSoundEventDef> networkSoundEventDefs = new List<NetworkSoundEventDef>();        
        
        public void Initialize()
        {
            ContentManager.collectContentPackProviders += ContentManager_collectContentPackProviders;
        }

        private void ContentManager_collectContentPackProviders(ContentManager.AddContentPackProviderDelegate addContentPackProvider)
        {
            addContentPackProvider.Invoke(this);
        }

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            this.contentPack.identifier = this.identifier;
            // ToArray takes a snapshot, so defs added to the static list after this point never
            // reach the pack.
            this.contentPack.networkSoundEventDefs.Add(networkSoundEventDefs.ToArray());
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            ContentPack.Copy(this.contentPack, args.output);
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            args.ReportProgress(1f);
            yield break;
        }
    }


    public static class Files
    {
        public static BepInEx.PluginInfo PluginInfo;
        /// <summary>
        /// Dereferences PluginInfo, so it throws until Init or a direct assignment has stored the
        /// plugin info.
        /// </summary>
        internal static string assemblyDir => System.IO.Path.GetDirectoryName(PluginInfo.Location);

        internal static void Init(BepInEx.PluginInfo info)
        {
            PluginInfo = info;
        }

        internal static string GetPathToFile(string folderName, string fileName)
        {
            return System.IO.Path.Combine(NagisaCaptainVoiceover.Modules.Files.assemblyDir, folderName, fileName);
        }

    }

    public static class SoundBanks
    {
        static bool initialized = false;

        public static string SoundBankDirectory
        {
            get
            {
                return NagisaCaptainVoiceover.Modules.Files.assemblyDir;
            }
        }

        public static void Init()
        {
            // The guard makes repeat calls do nothing, so the bank is added at most once per
            // process.
            if (initialized) return;
            initialized = true;

            using (var stream = new System.IO.FileStream(System.IO.Path.Combine(SoundBankDirectory, "NagisaCaptainSoundbank.bnk"), System.IO.FileMode.Open))
            {
                // The whole file is buffered and handed to R2API's sound bank list as raw bytes.
                byte[] array = new byte[stream.Length];
                stream.Read(array, 0, array.Length);
                R2API.SoundAPI.SoundBanks.Add(array);
            }
        }
    }
}
