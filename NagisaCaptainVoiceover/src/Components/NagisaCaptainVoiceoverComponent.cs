/*
 * Plays the Captain's voice lines in three ways: every frame it checks fifteen key bindings held
 * by the plug-in class and plays the sound bound to each pressed key, the base class's skill hook
 * picks a line by skill slot, and its level-up hook picks one of three level-up lines. The sound
 * definitions are static, so all instances share one set. This class reads them but never assigns
 * them, and every sound goes out through the inherited PlayNetworkSound.
 */
using BaseVoiceoverLib;
using BepInEx.Configuration;
using RoR2;

namespace NagisaCaptainVoiceover.Components
{
    public class NagisaCaptainVoiceoverComponent : BaseVoiceoverComponent
    {
        public static NetworkSoundEventDef nseTitle;
        public static NetworkSoundEventDef nseLaugh;
        public static NetworkSoundEventDef nseSneeze;
        public static NetworkSoundEventDef nseGokigenyou;
        public static NetworkSoundEventDef nseCommon;
        public static NetworkSoundEventDef nseCommon2;
        public static NetworkSoundEventDef nseEx1;
        public static NetworkSoundEventDef nseEx2;
        public static NetworkSoundEventDef nseEx3;
        public static NetworkSoundEventDef nseExLv1;
        public static NetworkSoundEventDef nseExLv2;
        public static NetworkSoundEventDef nseExLv3;
        public static NetworkSoundEventDef nsePeroro;
        public static NetworkSoundEventDef nseThanks;
        public static NetworkSoundEventDef nseHurt;
        public static NetworkSoundEventDef nseYawn;

        /// <summary>
        /// One generator is shared by all instances, so picks made by different Captains draw from
        /// the same sequence.
        /// </summary>
        private static readonly System.Random random = new System.Random();

        private void Update()
        {
            PlayIfPressed(NagisaCaptainVoiceoverPlugin.btnTitle, nseTitle);
            PlayIfPressed(NagisaCaptainVoiceoverPlugin.btnThanks, nseThanks);
            PlayIfPressed(NagisaCaptainVoiceoverPlugin.btnHurt, nseHurt);
            PlayIfPressed(NagisaCaptainVoiceoverPlugin.btnLaugh, nseLaugh);
            PlayIfPressed(NagisaCaptainVoiceoverPlugin.btnSneeze, nseSneeze);
            PlayIfPressed(NagisaCaptainVoiceoverPlugin.btnYawn, nseYawn);
            PlayIfPressed(NagisaCaptainVoiceoverPlugin.btnGokigenyou, nseGokigenyou);
            PlayIfPressed(NagisaCaptainVoiceoverPlugin.btnPeroro, nsePeroro);
            // The common line is picked every frame, before the key is checked, so the shared
            // generator advances even when the key is not pressed.
            PlayIfPressed(NagisaCaptainVoiceoverPlugin.btnCommon, PickOne(nseCommon, nseCommon2));
            PlayIfPressed(NagisaCaptainVoiceoverPlugin.btnEx1, nseEx1);
            PlayIfPressed(NagisaCaptainVoiceoverPlugin.btnEx2, nseEx2);
            PlayIfPressed(NagisaCaptainVoiceoverPlugin.btnEx3, nseEx3);
            PlayIfPressed(NagisaCaptainVoiceoverPlugin.btnExLv1, nseExLv1);
            PlayIfPressed(NagisaCaptainVoiceoverPlugin.btnExLv2, nseExLv2);
            PlayIfPressed(NagisaCaptainVoiceoverPlugin.btnExLv3, nseExLv3);
        }

        protected override void OnSkillActivated(GenericSkill skill)
        {
            SkillLocator skills = body.skillLocator;
            // The primary skill plays nothing, and so does any skill outside these three slots.
            if (skill == skills.secondary || skill == skills.utility)
            {
                PlayNetworkSound(PickOne(nseCommon, nseCommon2));
            }
            else if (skill == skills.special)
            {
                PlayNetworkSound(PickOne(nseEx1, nseEx2, nseEx3));
            }
        }

        protected override void OnLevelUp()
        {
            PlayNetworkSound(PickOne(nseExLv1, nseExLv2, nseExLv3));
        }

        private void PlayIfPressed(ConfigEntry<KeyboardShortcut> button, NetworkSoundEventDef nse)
        {
            // IsDown is true only in the frame the key goes down, so holding a key plays the line
            // once.
            if (button.Value.IsDown()) PlayNetworkSound(nse);
        }

        private static NetworkSoundEventDef PickOne(params NetworkSoundEventDef[] lines)
        {
            // Next(n) gives 0 to n-1 with equal chance, so each of three lines comes up a third of
            // the time and each of two lines half the time.
            return lines[random.Next(lines.Length)];
        }
    }
}
