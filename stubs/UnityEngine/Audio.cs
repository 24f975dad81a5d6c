// Stand-in for the Unity engine's audio and local web requests: a clip knows its length, a source
// says whether it plays; nothing is heard. A file:// request reads the file.
using System;
using System.IO;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN = 0, MPEG = 13, OGGVORBIS = 14, WAV = 20 }
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

    public class AudioClip : Object
    {
        public AudioDataLoadState loadState { get; internal set; } = AudioDataLoadState.Unloaded;
        public float length { get; internal set; }
        public bool LoadAudioData()
        {
            loadState = AudioDataLoadState.Loaded;
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = clip != null && isActiveAndEnabled;
        public void Stop() => isPlaying = false;
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; }
        public void Dispose() { }
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        public bool streamAudio { get; set; }
        internal AudioClip m_clip;
        public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.m_clip;
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        public string url { get; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        bool m_aborted;

        public UnityWebRequest(string url, DownloadHandler handler) { this.url = url; downloadHandler = handler; }

        /// <summary>Reads a local file; the operation completes at once.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            try
            {
                if (m_aborted) throw new OperationCanceledException("Request aborted");
                var path = new Uri(url).LocalPath;
                downloadHandler.data = File.ReadAllBytes(path);
                if (downloadHandler is DownloadHandlerAudioClip audio)
                    audio.m_clip = new AudioClip { length = downloadHandler.data.Length / 16000f };
                result = Result.Success;
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
            op.Complete();
            return op;
        }

        public void Abort() => m_aborted = true;
        public void Dispose() { }
    }

    public static class UnityWebRequestMultimedia
    {
        /// <summary>
        /// The audioType argument is ignored, while Unity uses it to decode the downloaded file.
        /// </summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri, new DownloadHandlerAudioClip());
    }
}
