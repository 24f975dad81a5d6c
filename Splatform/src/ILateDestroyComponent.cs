/*
 * Declares one parameterless callback, OnLateDestroy, for implementers to provide.
 */
namespace Splatform
{
    public interface ILateDestroyComponent
    {
        void OnLateDestroy();
    }
}
