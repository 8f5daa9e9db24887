using BaseVoiceoverLib;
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
    }
}
