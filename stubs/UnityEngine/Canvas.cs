// Stand-in for the Unity engine's Canvas: the frame loop raises willRenderCanvases before rendering.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases willRenderCanvases;
        internal static void RaiseWillRender() => willRenderCanvases?.Invoke();
    }
}
