// Stands in for Android.Media: SoundPool plays the app's raw sounds on the device's speaker (the
// device's output shows "sound: NAME"), and the audio attributes a notification channel takes.
namespace Android.Media
{
    public class AudioAttributes : Java.Lang.Object
    {
        AudioAttributes()
        {
        }
    }

    public class SoundPool : Java.Lang.Object
    {
        readonly List<int> sounds = new();
        int streams;

        SoundPool()
        {
        }

        /// <summary>Loads a raw resource; returns its sound id (1, 2, ...).</summary>
        public int Load(Android.Content.Context context, int resId, int priority)
        {
            sounds.Add(resId);
            return sounds.Count;
        }

        /// <summary>Plays a loaded sound; returns the stream id, 0 when the sound id is unknown.</summary>
        public int Play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate)
        {
            if (soundID < 1 || soundID > sounds.Count)
                return 0;
            global::Device.Device.Print("sound: " + global::Device.Device.Resources.Name(sounds[soundID - 1]));
            return ++streams;
        }

        public class Builder : Java.Lang.Object
        {
            public SoundPool Build() => new();
        }
    }
}
