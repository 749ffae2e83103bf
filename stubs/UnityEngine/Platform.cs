// Stand-in for the game engine: platform names and the Android bridge (no Android device here).
namespace UnityEngine
{
    public enum RuntimePlatform { LinuxPlayer = 13, IPhonePlayer = 8, Android = 11 }

    public class AndroidJavaClass
    {
        public readonly string className;
        public AndroidJavaClass(string className) { this.className = className; }
        public T Call<T>(string methodName, params object[] args) => default(T);
    }
}
