/*
 * Plays a raid music file from a local folder on each client, driven by RPCs routed from the
 * server. The server side sends one targeted RPC per participant peer. Each client registers
 * handlers on its player's ZNetView. RPC_PlayMusic starts a coroutine that loads the file with
 * UnityWebRequest and plays it on a dedicated AudioSource. A shared version counter cancels stale
 * loads: every play, stop or reset increments it, and a coroutine that finds its captured version
 * outdated releases its request and exits. Only one AudioSource and one in-flight request are
 * tracked at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace QuanoDex.RaidSystem
{
    public static class RaidMusic
    {
        /// <summary>
        /// Computed once when the type is initialised; music names are resolved only inside the
        /// ZaltevoRaids/Music folder under the BepInEx config path.
        /// </summary>
        private static readonly string MusicFolder = Path.Combine(BepInEx.Paths.ConfigPath, "ZaltevoRaids", "Music");

        /// <summary>
        /// The single music source; its GameObject is created at the end of LoadAndPlay and
        /// destroyed by StopCurrentPlayback.
        /// </summary>
        private static AudioSource _source;
        /// <summary>
        /// The load in flight, kept so a later play or stop can abort it before it finishes.
        /// </summary>
        private static UnityWebRequest _activeRequest;
        /// <summary>
        /// Generation number of the latest play, stop or reset; a load may only act while its
        /// captured value still equals this.
        /// </summary>
        private static int _playRequestVersion;

        public static void PlayForParticipants(HashSet<long> participantPeerIds, RaidTrialConfig trial)
        {
            if (string.IsNullOrWhiteSpace(trial.music) || participantPeerIds == null || participantPeerIds.Count == 0 || ZRoutedRpc.instance == null)
                return;

            foreach (long peer in participantPeerIds)
            {
                // Argument order must match the Register<string, bool, float> call in
                // RegisterPlayerRPC, or the client cannot unpack the call.
                ZRoutedRpc.instance.InvokeRoutedRPC(
                    peer,
                    "ZaltevoRaids_PlayMusic",
                    trial.music,
                    trial.musicLoop,
                    trial.musicVolume);
            }
        }

        public static void StopForParticipants(HashSet<long> participantPeerIds)
        {
            if (participantPeerIds == null || participantPeerIds.Count == 0 || ZRoutedRpc.instance == null)
                return;

            foreach (long peer in participantPeerIds)
                ZRoutedRpc.instance.InvokeRoutedRPC(peer, "ZaltevoRaids_StopMusic");
        }

        private static ZNetView GetNView(Component component)
        {
            return component != null ? component.GetComponent<ZNetView>() : null;
        }

        public static void RegisterPlayerRPC(Player player)
        {
            ZNetView nview = player.GetComponent<ZNetView>();
            if (nview == null) return;

            // These names must match the strings sent by PlayForParticipants and
            // StopForParticipants.
            nview.Register<string, bool, float>("ZaltevoRaids_PlayMusic", RPC_PlayMusic);
            nview.Register("ZaltevoRaids_StopMusic", RPC_StopMusic);
        }

        public static void RPC_PlayMusic(long sender, string fileName, bool loop, float volume)
        {
            if (!RaidManager.IsServerSender(sender) || string.IsNullOrWhiteSpace(fileName)) return;
            if (ZaltevoRaids.Instance == null) return;

            // Incrementing before starting makes any older coroutine stale. For example, a first
            // play takes version 1 and a second takes 2; when the first load resumes, 1 != 2, so
            // it releases its request and exits without playing.
            int requestVersion = ++_playRequestVersion;
            StopCurrentPlayback();
            ZaltevoRaids.Instance.StartCoroutine(LoadAndPlay(fileName, loop, volume, requestVersion));
        }

        public static void RPC_StopMusic(long sender)
        {
            if (!RaidManager.IsServerSender(sender)) return;
            // Incrementing also cancels a load that is still decoding, which the version check
            // after the decode loop catches.
            _playRequestVersion++;
            StopCurrentPlayback();
        }

        /// <summary>
        /// Same effect as a stop, but with no sender check.
        /// </summary>
        public static void ResetSession()
        {
            _playRequestVersion++;
            StopCurrentPlayback();
        }

        private static void StopCurrentPlayback()
        {
            if (_source != null)
            {
                _source.Stop();
                // The clip is destroyed with its object so the decoded audio data is not kept
                // after the source goes.
                UnityEngine.Object.Destroy(_source.clip);
                UnityEngine.Object.Destroy(_source.gameObject);
                _source = null;
            }

            if (_activeRequest != null)
            {
                // The coroutine waiting on this request resumes afterwards; because the field is
                // cleared here, its later ReleaseRequest call sees a different request and does
                // not dispose it again.
                _activeRequest.Abort();
                _activeRequest.Dispose();
                _activeRequest = null;
            }
        }

        private static IEnumerator LoadAndPlay(string fileName, bool loop, float volume, int requestVersion)
        {
            // Creates the folder if it is absent, so users have a place to drop files.
            Directory.CreateDirectory(MusicFolder);

            string safeName = Path.GetFileName(fileName);
            // Any directory part is rejected: "sub/a.ogg" gives "a.ogg", the strings differ, and
            // nothing loads.
            if (!string.Equals(fileName, safeName, StringComparison.Ordinal))
            {
                Debug.LogWarning("[ZaltevoRaids] Nom de musique invalide : " + fileName);
                yield break;
            }

            string fullPath = Path.GetFullPath(Path.Combine(MusicFolder, safeName));
            if (!File.Exists(fullPath))
            {
                Debug.LogWarning("[ZaltevoRaids] Musique introuvable : " + fullPath);
                yield break;
            }

            FileInfo fileInfo = new FileInfo(fullPath);
            if (fileInfo.Length <= 0)
            {
                Debug.LogWarning("[ZaltevoRaids] Fichier audio vide : " + fullPath);
                yield break;
            }

            // Only .ogg, .wav and .mp3 are accepted, in any letter case.
            AudioType audioType = GetAudioType(fullPath);
            if (audioType == AudioType.UNKNOWN)
            {
                Debug.LogWarning("[ZaltevoRaids] Extension audio non supportée : " + fullPath);
                yield break;
            }

            string uri = new Uri(fullPath).AbsoluteUri;

            UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(uri, audioType);
            DownloadHandlerAudioClip audioDownload = request.downloadHandler as DownloadHandlerAudioClip;
            if (audioDownload == null)
            {
                Debug.LogWarning("[ZaltevoRaids] DownloadHandler audio invalide : " + fullPath);
                request.Dispose();
                yield break;
            }

            // With streaming off, the whole clip is downloaded before GetContent is called.
            audioDownload.streamAudio = false;
            // Published before sending so StopCurrentPlayback can abort it while it is pending.
            _activeRequest = request;
            yield return request.SendWebRequest();

            // A newer play or stop arrived while the request was pending.
            if (requestVersion != _playRequestVersion)
            {
                ReleaseRequest(request);
                yield break;
            }

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning("[ZaltevoRaids] Erreur chargement musique " + safeName + " : " + request.error);
                ReleaseRequest(request);
                yield break;
            }

            AudioClip clip = DownloadHandlerAudioClip.GetContent(request);
            if (clip == null)
            {
                Debug.LogWarning("[ZaltevoRaids] AudioClip nul après chargement : " + fullPath);
                ReleaseRequest(request);
                yield break;
            }

            clip.name = Path.GetFileNameWithoutExtension(safeName);

            // The load is requested only if the data is not already loaded. If the load cannot
            // even be started, playback is abandoned.
            if (clip.loadState == AudioDataLoadState.Unloaded && !clip.LoadAudioData())
            {
                Debug.LogWarning("[ZaltevoRaids] Impossible de charger les données audio : " + safeName);
                ReleaseRequest(request);
                yield break;
            }

            // Polls once per frame until decoding leaves the Loading state.
            while (clip.loadState == AudioDataLoadState.Loading)
                yield return null;

            // Checked again because a stop may arrive during decoding.
            if (requestVersion != _playRequestVersion)
            {
                ReleaseRequest(request);
                yield break;
            }

            if (clip.loadState == AudioDataLoadState.Failed)
            {
                Debug.LogWarning("[ZaltevoRaids] Décodage audio échoué : " + safeName);
                ReleaseRequest(request);
                yield break;
            }

            // Removes any leftover source so that at most one music object exists.
            if (_source != null)
                UnityEngine.Object.Destroy(_source.gameObject);

            GameObject musicObject = new GameObject("ZaltevoRaidMusic");
            // Keeps the music playing across scene loads.
            UnityEngine.Object.DontDestroyOnLoad(musicObject);

            _source = musicObject.AddComponent<AudioSource>();
            _source.clip = clip;
            _source.loop = loop;
            // Volume is forced into 0..1: 1.5 plays at 1 and -0.2 at 0.
            _source.volume = Mathf.Clamp01(volume);
            // Zero makes the sound fully 2D, heard the same wherever the listener stands.
            _source.spatialBlend = 0f;
            _source.Play();

            // The request is no longer needed; the clip stays referenced by the source.
            ReleaseRequest(request);
            // Waits one frame, then warns only if this load is still current and the source
            // reports it is not playing.
            yield return null;

            if (requestVersion == _playRequestVersion && _source != null && !_source.isPlaying)
            {
                Debug.LogWarning(
                    "[ZaltevoRaids] FMOD n'a pas démarré la musique : " +
                    safeName + " (état=" + clip.loadState + ", durée=" + clip.length + "s)");
            }
            else
            {
                Debug.Log("[ZaltevoRaids] Musique lancée : " + safeName);
            }
        }

        private static AudioType GetAudioType(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".ogg":
                    return AudioType.OGGVORBIS;

                case ".wav":
                    return AudioType.WAV;

                case ".mp3":
                    return AudioType.MPEG;

                default:
                    return AudioType.UNKNOWN;
            }
        }

        private static void ReleaseRequest(UnityWebRequest request)
        {
            // Disposes only the request still tracked in _activeRequest. A request already aborted
            // and cleared by StopCurrentPlayback is left alone.
            if (request == null || _activeRequest != request)
                return;

            _activeRequest = null;
            request.Dispose();
        }
    }
}
